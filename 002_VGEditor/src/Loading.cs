/*
 * Animated loading indicator: a small white square circles a point over a dark square, above the
 * word "Loading" followed by cycling dots. Update moves the rotation and the dot timer forward,
 * and Draw renders that state.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using System;

namespace VGEditor
{
    class Loading
    {
        float rotation;
        Point position;
        int index;
        float timer;

        string loadingString;

        public Loading(Point position)
        {
            this.position = position;
            loadingString = "Loading";
        }
        public void Update(GameTime gameTime)
        {
            // Moves 6 degrees per update, so one full orbit takes 60 updates whatever the frame
            // time.
            rotation += 6;
            timer += (float)gameTime.ElapsedGameTime.TotalMilliseconds;

            // Adds a dot every 400 ms and goes back to no dots after three. Subtracting 400 keeps
            // the leftover time.
            if(timer > 400)
            {
                index++;

                loadingString += ".";

                if (index > 3)
                {
                    index = 0;

                    loadingString = "Loading";
                }

                timer -= 400;
            }
        }
        public void Draw(SpriteBatch spriteBatch)
        {
            spriteBatch.Draw(Game1.Rectangle, new Rectangle(position.X - 15, position.Y - 15, 32, 32), null, Color.Black * 0.5f, 0, Vector2.Zero, SpriteEffects.None, 0.9f);
            // Orbit radius is 12 px, and the square texture is drawn at scale 3.
            spriteBatch.Draw(Game1.Rectangle, new Vector2(position.X + ((float)Math.Cos(MathHelper.ToRadians(rotation)) * 12), position.Y + ((float)Math.Sin(MathHelper.ToRadians(rotation)) * 12)), null, Color.White, 0, Vector2.Zero, 3, SpriteEffects.None, 1);
            // The origin uses only the width of "Loading", so added dots extend to the right
            // without moving the word.
            spriteBatch.DrawString(Game1.Font, loadingString, new Vector2(position.X, position.Y + 18), Color.White, 0, new Vector2(Game1.Font.MeasureString("Loading").X / 2, 0), 1, SpriteEffects.None, 1);
        }
    }
}
