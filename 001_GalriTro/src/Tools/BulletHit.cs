/*
 * A one-shot hit animation plays at a given rotation, with the Hit sound on creation. Its own
 * timer advances one frame per 50 ms of time-scaled game time, and it deactivates once the frame
 * count reaches TotalFrames.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using GalriTro.Manager;

namespace GalriTro.Tools
{
    class BulletHit : Entity
    {
        private int timeSinceLastFrame;

        public BulletHit(Vector2 position, float layer, float rotation) : base("BulletHit", position, layer, Rectangle.Empty)
        {
            Rotation = rotation;
            MillisecondsPerFrame = 50;
            ID = 7;
            SoundEffectManager.PlaySound("Hit");
        }

        public override void Update(GameTime gameTime)
        {
            // Scaling by TimeScale slows the animation when time is slowed; 16 ms at a scale of
            // 0.5 adds 8, and fractions are dropped by the int cast.
            timeSinceLastFrame += (int)(gameTime.ElapsedGameTime.Milliseconds * Game1.TimeScale);
            if (timeSinceLastFrame > MillisecondsPerFrame && MillisecondsPerFrame != 0)
            {
                timeSinceLastFrame -= MillisecondsPerFrame;
                CurrentFrame++;
                timeSinceLastFrame = 0;

                if (CurrentFrame == TotalFrames)
                {
                    IsActive = false;
                }
            }
            
            SourceRectangle = AnimationRectangle();
        }
    }
}
