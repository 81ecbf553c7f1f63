/*
 * A one-shot smoke puff that plays through its sprite frames once, then deactivates itself.
 */
using System;
using Microsoft.Xna.Framework;
using GalriTro.Manager;
using Microsoft.Xna.Framework.Graphics;

namespace GalriTro.Tools
{
    class Bulletsmoke : Entity
    {
        private int index;

        private int timeSinceLastFrame;
        Color color;
        public Bulletsmoke(string spriteName, Vector2 position, float layer, Color color, float rotation)
            : base(spriteName, position, layer, Rectangle.Empty)
        {
            // The seed mixes the instance hash with the clock, so puffs made in the same tick can
            // differ. Index 0 to 2 picks a 7-pixel-high variant, and each frame lasts 50 to 99 ms.
            Random r = new Random(GetHashCode() + DateTime.Now.Ticks.GetHashCode());
            index = r.Next(0, 3);
            MillisecondsPerFrame = r.Next(50, 100);
            ID = 5;
            this.color = color;
            Rotation = rotation;
        }

        public override void Update(GameTime gameTime)
        {
            // Elapsed time is scaled by min(TimeScale * 2, 1). Full speed holds from TimeScale 0.5
            // up, and at 0.25 frames advance at half speed.
            timeSinceLastFrame += (int)(gameTime.ElapsedGameTime.Milliseconds * Math.Min(Game1.TimeScale * 2.0f, 1.0f));
            if (timeSinceLastFrame > MillisecondsPerFrame && MillisecondsPerFrame != 0)
            {
                timeSinceLastFrame -= MillisecondsPerFrame;
                ++CurrentFrame;
                timeSinceLastFrame = 0;
                if (CurrentFrame == TotalFrames)
                {
                    IsActive = false;
                }
            }

            SourceRectangle = AnimationRectangle();
        }

        /// <summary>
        /// Frames are laid out in a grid of Sprite.Columns. Draw shifts the source down by index *
        /// 7 to use the chosen variant.
        /// </summary>
        public override Rectangle AnimationRectangle()
        {
            int width = Sprite.Width;
            int height = 7;
            int row = (int)((float)CurrentFrame / Sprite.Columns);
            int column = CurrentFrame % Sprite.Columns;

            return new Rectangle(width * column, height * row, width, height);
        }

        public override void Draw(SpriteBatch spriteBatch)
        {
            spriteBatch.Draw(Sprite.Texture, Position, new Rectangle(SourceRectangle.X, SourceRectangle.Y + index * 7, SourceRectangle.Width, SourceRectangle.Height), color * Alpha, Rotation, Sprite.Origin, 1.0f, SpriteEffect, Layer);
        }
    }
}
