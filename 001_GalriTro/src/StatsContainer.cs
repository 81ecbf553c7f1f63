/*
 * Draws one player's score block at a screen corner: points as squares or as a "points/rounds"
 * string, an underline, a cooldown fill, the ability icon and a box around it. The constructor
 * picks an anchor from Presets and works out sign and offset factors once; Draw reuses them, so
 * one set of formulas mirrors the layout to whichever corner the anchor sits in.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using GalriTro.Manager;

namespace GalriTro
{
    class StatsContainer
    {
        /// <summary>
        /// Eight anchors: the four corners inset by 4 pixels, then the same corners moved 32 pixels
        /// further in vertically, so index must be 0 to 7.
        /// </summary>
        static readonly Point[] Presets = { new Point(4, 4), new Point(Game1.ScreenSize.X - 4, 4), new Point(4, Game1.ScreenSize.Y - 4), new Point(Game1.ScreenSize.X - 4, Game1.ScreenSize.Y - 4), new Point(4, 36), new Point(Game1.ScreenSize.X - 4, 36), new Point(4, Game1.ScreenSize.Y - 4 - 32), new Point(Game1.ScreenSize.X - 4, Game1.ScreenSize.Y - 4 - 32) };

        readonly Player player;
        readonly int lineLength;
        readonly Point position;
        /// <summary>
        /// Both flipped values are +1 on the top or left half and -1 on the bottom or right, giving
        /// the direction elements grow away from the corner.
        /// </summary>
        readonly int flippedVertical;
        readonly int flippedHorizontal;
        /// <summary>
        /// These are 1 on the bottom or right half and 0 otherwise; multiplied by an element's size
        /// they shift it to end at the anchor instead of starting there, since sprites draw from
        /// their top-left.
        /// </summary>
        readonly int vertical;
        readonly int horizontal;

        public StatsContainer(int index, Player player, int lineLength)
        {
            this.player = player;
            this.lineLength = lineLength;
            // With more than 8 rounds the points are shown as text, so the line is fixed at three
            // 12-pixel cells.
            if (GameSettings.Rounds > 8)
            {
                this.lineLength = 3;
            }
            position = Presets[index];

            flippedVertical = Math.Sign(Game1.ScreenSize.Y / 2 - position.Y);
            flippedHorizontal = Math.Sign(Game1.ScreenSize.X / 2 - position.X);
            vertical = position.Y > Game1.ScreenSize.Y / 2 ? 1 : 0;
            horizontal = position.X > Game1.ScreenSize.X / 2 ? 1 : 0;
        }


        public void Draw(SpriteBatch spriteBatch)
        {
            // Pixel
            var pixel = SpriteManager.GetSprite("Pixel").Texture;

            // Draw Points
            if (GameSettings.Rounds <= 8)
            {
                for (int i = 0; i < (GameSettings.Gamemode == Mode.LastManStanding ? player.Points : player.Kills); i++)
                {
                    // Example at a top-right anchor x = W-4: square 0 starts at W-4-11 = W-15 and
                    // square 1 at W-27, each 11 pixels wide with a 1-pixel gap.
                    spriteBatch.Draw(pixel, new Vector2(position.X + (i * 12 * flippedHorizontal) - 11 * horizontal, position.Y - 11 * vertical), null, player.PlayerColor, 0.0f, Vector2.Zero, new Vector2(11, 11), SpriteEffects.None, 0.99f);
                }
            }
            else
            {
                var points = GameSettings.Gamemode == Mode.LastManStanding ? player.Points : player.Kills;
                // For example "3/10"; on the right or bottom half the measured width or height is
                // subtracted so the text ends at the anchor.
                var pointsString = points.ToString() + "/" + GameSettings.Rounds.ToString();
                spriteBatch.DrawString(Game1.SpriteFont, pointsString, new Vector2(position.X - Game1.SpriteFont.MeasureString(pointsString).X * horizontal, position.Y - Game1.SpriteFont.MeasureString(pointsString).Y * vertical), player.PlayerColor, 0.0f, Vector2.Zero, 1, SpriteEffects.None, 0.99f);
            }

            // Draw Line
            spriteBatch.Draw(pixel, new Vector2(position.X - 12 * lineLength * horizontal, position.Y + 12 * flippedVertical), null, Color.White * 0.8f, 0.0f, Vector2.Zero, new Vector2(12 * lineLength, 1), SpriteEffects.None, 1.0f);

            // Draw Ability Timer
            float value = MathHelper.Clamp((float)(player.abilityTimer.ElapsedTime / player.abilityTimer.Interval), 0, 1);
            // Example at the top-left anchor (4,4) with lineLength 3 and value 0.5: x = 4 + 37 =
            // 41, y = 4 + (22 - 11 - 1) = 14, height 11, so the bar grows upward from y 25 as the
            // cooldown elapses.
            spriteBatch.Draw(pixel, new Vector2(position.X + (lineLength * 12 + 1) * flippedHorizontal - 22 * horizontal, position.Y + (22 - 22 * value - 1) * flippedVertical - 22 * vertical), null, player.PlayerColor, 0.0f, Vector2.Zero, new Vector2(22, 22 * value), SpriteEffects.None, 0.98f);

            Sprite boxSprite = SpriteManager.GetSprite("CooldownBox");
            
            // Draw Ability
            if (player.PlayerAbility != Player.Ability.None)
            {
                var abilitySprite = SpriteManager.GetSprite("Abilities");
                // The Abilities sheet is a row of 20×20 cells with AbilityIndex picking the
                // column; the icon is placed at the box's middle through the sprite origin.
                spriteBatch.Draw(abilitySprite.Texture, new Vector2(position.X + (lineLength * 12 + boxSprite.Width / 2) * flippedHorizontal, position.Y + (boxSprite.Height / 2 - 2) * flippedVertical), new Rectangle(20 * player.AbilityIndex, 0, 20,20), Color.White * 0.8f, 0, abilitySprite.Origin, 1, SpriteEffects.None, 1.0f);
            }

            // Draw Components
            spriteBatch.Draw(boxSprite.Texture, new Vector2(position.X + lineLength * 12 * flippedHorizontal - boxSprite.Width * horizontal, position.Y - 2 * flippedVertical - boxSprite.Height * vertical), null, Color.White * 0.8f, 0.0f, Vector2.Zero, 1, SpriteEffects.None, 1.0f);
        }
    }
}
