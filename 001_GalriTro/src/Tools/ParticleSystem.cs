/*
 * Static pool holding every live particle and blood particle. Emitter methods add Particle,
 * SnowParticle, Implosion, DustParticle and BloodPart objects to two lists, Update advances and
 * prunes them each frame, and the Draw methods render them. Continuous emitters turn a fractional
 * per-update rate into whole particles through one carried remainder per emitter kind. Burst,
 * SplatterBlood and Dust add a batch per call instead. Blood can be drawn with a stencil test and
 * alpha-test effect, gated by Settings.Splatter, and Dispose resets the lists, random source and
 * carries.
 */
using GalriTro.Manager;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using System;
using System.Collections.Generic;

namespace GalriTro.Tools
{
    internal class ParticleSystem
    {
        /// <summary>
        /// Regular particles, removed in Update once IsAlive is false.
        /// </summary>
        public static List<Particle> particles = new List<Particle>();
        private static List<BloodPart> bloodParticles = new List<BloodPart>();

        /// <summary>
        /// Fractional carry per continuous emitter: slot 0 for Emitter, 1 for SnowEmitter, 2 for
        /// ImplosionEmitter. Every call to the same emitter shares its slot, so two Emitter calls
        /// in one frame add to one running total.
        /// </summary>
        private static float[] cPart = new float[3];
        private static int[] partNew = new int[3];
        /// <summary>
        /// Shared random source, also used by Particle and SnowParticle.
        /// </summary>
        public static Random rand = new Random(DateTime.Now.Ticks.GetHashCode());
        /// <summary>
        /// The stencil test passes only where the stored value is not 1 and leaves the buffer
        /// unchanged; depth testing is off.
        /// </summary>
        private static DepthStencilState stencilState = new DepthStencilState { StencilEnable = true, StencilFunction = CompareFunction.NotEqual, StencilPass = StencilOperation.Keep, ReferenceStencil = 1, DepthBufferEnable = false };

        /// <summary>
        /// Orthographic projection in screen pixels with the origin at top-left and y pointing
        /// down, matching SpriteBatch coordinates.
        /// </summary>
        private static AlphaTestEffect alphaTest = new AlphaTestEffect(Game1.Graphics.GraphicsDevice)
        {
            Projection = Matrix.CreateOrthographicOffCenter(0, Game1.ScreenSize.X, Game1.ScreenSize.Y, 0, 0, 1)
        };

        /// <summary>
        /// Does not reset round, the TopDown counter.
        /// </summary>
        public static void Dispose()
        {
            particles = new List<Particle>();
            bloodParticles = new List<BloodPart>();
            rand = new Random(DateTime.Now.Ticks.GetHashCode());
            cPart = new float[3];
            partNew = new int[3];
        }

        public static void Update(GameTime gameTime)
        {
            // Iterates backwards so RemoveAt does not shift entries not yet visited. The Count
            // check covers the list shrinking during an Update call, and null entries are skipped
            // but kept.
            for (int i = particles.Count - 1; i >= 0; i--)
            {
                if (i < particles.Count && particles[i] != null)
                {
                    particles[i].Update(gameTime);
                    if (i < particles.Count && !particles[i].IsAlive)
                    {
                        particles.RemoveAt(i);
                    }
                }
            }

            for (int i = bloodParticles.Count - 1; i >= 0; i--)
            {
                if (i < bloodParticles.Count && bloodParticles[i] != null)
                {
                    bloodParticles[i].Update(gameTime);
                    if (i < bloodParticles.Count && !bloodParticles[i].IsAlive)
                    {
                        bloodParticles.RemoveAt(i);
                    }
                }
            }
        }

        public static void DrawToTarget(SpriteBatch spriteBatch, Vector2 offset, AlphaTestEffect alphaTestEffect = null, BlendState blendState = null, float preAlpha = 1)
        {
            // Nothing is drawn when splatter is off.
            if (Settings.Splatter)
            {
                if (alphaTestEffect == null) // Normal SpriteBatch
                {
                    // A null blendState falls back to SpriteBatch's default.
                    spriteBatch.Begin(SpriteSortMode.Immediate, blendState, SamplerState.PointClamp, null, null);
                    for (int i = 0; i < bloodParticles.Count; i++)
                    {
                        if (i < bloodParticles.Count)
                        {
                            bloodParticles[i].DrawToTarget(spriteBatch, offset);
                        }
                    }
                    spriteBatch.End();
                }
                else
                {
                    // Immediate mode sends each sprite as it is drawn, so the effect colour and
                    // alpha set just before each draw apply to that particle alone; preAlpha
                    // scales every blood alpha.
                    spriteBatch.Begin(SpriteSortMode.Immediate, blendState, SamplerState.PointClamp, stencilState, null, alphaTestEffect);
                    for (int i = 0; i < bloodParticles.Count; i++)
                    {
                        if (i < bloodParticles.Count)
                        {
                            alphaTestEffect.DiffuseColor = bloodParticles[i].Color.ToVector3();
                            alphaTestEffect.Alpha = bloodParticles[i].Alpha * preAlpha;
                            bloodParticles[i].DrawToTarget(spriteBatch, offset);
                        }
                    }
                    spriteBatch.End();
                }
            }
        }

        public static void Draw(SpriteBatch spriteBatch, bool drawBlood = false)
        {
            // With drawBlood true, only blood is drawn, through the stencil and the shared
            // alphaTest, with no offset.
            if (drawBlood)
            {
                if (Settings.Splatter)
                {
                    spriteBatch.Begin(SpriteSortMode.Immediate, null, SamplerState.PointClamp, stencilState, null, alphaTest);
                    foreach (BloodPart p in bloodParticles)
                    {
                        alphaTest.DiffuseColor = p.Color.ToVector3();
                        alphaTest.Alpha = p.Alpha;
                        p.DrawToTarget(spriteBatch, Vector2.Zero);
                    }
                    spriteBatch.End();
                }
            }
            else
            {
                // This branch calls Draw without Begin or End, so the caller must have begun the
                // SpriteBatch.
                for (int i = 0; i < particles.Count; i++)
                {
                    if (i < particles.Count)
                    {
                        particles[i].Draw(spriteBatch);
                    }
                }
                for (int i = 0; i < bloodParticles.Count; i++)
                {
                    if (i < bloodParticles.Count)
                    {
                        bloodParticles[i].Draw(spriteBatch, 0.9f);
                    }
                }
            }
        }

        public static void SplatterBlood(Vector2 position, int particleAmount, int randomPartAmoun, float speed, float randomSpeed, Color color)
        {
            // Random.Next excludes its upper bound, so 10 with a spread of 3 gives 7 to 12
            // particles.
            int n = particleAmount + rand.Next(-randomPartAmoun, randomPartAmoun);
            for (int i = 0; i < n; i++)
            {
                // Speed is at least 0.01, and the angle is in whole degrees.
                float s = Math.Max(0.01f, speed + (float)rand.NextDouble() * randomSpeed);
                float angle = MathHelper.ToRadians(rand.Next(0, 360));
                Vector2 velocity = new Vector2(s * (float)Math.Cos(angle), s * (float)Math.Sin(angle));
                bloodParticles.Add(new BloodPart("ColorCircle", position, velocity, 0, color));
            }
        }

        /// <summary>
        /// Random spreads spawns over the region; TopDown walks down its left edge one pixel per
        /// particle using round.
        /// </summary>
        public enum Positioning
        {
            Random,
            TopDown
        }

        /// <summary>
        /// Row offset for TopDown, shared by all Emitter calls and kept across Dispose.
        /// </summary>
        private static int round;

        public static void SnowEmitter(float direction, float particlesPerUpdate, float speed, float randomSpeed)
        {
            //Creates a simple particle emitter
            randomSpeed *= 10;
            // randomSpeed was scaled by 10 so the integer random below works in tenths: 0.5 gives
            // −0.5 to 0.5 in 0.1 steps. The rounded count is emitted and the remainder carried,
            // even when negative. At 0.3 per update with Delta 1, the carry goes 0.3, then 0.6,
            // which emits 1 and leaves −0.4, averaging the requested rate.
            cPart[1] += (float)(particlesPerUpdate * Game1.Delta);
            partNew[1] = (int)Math.Round(cPart[1]);
            cPart[1] -= partNew[1];
            for (int i = 0; i < partNew[1]; i++)
            {
                // Spawns just past the right edge, up to 64 pixels out, and from 256 pixels above
                // the top down to the bottom.
                Vector2 pos = new Vector2(rand.Next(Game1.ScreenSize.X, Game1.ScreenSize.X + 64), rand.Next(-256, Game1.ScreenSize.Y));
                float s = Math.Max(0.1f, speed + (rand.Next((int)-randomSpeed, (int)randomSpeed + 1) * 0.1f));
                // Size is 1 or 2; size 1 gets layer 0.05 and the bluer tint, and size 2 gets layer
                // 0.9.
                int size = rand.Next(1, 3);
                float layer;
                if (size == 1)
                {
                    layer = 0.05f;
                }
                else
                {
                    layer = 0.9f;
                }

                Vector2 velocity = new Vector2(s * (float)Math.Cos(MathHelper.ToRadians(direction)), s * (float)Math.Sin(MathHelper.ToRadians(direction)));
                particles.Add(new SnowParticle(pos, velocity, layer, 1f, layer == 0.9f ? new Color(245, 255, 255) : new Color(235, 245, 255), size));
            }
        }

        public static void Emitter(Rectangle region, 
            Color startColor,
            Color endColor,
            float particlesPerUpdate, 
            int deathTimer, 
            float direction = 0, 
            int directionWiggle = 0,
            int randomDirection = 0, 
            float speed = 0, 
            float randomSpeed = 0, 
            float acceleration = 1, 
            int randomTime = 0,
            float size = 1, 
            int randomSize = 0,
            float layer = 0.05f, 
            string spriteName = "Particle", 
            Particle.ParticleEffect effect = Particle.ParticleEffect.FadeInOut,
            Positioning positionPreset = Positioning.Random,
            bool animate = false,
            float alpha = 1)
        {
            //Creates a simple particle emitter
            randomSpeed *= 10;
            // Same carry as SnowEmitter, in slot 0; randomSpeed was scaled by 10 above so the
            // speed spread works in tenths.
            cPart[0] += (float)(particlesPerUpdate * Game1.Delta);
            partNew[0] = (int)Math.Round(cPart[0]);
            cPart[0] -= partNew[0];
            for (int i = 0; i < partNew[0]; i++)
            {
                // Adds 0 to randomTime − 1 milliseconds.
                int time = deathTimer + rand.Next(randomTime);
                Vector2 spawnPos = Vector2.Zero;
                if (positionPreset == Positioning.Random)
                {
                    spawnPos = new Vector2(rand.Next(region.X, region.X + region.Width), rand.Next(region.Y, region.Y + region.Height));
                }
                else if (positionPreset == Positioning.TopDown)
                {
                    spawnPos = new Vector2(region.X, round + region.Y);
                    round++;
                    // TopDown lifetime peaks mid-region and shrinks toward the ends: with Height
                    // 100, round 50 keeps the full time, round 1 keeps 2 percent and round 100
                    // keeps none.
                    time = (int)(time * (1 - Math.Abs(round - (region.Height / 2)) / (float)Math.Max(region.Height / 2, 1)));
                    if (round > region.Height)
                    {
                        round = 0;
                    }
                }

                // Direction spread is −randomDirection to randomDirection − 1 degrees.
                float d = direction + rand.Next(-randomDirection, randomDirection);
                float s = speed + rand.Next((int)-randomSpeed, (int)randomSpeed) * 0.1f;
                // Adds a whole number from 0 to randomSize.
                float size_ = size + rand.Next(randomSize + 1);

                Vector2 velocity = new Vector2(s * (float)Math.Cos(MathHelper.ToRadians(d)), s * (float)Math.Sin(MathHelper.ToRadians(d)));
                // The heading is passed in whole degrees so Particle.Update keeps steering along
                // it.
                particles.Add(new Particle(spriteName, spawnPos, velocity, layer, 0, (int)d, directionWiggle, alpha, time, acceleration, startColor, endColor, size_, effect, animate));
            }
        }

        public static void ImplosionEmitter(Entity target, float particlesPerUpdate, Color startColor, Color endColor, int radius, float acceleration, float layer, int randomSize = 0, int size = 1)
        {
            //Creates a simple particle emitter
            cPart[2] += (float)(particlesPerUpdate * Game1.Delta);
            partNew[2] = (int)Math.Round(cPart[2]);
            cPart[2] -= partNew[2];
            for (int i = 0; i < partNew[2]; i++)
            {
                float direction = MathHelper.ToRadians(rand.Next(0, 360));
                // Spawns on a circle of the given radius around the point 8 pixels right of and
                // below the target's position, moving inward at speed 2.
                Vector2 particlePos = new Vector2(target.Position.X + 8 + (float)(Math.Cos(direction) * radius), target.Position.Y + 8 + (float)(Math.Sin(direction) * radius));
                int size_ = size + rand.Next(randomSize + 1);
                Vector2 velocity = new Vector2((float)Math.Cos(direction + Math.PI) * 2, (float)Math.Sin(direction + Math.PI) * 2);
                particles.Add(new Implosion(particlePos, velocity, target, startColor, endColor, size_, acceleration, layer));
            }
        }

        public static void Burst(string spriteName, Vector2 position, int particleAmount, int deathTimer, Color color, Color randomColor, float layer, int direction = 0, int randomDirection = 0, int directionWiggle = 0, int randomPartAmoun = 0, float speed = 1, float randomSpeed = 0, int randomTime = 0, float acceleration = 1f, int randomSize = 0, bool animate = true)
        {
            randomSpeed *= 10;
            // Batch size is drawn as in SplatterBlood.
            int n = particleAmount + rand.Next(-randomPartAmoun, randomPartAmoun);
            for (int i = 0; i < n; i++)
            {
                int d = direction + rand.Next(-randomDirection, randomDirection);
                // Speed is clamped at 0.
                float s = Math.Max(0, speed + (rand.Next((int)-randomSpeed, (int)randomSpeed) * 0.1f));
                int time = deathTimer + rand.Next(randomTime);
                
                double randomColorFactor = rand.NextDouble();
                // Each particle gets a random blend between color and randomColor. Start and end
                // colours match, so its colour stays fixed while FadeOut lowers alpha.
                Color partColor = new Color((int)(color.R + (randomColor.R - color.R) * randomColorFactor), (int)(color.G + (randomColor.G - color.G) * randomColorFactor), (int)(color.B + (randomColor.B - color.B) * randomColorFactor));

                Vector2 velocity = new Vector2(s * (float)Math.Cos(MathHelper.ToRadians(d)), s * (float)Math.Sin(MathHelper.ToRadians(d)));
                // Spawns one velocity step out from position; size is rand.Next(1, randomSize +
                // 1), which is 1 when randomSize is 0 or 1.
                particles.Add(new Particle(spriteName, position + velocity, velocity, layer, 0, d, directionWiggle, 1, time, acceleration, partColor, partColor, rand.Next(1, randomSize + 1), Particle.ParticleEffect.FadeOut, animate));
            }
        }

        public static void Dust(Vector2 position, int deathTimer, Color color, float speed, float layer)
        {
            // Two mirrored puffs 8 pixels either side, moving apart at speed, with the left one
            // flipped.
            for (int i = 0; i < 2; i++)
            {
                Vector2 v = new Vector2(speed * (i == 0 ? 1 : -1), 0);
                particles.Add(new DustParticle("DustEffect", position + new Vector2(8 * (i == 0 ? 1 : -1), 0), v, layer, deathTimer, 0.95f, color, i == 0 ? SpriteEffects.None : SpriteEffects.FlipHorizontally));
            }
        }
    }
}
