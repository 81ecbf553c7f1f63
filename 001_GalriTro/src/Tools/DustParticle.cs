/*
 * An animated dust particle that moves by its velocity and scales that velocity by its
 * acceleration each update. It fades out over its lifetime and loops through every frame of its
 * sprite sheet. Both timers count down by elapsed milliseconds times min(2×TimeScale, 1).
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using GalriTro.Manager;

namespace GalriTro.Tools
{
    class DustParticle : Particle
    {
        private Rectangle sourceRectangle;
        private SpriteEffects spriteEffect;
        private int totalFrames;
        public DustParticle(string spriteName, Vector2 position, Vector2 velocity, float layer, int deathTimer, float acceleration, Color color, SpriteEffects spriteEffect)
        : base(spriteName, position, velocity, layer, 0, 0, 0, 1, deathTimer, acceleration, color, color, 1, ParticleEffect.FadeOut, true)
        {
            this.spriteEffect = spriteEffect;
            Color = color;
            var spr = SpriteManager.GetSprite(spriteName);
            sourceRectangle = new Rectangle(0, 0, spr.Width, spr.Height);
            totalFrames = spr.Rows * spr.Columns;
        }
        public override void Update(GameTime gameTime)
        {
            // With TimeScale 0.25 the timers run at half speed; at 0.5 or more they run at full
            // speed.
            timer -= (int)(gameTime.ElapsedGameTime.Milliseconds * Math.Min(2 * Game1.TimeScale, 1));
            animationTimer -= (int)(gameTime.ElapsedGameTime.Milliseconds * Math.Min(2 * Game1.TimeScale, 1));
            Position += Velocity * (float)Game1.Delta;
            // An acceleration of 0.9 with Delta 1 removes 10% of the velocity per update, while 1
            // leaves it unchanged.
            Velocity += (Acceleration - 1) * Velocity * (float)Game1.Delta;
            // Alpha is 1 minus (1 minus timer/DeathTimer) squared: 1 at spawn, 0.75 halfway, and
            // falling fastest near the end.
            Alpha = 1 - (float)Math.Pow(1 - (float)timer / DeathTimer, 2);

            if (timer <= 0)
                IsAlive = false;

            if (animationTimer <= 0)
            {
                CurrentFrame++;
                // Adding the frame time instead of resetting keeps leftover milliseconds, so the
                // frame rate holds when updates are uneven.
                animationTimer += millisecondsPerFrame;
                if (CurrentFrame == totalFrames)
                    CurrentFrame = 0;
            }

            sourceRectangle = AnimationRectangle();
        }
        public override void Draw(SpriteBatch spriteBatch)
        {
            var sp = SpriteManager.GetSprite(SpriteName);
            spriteBatch.Draw(sp.Texture, Position, sourceRectangle, Color * Alpha, 0, sp.Origin, 1, spriteEffect, Layer);
        }
    }
}
