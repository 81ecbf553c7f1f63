/*
 * A snowflake particle drawn from the Pixel sprite that drifts along a wandering heading and dies
 * only when it leaves the screen.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using System;
using GalriTro.Manager;

namespace GalriTro.Tools
{
    internal class SnowParticle : Particle
    {
        private float dir;
        public SnowParticle(Vector2 position, Vector2 velocity, float layer, float acceleration, Color color, int size) : base("Pixel", position, velocity, layer, 0, 0, 0, 1, 0, acceleration, color, color, size, ParticleEffect.NoFade, false)
        {
            // Sets the drawn colour here because the overridden Update never computes it.
            Color = color;
            // The heading starts at 160 degrees, left and slightly down on screen.
            dir = 160;
        }

        public override void Update(GameTime gameTime)
        {
            Position += Velocity * (float)Game1.Delta;
            Velocity += (Acceleration - 1) * Velocity * (float)Game1.Delta;
            // A random walk of up to 1 degree per Delta, clamped to 120–170, re-aims the velocity
            // each update; TimeScale is not applied.
            dir += (float)(Math.Sign(ParticleSystem.rand.NextDouble() - 0.5) * ParticleSystem.rand.NextDouble() * Game1.Delta);
            dir = Math.Max(Math.Min(dir, 170), 120);
            float speed = Velocity.Length();
            Velocity = new Vector2(speed * (float)Math.Cos(MathHelper.ToRadians(dir)), speed * (float)Math.Sin(MathHelper.ToRadians(dir)));
            // Has no lifetime; it dies only 16 pixels past the left edge or below the bottom.
            if (Position.X < -16 || Position.Y > Game1.ScreenSize.Y + 16)
            {
                IsAlive = false;
            }
        }

        public override void Draw(SpriteBatch spriteBatch)
        {
            Sprite s = SpriteManager.GetSprite(SpriteName);
            spriteBatch.Draw(s.Texture, Position, new Rectangle(0, 0, s.Width, s.Height), Color * Alpha, 0, s.Origin, Size, SpriteEffects, Layer);
        }
    }
}
