/*
 * An instant horizontal beam 3 pixels tall fires from the given point: direction 1 runs left
 * toward x 0, any other value runs right toward the screen edge. The constructor cuts the beam at
 * the nearest solid tile. If no tile blocks it, for direction 0 or 1 the beam wraps: extraRect
 * continues from the opposite screen edge until a solid tile. Players touching either rectangle
 * are knocked back and credited to the creator at construction; afterwards the beam only fades and
 * draws.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using GalriTro.Manager;

namespace GalriTro.Tools
{
    class Laser : Entity
    {
        private Color color;
        private int playerIndex;
        private int direction;
        private Rectangle extraRect;

        public Laser(Vector2 position, float layer, int direction, int creatorId, Color color, int playerIndex) : base("Pixel", position, layer, Rectangle.Empty)
        {
            ID = 125;
            CreatorId = creatorId;
            this.color = color;
            this.playerIndex = playerIndex;
            this.direction = direction;
            Alpha = 0.5f;

            extraRect = Rectangle.Empty;

            SoundEffectManager.PlaySound("Laser");
            
            bool tileColl = false;

            if (direction == 1)
            {
                // Going left, the box spans x 0 to the start; from x 200 it covers 0 to 200, on
                // rows y-1 to y+1.
                CollisionRectangle = new Rectangle(0, (int)position.Y - 1, (int)position.X, 3);
            }
            else
            {
                CollisionRectangle = new Rectangle((int)position.X, (int)position.Y - 1, Game1.ScreenSize.X - (int)position.X, 3);
            }
            
            // Later tiles are tested against the already trimmed box, so only nearer tiles can
            // shorten it further, and the beam ends at the nearest solid tile.
            foreach (Tiles tile in Map.CollisionTiles)
            {
                if (tile.solid && CollisionRectangle.Intersects(tile.collisionRectangle))
                {
                    if (direction == 1)
                    {
                        CollisionRectangle = new Rectangle(tile.collisionRectangle.Right, (int)position.Y - 1, (int)position.X - tile.collisionRectangle.Right, 3);
                    }
                    else
                    {
                        CollisionRectangle = new Rectangle((int)position.X, (int)position.Y - 1, tile.collisionRectangle.X - (int)position.X, 3);
                    }

                    tileColl = true;
                }
            }
            // Extra tiles trim the same box further, starting from what the collision tiles left.
            foreach (ExtraTiles tile in Map.ExtraTiles)
            {
                if (tile.solid && CollisionRectangle.Intersects(tile.collisionRectangle))
                {
                    if (direction == 1)
                    {
                        CollisionRectangle = new Rectangle(tile.collisionRectangle.Right, (int)position.Y - 1, (int)position.X - tile.collisionRectangle.Right, 3);
                    }
                    else
                    {
                        CollisionRectangle = new Rectangle((int)position.X, (int)position.Y - 1, tile.collisionRectangle.X - (int)position.X, 3);
                    }

                    tileColl = true;
                }
            }

            // Going right from x 100, a solid tile at x 40 leaves extraRect spanning 0 to 40,
            // because the wrapped part stops at the tile nearest the edge it re-enters from.
            if (!tileColl)
            {
                if (direction == 0)
                {
                    extraRect = new Rectangle(0, (int)position.Y - 1, (int)position.X, 3);
                }
                else
                {
                    extraRect = new Rectangle((int)position.X, (int)position.Y - 1, Game1.ScreenSize.X - (int)position.X, 3);
                }

                foreach (var tile in Map.CollisionTiles)
                {
                    if (tile.solid)
                    {
                        if (extraRect.Intersects(tile.collisionRectangle))
                        {
                            if (direction == 1)
                            {
                                extraRect = new Rectangle(tile.collisionRectangle.Right, (int)position.Y - 1,
                                    Game1.ScreenSize.X - tile.collisionRectangle.Right, 3);
                            }
                            else
                            {
                                extraRect = new Rectangle(0, (int)position.Y - 1, tile.collisionRectangle.X, 3);
                            }
                        }
                    }
                }

                foreach (var tile in Map.ExtraTiles)
                {
                    if (tile.solid)
                    {
                        if (extraRect.Intersects(tile.collisionRectangle))
                        {
                            if (direction == 1)
                            {
                                extraRect = new Rectangle(tile.collisionRectangle.Right, (int)position.Y - 1,
                                    Game1.ScreenSize.X - tile.collisionRectangle.Right, 3);
                            }
                            else
                            {
                                extraRect = new Rectangle(0, (int)position.Y - 1, tile.collisionRectangle.X, 3);
                            }
                        }
                    }
                }
            }

            // Hits are applied only here, so only players overlapping the beam when it fires are
            // affected; Update does no hit test.
            foreach (Player victim in EntityManager.GetEntitiesWithId((int)EntityID.Player))
            {
                if (victim != null)
                {
                    if (CollisionRectangle.Intersects(victim.CollisionRectangle) || extraRect.Intersects(victim.CollisionRectangle))
                    {
                        var player = (Player) EntityManager.GetEntityWithUniqueId(CreatorId);
                        // Each victim adds one kill to the creator and raises GotKilled with the
                        // creator as killer.
                        player.Kills++;

                        victim.SwitchState(Player.State.Knockback);
                        victim.GotKilled?.Invoke(player);
                    }
                }
            }
        }

        public override void Update(GameTime gameTime)
        {
            if (Alpha <= 0f)
            {
                IsActive = false;
                return;
            }

            // Alpha starts at 0.5 and falls 0.01 per unit of Game1.Delta, so the beam lasts about
            // 50 Delta units.
            Alpha -= (float)(0.01f * Game1.Delta);
        }

        public override void Draw(SpriteBatch spriteBatch)
        {
            // The Pixel texture is stretched over each rectangle, tinted with the player color at
            // the current alpha.
            spriteBatch.Draw(Sprite.Texture, CollisionRectangle, null, color * Alpha, Rotation, Sprite.Origin, SpriteEffect, Layer);

            if (extraRect != Rectangle.Empty)
            {
                spriteBatch.Draw(Sprite.Texture, extraRect, null, color * Alpha, Rotation, Sprite.Origin, SpriteEffect, Layer);
            }

            // One pixel is drawn at the firing end on the beam's middle row: at the box's right
            // edge for direction 1, just left of its left edge otherwise.
            if (direction == 1)
            {
                spriteBatch.Draw(Sprite.Texture, new Vector2(CollisionRectangle.X + CollisionRectangle.Width, CollisionRectangle.Y + 1), null, color * Alpha, 0f, Vector2.Zero, 1f, SpriteEffects.None, Layer);
            }
            else
            {
                spriteBatch.Draw(Sprite.Texture, new Vector2(CollisionRectangle.X - 1, CollisionRectangle.Y + 1), null, color * Alpha, 0f, Vector2.Zero, 1f, SpriteEffects.None, Layer);
            }
        }
    }
}
