/*
 * Shows an overlay for a single controller slot. The panel is tinted in that player's colour and
 * grows each update toward half the screen width and 32 units in each direction from the centre.
 * Text on the panel says whether the controller is disconnected or connected again. Update drives
 * the panel size and a derived alpha, and Draw reads both. Pressing pause on that slot clears the
 * slot's Disconnected flag and quits this screen, so GameScreen.HandleInput stops pushing a new
 * DisconnectScreen for it.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using System;
using System.Linq;
using GalriTro.Input;
using GalriTro.Manager;
using GalriTro.Tools;

namespace GalriTro
{
    class DisconnectScreen : IGameScreen, IDisposable
    {
        public bool IsPaused { get; private set; }

        private readonly IGameScreenManager screenManager;

        /// <summary>
        /// Half-extents of the panel, starting at zero. Draw places the panel at the screen centre
        /// minus size and scales it by size * 2, so it grows outward from the centre.
        /// </summary>
        private Vector2 size;
        private readonly int maxHeight;
        /// <summary>
        /// Ranges from 0 to 0.5. The text uses alpha * 2, so it reaches full opacity when the panel
        /// reaches its full width.
        /// </summary>
        private float alpha;

        /// <summary>
        /// Stays white unless a player entity on this slot is found. If several match, the last one
        /// iterated wins.
        /// </summary>
        private Color color;

        private readonly int playerIndex;

        /// <summary>
        /// Takes the slot index used both to read Game1.Input and to name the controller in the
        /// message.
        /// </summary>
        public DisconnectScreen(IGameScreenManager screenManager, int playerIndex)
        {
            this.screenManager = screenManager;
            this.playerIndex = playerIndex;

            maxHeight = 32;
            color = Color.White;
            foreach (Player player in EntityManager.GetEntitiesWithId((int)EntityID.Player))
            {
                if (player != null)
                {
                    if (player.PlayerIndex == playerIndex)
                        color = player.PlayerColor;
                }
            }
        }

        public void Initialize(ContentManager contentManager)
        {
        }

        public void Pause()
        {
            IsPaused = true;
        }

        public void Resume()
        {
            IsPaused = false;
        }

        public void Update(GameTime gameTime)
        {
            // Each update closes 10% of the remaining gap to maxHeight, which eases the growth.
            // Starting from 0, the height goes to 3.2, then 6.08, and keeps approaching 32; Min
            // keeps it from passing the target.
            if (size.Y < maxHeight)
                size.Y = MathHelper.Min(size.Y + (maxHeight - size.Y) * 0.1f, maxHeight);

            // The width eases the same way toward half the screen width. With a 640-wide screen
            // the target is 320, and the first step gives 32.
            if (size.X < Game1.ScreenSize.X / 2f)
                size.X = MathHelper.Min(size.X + (Game1.ScreenSize.X / 2f - size.X) * 0.1f, Game1.ScreenSize.X / 2f);

            // Alpha is half of the width's progress toward its target. A width of 160 out of 320
            // gives 0.25.
            alpha = (size.X / (Game1.ScreenSize.X / 2f)) / 2;            
        }

        public void Draw(SpriteBatch spriteBatch)
        {
            // All positions here are in unscaled units; the matrix applies Settings.Scale to
            // everything in this batch.
            spriteBatch.Begin(SpriteSortMode.BackToFront, BlendState.AlphaBlend, SamplerState.PointClamp, null, null, null, Matrix.CreateScale(Settings.Scale, Settings.Scale, 1));

            Sprite pixel = SpriteManager.GetSprite("Pixel");
            // The one-pixel sprite is stretched to 2 * size. At full width it spans the whole
            // screen and is 64 units tall.
            spriteBatch.Draw(pixel.Texture, new Vector2(Game1.ScreenSize.X / 2f - size.X, Game1.ScreenSize.Y / 2f - size.Y), null, color * alpha, 0, Vector2.Zero, size * 2, SpriteEffects.None, 0.9f);

            // The flag is read on every draw, so the message changes whenever the flag changes
            // while the screen is shown.
            if (Game1.Input[playerIndex].Disconnected)
            {
                spriteBatch.DrawString(Game1.SpriteFontBig, "CONTROLLER " + ((PlayerIndex)playerIndex).ToString().ToUpper() + " IS DISCONNECTED",
                    new Vector2(Game1.ScreenSize.X / 2, Game1.ScreenSize.Y / 2 - 8), Color.White * (alpha * 2), 0, new Vector2((int)Game1.SpriteFontBig.MeasureString("CONTROLLER " + ((PlayerIndex)playerIndex).ToString().ToUpper() + " IS DISCONNECTED").X / 2, (int)Game1.SpriteFontBig.MeasureString("CONTROLLER " + ((PlayerIndex)playerIndex).ToString().ToUpper() + " IS DISCONNECTED").Y / 2), 1, SpriteEffects.None, 1);
                spriteBatch.DrawString(Game1.SpriteFont, "Please reconnect your controller!", new Vector2(Game1.ScreenSize.X / 2, Game1.ScreenSize.Y / 2 + 8), Color.White * (alpha * 2), 0, new Vector2((int)Game1.SpriteFont.MeasureString("Please reconnect your controller!").X / 2, (int)Game1.SpriteFont.MeasureString("Please reconnect your controller!").Y / 2), 1, SpriteEffects.None, 1);
            }
            else
            {
                spriteBatch.DrawString(Game1.SpriteFontBig, "CONTROLLER " + ((PlayerIndex)playerIndex).ToString().ToUpper() + " IS CONNECTED",
                    new Vector2(Game1.ScreenSize.X / 2, Game1.ScreenSize.Y / 2 - 8), Color.White * (alpha * 2), 0, new Vector2((int)Game1.SpriteFontBig.MeasureString("CONTROLLER " + ((PlayerIndex)playerIndex).ToString().ToUpper() + " IS CONNECTED").X / 2, (int)Game1.SpriteFontBig.MeasureString("CONTROLLER " + ((PlayerIndex)playerIndex).ToString().ToUpper() + " IS CONNECTED").Y / 2), 1, SpriteEffects.None, 1);
                spriteBatch.DrawString(Game1.SpriteFont, "Press the start button to resume", new Vector2(Game1.ScreenSize.X / 2, Game1.ScreenSize.Y / 2 + 8), Color.White * (alpha * 2), 0, new Vector2((int)Game1.SpriteFont.MeasureString("Press the start button to resume").X / 2, (int)Game1.SpriteFont.MeasureString("Press the start button to resume").Y / 2), 1, SpriteEffects.None, 1);
            }

            spriteBatch.End();
        }

        public void HandleInput(GameTime gameTime)
        {
            // Only this slot's pause button in the Pressed state counts. The flag is cleared
            // before quitting so the game screen underneath does not reopen this overlay on its
            // next input pass.
            if (Game1.Input[playerIndex].ButtonStates["action_pause"] == InputState.Pressed)
            {
                SoundEffectManager.PlaySound("Ready");
                Game1.Input[playerIndex].Disconnected = false;
                screenManager.QuitCurrentScreen();
            }
        }

        public void Dispose()
        {
        }
    }
}
