/*
 * The ordinary bullet counts a shot in the Steam stats when created and picks a collision outcome
 * from the ID of what it touches. A non-dashing player hit outside slow motion is knocked back,
 * and the kill goes to the shooter. A shield (ID 2) reflects the bullet and hands it to the
 * shield's owner. A portal (ID 61) sends it out of the creator's other portal, and anything else
 * goes to the base Projectile handling. Tile hits either ricochet, crack a fragile tile, or stop
 * the bullet and drop a pickup.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using GalriTro.Manager;

namespace GalriTro.Tools
{
    class BasicProjectile : Projectile
    {
        /// <summary>
        /// The collision box is a 3 by 3 square anchored at the spawn position.
        /// </summary>
        public BasicProjectile(Vector2 position, float layer, Vector2 velocity, int creatorId, Color color) : base("Bullet", position, layer, new Rectangle((int)position.X, (int)position.Y, 3, 3), velocity, creatorId, color)
        {
            if (Game1.IsSteamRunning)
            {
                Game1.StatsAndAchievements.bulletsFired++;
                // Setting storeStats flags the stats holder so the incremented counter gets saved.
                Game1.StatsAndAchievements.storeStats = true;
            }

            ID = 12;
        }

        public override void EntityCollision(Entity entity)
        {
            // An entity with the Frozen ID is cast to Player as well, so it must be a Player
            // instance.
            if (entity.ID == (int)EntityID.Player || entity.ID == (int)EntityID.Frozen)
            {
                // During slow motion a hit does nothing to the player, but the shield, portal and
                // fallback branches below still run.
                if (GameController.SlowMotion == false)
                {
                    var player = (Player)entity;
                    var attacker = (Player)EntityManager.GetEntityWithUniqueId(CreatorId);
                    // Only in NoChill mode does a landed hit raise the shooter's maximum
                    // horizontal speed, by 0.25 each time.
                    if (attacker != null && GameSettings.Gamemode != Mode.LastManStanding && player.PlayerState != Player.State.Dashing)
                    {
                        if (GameSettings.Gamemode == Mode.NoChill)
                        {
                            attacker.VelocityMax += new Vector2(0.25f, 0f);
                        }
                    }

                    // Dashing makes a player immune: no kill count, no knockback and no GotKilled
                    // event.
                    if (player.PlayerState != Player.State.Dashing)
                    {
                        if (attacker != null)
                            attacker.Kills++;
                        player.SwitchState(Player.State.Knockback);

                        // GotKilled receives the shooter; when the creator entity is no longer
                        // found, the victim is still knocked back but no event fires.
                        if (attacker != null)
                            player.GotKilled?.Invoke(attacker);
                    }
                }
            }

            // Velocity and the VxNew/VyNew pair are all negated together, as the tile ricochet
            // below also does. Taking the shield owner's CreatorId makes a later kill by this
            // bullet count for the player who reflected it.
            if (entity.ID == 2)
            {
                var player = (Player) EntityManager.GetEntityWithUniqueId(entity.CreatorId);
                Velocity *= -1;
                VxNew *= -1;
                VyNew *= -1;
                SoundEffectManager.PlaySound("Reflect");
                Color = player.PlayerColor;
                CreatorId = entity.CreatorId;
            }
            else if (entity.ID == 61)
            {
                // The bullet searches for the other portal with the same creator that has not yet
                // disappeared, exits there, and then marks both portals as gone so the pair works
                // once.
                var portal = (Portal) entity;

                if (!portal.disapear)
                {
                    foreach (Portal p in EntityManager.GetEntitiesWithId(61))
                    {
                        if (p != null)
                        {
                            if (p.CreatorId == entity.CreatorId && p != entity && !p.disapear)
                            {
                                // The exit portal's facing sets the outgoing direction: a flipped
                                // portal sends the bullet left, an unflipped one sends it right,
                                // reversing it if needed.
                                if (p.SpriteEffect == SpriteEffects.FlipHorizontally && Velocity.X > 0 ||
                                    p.SpriteEffect == SpriteEffects.None && Velocity.X < 0)
                                {
                                    Velocity *= -1;
                                    VxNew *= -1;
                                    VyNew *= -1;
                                }
                                
                                Position.X = p.CollisionRectangle.X;
                                // The vertical offset from the entry portal's Y+8 line is kept at
                                // the exit; entering 3 pixels below it places the bullet 3 pixels
                                // below the exit's Y+8.
                                Position.Y = p.CollisionRectangle.Y + 8 + (Position.Y - (portal.CollisionRectangle.Y + 8));

                                p.disapear = true;
                                portal.disapear = true;

                                // With limited abilities, passing through a portal pair removes
                                // the shooter's ability and sets AbilityIndex to -1.
                                if (GameSettings.LimitedAbilities)
                                {
                                    var player = (Player) EntityManager.GetEntityWithUniqueId(CreatorId);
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
            }
            else
            {
                base.EntityCollision(entity);
            }
        }

        public override void TileCollision(Manager.Extras tile)
        {
            // The base call sets tileCollision, which decides whether anything below runs.
            base.TileCollision(tile);

            if (tileCollision)
            {
                // A ricochet tile only reflects while visible (realAlpha above zero); an invisible
                // one falls through to the fragile and stop branches.
                if (tile.ricochet && tile.realAlpha > 0f)
                {
                    HitAnimation();
                    
                    Velocity *= -1;
                    VxNew *= -1;
                    VyNew *= -1;
                    SoundEffectManager.PlaySound("Reflect");
                }
                else if(tile.fragile)
                {
                    // The fragile tile is started with the shooter as the player passed in; the
                    // bullet keeps flying unless the tile is also solid, in which case it stops
                    // like a wall.
                    ExtraTiles extra = (ExtraTiles)tile;
                    extra.StartFragile((Player)EntityManager.GetEntityWithUniqueId(CreatorId));
                    if (tile.solid)
                    {
                        DropBullet();
                        HitAnimation();

                        VxNew = 0;
                        VyNew = 0;
                        Velocity = Vector2.Zero;

                        IsActive = false;
                    }
                }
                else
                {

                    // Any other tile stops the bullet: it drops a pickup, plays the hit animation,
                    // zeroes all velocity fields and deactivates.
                    DropBullet();

                    HitAnimation();

                    VxNew = 0;
                    VyNew = 0;

                    Velocity = Vector2.Zero;
                    IsActive = false;
                }
            }
        }
    }
}
