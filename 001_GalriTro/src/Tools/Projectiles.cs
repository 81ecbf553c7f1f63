/*
 * Moves projectiles across the wrapping play field and handles their hits. Each Update turns
 * velocity into whole-pixel steps and keeps the fractional remainder. It sweeps a line from the
 * bullet's leading edge against entities and tiles, then calls EntityCollision or TileCollision,
 * which step the bullet one pixel at a time until it touches. The bullet then wraps at the screen
 * edges. A stopped bullet may leave a BulletPickup through DropBullet. BounceProjectile overrides
 * both collision hooks: it hurts players, is sent back by ID 2 entities, goes through ID 61
 * portals, and bounces once off tiles before stopping.
 */
namespace GalriTro.Tools
{
    using System;
    using System.Collections.Generic;
    using Manager;
    using Microsoft.Xna.Framework;
    using Microsoft.Xna.Framework.Graphics;
    using Steamworks;
    using Time;

    /// <summary>
    /// A moving bullet entity. Its collision code is shared through virtual hooks that subclasses
    /// override to change what a hit does.
    /// </summary>
    internal class Projectile : Entity
    {
        private Vector2 velocity;
        /// <summary>
        /// Fractional pixels left over from earlier frames, so slow or non-integer velocities still
        /// add up to whole-pixel moves over time.
        /// </summary>
        private double cX;
        private double cY;
        /// <summary>
        /// Whole-pixel step for the current frame. The collision routines use up this value one
        /// pixel at a time, and Update then adds whatever is left to Position.
        /// </summary>
        private int vxNew;
        private int vyNew;

        /// <summary>
        /// When set, Draw renders the flash sprite once and then clears the flag, so each set shows
        /// for a single frame.
        /// </summary>
        internal bool flash = false;
        /// <summary>
        /// Cleared at the start of every Update and set by PlaceMeetingTiles while the rectangle
        /// overlaps a one-way tile. One-way tiles stop blocking until the bullet has left them.
        /// </summary>
        private bool insidePlatform;
        /// <summary>
        /// Total pixels travelled, summed from absolute x and y steps. It sets the interval between
        /// smoke puffs.
        /// </summary>
        private int distans;
        internal bool tileCollision = false;
        private bool hasDropped = false;
        public Action<BulletPickup> bulletDropped;
        private Vector2 velocityMax;
        /// <summary>
        /// Subtracted from Position to place the collision rectangle. Update picks it from the
        /// current rotation.
        /// </summary>
        internal Vector2 offsets;
        private Color color;
        private Random rand;
        /// <summary>
        /// Starts at 40 and is restarted after each puff with an interval that grows with distance
        /// travelled.
        /// </summary>
        internal Timer smokeTimer;

        /// <summary>
        /// Gates DropBullet, so a projectile with this cleared never leaves a pickup.
        /// </summary>
        public bool spawnBullet;

        public Projectile(
            string spriteName,
            Vector2 position,
            float layer,
            Rectangle collisionRectangle,
            Vector2 velocity,
            int creatorId,
            Color color) : base(spriteName, position, layer, collisionRectangle)
        {
            // The seed mixes the instance hash with the clock tick count, so bullets created in
            // the same tick still get different smoke jitter and smash directions.
            this.rand = new Random(this.GetHashCode() + DateTime.Now.Ticks.GetHashCode());
            this.velocityMax = new Vector2(10, 10);
            this.velocity = velocity;
            this.color = color;
            this.spawnBullet = true;
            this.Phaseable = false;
            this.CreatorId = creatorId;
            this.smokeTimer = new Timer(40);
            this.smokeTimer.Start();
            // Atan2 of a zero vector gives no real heading, so a bullet created at rest keeps its
            // default rotation.
            if (velocity.X != 0 || velocity.Y != 0)
                this.Rotation = MathHelper.ToRadians(this.Direction);

            SoundEffectManager.PlaySound("Shoot");
        }

        /// <summary>
        /// Heading in degrees, with screen y pointing down. For example, velocity (0, 5) gives 90
        /// and (-3, 0) gives 180.
        /// </summary>
        private float Direction => (float)(Math.Atan2(this.velocity.Y, this.velocity.X) / Math.PI * 180);

        public Vector2 Velocity
        {
            get => this.velocity;

            set => this.velocity = value;
        }

        public Color Color
        {
            get => this.color;

            set => this.color = value;
        }

        public int VxNew
        {
            get => this.vxNew;

            set => this.vxNew = value;
        }

        public int VyNew
        {
            get => this.vyNew;

            set => this.vyNew = value;
        }

        public bool CollisionTile
        {
            get => this.tileCollision;

            set => this.tileCollision = value;
        }

        public bool HasDropped
        {
            get => this.hasDropped;

            set => this.hasDropped = value;
        }

        /// <summary>
        /// The smoke timer is disposed together with the entity. EntityCollision also disposes it
        /// early when the bullet stops.
        /// </summary>
        public override void Dispose()
        {
            base.Dispose();
            this.smokeTimer.Dispose();
        }

        /// <summary>
        /// Returns the first non-null entity other than this one whose rectangle, shifted by the
        /// given offset, overlaps this bullet's rectangle. Otherwise it returns null.
        /// </summary>
        public Entity InstanceMeetingRectangle(int xOffset, int yOffset, Entity[] physicalObjects)
        {
            foreach (Entity entity in physicalObjects)
            {
                if (entity != null && entity != this && this.CollisionRectangle.Intersects(new Rectangle(entity.CollisionRectangle.X - xOffset, entity.CollisionRectangle.Y - yOffset, entity.CollisionRectangle.Width, entity.CollisionRectangle.Height)))
                {
                    return entity;
                }
            }

            return null;
        }

        /// <summary>
        /// The order matters: smoke, then rotation and offsets, then sub-pixel stepping, then the
        /// swept collision tests, then the move, then wrapping. The collision handlers change vxNew
        /// and vyNew before the move uses them.
        /// </summary>
        public override void Update(GameTime gameTime)
        {
            if (this.smokeTimer.Elapsed)
            {
                // Math.Sign(Math.Abs(v)) is 0 or 1, so the random term is 0 on a still axis and
                // -1, 0 or 1 on a moving one. The smoke jitters across the direction of travel.
                // For example, a horizontally moving bullet jitters only in y.
                EntityManager.AddEntity(new Bulletsmoke(
                "BulletSmoke",
                new Vector2(
                    this.Position.X - this.rand.Next(-Math.Sign(Math.Abs(this.velocity.Y)), Math.Sign(Math.Abs(this.velocity.Y)) + 1),
                    this.Position.Y - this.rand.Next(-Math.Sign(Math.Abs(this.velocity.X)), Math.Sign(Math.Abs(this.velocity.X)) + 1)),
                0.55f,
                this.color,
                this.Rotation));

                // Integer division: at 400 pixels travelled the interval is 8, and at 2000 it
                // would be 40, so it is capped at 30. Smoke gets sparser as the bullet flies.
                this.smokeTimer.Interval = Math.Min(this.distans / 50, 30);

                this.smokeTimer.Start();
            }

            if (this.velocity.X != 0 || this.velocity.Y != 0)
                this.Rotation = MathHelper.ToRadians(this.Direction);

            // Only the four exact axis angles pick new offsets. Any other angle keeps the offsets
            // from the previous frame.
            if (MathHelper.ToDegrees(this.Rotation) == 0)
                this.offsets = new Vector2(2, 1);
            else if (MathHelper.ToDegrees(this.Rotation) == -90)
                this.offsets = new Vector2(1, 1);
            else if (MathHelper.ToDegrees(this.Rotation) == 180)
                this.offsets = new Vector2(1, 2);
            else if (MathHelper.ToDegrees(this.Rotation) == 90)
                this.offsets = new Vector2(2, 2);

            this.insidePlatform = false;
            // Sub-pixel accumulation. With velocity.X 2.6 and a delta of 1, cX is 2.6, rounds to a
            // step of 3, and leaves -0.4. The next frame gives 2.2, a step of 2, and a remainder
            // of 0.2. Math.Round rounds exact halves to the even integer.
            this.cX += this.velocity.X * Game1.Delta;
            this.cY += this.velocity.Y * Game1.Delta;

            this.vxNew = (int)Math.Round(this.cX);
            this.vyNew = (int)Math.Round(this.cY);

            this.cX -= this.vxNew;
            this.cY -= this.vyNew;

            // Both sweeps start at the leading edge. Math.Sign(Math.Max(v, 0)) is 1 only for
            // positive steps, so the width or height is added only when moving right or down. For
            // example, X 100, width 3 and a step of 5 start at 103.
            Entity physicalObject = this.LineMeetingRectangle(this.CollisionRectangle.X + (Math.Sign(Math.Max(this.vxNew, 0)) * this.CollisionRectangle.Width), this.CollisionRectangle.Y + (Math.Sign(Math.Max(this.vyNew, 0)) * this.CollisionRectangle.Height), this.vxNew, this.vyNew, EntityManager.GetUnphaseableEntities(-1));
            Extras tile = this.LineMeetingTiles(this.CollisionRectangle.X + (Math.Sign(Math.Max(this.vxNew, 0)) * this.CollisionRectangle.Width), this.CollisionRectangle.Y + (Math.Sign(Math.Max(this.vyNew, 0)) * this.CollisionRectangle.Height), this.vxNew, this.vyNew);

            // An entity hit is handled before the tile hit, so an entity hit can zero the steps
            // that TileCollision would otherwise walk along.
            if (physicalObject != null)
            {
                this.EntityCollision(physicalObject);
            }

            if (tile != null)
            {
                this.TileCollision(tile);
            }
            else
                if (this.CollisionRectangle.X > 0 && this.CollisionRectangle.X < Game1.StandardScreenSize.X && this.CollisionRectangle.Y > 0 && this.CollisionRectangle.Y < Game1.StandardScreenSize.Y)
            {
                this.tileCollision = false;
            }

            // Adds whatever step the collision handlers left. After a stop it is zero; after a
            // bounce it is the remainder with its sign reversed.
            this.Position.X += this.vxNew;
            this.Position.Y += this.vyNew;

            this.distans += Math.Abs(this.vxNew) + Math.Abs(this.vyNew);

            this.CollisionRectangle = new Rectangle((int)(this.Position.X - this.offsets.X), (int)(this.Position.Y - this.offsets.Y), this.CollisionRectangle.Width, this.CollisionRectangle.Height);

            // Wrapping: once the rectangle is fully past one edge, Position moves by a full screen
            // size. The rectangle is then set from the raw Position without subtracting the
            // offsets.
            if (this.CollisionRectangle.X + this.CollisionRectangle.Width <= 0)
            {
                this.Position.X += Game1.StandardScreenSize.X;

                this.CollisionRectangle = new Rectangle((int)this.Position.X, this.CollisionRectangle.Y, this.CollisionRectangle.Width, this.CollisionRectangle.Height);
            }
            else
                if (this.CollisionRectangle.X >= Game1.StandardScreenSize.X)
            {
                this.Position.X -= Game1.StandardScreenSize.X;

                this.CollisionRectangle = new Rectangle((int)this.Position.X, this.CollisionRectangle.Y, this.CollisionRectangle.Width, this.CollisionRectangle.Height);
            }

            if (this.CollisionRectangle.Y + this.CollisionRectangle.Height <= 0)
            {
                this.Position.Y += Game1.StandardScreenSize.Y;

                this.CollisionRectangle = new Rectangle(this.CollisionRectangle.X, (int)this.Position.Y, this.CollisionRectangle.Width, this.CollisionRectangle.Height);
            }
            else
                if (this.CollisionRectangle.Y >= Game1.StandardScreenSize.Y)
            {
                this.Position.Y -= Game1.StandardScreenSize.Y;

                this.CollisionRectangle = new Rectangle(this.CollisionRectangle.X, (int)this.Position.Y, this.CollisionRectangle.Width, this.CollisionRectangle.Height);
            }

            base.Update(gameTime);
        }

        public override void Draw(SpriteBatch spriteBatch)
        {
            if (this.flash)
            {
                Sprite sprite = SpriteManager.GetSprite("Flash");

                // Lightens each channel 80% of the way toward 1. For example, a channel of 0.5
                // becomes 0.5 + 0.8 * 0.5 = 0.9. It is drawn 0.6 layers above the bullet.
                spriteBatch.Draw(
                    sprite.Texture,
                    this.Position,
                    null,
                    new Color(
                        Math.Min(this.color.ToVector3().X + (0.8f * (1 - this.color.ToVector3().X)), 1),
                        Math.Min(
                        this.color.ToVector3().Y + (0.8f * (1 - this.color.ToVector3().Y)),
                        1),
                        Math.Min(
                        this.color.ToVector3().Z + (0.8f * (1 - this.color.ToVector3().Z)),
                        1),
                        1) * this.Alpha,
                    this.Rotation,
                    sprite.Origin,
                    1,
                    this.SpriteEffect,
                    this.Layer + 0.6f);

                this.flash = false;
            }

            // Near an edge, an extra copy is drawn shifted by one screen width or height, so a
            // wrapping bullet shows on both sides. Only one horizontal and one vertical copy are
            // drawn.
            if (this.Position.X < 0)
                spriteBatch.Draw(this.Sprite.Texture, new Vector2(this.Position.X + Game1.StandardScreenSize.X, this.Position.Y), null, Color.White * this.Alpha, this.Rotation, this.Sprite.Origin, 1, this.SpriteEffect, this.Layer);

            else if (this.Position.X + this.Sprite.Width > Game1.StandardScreenSize.X)
                spriteBatch.Draw(this.Sprite.Texture, new Vector2(this.Position.X - Game1.StandardScreenSize.X, this.Position.Y), null, Color.White * this.Alpha, this.Rotation, this.Sprite.Origin, 1, this.SpriteEffect, this.Layer);

            if (this.Position.Y < 0)
                spriteBatch.Draw(this.Sprite.Texture, new Vector2(this.Position.X, this.Position.Y + Game1.StandardScreenSize.Y), null, Color.White * this.Alpha, this.Rotation, this.Sprite.Origin, 1, this.SpriteEffect, this.Layer);

            else if (this.Position.Y + this.Sprite.Height > Game1.StandardScreenSize.Y)
                spriteBatch.Draw(this.Sprite.Texture, new Vector2(this.Position.X, this.Position.Y - Game1.StandardScreenSize.Y), null, Color.White * this.Alpha, this.Rotation, this.Sprite.Origin, 1, this.SpriteEffect, this.Layer);

            base.Draw(spriteBatch);
        }

        /// <summary>
        /// Collects entities that the segment from (x, y) to (x + xOffset, y + yOffset) crosses,
        /// then returns one of them. It returns null when there is no movement or no match.
        /// </summary>
        public Entity LineMeetingRectangle(int x, int y, int xOffset, int yOffset, Entity[] physicalObjects)
        {
            List<Entity> collidableEntities = new List<Entity>();
            if (xOffset != 0 || yOffset != 0)
            {
                foreach (Entity currentBlock in physicalObjects)
                {
                    // Skips the shooter itself and anything else that shares its CreatorId.
                    // Unowned bullets (CreatorId -1) and ID 61 entities are never skipped for that
                    // reason.
                    if (currentBlock != null && currentBlock.UniqueId != this.CreatorId)
                    {
                        if (currentBlock.CreatorId != this.CreatorId || this.CreatorId == -1 || currentBlock.ID == 61)
                        {
                            // Cheap distance check first. Only entities within the step length
                            // plus 18 pixels of the start point get the exact line test.
                            if (!currentBlock.Phaseable && Vector2.Distance(currentBlock.Position, new Vector2(x, y)) <= Math.Abs(this.vxNew) + Math.Abs(this.vyNew) + 18)
                                if (Scripts.LineIntersectsRect(new Point(x, y), new Point(x + xOffset, y + yOffset), currentBlock.CollisionRectangle, 3))
                                    collidableEntities.Add(currentBlock);
                        }
                    }
                }
            }

            // Picks the entity whose centre x + y is closest to the start point's x + y. An entity
            // whose sum differs by 1000 or more is never chosen. On a tie, the earlier entity in
            // the list wins.
            float lowestOffset = 1000;
            Entity lowestEntity = null;

            if (collidableEntities.Count > 0)
            {
                foreach (Entity e in collidableEntities)
                {
                    if (Math.Abs(e.CollisionRectangle.X + (e.CollisionRectangle.Width / 2) + (e.CollisionRectangle.Y + (e.CollisionRectangle.Height / 2)) - (x + y)) < Math.Abs(lowestOffset))
                    {
                        lowestEntity = e;
                        lowestOffset = (e.CollisionRectangle.X + (e.CollisionRectangle.Width / 2) + (e.CollisionRectangle.Y + (e.CollisionRectangle.Height / 2))) - (x + y);
                    }
                }
            }

            return lowestEntity;
        }

        /// <summary>
        /// True when this rectangle, moved by the offset, would overlap the entity. The shooter and
        /// phaseable entities never count.
        /// </summary>
        public bool PlaceMeetingEntity(int xOffset, int yOffset, Entity physicalObject)
        {
            if (physicalObject != null && physicalObject.UniqueId != this.CreatorId && !physicalObject.Phaseable && this.CollisionRectangle.Intersects(new Rectangle(physicalObject.CollisionRectangle.X - xOffset, physicalObject.CollisionRectangle.Y - yOffset, physicalObject.CollisionRectangle.Width, physicalObject.CollisionRectangle.Height)))
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Checks extra tiles first and keeps the last one the swept line crosses. It then looks at
        /// plain collision tiles. A crossed solid tile is returned as a fresh Extras carrying only
        /// solid and tileID, unless an extra tile already found is nearer to Position.
        /// </summary>
        public Extras LineMeetingTiles(int x, int y, int xOffset, int yOffset)
        {
            Extras extraTileCollided = null;

            if (xOffset != 0 || yOffset != 0)
            {
                foreach (ExtraTiles extraTile in Map.ExtraTiles)
                {
                    if (Vector2.Distance(extraTile.Position + new Vector2(extraTile.Width / 2f, extraTile.Height / 2f), new Vector2(x, y)) <= Math.Abs(this.vxNew) + Math.Abs(this.vyNew) + 18)
                    {
                        // Ricochet tiles count as hits here even when not solid.
                        if (extraTile.solid || extraTile.ricochet)
                        {
                            if (Scripts.LineIntersectsRect(new Point(x, y), new Point(x + xOffset, y + yOffset), extraTile.collisionRectangle, 3))
                            {
                                // A ricochet tile on the path gets a signed 1.5 scale from the
                                // step direction, but only when no entity also lies on the same
                                // line.
                                if (extraTile.ricochet && this.LineMeetingRectangle(x, y, xOffset, yOffset, EntityManager.GetUnphaseableEntities(-1)) == null)
                                    extraTile.Scale = new Vector2(Math.Sign(this.vxNew) * 1.5f, Math.Sign(this.vyNew) * 1.5f);

                                extraTileCollided = extraTile;
                            }
                        }
                    }
                }

                foreach (CollisionTiles tile in Map.CollisionTiles)
                {
                    if (Vector2.Distance(tile.Position + new Vector2(tile.Width / 2f, tile.Height / 2f), new Vector2(x, y)) <= Math.Abs(this.vxNew) + Math.Abs(this.vyNew) + 18 && tile.solid && Scripts.LineIntersectsRect(new Point(x, y), new Point(x + xOffset, y + yOffset), tile.collisionRectangle, 3))
                    {
                        // When the extra tile is nearer, this tile is passed over and later
                        // collision tiles are still tested.
                        if (extraTileCollided != null && Vector2.Distance(tile.Position, this.Position) < Vector2.Distance(extraTileCollided.Position, this.Position))
                        {
                            return new Extras() { solid = true, tileID = tile.tileID };
                        }
                        else
                            if (extraTileCollided == null)
                        {
                            return new Extras() { solid = true, tileID = tile.tileID };
                        }
                    }
                }
            }

            return extraTileCollided;
        }

        /// <summary>
        /// Walks one pixel per loop toward the entity until the next pixel would touch it or the
        /// steps run out. For example, a step of (4, 0) runs at most 4 times. The bullet then stops
        /// for good and is deactivated.
        /// </summary>
        public virtual void EntityCollision(Entity entity)
        {
            while (!this.PlaceMeetingEntity(Math.Sign(this.vxNew), Math.Sign(this.vyNew), entity))
            {
                this.Position.X += Math.Sign(this.vxNew);
                this.Position.Y += Math.Sign(this.vyNew);

                this.vyNew -= Math.Sign(this.vyNew);
                this.vxNew -= Math.Sign(this.vxNew);
                // Adds 1 for each axis still moving after the decrement, keeping the smoke
                // distance roughly in step with the nudged position.
                this.distans += Math.Sign(Math.Abs(this.vxNew)) + Math.Sign(Math.Abs(this.vyNew));

                // The rectangle has to follow Position each pixel, because PlaceMeetingEntity
                // tests the rectangle, not Position.
                this.CollisionRectangle = new Rectangle((int)(this.Position.X - this.offsets.X), (int)(this.Position.Y - this.offsets.Y), this.CollisionRectangle.Width, this.CollisionRectangle.Height);

                if (this.vyNew == 0 && this.vxNew == 0)
                {
                    break;
                }
            }

            if (entity.ID == this.ID || entity.ID == 26)
                this.HitAnimation();

            this.DropBullet();

            // Steps are zeroed so the position update that Update runs after this handler moves
            // the bullet no further.
            this.vxNew = 0;
            this.vyNew = 0;

            this.velocity.X = 0;
            this.velocity.Y = 0;

            this.smokeTimer.Dispose();

            this.IsActive = false;
        }

        /// <summary>
        /// Same pixel walk as EntityCollision, but against all tiles. Whatever step is left stays
        /// in vxNew and vyNew for Update to apply, and tileCollision is set true only when contact
        /// is reached.
        /// </summary>
        public virtual void TileCollision(Extras tile)
        {
            while (!this.PlaceMeetingTiles(Math.Sign(this.vxNew), Math.Sign(this.vyNew)))
            {
                this.Position.X += Math.Sign(this.vxNew);
                this.Position.Y += Math.Sign(this.vyNew);

                this.vxNew -= Math.Sign(this.vxNew);
                this.vyNew -= Math.Sign(this.vyNew);
                this.distans += Math.Sign(Math.Abs(this.vxNew)) + Math.Sign(Math.Abs(this.vyNew));

                this.CollisionRectangle = new Rectangle((int)(this.Position.X - this.offsets.X), (int)(this.Position.Y - this.offsets.Y), this.CollisionRectangle.Width, this.CollisionRectangle.Height);

                // Running out of steps, or ending up inside an entity reported by
                // PlaceMeetingRectangle, aborts with tileCollision false. That skips the smash
                // logic and the subclass bounce.
                if (this.vxNew == 0 && this.vyNew == 0 || this.PlaceMeetingRectangle(0, 0, EntityManager.GetUnphaseableEntities(this.CreatorId)))
                {
                    this.tileCollision = false;
                    return;
                }
            }

            if (tile.smash)
            {
                if (tile.velocity.Length() == 0 && tile.canCharge && this.CollisionRectangle.Intersects(new Rectangle(this.CollisionRectangle.X - 1, this.CollisionRectangle.Y, this.CollisionRectangle.Width + 2, this.CollisionRectangle.Height)))
                {
                    // Offline any bullet can start a smash. In a lobby, only bullets whose creator
                    // entity is a ClientPeer can.
                    if (!SteamLobby.InLobby || SteamLobby.InLobby && EntityManager.GetEntityWithUniqueId(this.CreatorId).GetType() == typeof(ClientPeer))
                    {
                        // Index 1 moves along x and any other index along y. The tile is pushed
                        // away from a neighbour that blocks it on one side, or in a random
                        // direction when neither side is blocked.
                        if (tile.index == 1)
                        {
                            if (tile.PlaceMeetingTiles(1, 0))
                                tile.velocity.X = -1;
                            else
                                if (tile.PlaceMeetingTiles(-1, 0))
                                tile.velocity.X = 1;
                            else
                                    tile.velocity.X = this.rand.Next(0, 2) == 0 ? 1 : -1;
                        }
                        else
                        {
                            if (tile.PlaceMeetingTiles(0, 1))
                                tile.velocity.Y = -1;
                            else
                                if (tile.PlaceMeetingTiles(0, -1))
                                tile.velocity.Y = 1;
                            else
                                    tile.velocity.Y = this.rand.Next(0, 2) == 0 ? 1 : -1;
                        }

                        // The direction is sent as quarter turns from the velocity angle: right 0,
                        // down 1, left 2 and up -1.
                        tile.SmashTriggered?.Invoke(tile.uniqueID, (sbyte)(MathHelper.ToDegrees((float)Math.Atan2(tile.velocity.Y, tile.velocity.X)) / 90));

                        // Cleared so later hits do not start the same tile again.
                        tile.canCharge = false;
                    }
                }
            }

            this.tileCollision = true;
        }

        /// <summary>
        /// Overlap test against the tiles with the given offset, where ricochet extra tiles count
        /// as solid. A one-way tile blocks only while the bullet is not moving upward and is not
        /// already overlapping any one-way tile checked so far.
        /// </summary>
        public override bool PlaceMeetingTiles(int xOffset, int yOffset)
        {
            foreach (CollisionTiles tile in Map.CollisionTiles)
            {
                if (!tile.oneway)
                {
                    if (tile.solid && this.CollisionRectangle.Intersects(new Rectangle(tile.collisionRectangle.X - xOffset, tile.collisionRectangle.Y - yOffset, tile.collisionRectangle.Width, tile.collisionRectangle.Height)))
                    {
                        return true;
                    }
                }
                else
                {
                    // The overlap test uses no offset, and insidePlatform is never cleared here.
                    // Once set, it lasts until the next Update.
                    if (tile.solid && this.CollisionRectangle.Intersects(new Rectangle(tile.collisionRectangle.X, tile.collisionRectangle.Y, tile.collisionRectangle.Width, tile.collisionRectangle.Height)))
                        this.insidePlatform = true;

                    if (this.velocity.Y >= 0 && !this.insidePlatform)
                    {
                        if (tile.solid && this.CollisionRectangle.Intersects(new Rectangle(tile.collisionRectangle.X - xOffset, tile.collisionRectangle.Y - yOffset, tile.collisionRectangle.Width, tile.collisionRectangle.Height)))
                        {
                            return true;
                        }
                    }
                }
            }

            foreach (ExtraTiles extraTile in Map.ExtraTiles)
            {
                if (!extraTile.oneway)
                {
                    if ((extraTile.solid || extraTile.ricochet) && this.CollisionRectangle.Intersects(new Rectangle(extraTile.collisionRectangle.X - xOffset, extraTile.collisionRectangle.Y - yOffset, extraTile.collisionRectangle.Width, extraTile.collisionRectangle.Height)))
                    {
                        return true;
                    }
                }
                else
                {
                    if ((extraTile.solid || extraTile.ricochet) && this.CollisionRectangle.Intersects(new Rectangle(extraTile.collisionRectangle.X, extraTile.collisionRectangle.Y, extraTile.collisionRectangle.Width, extraTile.collisionRectangle.Height)))
                        this.insidePlatform = true;

                    if (this.velocity.Y >= 0 && !this.insidePlatform)
                    {
                        if (extraTile.solid || extraTile.ricochet)
                        {
                            if (this.CollisionRectangle.Intersects(new Rectangle(extraTile.collisionRectangle.X - xOffset, extraTile.collisionRectangle.Y - yOffset, extraTile.collisionRectangle.Width, extraTile.collisionRectangle.Height)))
                            {
                                return true;
                            }
                        }
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Leaves at most one pickup per projectile, because HasDropped stays set. With
        /// LimitedBullets, a pickup is added only while fewer live pickups exist than
        /// GameController.TotalPlayers. Otherwise one is always added.
        /// </summary>
        public virtual void DropBullet()
        {
            if (this.spawnBullet)
            {
                int alive = 0;
                foreach (BulletPickup pickup in EntityManager.GetEntitiesWithId((int)EntityID.Bullet))
                {
                    if (pickup != null)
                        alive++;
                }

                if (!this.HasDropped)
                {
                    // The pickup starts 3 pixels back along the step direction. It is thrown
                    // backward at a quarter of the bullet speed, clamped to ±5. For example,
                    // velocity.X 12 gives -3 and 30 gives -5.
                    BulletPickup pickup = new BulletPickup("Ammo", new Vector2(this.CollisionRectangle.X - (Math.Sign(this.VxNew) * 3), this.CollisionRectangle.Y - (Math.Sign(this.VyNew) * 3)), 0.15f, new Rectangle(this.CollisionRectangle.X - (Math.Sign(this.VxNew) * 3), this.CollisionRectangle.Y - (Math.Sign(this.VyNew) * 3), 6, 6), new Vector2(Math.Max(-5, Math.Min(5, this.Velocity.X * -0.25f)), Math.Max(-5, Math.Min(5, this.Velocity.Y * -0.25f))), this.Color, false)
                    {
                        CreatorId = this.CreatorId
                    };

                    if (GameSettings.LimitedBullets && alive < GameController.TotalPlayers)
                    {
                        EntityManager.AddEntity(pickup);
                        this.HasDropped = true;
                        // Subscribers get the pickup only when it was actually added to the
                        // EntityManager.
                        this.bulletDropped?.Invoke(pickup);

                    }
                    else
                        if (!GameSettings.LimitedBullets)
                    {
                        EntityManager.AddEntity(pickup);
                        this.HasDropped = true;
                        this.bulletDropped?.Invoke(pickup);
                    }
                }
            }
        }

        public void HitAnimation()
        {
            // The effect sits at the leading edge. The y term adds 1 when the horizontal step is
            // negative, because Math.Sign(Math.Min(vx, 0)) is then -1.
            EntityManager.AddEntity
            (
                new BulletHit(new Vector2(this.CollisionRectangle.X + (Math.Sign(Math.Max(this.vxNew, 0)) * this.CollisionRectangle.Width), this.CollisionRectangle.Y + (Math.Sign(Math.Max(this.vyNew, 0)) * this.CollisionRectangle.Height) - Math.Sign(Math.Min(this.vxNew, 0))), 0.2f, this.Rotation)
            );
        }
    }

    /// <summary>
    /// A 3 by 3 "Bullet" with ID 39. It acts on players, ID 2 and ID 61 entities, and bounces once
    /// off ordinary tiles before stopping.
    /// </summary>
    internal class BounceProjectile : Projectile
    {
        /// <summary>
        /// Set after the first ordinary tile bounce, so the second ordinary hit stops the bullet.
        /// </summary>
        private bool bounce;

        public BounceProjectile(Vector2 position, float layer, Vector2 velocity, int creatorId, Color color) : base("Bullet", position, layer, new Rectangle((int)position.X, (int)position.Y, 3, 3), velocity, creatorId, color)
        {
            this.ID = 39;
        }

        /// <summary>
        /// Player and frozen targets are handled here. Because the ID test below uses a separate if
        /// chain, they also reach base.EntityCollision, so the bullet still stops after a hit.
        /// </summary>
        public override void EntityCollision(Entity entity)
        {
            if (entity.ID == (int)EntityID.Player || entity.ID == (int)EntityID.Frozen)
            {
                // Nothing happens to the player during slow motion, but the bullet still stops
                // afterward.
                if (!GameController.SlowMotion)
                {
                    Player player = (Player)entity;
                    Player attacker = (Player)EntityManager.GetEntityWithUniqueId(this.CreatorId);
                    // In NoChill mode, each hit that is not dodged by dashing raises the
                    // attacker's horizontal VelocityMax by 0.25.
                    if (attacker != null && GameSettings.Gamemode != Mode.LastManStanding && player.PlayerState != Player.State.Dashing && GameSettings.Gamemode == Mode.NoChill)
                    {
                        attacker.VelocityMax += new Vector2(0.25f, 0);
                    }
                    // A dashing player takes no knockback and gives no kill.
                    if (player.PlayerState != Player.State.Dashing)
                    {
                        if (attacker != null)
                            attacker.Kills++;
                        player.SwitchState(Player.State.Knockback);
                        if (attacker != null)
                            player.GotKilled?.Invoke(attacker);
                    }
                }
            }

            // An ID 2 entity sends the bullet back along its path. The bullet stays active and
            // takes the colour and CreatorId of that entity's creator. From then on,
            // LineMeetingRectangle ignores that creator's entities.
            if (entity.ID == 2)
            {
                Player player = (Player)EntityManager.GetEntityWithUniqueId(entity.CreatorId);

                // Both the velocity and the remaining pixel step are reversed, so the position
                // update that Update runs after this handler already moves back the way the bullet
                // came.
                this.Velocity *= -1;
                this.VxNew *= -1;
                this.VyNew *= -1;

                SoundEffectManager.PlaySound("Reflect");
                this.Color = player.PlayerColor;
                this.CreatorId = entity.CreatorId;
            }
            else
                if (entity.ID == 61)
            {
                Portal thisPortal = (Portal)entity;

                // Looks for another portal with the same creator that is not disappearing, and
                // teleports the bullet to it. Both portals are then marked to disappear, and the
                // bullet keeps flying.
                if (!thisPortal.disapear)
                {
                    foreach (Portal otherportal in EntityManager.GetEntitiesWithId(61))
                    {
                        if (otherportal != null && otherportal.CreatorId == entity.CreatorId && otherportal != entity && !otherportal.disapear)
                        {
                            // The horizontal direction is reversed when the exit portal faces
                            // against the bullet's x velocity.
                            if ((otherportal.SpriteEffect == SpriteEffects.FlipHorizontally && this.Velocity.X > 0 || otherportal.SpriteEffect == SpriteEffects.None && this.Velocity.X < 0))
                            {
                                this.Velocity *= -1;
                                this.VxNew *= -1;
                                this.VyNew *= -1;
                            }

                            // The exit point is the exit portal's top-left corner, 8 pixels lower.
                            this.Position.X = otherportal.CollisionRectangle.X;
                            this.Position.Y = otherportal.CollisionRectangle.Y + 8;

                            otherportal.disapear = true;
                            thisPortal.disapear = true;

                            // With limited abilities, using the portal pair clears the shooter's
                            // ability. This assumes the creator entity is a Player.
                            if (GameSettings.LimitedAbilities)
                            {
                                Player player = (Player)EntityManager.GetEntityWithUniqueId(this.CreatorId);

                                if (GameSettings.LimitedAbilities)
                                {
                                    player.PlayerAbility = Player.Ability.None;
                                    player.AbilityIndex = -1;
                                }
                            }
                        }
                    }
                }
            }
            else
            {
                base.EntityCollision(entity);
            }
        }

        /// <summary>
        /// The base walk runs first. The reaction only runs when the base reached contact, because
        /// an aborted walk leaves tileCollision false.
        /// </summary>
        public override void TileCollision(Extras tile)
        {
            base.TileCollision(tile);

            if (this.tileCollision)
            {
                // Visible ricochet tiles reverse the bullet every time without using up its single
                // bounce.
                if (tile.ricochet && tile.realAlpha > 0)
                {
                    this.HitAnimation();

                    this.Velocity *= -1;
                    this.VxNew *= -1;
                    this.VyNew *= -1;

                    SoundEffectManager.PlaySound("Reflect");
                }
                else
                    if (tile.fragile)
                {
                    // The cast assumes a fragile tile is always an ExtraTiles instance. Plain
                    // collision tiles come back as a fresh Extras that carries only solid and
                    // tileID.
                    ExtraTiles fragile = (ExtraTiles)tile;

                    // Hands the shooter to the fragile tile. A fragile tile that is also solid
                    // stops the bullet, and one that is not solid lets it pass through.
                    fragile.StartFragile((Player)EntityManager.GetEntityWithUniqueId(this.CreatorId));

                    if (tile.solid)
                    {
                        this.DropBullet();
                        this.HitAnimation();

                        this.VxNew = 0;
                        this.VyNew = 0;

                        this.Velocity = Vector2.Zero;

                        this.IsActive = false;
                    }
                }
                else
                {
                    if (!this.bounce)
                    {
                        this.HitAnimation();

                        // Reversing both axes sends the bullet straight back along its path, not
                        // in a mirror angle off the surface.
                        this.Velocity *= -1;
                        this.VxNew *= -1;
                        this.VyNew *= -1;

                        SoundEffectManager.PlaySound("Reflect");

                        this.bounce = true;
                    }
                    else
                    {
                        // Second ordinary hit: the bullet leaves its pickup, shows the hit effect,
                        // and is deactivated with its remaining step zeroed.
                        this.DropBullet();
                        this.HitAnimation();

                        this.VxNew = 0;
                        this.VyNew = 0;

                        this.Velocity = Vector2.Zero;

                        this.IsActive = false;
                    }
                }
            }
        }
    }
}
