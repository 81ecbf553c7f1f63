/*
 * The local player in a networked match runs each base Player action, then broadcasts a NetPackage
 * through the Networker so peers can mirror it. Facing, ammo, animation frame and state are sent
 * when set, the first three only on an actual change. Position and the state of tracked dropped
 * bullets are streamed every Update over the unreliable channel. Dropped bullets get a per-player
 * NetID plus the local Steam ID and stay tracked in droppedBullet until inactive; a pickup by this
 * player announces their destruction.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Steamworks;
using GalriTro.Manager;

namespace GalriTro.Tools
{

    class ClientPeer : Player
    {
        
        /// <summary>
        /// Next NetID for a dropped bullet; being a byte, it wraps from 255 back to 0.
        /// </summary>
        public byte bulletID;
        public void OnBulletPicked(BulletPickup bullet, Player player)
        {
            // Only this player's own pickups are broadcast, naming the bullet by its NetID and its
            // owner's Steam ID.
            if (player == this)
            {
                networker.BroadcastPackage(new NetPackage.DestroyBullet(bullet.NetID, bullet.userID.m_SteamID), EP2PSend.k_EP2PSendReliable);
            }
        }

        public ClientPeer(string spriteName, Vector2 position, float layer, Rectangle collisionRectangle, int playerIndex, Color playerColor, bool phaseable, Ability playerAbility, int abilityIndex, Network.Networker networker, byte skinIndex = 0) : base(spriteName, position, layer, collisionRectangle, playerIndex, playerColor, phaseable, playerAbility, abilityIndex, skinIndex)
        {
            this.networker = networker;
            playerName = "You";
            // With this subscription, each GotKilled raised on this player updates a score and
            // broadcasts it.
            GotKilled += OnGotKilled;
            droppedBullet = new List<BulletPickup>();

        }

        private readonly Network.Networker networker;

        /// <summary>
        /// The flip flag is read from SpriteEffect before base.Face is assigned, and nothing is
        /// sent when the value is unchanged.
        /// </summary>
        public override int Face { get => base.Face; internal set
            {
                if (face != value)
                {
                    networker.BroadcastPackage(new NetPackage.Display(SpriteEffect == SpriteEffects.FlipHorizontally), EP2PSend.k_EP2PSendUnreliableNoDelay);
                    base.Face = value;
                }
            }
        }

        private readonly List<BulletPickup> droppedBullet;

        public override bool HasBullet
        {
            get => base.HasBullet; set
            {
                if (hasBullet != value)
                {
                    // Ammo changes go over the reliable channel with the local Steam ID, so peers
                    // know whose ammo changed.
                    networker.BroadcastPackage(new NetPackage.AmmoState(value, Steamworks.SteamUser.GetSteamID().m_SteamID), EP2PSend.k_EP2PSendReliable);   
                    base.HasBullet = value;
                }
            }
        }

        internal override int CurrentFrame { get => base.CurrentFrame; set
            {
                if (currentFrame != value)
                {
                    // The frame index is sent as a byte on the unreliable no-delay channel, so a
                    // lost frame update is simply skipped.
                    networker.BroadcastPackage(new NetPackage.Animation( (byte)value), EP2PSend.k_EP2PSendUnreliableNoDelay);
                    base.CurrentFrame = value;
                }
            }
        }

        /// <summary>
        /// The setter ignores assignments, so code such as attacker.Kills++ in BasicProjectile
        /// leaves this player's score alone; only OnGotKilled changes kills.
        /// </summary>
        public override int Kills { get => this.kills; set { } }

        /// <summary>
        /// The argument is the killer: a self-kill costs one point but never goes below zero, while
        /// any other killer is cast to NetworkPeer and gains one.
        /// </summary>
        private void OnGotKilled(Player player)
        {
            if (player == this)
            {
                kills = Math.Max(kills - 1, 0);
            }
            else
            {
                ((NetworkPeer)player).kills += 1;
            }

            // The killer's new score is sent as a byte, so values above 255 wrap, along with the
            // Steam ID of whoever owns that score.
            networker.BroadcastPackage(new NetPackage.ScoreState((byte)player.Kills, player == this ? Steamworks.SteamUser.GetSteamID().m_SteamID : ((NetworkPeer)player).userID.m_SteamID), EP2PSend.k_EP2PSendUnreliableNoDelay);
        }


        /// <summary>
        /// Stamps the bullet with the next NetID and the local Steam ID, tracks it for state
        /// streaming and pickup events, and announces it reliably.
        /// </summary>
        private void OnBulletDropped(BulletPickup bullet)
        {
            bullet.NetID = this.bulletID;
            bullet.userID = Steamworks.SteamUser.GetSteamID();            
            droppedBullet.Add(bullet);
            bullet.PickedUp += OnBulletPicked;
            this.bulletID++;
            networker.BroadcastPackage(new NetPackage.CreateBullet(bullet.Position.X, bullet.Position.Y, bullet.Velocity.X, bullet.Velocity.Y, bullet.NetID, false), EP2PSend.k_EP2PSendReliable);
        }

        private void ControlledChanged(Vector2 position, Vector2 direction)
        {
            // Degrees divided by 90 and truncated toward zero: (1,0) gives 0, (0,1) gives 1,
            // (-1,0) gives 2, (0,-1) gives -1, and a 45 degree diagonal gives 0.
            sbyte dir = (sbyte)(MathHelper.ToDegrees((float)Math.Atan2(direction.Y, direction.X)) / 90);

            networker.BroadcastPackage(new NetPackage.ChangeDirectoion(position.X, position.Y, dir), EP2PSend.k_EP2PSendReliable);
        }


        internal override ControlledProjectile CreateControlled(Vector2 position, Vector2 direction)
        {
            var controlled = base.CreateControlled(position, direction);

            if (controlled != null)
            {
                controlled.ChangedDirection += ControlledChanged;
                controlled.bulletDropped += OnBulletDropped;

                sbyte dir = (sbyte)(MathHelper.ToDegrees((float)Math.Atan2(direction.Y, direction.X)) / 90);

                // The spawn point sent is the position moved one step along the direction, cut
                // down to short values.
                networker.BroadcastPackage(new NetPackage.CreateControlled((short)(position.X + direction.X), (short)(position.Y + direction.Y), dir), EP2PSend.k_EP2PSendReliable);
            }

            return controlled;
        }

        internal override Projectile CreateProjectile(Vector2 position, Vector2 direction)
        {
            var projectile = base.CreateProjectile(position, direction);

            if (projectile != null)
            {
                projectile.bulletDropped += OnBulletDropped;

                sbyte dir = (sbyte)(MathHelper.ToDegrees((float)Math.Atan2(direction.Y, direction.X)) / 90);

                networker.BroadcastPackage(new NetPackage.CreateProjectile((short)(position.X + direction.X), (short)(position.Y + direction.Y), dir), EP2PSend.k_EP2PSendReliable);
            }

            return projectile;
        }

        internal override BulletPickup SpawnBullet(BulletPickup bullet)
        {
            // The pickup returned by the base spawn is the one given a NetID and tracked for the
            // network.
            var spawned = base.SpawnBullet(bullet);

            this.OnBulletDropped(spawned);

            return bullet;
        }

        internal override Laser CreateLaser(Vector2 position, int direction)
        {
            var laser = base.CreateLaser(position, direction);

            // Lasers and explosives are announced on the unreliable channel, unlike the other
            // creations here.
            networker.BroadcastPackage(new NetPackage.CreateLaser((short)position.X, (short)position.Y, (sbyte)direction), EP2PSend.k_EP2PSendUnreliableNoDelay);

            return laser;
        }

        internal override ExplosiveProjectile CreateExplosive(Vector2 position, Vector2 direction)
        {
            var explosive = base.CreateExplosive(position, direction);

            if (explosive != null)
            {
                sbyte dir = (sbyte)(MathHelper.ToDegrees((float)Math.Atan2(direction.Y, direction.X)) / 90);


                networker.BroadcastPackage(new NetPackage.CreateExplosive((short)(position.X + direction.X), (short)(position.Y + direction.Y), dir), EP2PSend.k_EP2PSendUnreliableNoDelay);
            }

            return explosive;
        }

        internal override BulletPickup UseMagnet()
        {
            var bullet = base.UseMagnet();

            if (bullet != null)
            {              
                // The magnetized bullet is named by its NetID and owner Steam ID so peers can find
                // their copy.
                networker.BroadcastPackage(new NetPackage.Magnet(bullet.NetID, bullet.userID.m_SteamID), EP2PSend.k_EP2PSendReliable);
            }

            return bullet;
        }

        internal override Shield CreateShield()
        {
            var shield = base.CreateShield();

            networker.BroadcastPackage(new NetPackage.ShieldState(true), EP2PSend.k_EP2PSendReliable);


            return shield;
        }

        /// <summary>
        /// Sends the false shield state, matching the true state that CreateShield sends.
        /// </summary>
        public void DestroyShield()
        {
            networker.BroadcastPackage(new NetPackage.ShieldState(false), EP2PSend.k_EP2PSendReliable);
        }

        internal override IceProjectile CreateIce(Vector2 position, Vector2 direction)
        {
            var ice = base.CreateIce(position, direction);

            sbyte dir = (sbyte)(MathHelper.ToDegrees((float)Math.Atan2(direction.Y, direction.X)) / 90);

            networker.BroadcastPackage(new NetPackage.CreateIce((short)(position.X + direction.X), (short)(position.Y + direction.Y), dir), EP2PSend.k_EP2PSendReliable);

            return ice;
        }

        internal override PhaseProjectile CreatePhase(Vector2 position, Vector2 direction)
        {
            var phase = base.CreatePhase(position, direction);

            if (phase != null)
            {
                phase.bulletDropped += OnBulletDropped;
                sbyte dir = (sbyte)(MathHelper.ToDegrees((float)Math.Atan2(direction.Y, direction.X)) / 90);

                networker.BroadcastPackage(new NetPackage.CreatePhase((short)(position.X + direction.X), (short)(position.Y + direction.Y), dir), EP2PSend.k_EP2PSendReliable);
            }

            return phase;
        }

        internal override Vector2 Teleport(Vector2 position)
        {
            var newPos = base.Teleport(position);

            // Only X values are sent: the requested one and the one the base Teleport returned.
            networker.BroadcastPackage(new NetPackage.Teleport((short)position.X, (short)newPos.X), EP2PSend.k_EP2PSendReliable);

            return newPos;
        }

        internal override BounceProjectile CreateBounce(Vector2 position, Vector2 direction)
        {
            var bounce = base.CreateBounce(position, direction);

            if (bounce != null)
            {
                bounce.bulletDropped += OnBulletDropped;
                sbyte dir = (sbyte)(MathHelper.ToDegrees((float)Math.Atan2(direction.Y, direction.X)) / 90);


                networker.BroadcastPackage(new NetPackage.CreateBounce((short)(position.X + direction.X), (short)(position.Y + direction.Y), dir), EP2PSend.k_EP2PSendReliable);
            }

            return bounce;
        }

        internal override PortalProjectile CreatePortal(Vector2 position, Vector2 direction)
        {
            var portal = base.CreatePortal(position, direction);
            sbyte dir = (sbyte)(MathHelper.ToDegrees((float)Math.Atan2(direction.Y, direction.X)) / 90);


            networker.BroadcastPackage(new NetPackage.CreatePortalProjectile((short)(position.X + direction.X), (short)(position.Y + direction.Y), dir), EP2PSend.k_EP2PSendReliable);


            return portal;
        }

        public override void SwitchState(State nextState)
        {
            base.SwitchState(nextState);
            // The state goes out after the base switch, as the byte value of the State enum.
            networker.BroadcastPackage(new NetPackage.PlayerState((byte)nextState), EP2PSend.k_EP2PSendReliable);
        }

        public override void Update(GameTime gameTime)
        {
            base.Update(gameTime);

            // No physics state is streamed during knockback or death.
            if (this.PlayerState != State.Knockback && this.PlayerState != State.Dead)
            {
                networker.BroadcastPackage(new NetPackage.PhysicsState(Position.X, Position.Y, velocity.X, velocity.Y), EP2PSend.k_EP2PSendUnreliableNoDelay);
            }

            // Walking the list backwards lets RemoveAt drop inactive bullets without skipping the
            // next entry.
            for (int i = droppedBullet.Count - 1; i >= 0; i--)
            {
                if (droppedBullet[i].IsActive)
                {
                    networker.BroadcastPackage(new NetPackage.BulletState(droppedBullet[i].Position.X, droppedBullet[i].Position.Y, droppedBullet[i].Velocity.X, droppedBullet[i].Velocity.Y, droppedBullet[i].NetID), EP2PSend.k_EP2PSendUnreliableNoDelay);
                }
                else
                {
                    droppedBullet.RemoveAt(i);
                }
            }
        }
    }
}
