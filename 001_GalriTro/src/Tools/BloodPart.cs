/*
 * A blood droplet particle that moves by its velocity, turns to face its direction of travel and
 * stretches with its speed. Each update it shrinks by a random amount, faster while it overlaps a
 * collision tile or a non-water extra tile, and its alpha follows its size. It dies when it leaves
 * the screen or when either scale drops to 0.1. Draw renders it in the world, while DrawToTarget
 * renders it shifted by an offset and only while its distance counter is above 4.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using GalriTro.Manager;

namespace GalriTro.Tools
{
    class BloodPart : Particle
    {
        private readonly Random rand;
        private readonly int width, height;
        private Vector2 size;
        private float squeeze;
        private readonly float baseSize;
        private float distance;

        public BloodPart(string spriteName, Vector2 position, Vector2 velocity, float layer, Color color)
        : base(spriteName, position, velocity, layer, 0, 0, 0, 1, 0, 0, color, color, 1, ParticleEffect.FadeOut, false)
        {
            // The generator is seeded from the object's hash code, not from the default time-based
            // seed.
            rand = new Random(GetHashCode());
            var spr = SpriteManager.GetSprite(spriteName);
            width = spr.Width;
            height = spr.Height;
            startColor = color;
            Color = color;
            baseSize = 1;
            size = new Vector2(baseSize, baseSize);
        }
        public override void Update(GameTime gameTime)
        {
            Position += Velocity * (float)Game1.Delta;
            // Only the vertical velocity goes through Scripts.Approach, with 10 and 0.1;
            // horizontal velocity is left unchanged.
            Velocity = new Vector2(Velocity.X, Scripts.Approach(Velocity.Y, 10f, 0.1f));
            // Atan2 gives the travel angle from +X. Adding 90 degrees turns the sprite's vertical
            // axis along that direction.
            Rotation = (float)Math.Atan2(Velocity.Y, Velocity.X) + MathHelper.ToRadians(90f);

            // squeeze is the speed sum divided by 20; velocity (4, 6) gives 0.5. Drawing subtracts
            // it from the X scale and adds it to the Y scale, so faster drops look longer and
            // thinner.
            squeeze = ((Math.Abs(Velocity.X) + Math.Abs(Velocity.Y)) / 10f) / 2f;
            // Subtracting 4 before adding this update's speed keeps the counter small. It stays
            // above 4 only while the droplet moves fast enough: at speed 2 it runs 2, 4, 6, 4, 6.
            if (distance > 4)
                distance -= 4;
            distance += Velocity.Length();

            if (PlaceMeetingTiles(0, 0))
            {
                // On tiles the random shrink is up to 0.1 per Delta unit, four times the 0.025
                // used in the air.
                var shrink = Math.Max((float)(rand.NextDouble() * 0.1f), 0f);
                size -= new Vector2(shrink, shrink) * (float)Game1.Delta;
                // Alpha is half the mean scale relative to baseSize, clamped to 0 to 1, so a
                // full-size drop starts at 0.5.
                Alpha = Math.Min(Math.Max((((size.X + size.Y) / 2f) / baseSize) * 0.5f, 0f), 1f);
            }
            else
            {
                var shrink = Math.Max((float)(rand.NextDouble() * 0.025f), 0f);
                size -= new Vector2(shrink, shrink) * (float)Game1.Delta;
                Alpha = Math.Min(Math.Max((((size.X + size.Y) / 2f) / baseSize) * 0.5f, 0f), 1f);
            }


            // Anything outside the screen or shrunk to 0.1 scale on either axis is ended.
            if (Position.X < 0 || Position.X > Game1.ScreenSize.X || Position.Y < 0 || Position.Y > Game1.ScreenSize.Y || size.X <= 0.1f || size.Y <= 0.1f)
                IsAlive = false;
        }
        /// <summary>
        /// Builds a sprite-sized box centred on Position and tests it against tiles within 64
        /// units. Tiles further away are skipped before any rectangle is built. Offsets move the
        /// tile rectangles by minus their value. Water extra tiles are ignored, and the first hit
        /// returns true.
        /// </summary>
        public bool PlaceMeetingTiles(int xOffset, int yOffset)
        {
            foreach (var c in Map.CollisionTiles)
                if (Vector2.Distance(c.Position, Position) < 64)
                {
                    var r = new Rectangle((int)Position.X - width / 2, (int)Position.Y - height / 2, width, height);
                    if (r.Intersects(new Rectangle((int)c.Position.X - xOffset, (int)c.Position.Y - yOffset, c.Width, c.Height)))
                        return true;
                }

            foreach (var c in Map.ExtraTiles)
            {
                if (!c.water)
                    if (Vector2.Distance(c.Position, Position) < 64)
                    {
                        var r = new Rectangle((int)Position.X - width / 2, (int)Position.Y - height / 2, width, height);
                        if (r.Intersects(new Rectangle((int)c.Position.X - xOffset, (int)c.Position.Y - yOffset, c.Width, c.Height)))
                            return true;
                    }
            }

            return false;
        }
        public void Draw(SpriteBatch spriteBatch, float layer)
        {
            var spr = SpriteManager.GetSprite(SpriteName);
            spriteBatch.Draw(spr.Texture, Position, null,
                Color * Alpha, Rotation, spr.Origin, new Vector2(size.X - squeeze, size.Y + squeeze), SpriteEffects.None, layer);
        }
        /// <summary>
        /// Subtracting offset moves world positions into the target's space, and everything is
        /// drawn at depth 0.
        /// </summary>
        public void DrawToTarget(SpriteBatch spriteBatch, Vector2 offset)
        {
            if (distance > 4)
            {
                var spr = SpriteManager.GetSprite(SpriteName);
                spriteBatch.Draw(spr.Texture, Position - offset, null,
                    Color * Alpha, Rotation, spr.Origin, new Vector2(size.X - squeeze, size.Y + squeeze), SpriteEffects.None, 0f);
            }
        }
    }
}
