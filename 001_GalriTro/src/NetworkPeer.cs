/*
 * Drives a remote player from network packages instead of local input, on top of the shared Player
 * behaviour. The constructor stores the peer's Steam ID, takes the display name from Steam
 * friends, and builds packageDictionary, which maps each package's concrete type to the handler
 * that applies it. Handlers cast the package, then either overwrite physics and display fields
 * directly or call the Player creation methods to spawn the projectile, shield, laser or effect
 * the sender made. Local input, local state switches and kill writes are ignored, so packages are
 * what change this player.
 */
using System;
using System.CodeDom;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using NetPackage;
using Steamworks;
using GalriTro.Manager;
using GalriTro.Tools;

namespace GalriTro
{
    class NetworkPeer : Player
    {
        /// <summary>
        /// Last shield made by a ShieldState package, kept so a later inactive state can switch
        /// that same shield off.
        /// </summary>
        private Shield currentShield;
        /// <summary>
        /// Controlled projectile for this peer, created by a CreateControlled package or by the
        /// first ChangeDirectoion package, then steered by later ChangeDirectoion packages.
        /// </summary>
        private ControlledProjectile controlled;

        public NetworkPeer(string spriteName, Vector2 position, float layer, Rectangle collisionRectangle, int playerIndex, Color playerColor, bool phaseable, Ability playerAbility, int abilityIndex, CSteamID userID, byte skinIndex = 0) 
        : base(spriteName, position, layer, collisionRectangle, playerIndex, playerColor, phaseable, playerAbility, abilityIndex, skinIndex)
        {
            this.userID = userID;
            playerName = SteamFriends.GetFriendPersonaName(userID);
            // Lookups match the exact runtime type, so a subclass of a listed package type would
            // not find a handler. PlayerState goes to the IPackage overload of SwitchState,
            // because the State overload below is empty.
            this.packageDictionary = new Dictionary<Type, Action<IPackage>> {
                { typeof(PhysicsState), UpdatePosition },
                { typeof(Display), UpdateDisplay },
                { typeof(Animation), UpdateAnimation },
                { typeof(CreateProjectile), UpdateProjectile },
                { typeof(ShieldState), UpdateShield },
                { typeof(CreateIce), UpdateIce },
                { typeof(CreatePhase), UpdatePhase },
                { typeof(Teleport), CreateTeleport },
                { typeof(CreateBounce), UpdateBounce },
                { typeof(PlayerState), SwitchState },
                { typeof(CreatePortalProjectile), UpdatePortal },
                { typeof(Magnet), UpdateMagnet },
                { typeof(CreateLaser), UpdateLaser },
                { typeof(CreateExplosive), UpdateExplosive },
                { typeof(CreateControlled), CreateControlled },
                { typeof(ChangeDirectoion), UpdateControlled }
            };
        }

        public override void Reset()
        {
            if(GameSettings.LimitedAbilities)
            {
                PlayerAbility = Ability.None;
            }

            // Bullet rule: without OneBullet the peer always gets a bullet back; with OneBullet
            // and RandomSpawn it starts without one; with OneBullet alone HasBullet keeps whatever
            // value it already had.
            if (!GameSettings.OneBullet)
            {
                HasBullet = true;
            }
            else if (GameSettings.RandomSpawn)
            {
                HasBullet = false;
            }

            reset = true;
            cooldownTime = 0;
        }

        /// <summary>
        /// Empty so no local keyboard or gamepad reading moves a remote player; its movement
        /// arrives through PhysicsState packages.
        /// </summary>
        public override void HandleInput()
        {
        }

        /// <summary>
        /// Local state changes are dropped; only a PlayerState package reaches base.SwitchState,
        /// through the IPackage overload.
        /// </summary>
        public override void SwitchState(State nextState)
        {
        }

        /// <summary>
        /// Writes are discarded, so kill counts assigned locally for a peer never change it; reads
        /// return the base value.
        /// </summary>
        public override int Kills
        {
            get => base.Kills;
            set
            {
             
            }
        }

        public void SwitchState(IPackage package)
        {
            var state = (PlayerState)package;
            base.SwitchState((State)state.NewState);
        }

        public void CreateControlled(IPackage package)
        {
            var state = (CreateControlled)package;

            // Direction counts quarter turns: 0 gives (1,0), 1 gives about (0,1), 2 gives (-1,0),
            // 3 gives about (0,-1), the near-zero parts coming from float rounding of cos and sin.
            // Every directional handler below uses the same conversion.
            var dir = MathHelper.ToRadians(state.Direction * 90);
            var direction = new Vector2((float)Math.Cos(dir), (float)Math.Sin(dir));
            controlled = CreateControlled(new Vector2(state.X, state.Y), direction);
            if (controlled != null)
            {
                // spawnBullet is cleared on each projectile raised from a package, here and in the
                // other projectile handlers.
                controlled.spawnBullet = false;
            }
        }

        void UpdateControlled(IPackage package)
        {
            var state = (ChangeDirectoion)package;
            var dir = MathHelper.ToRadians(state.Direction * 90);
            if (controlled != null)
            {
                // Speed is the unit direction times 10, and the position is snapped to the
                // sender's, so each turn also corrects any drift.
                controlled.Velocity = new Vector2((float)Math.Cos(dir), (float)Math.Sin(dir)) * 10;
                controlled.Position.X = state.X;
                controlled.Position.Y = state.Y;
            }
            else
            {
                // With no controlled projectile yet, a new one is built at the sent position, 0.05
                // above the player's layer, and registered with EntityManager so it updates and
                // draws.
                controlled = new ControlledProjectile(new Vector2(state.X, state.Y), Layer + 0.05f, new Vector2((float)Math.Cos(dir), (float)Math.Sin(dir)) * 10, UniqueId, PlayerColor, PlayerIndex);
                EntityManager.AddEntity(controlled);
                controlled.spawnBullet = false;
            }
        }

        void UpdateLaser(IPackage package)
        {
            var state = (CreateLaser)package;
            CreateLaser(new Vector2(state.PositionX, state.PositionY), state.Direction);
        }

        void UpdateMagnet(IPackage package)
        {
            var pickupState = (Magnet)package;
            // Only the pickup whose network id and owner Steam ID both match the package is
            // dragged toward this peer; all others are left alone.
            var pickups = EntityManager.GetEntitiesWithId((int)EntityID.Bullet);
            foreach (BulletPickup p in pickups)
            {
                if (p != null && p.NetID == pickupState.BulletID && p.userID.m_SteamID == pickupState.UserID)
                {
                    p.DragToPlayer = this;
                }
            }
            // Starts this peer's ability cooldown.
            UseAbilityTimer();
        }

        void UpdateProjectile(IPackage package)
        {
            var state = (CreateProjectile)package;

            var dir = MathHelper.ToRadians(state.Direction * 90);
            var direction = new Vector2((float)Math.Cos(dir), (float)Math.Sin(dir));
            var proj = CreateProjectile(new Vector2(state.X, state.Y), direction);
            if (proj != null)
            {
                proj.spawnBullet = false;
            }
        }

        void UpdateShield(IPackage package)
        {
            var state = (ShieldState)package;

            // An active state always creates a fresh shield and replaces the stored reference; an
            // inactive state turns off only the stored one, and does nothing if none was made.
            if (state.IsActive)
            {
                currentShield = CreateShield();
            }
            else if (currentShield != null)
            {
                currentShield.IsActive = false;
                return;
            }
        }

        void UpdateIce(IPackage package)
        {
            var state = (CreateIce)package;
            
            var dir = MathHelper.ToRadians(state.Direction * 90);
            var direction = new Vector2((float)Math.Cos(dir), (float)Math.Sin(dir));
            CreateIce(new Vector2(state.X, state.Y), direction);
        }

        void UpdatePhase(IPackage package)
        {
            var state = (CreatePhase)package;

            var dir = MathHelper.ToRadians(state.Direction * 90);
            var direction = new Vector2((float)Math.Cos(dir), (float)Math.Sin(dir));
            Projectile proj = CreatePhase(new Vector2(state.X, state.Y), direction);

            if (proj != null)
            {
                proj.spawnBullet = false;
            }
        }

        void CreateTeleport(IPackage package)
        {
            var state = (Teleport)package;
            // Both blink marks use the peer's current Y, since Teleport carries only X
            // coordinates; each is drawn at half alpha.
            EntityManager.AddEntity(new BlinkEffect(new Vector2(state.StartX, Position.Y), PlayerColor) { Alpha = 0.5f });
            EntityManager.AddEntity(new BlinkEffect(new Vector2(state.EndX, Position.Y), PlayerColor) { Alpha = 0.5f });
            SoundEffectManager.PlaySound("Blink");
            UseAbilityTimer();
        }

        void UpdateBounce(IPackage package)
        {
            var state = (CreateBounce)package;

            var dir = MathHelper.ToRadians(state.Direction * 90);
            var direction = new Vector2((float)Math.Cos(dir), (float)Math.Sin(dir));
            Projectile proj = CreateBounce(new Vector2(state.X, state.Y), direction);
            if (proj != null)
            {
                proj.spawnBullet = false;
            }
        }

        void UpdatePortal(IPackage package)
        {
            var state = (CreatePortalProjectile)package;

            var dir = MathHelper.ToRadians(state.Direction * 90);
            var direction = new Vector2((float)Math.Cos(dir), (float)Math.Sin(dir));
            CreatePortal(new Vector2(state.X, state.Y), direction);
        }

        void UpdateExplosive(IPackage package)
        {
            var state = (CreateExplosive)package;

            var dir = MathHelper.ToRadians(state.Direction * 90);
            var direction = new Vector2((float)Math.Cos(dir), (float)Math.Sin(dir));
            CreateExplosive(new Vector2(state.X, state.Y), direction);
        }

        void UpdateDisplay(IPackage state)
        {
            var displayState = (Display)state;

            SpriteEffect = displayState.Mirrored ? SpriteEffects.FlipHorizontally : SpriteEffects.None;
            // face follows the sprite flip: -1 when mirrored, 1 otherwise.
            face = displayState.Mirrored ? -1 : 1;
        }

        void UpdateAnimation(IPackage state)
        {
            var animState = (Animation)state;
            CurrentFrame = animState.AnimationFrame;
        }

        void UpdatePosition(IPackage state)
        {
            var physicsState = (PhysicsState)state;
            // Position and velocity are overwritten, not blended, so the peer jumps to each
            // received state.
            Position.X = physicsState.X;
            Position.Y = physicsState.Y;
            velocity.X = physicsState.VelocityX;
            velocity.Y = physicsState.VelocityY;
        }

        public override void Update(GameTime gameTime)
        {
            base.Update(gameTime);

            // Set after base.Update so an invisible peer ends the frame with Alpha 0.
            if (PlayerState == State.Invisible)
            {
                Alpha = 0;
            }
            
        }
        /// <summary>
        /// Steam ID of the peer this object represents; the constructor also uses it to look up
        /// playerName.
        /// </summary>
        public CSteamID userID;
        public Dictionary<Type, Action<IPackage>> packageDictionary;
    }
}
