/*
 * Places an ability pickup on a random empty floor cell, bobs and spins it until a player touches
 * it, then gives that player an ability and floats its icon upward before deactivating. The spawn
 * search runs in the constructor, and only on the lobby leader or outside a lobby. It shuffles
 * floor cells and accepts the first cell with no players or other pickups inside an exclusion
 * area. After each full pass with no fit, that area shrinks. Update switches from the idle state
 * to the collected state through pickedUp. Draw shows only the collected icon, while DrawTarget
 * draws the idle sprite.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using System;
using System.Collections.Generic;
using GalriTro.Manager;

namespace GalriTro.Tools
{
    internal class AbilityPickup : Entity
    {
        /// <summary>
        /// Selects the granted ability in Update (0 to 13) and the icon column in Draw; the
        /// player's AbilityIndex is stored as index + 1.
        /// </summary>
        public int index;
        /// <summary>
        /// Switches Update from bobbing and collision checks to the rising fade, and makes Draw
        /// show the icon.
        /// </summary>
        public bool pickedUp;

        private float height;
        /// <summary>
        /// Pixels the collected icon rises before the pickup deactivates; also the divisor for its
        /// fade and scale.
        /// </summary>
        private int maxHeight;
        private float sineTime;
        private Random rand;

        public AbilityPickup(Vector2 position, int index, float layer) : base("AbilityPickup", position, layer, new Rectangle((int)position.X, (int)position.Y, 16, 16))
        {
            // Id 50 is the id this class uses below to look up pickups during the spawn search, so
            // a new pickup is tested against existing ones.
            ID = 50;
            this.index = index;
            maxHeight = 16;
            Phaseable = true;
            rand = new Random(GetHashCode());
            // Only the lobby leader, or a game outside a lobby, searches for a spawn; otherwise
            // the position passed in is kept.
            if ((Steamworks.SteamLobby.InLobby && Steamworks.SteamLobby.IsLeader) || !Steamworks.SteamLobby.InLobby)
            {
                List<Point> validSpawns = new List<Point>();
                List<int> solidTiles = new List<int>();
                // Collects each distinct tile id of solid or spike extra tiles, so entity-layer
                // cells holding them count as blocking.
                foreach (ExtraTiles e in Map.ExtraTiles)
                {
                    if ((e.solid || e.spike) && solidTiles.IndexOf(e.tileID) == -1)
                    {
                        solidTiles.Add(e.tileID);
                    }
                }
                // The grid is indexed [y, x]. A cell qualifies when it and the cell above are
                // empty and the cell below is a solid tile or a blocking entity tile. Clamping
                // makes the top row compare with itself, and the bottom row also compares with
                // itself, so it never qualifies.
                for (int x = 0; x < Map.Tiles.GetLength(1); x++)
                {
                    for (int y = 0; y < Map.Tiles.GetLength(0); y++)
                    {
                        if (Map.Tiles[y, x] == 0 && !solidTiles.Contains(Map.Entities[y, x]))
                        {
                            if (Map.Tiles[Math.Max(y - 1, 0), x] == 0)
                            {
                                if (Map.Tiles[Math.Min(y + 1, Map.Tiles.GetLength(0) - 1), x] > 0 || solidTiles.Contains(Map.Entities[Math.Min(y + 1, Map.Tiles.GetLength(0) - 1), x]))
                                {
                                    validSpawns.Add(new Point(x, y));
                                }
                            }
                        }
                    }
                }
                Scripts.Shuffle(validSpawns);
                int ind = 0;
                // Exclusion area relative to the candidate cell's origin: offset 56 and width 128
                // span −56 to +72 pixels, centred on the cell centre at +8.
                Rectangle spawnFillRange = new Rectangle(56, 56, 128, 128);
                // Walks the shuffled candidates until one passes and breaks, or until IsActive is
                // cleared after the exclusion area has shrunk to nothing.
                while (IsActive)
                {
                    Point p = validSpawns[ind];
                    // Moves the collision box onto the candidate so the PlaceMeeting checks below
                    // test that cell.
                    CollisionRectangle = new Rectangle(p.X * 16, p.Y * 16, 16, 16);
                    Entity[] otherEntities = EntityManager.GetEntitiesWithId((int)EntityID.Player);
                    Entity[] otherPickups = EntityManager.GetEntitiesWithId(50);
                    int size = otherEntities.Length;
                    // Players and all id 50 pickups are merged into one array so the area test
                    // covers both, with this pickup's hash code passed alongside.
                    Array.Resize<Entity>(ref otherEntities, size + otherPickups.Length);
                    Array.Copy(otherPickups, 0, otherEntities, size, otherPickups.Length);
                    if (!Scripts.PlaceMeetingPosition(CollisionRectangle.X - spawnFillRange.X, CollisionRectangle.Y - spawnFillRange.Y, spawnFillRange.Width, spawnFillRange.Height, otherEntities, GetHashCode()))
                    {
                        // Requires a tile directly below and none at the cell itself, then no
                        // overlap with entities of ids 26, 19, 50 or 46.
                        if (PlaceMeetingTiles(0, 1) && !PlaceMeetingTiles(0, 0))
                        {
                            if (!PlaceMeetingRectangle(0, 0, EntityManager.GetEntitiesWithId(26)) && !PlaceMeetingRectangle(0, 0, EntityManager.GetEntitiesWithId(19)) && !PlaceMeetingRectangle(0, 0, EntityManager.GetEntitiesWithId(50)) && !PlaceMeetingRectangle(0, 0, EntityManager.GetEntitiesWithId(46)))
                            {
                                Position.X = CollisionRectangle.X;
                                Position.Y = CollisionRectangle.Y;
                                break;
                            }
                        }
                    }
                    ind++;
                    // After a full pass with no fit, the area shrinks to 75 percent and is
                    // recentred on the cell: 128 becomes 96 at offset 40, then 72 at 28, 54 at 19,
                    // and so on down to 0. A pass at width 0 is still tried before the pickup
                    // deactivates.
                    if (ind >= validSpawns.Count)
                    {
                        ind = 0;
                        if (spawnFillRange.Width == 0)
                            IsActive = false;
                        spawnFillRange = new Rectangle(spawnFillRange.X, spawnFillRange.Y, (int)(spawnFillRange.Width * 0.75f), (int)(spawnFillRange.Width * 0.75f));
                        spawnFillRange = new Rectangle(spawnFillRange.Width / 2 - 8, spawnFillRange.Height / 2 - 8, spawnFillRange.Width, spawnFillRange.Height);
                    }
                }
            }
        }

        public override void Update(GameTime gameTime)
        {
            if (!pickedUp)
            {
                // Bob height swings between 0 and 4 pixels with a period of about 3.1 seconds (2π
                // × 500 ms).
                sineTime += (float)gameTime.ElapsedGameTime.TotalMilliseconds;
                height = (float)(Math.Sin(sineTime / 500f) * 2f + 2f);
                foreach (Player player in EntityManager.GetEntitiesWithId((int)EntityID.Player))
                {
                    // Only the first intersecting player collects it; an index outside 0 to 13
                    // leaves the ability unchanged but still marks the pickup collected.
                    if (player != null && player.CollisionRectangle.Intersects(CollisionRectangle))
                    {
                        switch (index)
                        {
                            case 0:
                                player.PlayerAbility = Player.Ability.Shield;
                                break;
                            case 1:
                                player.PlayerAbility = Player.Ability.Ice;
                                break;
                            case 2:
                                player.PlayerAbility = Player.Ability.DoubleJump;
                                break;
                            case 3:
                                player.PlayerAbility = Player.Ability.PhaseBullet;
                                break;
                            case 4:
                                player.PlayerAbility = Player.Ability.Explosive;
                                break;
                            case 5:
                                player.PlayerAbility = Player.Ability.Blink;
                                break;
                            case 6:
                                player.PlayerAbility = Player.Ability.Bounce;
                                break;
                            case 7:
                                player.PlayerAbility = Player.Ability.Magnet;
                                break;
                            case 8:
                                player.PlayerAbility = Player.Ability.Invulnerable;
                                break;
                            case 9:
                                player.PlayerAbility = Player.Ability.ControlledBullet;
                                break;
                            case 10:
                                player.PlayerAbility = Player.Ability.Dash;
                                break;
                            case 11:
                                player.PlayerAbility = Player.Ability.Smash;
                                break;
                            case 12:
                                player.PlayerAbility = Player.Ability.Portal;
                                break;
                            case 13:
                                player.PlayerAbility = Player.Ability.Laser;
                                break;
                        }
                        pickedUp = true;
                        player.AbilityIndex = index + 1;
                        // Resetting to 0 starts the rise from the bottom, so the icon begins at
                        // alpha 0.2 and scale 0.8.
                        height = 0;
                        break;
                    }
                }
                Rotation += (float)(MathHelper.ToRadians(1) * Game1.Delta);
            }
            else
            {
                // Eases 10 percent of the remaining distance per Update, not scaled by Delta; from
                // 0 it passes 15.9 after 49 updates (16 × 0.9^49 ≈ 0.09).
                height += ((maxHeight - height) * 0.1f);
                if (height >= maxHeight - 0.1f)
                {
                    IsActive = false;
                }
            }
        }

        public override void Draw(SpriteBatch spriteBatch)
        {
            if (pickedUp)
            {
                Sprite s = SpriteManager.GetSprite("Abilities");
                // Icons are 20-pixel frames in one row, column index + 1; alpha grows from 0.2 to
                // 1 and scale from 0.8 to 1.3 as height nears maxHeight.
                spriteBatch.Draw(s.Texture, new Vector2(Position.X + Sprite.Width / 2, Position.Y - height), new Rectangle((index + 1) * 20, 0, 20, 20), Color.White * Math.Max(0.2f, (height / maxHeight)), 0, s.Origin, 0.8f + (height / maxHeight) / 2, SpriteEffect, Layer);
            }
        }

        public void DrawTarget(SpriteBatch spriteBatch)
        {
            // Draws the pickup sprite rotated about its centre and lifted by the bob height, at
            // layer 0; pickedUp is not checked here.
            spriteBatch.Draw(Sprite.Texture, new Vector2(Position.X + Sprite.Texture.Width / 2, Position.Y - height + Sprite.Texture.Height / 2), null, Color.White * Alpha, Rotation, Sprite.Texture.Bounds.Size.ToVector2() / 2, 1, SpriteEffect, 0);
        }
    }
}
