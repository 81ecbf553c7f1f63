/*
 * Entity is a sprite-sheet game object that animates itself, draws itself and tests for
 * collisions. Entities are chained through NextEntity into the list that EntityManager owns. Each
 * Update adds the frame's elapsed time, scaled by Game1.TimeScale, to a running total, steps the
 * frame when enough time has built up, and rebuilds SourceRectangle. Draw then uses that
 * rectangle. The PlaceMeeting helpers test CollisionRectangle against other entities or map tiles
 * whose rectangles are shifted by a probe offset.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using System;

namespace GalriTro.Manager
{
    class Entity
    {
        public int ID;
        public int UniqueId;
        public int CreatorId;
        internal float Rotation;
        internal float Layer;
        internal float Alpha;

        public Vector2 Position;

        internal SpriteEffects SpriteEffect;
        internal Sprite Sprite;
        /// <summary>
        /// Link to the following entity in EntityManager's list; overwriting it cuts off every
        /// entity after this one.
        /// </summary>
        internal Entity NextEntity;

        internal bool IsActive;
        public bool Solid;

        public bool Phaseable;

        internal Rectangle SourceRectangle;

        public Rectangle CollisionRectangle;

        internal int currentFrame;
        internal int TotalFrames;
        internal int MillisecondsPerFrame;
        /// <summary>
        /// Leftover milliseconds not yet used up by a frame step; it carries over between Update
        /// calls.
        /// </summary>
        int timeSinceLastFrame = 0;

        internal virtual int CurrentFrame { get => currentFrame; set => currentFrame = value; }

        public Entity(string spriteName, Vector2 position, float layer, Rectangle collisionRectangle)
        {
            ID = 0;
            CreatorId = -1;
            NextEntity = null;
            IsActive = true;

            // TotalFrames counts every cell of the sheet, so frames run row by row through the
            // whole grid. SourceRectangle is first built by Update or ChangeSprite, not here.
            Sprite = SpriteManager.GetSprite(spriteName);

            Position = position;
            Layer = layer;

            CollisionRectangle = collisionRectangle;

            currentFrame = 0;
            TotalFrames = Sprite.Columns * Sprite.Rows;

            Alpha = 1;
        }

        internal void ChangeSprite(string spriteName)
        {
            Sprite = SpriteManager.GetSprite(spriteName);
            TotalFrames = Sprite.Columns * Sprite.Rows;
            // currentFrame is kept as is, and the rectangle is rebuilt at once so the new sheet
            // shows without waiting for Update.
            SourceRectangle = AnimationRectangle();
        }

        public virtual void Dispose()
        {

        }

        public virtual void Update(GameTime gameTime)
        {
            // The scale is capped at 1, so animation only ever slows down. With TimeScale 0.25 the
            // factor is 0.5 and a 16 ms frame adds 8 ms. With any TimeScale of 0.5 or more the
            // factor is 1, and the cast to int drops fractions.
            timeSinceLastFrame += (int)(gameTime.ElapsedGameTime.Milliseconds * Math.Min(2 * Game1.TimeScale, 1));
            // A MillisecondsPerFrame of 0 turns animation off. At most one frame is stepped per
            // Update even when the total covers several frames.
            if (timeSinceLastFrame > MillisecondsPerFrame && MillisecondsPerFrame != 0)
            {
                // The excess is kept rather than cleared. With 100 ms per frame and a total of
                // 116, the frame steps and 16 ms carry into the next Update.
                timeSinceLastFrame = timeSinceLastFrame - MillisecondsPerFrame;
                currentFrame = currentFrame + 1;
                if (currentFrame == TotalFrames)
                {
                    currentFrame = 0;
                }
            }
            SourceRectangle = AnimationRectangle();
        }

        public virtual void Draw(SpriteBatch spriteBatch)
        {
            spriteBatch.Draw(Sprite.Texture, Position, SourceRectangle, Color.White * Alpha, Rotation, Sprite.Origin, 1f, SpriteEffect, Layer);
        }

        /// <summary>
        /// The frame index maps row by row into the grid. With 4 columns, frame 6 gives row 1 and
        /// column 2, so the rectangle starts at (2×Width, 1×Height). The column reads the virtual
        /// CurrentFrame property, while the row reads the field.
        /// </summary>
        public virtual Rectangle AnimationRectangle()
        {
            int spriteWidth = Sprite.Width;
            int spriteHeight = Sprite.Height;
            int row = (int)(currentFrame / (float)Sprite.Columns);
            int column = (CurrentFrame) % Sprite.Columns;
            return new Rectangle(spriteWidth * column, spriteHeight * row, spriteWidth, spriteHeight);
        }

        /// <summary>
        /// Moving the other rectangle by minus the offset is the same as probing this entity's
        /// rectangle moved by plus the offset. Null entries and this entity itself are skipped, so
        /// the padded arrays that EntityManager returns can be passed straight in. Rectangles that
        /// only touch at an edge do not count as meeting.
        /// </summary>
        public virtual bool PlaceMeetingRectangle(int xOffset, int yOffset, params Entity[] physicalObjects)
        {
            foreach (var obj in physicalObjects)
            {
                if (obj != null && obj != this)
                {
                    if (CollisionRectangle.Intersects(new Rectangle(obj.CollisionRectangle.X - xOffset, obj.CollisionRectangle.Y - yOffset, obj.CollisionRectangle.Width, obj.CollisionRectangle.Height)))
                        return true;
                }
            }

            return false;
        }

        public virtual bool PlaceMeetingTiles(int xOffset, int yOffset)
        {
            foreach (var collision in Map.CollisionTiles)
            {
                // A one-way tile blocks only when the entity is clear of it now but would overlap
                // it after the offset. An entity already inside one can pass through.
                if(collision.oneway)
                {
                    if(!CollisionRectangle.Intersects(new Rectangle(collision.collisionRectangle.X, collision.collisionRectangle.Y, collision.collisionRectangle.Width, collision.collisionRectangle.Height))
                        && CollisionRectangle.Intersects(new Rectangle(collision.collisionRectangle.X - xOffset, collision.collisionRectangle.Y - yOffset,
                        collision.collisionRectangle.Width, collision.collisionRectangle.Height)))
                        return true;
                }
                else
                {
                    if (CollisionRectangle.Intersects(new Rectangle(collision.collisionRectangle.X - xOffset, collision.collisionRectangle.Y - yOffset,
                        collision.collisionRectangle.Width, collision.collisionRectangle.Height)))
                        return true;
                }
            }
            // Extra tiles block only while their solid flag is set.
            foreach (var tile in Map.ExtraTiles)
            {
                if(tile.solid)
                {
                    if (CollisionRectangle.Intersects(new Rectangle(tile.collisionRectangle.X - xOffset, tile.collisionRectangle.Y - yOffset, 
                        tile.collisionRectangle.Width, tile.collisionRectangle.Height)))
                        return true;
                }
            }
            return false;
        }
    }
}
