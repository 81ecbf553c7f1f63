/*
 * Plays a one-time splash on a water surface and spawns two ripples that run sideways. WaterSplash
 * measures how far its 16×1 box overhangs a water tile's open edge. It then discards itself or
 * shifts back by that amount and adds a WaterWave facing each way, using the large or small wave
 * sprite. Both classes play their animation once and deactivate when it wraps to frame 0. A
 * WaterWave moves one pixel per Delta unit, narrows its box each frame, and stops when blocked or
 * unsupported. It ends early if its box overlaps a tile.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using GalriTro.Manager;

namespace GalriTro.Tools
{
    class WaterSplash : Entity
    {
        private bool done;
        private Color color;
        public WaterSplash(string spriteName, Vector2 position, Color color, float alpha)
        : base(spriteName, position, 0.45f, new Rectangle((int)position.X - 8, (int)position.Y - 1, 16, 1))
        {
            ID = 31;
            MillisecondsPerFrame = 50;
            this.color = color;
            var overhang = InstanceMeetingWater(0, 1);
            // A right overhang of 12 pixels or more discards the splash without spawning waves.
            if (overhang >= 12)
                IsActive = false;
            else
            {
                // Subtracting the signed overhang pulls the splash inside the water: a right
                // overhang of 3 moves it 3 left, and a left overhang of -3 moves it 3 right.
                Position.X -= overhang;
                if (spriteName == "WaterSplash")
                {
                    // The unflipped wave starts at the splash X and moves left. The flipped one
                    // starts one wave width further left and moves right. Alpha is set after
                    // construction through the initializer.
                    EntityManager.AddEntity(new WaterWave("WaterWave", new Vector2(Position.X, position.Y), false, new Rectangle((int)Position.X, (int)position.Y - 1, 16, 1), color) { Alpha = alpha });
                    EntityManager.AddEntity(new WaterWave("WaterWave", new Vector2(Position.X - 16, position.Y), true, new Rectangle((int)Position.X - 16, (int)position.Y - 1, 16, 1), color) { Alpha = alpha });
                }
                else
                {
                    EntityManager.AddEntity(new WaterWave("WaterWaveSmall", new Vector2(Position.X, position.Y), false, new Rectangle((int)Position.X, (int)position.Y - 1, 8, 1), color) { Alpha = alpha });
                    EntityManager.AddEntity(new WaterWave("WaterWaveSmall", new Vector2(Position.X - 8, position.Y), true, new Rectangle((int)Position.X - 8, (int)position.Y - 1, 8, 1), color) { Alpha = alpha });
                }
                Phaseable = true;
            }
        }
        public override void Update(GameTime gameTime)
        {
            // done is set on the last frame, so frame 0 seen later after base.Update means the
            // animation has wrapped and the splash ends.
            if (CurrentFrame == TotalFrames - 1)
                done = true;

            base.Update(gameTime);

            if (CurrentFrame == 0 && done)
                IsActive = false;
        }
        /// <summary>
        /// Returns a signed overhang: positive past a water tile's right edge, negative past its
        /// left. It counts only where the tile's own InstanceMeetingWater check toward that side is
        /// false. A box right of 110 against a tile right of 104 gives 6; 0 means no open edge was
        /// crossed.
        /// </summary>
        public int InstanceMeetingWater(int xOffset, int yOffset)
        {
            foreach (var extraTiles in Map.ExtraTiles)
            {
                if (extraTiles.water && CollisionRectangle.Intersects(new Rectangle(extraTiles.collisionRectangle.X - xOffset, extraTiles.collisionRectangle.Y - yOffset, extraTiles.collisionRectangle.Width, extraTiles.collisionRectangle.Height)))
                {
                    if (CollisionRectangle.Right > extraTiles.collisionRectangle.Right - xOffset && !extraTiles.InstanceMeetingWater(1, 0))
                        return CollisionRectangle.Right - extraTiles.collisionRectangle.Right;
                    if (CollisionRectangle.Left < extraTiles.collisionRectangle.Left - xOffset && !extraTiles.InstanceMeetingWater(-1, 0))
                        return CollisionRectangle.Left - extraTiles.collisionRectangle.Left;
                }
            }
            return 0;
        }
        public override void Draw(SpriteBatch spriteBatch)
        {
            spriteBatch.Draw(Sprite.Texture, Position, SourceRectangle, color * Alpha, Rotation, Sprite.Origin, 1, SpriteEffect, Layer);
        }
    }
    class WaterWave : Entity
    {
        private bool done;
        private int vxNew;
        private double cX;
        private int width;
        private float velocityX;
        private bool inverse;
        private Color color;
        public WaterWave(string spriteName, Vector2 position, bool inverse, Rectangle collisionRectangle, Color color)
        : base(spriteName, position, 0.45f, collisionRectangle)
        {
            ID = 32;
            MillisecondsPerFrame = 80;
            this.inverse = inverse;
            this.color = color;
            if (inverse)
            {
                SpriteEffect = SpriteEffects.FlipHorizontally;
                velocityX = 1;
            }
            else
                velocityX = -1;
            width = collisionRectangle.Width;
            Phaseable = true;
        }
        public override void Update(GameTime gameTime)
        {
            if (CurrentFrame == TotalFrames - 1)
                done = true;

            // cX keeps the fractional part between updates. With Delta 0.6 it moves 1, 0, 1 pixels
            // over three updates, not 0 each time.
            cX += velocityX * Game1.Delta;
            vxNew = (int)Math.Round(cX);
            cX -= vxNew;
            // The box narrows 2 pixels per frame for the large wave and 1 for the small one; width
            // 16 at frame 3 gives 10.
            var fWidth = width - CurrentFrame * (Sprite.SpriteName == "WaterWave" ? 2 : 1);

            // A wave stops when a tile is in the way or no tile lies one pixel below its next
            // step. It first creeps one pixel at a time while clear and supported, then stops and
            // switches to 60 ms frames.
            if (PlaceMeetingTiles(vxNew, 0) || !PlaceMeetingTiles(vxNew, 1))
            {
                while (!PlaceMeetingTiles(Math.Sign(vxNew), 0) && PlaceMeetingTiles(Math.Sign(vxNew), 1))
                {
                    Position.X += Math.Sign(vxNew);
                    // For the flipped wave the box X moves right by width minus fWidth, so each
                    // box narrows from its trailing side and keeps its leading edge.
                    CollisionRectangle = new Rectangle((int)Position.X - (inverse ? fWidth - width : 0), CollisionRectangle.Y, CollisionRectangle.Width, CollisionRectangle.Height);
                }
                vxNew = 0;
                velocityX = 0;
                MillisecondsPerFrame = 60;
            }
            Position.X += vxNew;
            CollisionRectangle = new Rectangle((int)Position.X - (inverse ? fWidth - width : 0), CollisionRectangle.Y, fWidth, CollisionRectangle.Height);

            base.Update(gameTime);

            // The wave also ends whenever its box overlaps a tile where it now stands.
            if (CurrentFrame == 0 && done || PlaceMeetingTiles(0, 0))
            {
                IsActive = false;
            }
        }
        /// <summary>
        /// One-way tiles count only when shifting the box brings it into one it does not already
        /// overlap, so a wave inside a one-way tile is not stopped by it. Solid and water extra
        /// tiles count, which lets water act as support in the one-pixel-below checks. A water tile
        /// whose open edge the box crosses returns false right away and ends the whole search.
        /// </summary>
        public override bool PlaceMeetingTiles(int xOffset, int yOffset)
        {
            foreach (var CT in Map.CollisionTiles)
            {
                if (CT.oneway && !CollisionRectangle.Intersects(new Rectangle(CT.collisionRectangle.X, CT.collisionRectangle.Y, CT.collisionRectangle.Width, CT.collisionRectangle.Height)) && CollisionRectangle.Intersects(new Rectangle(CT.collisionRectangle.X - xOffset, CT.collisionRectangle.Y - yOffset, CT.collisionRectangle.Width, CT.collisionRectangle.Height)))
                    return true;
                if (!CT.oneway && CollisionRectangle.Intersects(new Rectangle(CT.collisionRectangle.X - xOffset, CT.collisionRectangle.Y - yOffset, CT.collisionRectangle.Width, CT.collisionRectangle.Height)))
                    return true;
            }
            foreach (var ET in Map.ExtraTiles)
            {
                if ((ET.solid || ET.water) && CollisionRectangle.Intersects(new Rectangle(ET.collisionRectangle.X - xOffset, ET.collisionRectangle.Y - yOffset, ET.collisionRectangle.Width, ET.collisionRectangle.Height)))
                {
                    if (ET.water)
                    {
                        if ((CollisionRectangle.Right > ET.collisionRectangle.Right - xOffset && !ET.InstanceMeetingWater(1, 0)) || (CollisionRectangle.Left < ET.collisionRectangle.Left - xOffset && !ET.InstanceMeetingWater(-1, 0)))
                            return false;
                    }
                    return true;
                }
            }
            return false;
        }
        public override void Draw(SpriteBatch spriteBatch)
        {
            spriteBatch.Draw(Sprite.Texture, Position, SourceRectangle, color * Alpha, Rotation, Sprite.Origin, 1, SpriteEffect, Layer);
        }
    }
}
