/*
 * A bullet lying in the level that a player collects by touching it. Each Update pulses a glow,
 * applies gravity and friction, and hands the bullet to a qualifying player. It then either moves
 * by pixel-stepped collision physics or flies straight at DragToPlayer, and finally wraps across
 * the screen edges. Move keeps fractional motion in cX/cY and resolves X before Y against tiles,
 * other pickups and ID 26 entities, bouncing at half speed. PlaceMeetingTiles shares
 * insidePlatform with Move, so a one-way platform blocks the pickup only from outside while it
 * falls or rests. Draw adds wrapped copies near the edges, a fading label arrow for spawned
 * pickups, and the glow sized by Update's scale.
 */
using System;
using Microsoft.Xna.Framework;
using GalriTro.Manager;
using Microsoft.Xna.Framework.Graphics;
using GalriTro.Time;
using Steamworks;


namespace GalriTro.Tools
{
    class BulletPickup : Entity
    {
        public Vector2 Velocity;
        /// <summary>
        /// Step handed to Scripts.Approach on every Update to pull Velocity.X toward zero, on the
        /// ground or in the air.
        /// </summary>
        private float airFric;
        /// <summary>
        /// Extra step toward zero X velocity, applied only while OnGround is true, on top of
        /// airFric.
        /// </summary>
        private float groundFric;
        /// <summary>
        /// Cleared at the start of each Move and set by PlaceMeetingTiles when the rectangle
        /// already overlaps a one-way tile. Once set, one-way tiles stop blocking until the next
        /// Move.
        /// </summary>
        bool insidePlatform;

        /// <summary>
        /// Sub-pixel remainders: Move adds velocity here, takes the rounded whole pixels out and
        /// keeps the fraction for later frames.
        /// </summary>
        double cX;
        double cY;
        /// <summary>
        /// Whole-pixel steps for the current Move, possibly halved and negated by a bounce before
        /// they are applied.
        /// </summary>
        int vxNew;
        int vyNew;

        /// <summary>
        /// Glow opacity, swept between 0.2 and 0.8 by Update. fading gives the direction of the
        /// sweep.
        /// </summary>
        float flameAlpha;
        bool fading;
        float scale;

        bool splash;
        /// <summary>
        /// When set, only this player may collect the pickup, and Update pulls the pickup toward
        /// that player instead of running physics.
        /// </summary>
        Player dragToPlayer;
        public bool spawned;
        float arrowLength;
        bool dragTrigger;
        public byte NetID;
        public CSteamID userID;

        private Color color;

        /// <summary>
        /// Until it elapses, no player can collect the pickup.
        /// </summary>
        Timer unpickableTimer;
        Timer flameTimer;
        /// <summary>
        /// Raised once with the pickup and the collecting player, after HasBullet is set and the
        /// pickup is deactivated.
        /// </summary>
        public Action<BulletPickup, Player> PickedUp;

        public BulletPickup(string spriteName, Vector2 position, float layer, Rectangle collisionRectangle, Vector2 velocity, Color color, bool spawned = false)
            : base(spriteName, position, layer, collisionRectangle)
        {
            Velocity = velocity;
            this.color = color;
            airFric = 0.05f;
            groundFric = 0.25f;
            Phaseable = true;
            this.spawned = spawned;
            Alpha = 1.0f;

            // Gives the glow a starting value. Scale here is 0.6 / 1.0 * 0.8 - 1.8 = -1.32, and
            // the first Update recomputes it.
            if (spawned)
            {
                flameAlpha = 0.6f;
                scale = (flameAlpha / 1.0f * 0.8f) - 1.8f;
            }

            unpickableTimer = new Timer(50);
            unpickableTimer.Start();
            flameTimer = new Timer(0);

            ID = 3;
            
        }

        /// <summary>
        /// True when one pixel lower would hit a tile or another entity with this pickup's ID, so
        /// pickups can rest on each other.
        /// </summary>
        public bool OnGround { get { return PlaceMeetingTiles(0, 1) || PlaceMeetingRectangle(0, 1, EntityManager.GetEntitiesWithId(ID)); } }

        internal Player DragToPlayer
        {
            get { return dragToPlayer; }
            set { dragToPlayer = value; }
        }

        public double CX
        {
            get
            { return cX; }

            set
            { cX = value; }
        }

        public double CY
        {
            get
            { return cY; }

            set
            { cY = value; }
        }

        /// <summary>
        /// Pushes the pickup out of any overlap by trying growing offsets from the starting
        /// position. The order is (+1,0), (-1,0), (0,+1), (0,-1), then (+2,0), (-2,0), (0,+2),
        /// (0,-2), and so on. It stops at the first offset that is free.
        /// </summary>
        public void MoveOut()
        {

            Vector2 movingDirection = Vector2.Zero;
            Vector2 recentlyUsedMovingDirection = Vector2.Zero;
            int step = 0;
            Vector2 currentPos = Position;
            while (PlaceMeetingTiles(0, 0) || PlaceMeetingRectangle(0, 0, EntityManager.GetEntitiesWithId(ID)))
            {
                // Each attempt starts again from the original spot, so the offsets never add up
                // across tries.
                Position.X = currentPos.X;
                Position.Y = currentPos.Y;
                CollisionRectangle = new Rectangle((int)Position.X, (int)Position.Y, CollisionRectangle.Width, CollisionRectangle.Height);


                // Steps 0 and 2 grow the X or Y distance by one. Steps 1 and 3 mirror the offset
                // just tried onto the other side.
                switch (step)
                {
                    case 0:
                        movingDirection.Y = 0f;
                        recentlyUsedMovingDirection.X++;
                        movingDirection.X = recentlyUsedMovingDirection.X;
                        break;
                    case 1:
                        movingDirection.X *= -1f;
                        break;
                    case 2:
                        movingDirection.X = 0f;
                        recentlyUsedMovingDirection.Y++;
                        movingDirection.Y = recentlyUsedMovingDirection.Y;
                        break;
                    case 3:
                        movingDirection.Y *= -1f;
                        break;
                }
                step++;
                Position.X += movingDirection.X;
                Position.Y += movingDirection.Y;
                CollisionRectangle = new Rectangle((int)Position.X, (int)Position.Y, CollisionRectangle.Width, CollisionRectangle.Height);


                if (step > 3)
                {
                    step = 0;
                }
            }
        }

        /// <summary>
        /// Returns the first non-null entity other than this one that the rectangle would touch if
        /// shifted by the offset. Moving the other rectangle by minus the offset has the same
        /// effect. Returns null when nothing is hit.
        /// </summary>
        public Entity InstanceMeetingRectangle(int xOffset, int yOffset, Entity[] physicalObjects)
        {
            for (int i = 0; i < physicalObjects.Length; i++)
            {
                if (physicalObjects[i] != null && physicalObjects[i] != this && CollisionRectangle.Intersects(new Rectangle(physicalObjects[i].CollisionRectangle.X - xOffset, physicalObjects[i].CollisionRectangle.Y - yOffset, physicalObjects[i].CollisionRectangle.Width, physicalObjects[i].CollisionRectangle.Height)))
                {
                    return physicalObjects[i];
                }
            }
            return null;
        }

        public override void Dispose()
        {
            base.Dispose();
            unpickableTimer.Dispose();
            flameTimer.Dispose();
        }

        public override void Update(GameTime gameTime)
        {
            #region visual stuff
            // Pulses the glow by 0.01 per Delta between 0.2 and 0.8. Scale tracks it the other
            // way: 1.4 - alpha / 0.8 * 0.6 gives 0.8 at alpha 0.8 and 1.25 at alpha 0.2.
            if (fading)
            {
                flameAlpha -= (float)(0.01f * Game1.Delta);
                if (flameAlpha <= 0.2)
                {
                    fading = false;
                }
            }
            else
            {
                flameAlpha += (float)(0.01f * Game1.Delta);
                if (flameAlpha >= 0.8f)
                {
                    fading = true;
                }
            }
            scale = 1.4f - (flameAlpha / 0.8f * 0.6f);
            #endregion

            if(Velocity.X != 0.0f)
            {
                Velocity.X = Scripts.Approach(Velocity.X, 0.0f, airFric);
            }

            // Airborne pickups have Velocity.Y pulled toward 10 in steps of 0.25. Grounded ones
            // get the extra groundFric pull on X instead.
            if (!OnGround)
            {
                Velocity.Y = Scripts.Approach(Velocity.Y, 10.0f, 0.25f);
            }
            else
            {
                Velocity.X = Scripts.Approach(Velocity.X, 0.0f, groundFric);
            }

            // Every Player-ID entity is checked. A NetworkPeer is skipped, as is a player that is
            // dead, in knockback or already holding a bullet. The pickup must overlap the player
            // and still be active.
            if (unpickableTimer.Elapsed)
            {

                foreach (Player player in EntityManager.GetEntitiesWithId((int)EntityID.Player))
                {
                    if (player != null && player.GetType() != typeof(NetworkPeer)
                        && player.PlayerState != Player.State.Dead && player.PlayerState != Player.State.Knockback
                        && CollisionRectangle.Intersects(player.CollisionRectangle) && !player.HasBullet && IsActive)
                    {
                        // A pickup that is being dragged can only go to its target player.
                        if (dragToPlayer == null || dragToPlayer == player)
                        {

                            player.HasBullet = true;
                            // Clearing IsActive here makes the IsActive test fail for later
                            // players in the same loop, so one pickup goes to at most one player.
                            IsActive = false;
                            PickedUp?.Invoke(this, player);
                        }
                    }
                }
            }

            // Free pickups are first freed from any overlap and then moved. Dragged pickups skip
            // collision entirely.
            if (dragToPlayer == null)
            {
                MoveOut();
                Move();
            }
            else
            {
                #region visual stuff
                if (!dragTrigger)
                {
                    dragTrigger = true;
                }
                #endregion
                // The direction runs from the pickup's point at +3,+3 to the player's at +8,+8.
                // The pickup then travels 12 pixels per Delta along it.
                Vector2 normalVector = (new Vector2(dragToPlayer.Position.X + 8.0f, dragToPlayer.Position.Y + 8.0f) - new Vector2(Position.X + 3, Position.Y + 3));
                normalVector.Normalize();

                Position.X += (float)(normalVector.X * 12.0f * Game1.Delta);
                Position.Y += (float)(normalVector.Y * 12.0f * Game1.Delta);
                CollisionRectangle = new Rectangle((int)Position.X, (int)Position.Y, CollisionRectangle.Width, CollisionRectangle.Height);
            }
            

            // Once the rectangle is wholly past the left edge it reappears on the right, and the
            // reverse. For example, X = -7 with width 6 gives -1 <= 0, so the screen width is
            // added.
            if(CollisionRectangle.X + CollisionRectangle.Width <= 0)
            {
                Position.X += Game1.StandardScreenSize.X;
                CollisionRectangle = new Rectangle((int)Position.X, CollisionRectangle.Y, CollisionRectangle.Width, CollisionRectangle.Height);
            }
            else if(CollisionRectangle.X >= Game1.StandardScreenSize.X)
            {
                Position.X -= Game1.StandardScreenSize.X;
                CollisionRectangle = new Rectangle((int)Position.X, CollisionRectangle.Y, CollisionRectangle.Width, CollisionRectangle.Height);
            }


            // The same wrap is applied vertically, using the screen height.
            if (CollisionRectangle.Y + CollisionRectangle.Height <= 0)
            {
                Position.Y += Game1.StandardScreenSize.Y;
                CollisionRectangle = new Rectangle(CollisionRectangle.X, (int)Position.Y, CollisionRectangle.Width, CollisionRectangle.Height);
            }
            else if (CollisionRectangle.Y >= Game1.StandardScreenSize.Y)
            {
                Position.Y -= Game1.StandardScreenSize.Y;
                CollisionRectangle = new Rectangle(CollisionRectangle.X, (int)Position.Y, CollisionRectangle.Width, CollisionRectangle.Height);
            }



            base.Update(gameTime);
        }

        /// <summary>
        /// Returns the first extra tile flagged as water that the offset rectangle overlaps, or
        /// null.
        /// </summary>
        public ExtraTiles InstanceMeetingWater(int xOffset, int yOffset)
        {
            for (int i = 0; i < Map.ExtraTiles.Count; i++)
            {
                if (Map.ExtraTiles[i].water == true &&
                    CollisionRectangle.Intersects(new Rectangle(Map.ExtraTiles[i].collisionRectangle.X - xOffset, Map.ExtraTiles[i].collisionRectangle.Y - yOffset,
                                                          Map.ExtraTiles[i].collisionRectangle.Width, Map.ExtraTiles[i].collisionRectangle.Height)))
                {
                    return Map.ExtraTiles[i];
                }
            }
            return null;
        }
        /// <summary>
        /// Converts velocity into whole-pixel moves with sub-pixel carry. For example, at
        /// Velocity.X 0.4 and Delta 1, cX goes 0.4 (no move), then 0.8, which rounds to 1 and
        /// leaves -0.2. It then applies water effects and moves X fully before Y, so each axis
        /// collides on its own.
        /// </summary>
        private void Move()
        {
            insidePlatform = false;
            cX += Velocity.X * Game1.Delta;
            cY += Velocity.Y * Game1.Delta;
            vxNew = (int)Math.Round(cX);
            vyNew = (int)Math.Round(cY);
            cX -= vxNew;
            cY -= vyNew;

            

            // In water, X velocity loses 60% per Delta. A splash or waves are spawned once per
            // entry, because splash stays true until the pickup leaves the water.
            ExtraTiles waterObstacle = InstanceMeetingWater(0, 0);
            if (waterObstacle != null)
            {
                Velocity.X -= (float)(Velocity.X * 0.6f * Game1.Delta);

                if (!splash)
                {
                    // A fall faster than 2 makes a splash and a sound. A slower entry makes two
                    // small waves, one 8 pixels to the left, built with opposite direction flags.
                    if (Velocity.Y > 2.0f)
                    {
                        EntityManager.AddEntity(new WaterSplash("WaterSplashSmall", new Vector2(Position.X + 3, waterObstacle.collisionRectangle.Y), waterObstacle.color, waterObstacle.realAlpha) { Alpha = waterObstacle.realAlpha });

                        SoundEffectManager.PlaySound("Splash");
                    }
                    else
                    {
                        EntityManager.AddEntity(new WaterWave("WaterWaveSmall", new Vector2(Position.X + 3, waterObstacle.collisionRectangle.Y), false, new Rectangle((int)Position.X + 3, waterObstacle.collisionRectangle.Y, 8, 1), waterObstacle.color) { Alpha = waterObstacle.realAlpha });
                        EntityManager.AddEntity(new WaterWave("WaterWaveSmall", new Vector2(Position.X + 3 - 8, waterObstacle.collisionRectangle.Y), true, new Rectangle((int)Position.X + 3 - 8, waterObstacle.collisionRectangle.Y, 8, 1), waterObstacle.color) { Alpha = waterObstacle.realAlpha });
                    }

                    splash = true;
                }
            }
            else
            {
                splash = false;
            }

            // If the full X step would hit a tile, a pickup or an ID 26 entity, the pickup first
            // creeps one pixel at a time until it touches.
            if (PlaceMeetingTiles(vxNew, 0) || PlaceMeetingRectangle(vxNew, 0, EntityManager.GetEntitiesWithId(ID)) || PlaceMeetingRectangle(vxNew, 0,
                EntityManager.GetEntitiesWithId(26)))
            {
                while (!PlaceMeetingTiles(Math.Sign(vxNew), 0) &&!PlaceMeetingRectangle(Math.Sign(vxNew), 0, EntityManager.GetEntitiesWithId(ID)) 
                    &&  !PlaceMeetingRectangle(Math.Sign(vxNew), 0, EntityManager.GetEntitiesWithId(26)))
                {
                    Position.X += Math.Sign(vxNew);
                    CollisionRectangle = new Rectangle((int)Position.X, CollisionRectangle.Y, CollisionRectangle.Width, CollisionRectangle.Height);
                }

                // Bounces back at half speed, truncated. For example, vxNew 5 becomes -2 and is
                // then applied below. Below 0.5 the velocity snaps to 0 silently; otherwise the
                // landing sound plays.
                vxNew = (int)(vxNew * -0.5f);
                Velocity.X *= -0.5f;
                if (Math.Abs(Velocity.X) < 0.5f)
                {
                    Velocity.X = 0;
                }
                else
                {
                    SoundEffectManager.PlaySound("Land");
                }
            }
            #region Position Update
            Position.X += vxNew;
            CollisionRectangle = new Rectangle((int)Position.X, CollisionRectangle.Y, CollisionRectangle.Width, CollisionRectangle.Height);
            #endregion
            // The vertical pass repeats the horizontal steps after X has been applied, so it tests
            // from the new X position.
            if (PlaceMeetingTiles(0, vyNew) || PlaceMeetingRectangle(0, vyNew, EntityManager.GetEntitiesWithId(ID)) || PlaceMeetingRectangle(0, vyNew, 
                EntityManager.GetEntitiesWithId(26)))
            {
                while (!PlaceMeetingTiles(0, Math.Sign(vyNew)) && !PlaceMeetingRectangle(0, Math.Sign(vyNew), EntityManager.GetEntitiesWithId(ID)) 
                    && !PlaceMeetingRectangle(0, Math.Sign(vyNew), EntityManager.GetEntitiesWithId(26)))
                {
                    Position.Y += Math.Sign(vyNew);
                    CollisionRectangle = new Rectangle(CollisionRectangle.X, (int)Position.Y, CollisionRectangle.Width, CollisionRectangle.Height);
                }

                vyNew = (int)(vyNew * -0.5f);
                Velocity.Y *= -0.5f;
                if (Math.Abs(Velocity.Y) < 0.5f)
                {
                    Velocity.Y = 0;
                }
                else
                {
                    SoundEffectManager.PlaySound("Land");
                }
            }

            #region Position Update
            Position.Y += vyNew;
            CollisionRectangle = new Rectangle(CollisionRectangle.X, (int)Position.Y, CollisionRectangle.Width, CollisionRectangle.Height);
            #endregion
        }

        /// <summary>
        /// Solid tiles block at any offset. One-way tiles block only when Velocity.Y is zero or
        /// downward and the pickup is not already inside a one-way tile. Extra tiles block only
        /// when flagged solid.
        /// </summary>
        public override bool PlaceMeetingTiles(int xOffset, int yOffset)
        {
            #region CollisionTile Check

            for (int i = 0; i < Map.CollisionTiles.Count; i++)
            {
                
                if (!Map.CollisionTiles[i].oneway)
                {
                    if (CollisionRectangle.Intersects(new Rectangle(Map.CollisionTiles[i].collisionRectangle.X - xOffset,
                    Map.CollisionTiles[i].collisionRectangle.Y - yOffset,
                    Map.CollisionTiles[i].collisionRectangle.Width, Map.CollisionTiles[i].collisionRectangle.Height)))
                    {
                        return true;
                    }
                }
                else
                {

                    // Overlap is tested at the current position, without the offset, to tell
                    // whether the pickup started inside a one-way tile.
                    if (CollisionRectangle.Intersects(new Rectangle(Map.CollisionTiles[i].collisionRectangle.X,
                    Map.CollisionTiles[i].collisionRectangle.Y,
                    Map.CollisionTiles[i].collisionRectangle.Width, Map.CollisionTiles[i].collisionRectangle.Height)))
                    {
                        insidePlatform = true;
                    }

                    if ((Velocity.Y >= 0) && !insidePlatform &&
                        CollisionRectangle.Intersects(new Rectangle(Map.CollisionTiles[i].collisionRectangle.X - xOffset,
                        Map.CollisionTiles[i].collisionRectangle.Y - yOffset,
                        Map.CollisionTiles[i].collisionRectangle.Width, Map.CollisionTiles[i].collisionRectangle.Height)))
                    {
                        return true;
                    }
                }
            }

            for (int i = 0; i < Map.ExtraTiles.Count; i++)
            {
                if (Map.ExtraTiles[i].solid == true &&
                CollisionRectangle.Intersects(new Rectangle(Map.ExtraTiles[i].collisionRectangle.X - xOffset, Map.ExtraTiles[i].collisionRectangle.Y - yOffset,
                                                      Map.ExtraTiles[i].collisionRectangle.Width, Map.ExtraTiles[i].collisionRectangle.Height)))
                {
                    return true;
                }
            }

            #endregion
            return false;
        }

        /// <summary>
        /// Draws the base sprite, then the label arrow, the wrapped copies and the glow, in that
        /// order.
        /// </summary>
        public override void Draw(SpriteBatch spriteBatch)
        {
            base.Draw(spriteBatch);
            #region visual stuff


            
            // The arrow length eases 10% of the way toward 32 per Delta while the pickup is
            // spawned and the countdown has elapsed time; otherwise it eases toward 0. From 0 the
            // first steps give 3.2 and then 6.08.
            if (spawned && GameController.CountdownTimer.ElapsedTime > 0.0)
            {
                
                arrowLength += (float)((32.0f - arrowLength) * 0.1f * Game1.Delta);
            }
            else
            {
                arrowLength += (float)((0f - arrowLength) * 0.1f * Game1.Delta);

            }
            // Skipped while short. Opacity is length / 32, and a 2-pixel line rotated 180 degrees
            // grows upward with the label centred above it.
            if (arrowLength > 1.0f)
            {
                Sprite arrowSprite = SpriteManager.GetSprite("ColorArrow");
                Sprite pixel = SpriteManager.GetSprite("Pixel");
                spriteBatch.Draw(arrowSprite.Texture, new Vector2(Position.X + 3, Position.Y - 5), null, Color.White * (arrowLength / 32.0f), MathHelper.ToRadians(90), new Vector2(arrowSprite.Origin.X, arrowSprite.Origin.Y), 1.0f, SpriteEffects.None, 1.0f);
                spriteBatch.Draw(pixel.Texture, new Vector2(Position.X + 3, Position.Y - 5), null, Color.White * (arrowLength / 32.0f), MathHelper.ToRadians(180), Vector2.Zero, new Vector2(2, arrowLength), SpriteEffects.None, 1.0f);
                spriteBatch.DrawString(Game1.SpriteFont, "Bullet", new Vector2(Position.X + 3, Position.Y - 10 - arrowLength), Color.White * (arrowLength / 32.0f), 0.0f, Game1.SpriteFont.MeasureString("Bullet") / 2.0f, 1.0f, SpriteEffects.None, 1.0f);

            }
            #endregion
            // A sprite crossing an edge is drawn again one screen away, so it shows on both sides
            // during the wrap.
            if (Position.X < 0)
            {
                spriteBatch.Draw(Sprite.Texture, new Vector2(Position.X + Game1.StandardScreenSize.X, Position.Y), null, Color.White * Alpha, Rotation, Sprite.Origin, 1.0f, SpriteEffect, Layer);
            }
            else if (Position.X + Sprite.Width > Game1.StandardScreenSize.X)
            {
                spriteBatch.Draw(Sprite.Texture, new Vector2(Position.X - Game1.StandardScreenSize.X, Position.Y), null, Color.White * Alpha, Rotation, Sprite.Origin, 1.0f, SpriteEffect, Layer);
            }
            if (Position.Y < 0)
            {
                spriteBatch.Draw(Sprite.Texture, new Vector2(Position.X, Position.Y + Game1.StandardScreenSize.Y), null, Color.White * Alpha, Rotation, Sprite.Origin, 1.0f, SpriteEffect, Layer);
            }
            else if (Position.Y + Sprite.Height > Game1.StandardScreenSize.Y)
            {
                spriteBatch.Draw(Sprite.Texture, new Vector2(Position.X, Position.Y - Game1.StandardScreenSize.Y), null, Color.White * Alpha, Rotation, Sprite.Origin, 1.0f, SpriteEffect, Layer);
            }
            // The glow is centred on the sprite, tinted by the pickup colour at flameAlpha, sized
            // by Update's scale, and drawn on Layer + 0.1.
            Sprite ammoGlowSprite = SpriteManager.GetSprite("AmmoGlow");
            spriteBatch.Draw(ammoGlowSprite.Texture, new Vector2(Position.X + Sprite.Width / 2.0f, Position.Y + Sprite.Height / 2.0f), null,
                color * flameAlpha, Rotation, new Vector2(ammoGlowSprite.Width / 2.0f, ammoGlowSprite.Height / 2.0f),
                scale, SpriteEffect, Layer + 0.1f);
        }
    }
}
