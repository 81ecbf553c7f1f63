/*
 * Drives one controller-operated character: each frame it reads that controller, turns the input
 * into velocity according to PlayerState, and moves through map tiles and solid entities using
 * sub-pixel accumulation and screen-edge wrap-around. Update dispatches on PlayerState, which only
 * SwitchState assigns; SwitchState runs the old state's exit actions before the new state's entry
 * actions and starts the timers that later Update branches poll. The ability button goes through
 * UseAbility to a Create method or a state change. UseAbilityTimer then starts the cooldown or,
 * under LimitedAbilities, removes the ability. Draw renders the sprite and its overlays from
 * fields that Update maintains.
 */
namespace GalriTro
{
    using Microsoft.Xna.Framework;
    using Microsoft.Xna.Framework.Graphics;
    using Microsoft.Xna.Framework.Input;
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using GalriTro.Input;
    using GalriTro.Manager;
    using GalriTro.Time;
    using GalriTro.Tools;

    /// <summary>
    /// Player class
    /// </summary>
    internal class Player : Entity
    {
        /// <summary>
        /// Player's velocity
        /// </summary>
        internal Vector2 velocity;

        /// <summary>
        /// Trail Particle List
        /// </summary>
        public List<PlayerTrail> trails;

        /// <summary>
        /// Pre-rendered trails target
        /// </summary>
        public RenderTarget2D trailsTarget;

        /// <summary>
        /// Player's variable CollisionRectangle
        /// </summary>
        private Rectangle rectangleOffset;

        /// <summary>
        /// maximum velocity
        /// </summary>
        public Vector2 VelocityMax;

        /// <summary>
        /// Temporary time stared at
        /// </summary>
        private float timeStared;

        /// <summary>
        /// Tells if player can stick
        /// </summary>
        private bool canStick;

        /// <summary>
        /// Tells if player is on wall
        /// </summary>
        private bool sticking;

        /// <summary>
        /// Splash if not already splashed
        /// </summary>
        private bool splash;

        /// <summary>
        /// acceleration when on ground
        /// </summary>
        private const float DEFAULT_ACCELRATION = 0.5f;

        /// <summary>
        /// friction when on ground
        /// </summary>
        private const float DEFAULT_FRICTION = 1;

        /// <summary>
        /// acceleration when in the air
        /// </summary>
        private const float AIR_ACCELERATION = 0.25f;

        /// <summary>
        /// Friction when in the air
        /// </summary>
        private const float AIR_FRICTION = 0.5f;

        /// <summary>
        /// gravity constant without increaser
        /// </summary>
        private const float DEFAULT_GRAVITY = 0.25f;

        /// <summary>
        /// gravity when sliding down walls
        /// </summary>
        private const float SLIDE_GRAVITY = 0.1f;

        /// <summary>
        /// X axis
        /// </summary>
        private float xAxis;

        /// <summary>
        /// Y axis
        /// </summary>
        private float yAxis;

        /// <summary>
        /// jump height
        /// </summary>
        private float jumpHeight;

        /// <summary>
        /// last wall jump
        /// </summary>
        private int wLast;

        /// <summary>
        /// Cooldown time for firing laser
        /// </summary>
        public float cooldownTime;

        /// <summary>
        /// whether player has a bullet
        /// </summary>
        internal bool hasBullet;

        /// <summary>
        /// Airborne timer trigger
        /// </summary>
        private bool airTrigger;

        /// <summary>
        /// preciese location of player
        /// </summary>
        public double CX, CY;

        /// <summary>
        /// Whole number verical velocity
        /// </summary>
        private int vyNew;

        /// <summary>
        /// Whole number horizontal velocity
        /// </summary>
        private int vxNew;

        /// <summary>
        /// amount you get pushed back when dying
        /// </summary>
        private Vector2 knockback;

        /// <summary>
        /// amount you move with a moving platform
        /// </summary>
        private Vector2 velocityPlatform;

        /// <summary>
        /// Direction the player is facing
        /// </summary>
        internal int face;

        /// <summary>
        /// this tells the fade out of the flame box
        /// </summary>
        private bool fading;

        /// <summary>
        /// this is the amount indicating the fade out of the flame box
        /// </summary>
        private float flameAlpha;

        /// <summary>
        /// Artistic Squash and Stretch value
        /// </summary>
        private float scale;

        /// <summary>
        /// the bullet arrow indicator length
        /// </summary>
        private float arrowLength;

        /// <summary>
        /// whether the player is inside a one way platform
        /// </summary>
        private bool insidePlatform;

        /// <summary>
        /// last velocity
        /// </summary>
        private float lastVY;

        /// <summary>
        /// temporary acceleration
        /// </summary>
        private float tempAcc;

        /// <summary>
        /// temp friction
        /// </summary>
        private float tempFric;

        /// <summary>
        /// amount of kills player has
        /// </summary>
        internal int kills;

        /// <summary>
        /// amount of deaths player has
        /// </summary>
        public int Deaths;

        /// <summary>
        /// amount of points player has
        /// </summary>
        public int Points;

        /// <summary>
        /// index of the special effect
        /// </summary>
        private int index;

        /// <summary>
        /// Action for when the player gets killed
        /// </summary>
        public Action<Player> GotKilled;

        /// <summary>
        /// the players original color
        /// </summary>
        private readonly Color playerColor;

        /// <summary>
        /// the current trail color
        /// </summary>
        private Color curColor;

        /// <summary>
        /// whether a player has been reset
        /// </summary>
        internal bool reset;

        /// <summary>
        /// whether the player was on the ground last frame
        /// </summary>
        public bool lastOnGround;

        /// <summary>
        /// the players name
        /// </summary>
        internal string playerName;

        /// <summary>
        /// The player's ability
        /// </summary>
        public Ability PlayerAbility;

        /// <summary>
        /// ability timer
        /// </summary>
        public int AbilityIndex;

        /// <summary>
        /// Basic squash using scale
        /// </summary>
        public Vector2 scaleFloat;

        /// <summary>
        /// skin index
        /// </summary>
        private readonly byte skinIndex;

        /// <summary>
        /// Get the amount of time to cling to walls
        /// </summary>
        private const int CLING_TIME = 200;

        /// <summary>
        /// clinging timer
        /// </summary>
        private readonly Timer clingTimer = new Timer(CLING_TIME);

        /// <summary>
        /// the special ability timer gotten per character and allows them to regenerate their special bullet or ability
        /// </summary>
        public Timer abilityTimer;

        /// <summary>
        /// Get the amount of time until the player enters freefall
        /// </summary>
        private const int AIR_TIME = 30;

        /// <summary>
        /// Timer for freefall
        /// </summary>
        private readonly Timer airTimer = new Timer(AIR_TIME);

        /// <summary>
        /// Get the amount of time you're frozen for
        /// </summary>
        private const int FROZEN_TIME = 1000;

        /// <summary>
        /// Timer for being frozen
        /// </summary>
        private readonly Timer frozenTimer = new Timer(FROZEN_TIME);

        /// <summary>
        /// Get the amount of time you're knocked back for
        /// </summary>
        private const int KNOCKBACK_TIME = 2000;

        /// <summary>
        /// Timer for being knocked back
        /// </summary>
        private readonly Timer knockbackTimer = new Timer(KNOCKBACK_TIME);

        /// <summary>
        /// Get the amount of time player has been invurnable
        /// </summary>
        private const int INVURNABLE_TIME = 1500;

        /// <summary>
        /// Timer for being invurnable
        /// </summary>
        private readonly Timer invurnableTimer = new Timer(INVURNABLE_TIME);

        /// <summary>
        /// Get the amount ice creates icicles in milliseconds
        /// </summary>
        private const int ICE_TIME = 40;

        /// <summary>
        /// Timer for the ice effect animation
        /// </summary>
        private readonly Timer iceTimer = new Timer(ICE_TIME);

        /// <summary>
        /// Get the amount of time player has been dashed for
        /// </summary>
        private const int DASH_TIME = 100;

        /// <summary>
        /// Timer for being dashed
        /// </summary>
        private readonly Timer dashingTimer = new Timer(DASH_TIME);

        /// <summary>
        /// Get the amount of time you have to charge up for
        /// </summary>
        private const int CHARGE_TIME = 2000;

        /// <summary>
        /// amount of time you can hold down the fireAbility before it times out
        /// </summary>
        private const int LASER_HOLD_TIME = 6000;

        /// <summary>
        /// Timer for charging
        /// </summary>
        private readonly Timer chargingTimer = new Timer(8000);

        /// <summary>
        /// jump input state
        /// </summary>
        internal InputState jump;

        /// <summary>
        /// fire bullet input state
        /// </summary>
        internal InputState fireBullet;

        /// <summary>
        /// fire ability input state
        /// </summary>
        internal InputState fireAbility;

        /// <summary>
        /// if player has bullet
        /// </summary>
        public virtual bool HasBullet
        {
            // Wraps hasBullet. Nearly all code in this class, the constructor being the exception,
            // reads and writes HasBullet rather than the field. An override here therefore changes
            // firing, double jumps, stealing, the magnet, trails and the idle glow.
            get => hasBullet;
            set => hasBullet = value;
        }

        /// <summary>
        /// kills relevant to leaderboard
        /// </summary>
        public virtual int Kills
        {
            // Every change to the count in this class goes through this property. Kills rises by
            // one for each stomp kill in the Falling branch. It drops by one, never below zero,
            // for a spike death in Deathmatch or NoChill.
            get => kills;
            set => kills = value;
        }

        /// <summary>
        /// returns true if there is x input
        /// </summary>
        public bool Moving => xAxis != 0;

        /// <summary>
        /// returns true if you're bumping into a wall on the left
        /// </summary>
        public bool CollisionLeft => PlaceMeetingTiles(-1, 0) || PlaceMeetingRectangle(-1, 0, EntityManager.GetSolidEntities());

        /// <summary>
        /// returns true if you're bumping into a wall on the right
        /// </summary>
        public bool CollisionRight => PlaceMeetingTiles(1, 0) || PlaceMeetingRectangle(1, 0, EntityManager.GetSolidEntities());

        /// <summary>
        /// returns true if your colliding with the ground;
        /// </summary>
        public bool OnGround => PlaceMeetingTiles(0, 1) || PlaceMeetingRectangle(0, 1, EntityManager.GetSolidEntities());

        /// <summary>
        /// Index of the player
        /// </summary>
        public int PlayerIndex { get; }

        /// <summary>
        /// Current State of the player
        /// </summary>
        internal State PlayerState { get; private set; }

        /// <summary>
        /// the direction the player is facing
        /// </summary>
        public virtual int Face
        {
            // HandleInput writes Face and keeps the old value when xAxis is zero, so the last
            // horizontal direction persists while idle. Everywhere else this class reads the face
            // field directly.
            get => face;
            internal set => face = value;
        }

        /// <summary>
        /// Players color
        /// </summary>
        public Color PlayerColor => playerColor;

        /// <summary>
        /// the cooldown time
        /// </summary>
        public float CooldownTime => cooldownTime;

        /// <summary>
        /// player States
        /// </summary>
        public enum State : byte
        {
            /// <summary>
            /// Update's switch has a branch for every member except Dead. A dead player does not
            /// move, but the flame, arrow and base.Update steps after the switch still run.
            /// Invurnable and Invisible share InvisibleMovement but differ in SwitchState's entry
            /// and exit actions. They also differ in Move, which skips the landing squash for
            /// Invurnable and the trail for Invisible.
            /// </summary>
            Default,
            Knockback,
            Invurnable,
            Invisible,
            Dead,
            Frozen,
            Dashing,
            Falling,
            Charging
        }

        /// <summary>
        /// Ability enum
        /// </summary>
        public enum Ability
        {
            /// <summary>
            /// UseAbilityTimer uses each value as the abilityTimer interval, and the constructor
            /// uses it as the starting ElapsedTime, so the number is the cooldown length. Each
            /// value is also the member's identity, so values must stay distinct. Two equal values
            /// would collide as case labels in UseAbility's switch, and near-equal pairs such as
            /// 10000 and 10001 keep them apart.
            /// </summary>
            None = -1,
            Shield = 12500,
            Ice = 8500,
            /// <summary>
            /// DoubleJump has no case in UseAbility. The airborne jump code in Update's Default
            /// branch checks for it directly and spends the bullet instead of starting a cooldown.
            /// </summary>
            DoubleJump = 1,
            PhaseBullet = 9000,
            Explosive = 7000,
            Blink = 10000,
            Bounce = 8000,
            Magnet = 10001,
            Invulnerable = 11000,
            ControlledBullet = 9001,
            Dash = 11001,
            Smash = 10500,
            /// <summary>
            /// Portal has the shortest cooldown. Under LimitedAbilities, UseAbilityTimer keeps it
            /// until the player owns an even, non-zero number of portal bullets, so portals are
            /// spent in pairs.
            /// </summary>
            Portal = 250,
            /// <summary>
            /// Laser enters the Charging state instead of firing at once. The beam is only created
            /// when the button is released after at least CHARGE_TIME of charge.
            /// </summary>
            Laser = 10501,
        }

        /// <summary>
        /// direction it's moving in
        /// </summary>
        public Vector2 Knockback { set => knockback = value; }

        /// <summary>
        /// Constructor for the player class
        /// </summary>
        /// <param name="spriteName">name of sprite</param>
        /// <param name="position">draw position</param>
        /// <param name="layer">draw layer</param>
        /// <param name="collisionRectangle">collision rectangle</param>
        /// <param name="playerIndex">this player's index</param>
        public Player(string spriteName, Vector2 position, float layer, Rectangle collisionRectangle, int playerIndex, Color playerColor, bool phaseable, Ability playerAbility, int abilityIndex, byte skinIndex = 0) : base(spriteName, position, layer, collisionRectangle)
        {
            // Starting physics: horizontal cap 3, vertical cap 15, jump speed 5, facing right
            // (face 1) and holding a bullet. The caps are in velocity units that Move multiplies
            // by Game1.Delta to get pixels.
            PlayerIndex = playerIndex;
            this.playerColor = playerColor;
            PlayerAbility = playerAbility;
            AbilityIndex = abilityIndex;
            this.skinIndex = skinIndex;
            lastOnGround = true;
            curColor = playerColor;
            VelocityMax = new Vector2(3, 15);
            jumpHeight = 5;
            arrowLength = 0;
            trails = new List<PlayerTrail>();
            // The render target covers the whole screen because Draw blits it at the origin, at
            // half opacity, just behind the player.
            trailsTarget = new RenderTarget2D(Game1.Graphics.GraphicsDevice, Game1.ScreenSize.X, Game1.ScreenSize.Y);
            face = 1;
            hasBullet = true;
            scaleFloat = new Vector2(1, 1);
            rectangleOffset = new Rectangle(0, 0, 0, 0);
            MillisecondsPerFrame = 0;
            // The cooldown timer starts with interval 0 but Elapsed already true, so the ability
            // can be used on the first frame. ElapsedTime is seeded with the ability's value, so
            // for positive values the clamped cooldown overlay in Draw reads as finished until
            // UseAbilityTimer sets a real interval.
            abilityTimer = new Timer(0) { ElapsedTime = (int)PlayerAbility, Elapsed = true };
            Phaseable = phaseable;
            // Casting the index to the XNA PlayerIndex enum names the player after the enum
            // member: index 0 becomes "Player One" and 3 becomes "Player Four". An index outside
            // the enum prints as its number.
            playerName = "Player " + ((PlayerIndex)PlayerIndex).ToString();
            // One animation frame per sheet column. AnimationRectangle picks the column from
            // CurrentFrame and the row from skinIndex.
            TotalFrames = SpriteManager.GetSprite(spriteName).Columns;
        }

        /// <summary>
        /// More clean up the lingering input state
        /// </summary>
        public override void Dispose()
        {
            // Releases everything this player holds: it resets the colour on this player's input,
            // removes its sprite registration, and disposes all nine timers and the trail render
            // target.
            Game1.Input[PlayerIndex].ResetColor();
            SpriteManager.RemoveSprite(Sprite.SpriteName);
            airTimer.Dispose();
            frozenTimer.Dispose();
            knockbackTimer.Dispose();
            invurnableTimer.Dispose();
            iceTimer.Dispose();
            dashingTimer.Dispose();
            chargingTimer.Dispose();
            clingTimer.Dispose();
            abilityTimer.Dispose();
            trailsTarget.Dispose();
        }

        /// <summary>
        /// reset player position to a random location that's at the top of the map or entity
        /// </summary>
        public virtual void Reset()
        {
            // set our splash to true
            splash = true;

            // initialize the list of providing
            List<Point> locations = new List<Point>();

            // this detects which tiles are solid so that our code can figure out which side of the characters are solid
            List<int> solidTiles = new List<int>();

            // list of tiles that are spikes
            List<int> spikeTiles = new List<int>();

            // go through all the extra tiles..
            foreach (ExtraTiles t in Map.ExtraTiles)
                if (t.solid && solidTiles.IndexOf(t.tileID) == -1)
                {
                    // Classifies extra-tile ids. Ids that are solid but neither spike nor fragile
                    // count as spawnable floor, so a breakable floor never qualifies. Ids reaching
                    // the else branch that are spikes are kept as hazards.
                    if (!t.spike && !t.fragile)
                    {
                        solidTiles.Add(t.tileID);
                    }
                }
                else if (t.spike && spikeTiles.IndexOf(t.tileID) == -1)
                    spikeTiles.Add(t.tileID);

            // go through all the tiles..
            List<int> solidMapTiles = new List<int>();

            // adds the right tiles to solid list
            foreach (CollisionTiles t in Map.CollisionTiles)
            {
                // Collects the distinct ids of solid map collision tiles; IndexOf keeps each id
                // once. Together with the extra-tile lists above, these ids decide which grid
                // cells are open and which are floor.
                if (t.solid)
                {
                    if (solidMapTiles.IndexOf(t.tileID) == -1)
                        solidMapTiles.Add(t.tileID);
                }
            }

            // go through all the tiles..
            for (int i = 0; i < Map.Tiles.GetLength(1); i++)
            {
                // Map.Tiles is indexed [row, column]. The outer loop walks columns (dimension 1)
                // and the inner loop walks rows (dimension 0). A hit is stored as Point(column,
                // row) so that X and Y can be multiplied by 16 into pixels below.
                for (int j = 0; j < Map.Tiles.GetLength(0); j++)
                {
                    // A candidate cell must hold no solid map tile, no solid extra tile and no
                    // spike, and the cell above must not be a solid map tile. The Math.Max clamp
                    // makes row 0 test itself as its own upper neighbour.
                    if (!solidMapTiles.Contains(Map.Tiles[j, i]) && !solidTiles.Contains(Map.Entities[j, i]) && !spikeTiles.Contains(Map.Entities[j, i]) && !solidMapTiles.Contains(Map.Tiles[Math.Max(j - 1, 0), i]))
                    {
                        // The cell below must be a solid map tile or a solid extra tile, giving a
                        // floor to stand on. Math.Min clamps the bottom row so it tests itself.
                        if (solidMapTiles.Contains(Map.Tiles[Math.Min(j + 1, Map.Tiles.GetLength(0) - 1), i]) || solidTiles.Contains(Map.Entities[Math.Min(j + 1, Map.Tiles.GetLength(0) - 1), i]))
                        {
                            locations.Add(new Point(i, j));
                        }
                    }
                }
            }

            // Shuffling makes each respawn try the candidate cells in a different random order.
            Scripts.Shuffle(locations);

            int k = 0;

            // Clearance box 128 pixels wide. Its offset of 56 centres it on the 16-pixel cell,
            // since 56 + 8 = 64, half of 128. Each candidate is tested with
            // Scripts.PlaceMeetingPosition against the player entities using this box.
            var spawnRectangle = new Rectangle(56, 56, 128, 128);

            // Tries candidates in order until one fits. The loop ends only on success or when
            // IsActive turns false.
            while (IsActive)
            {
                Point spawn = locations[k];
                // Converts the candidate grid cell to pixels: cell (5, 10) becomes (80, 160). The
                // collision rectangle moves first because PlaceMeetingTiles and
                // PlaceMeetingRectangle below test this rectangle, not Position.
                CollisionRectangle = new Rectangle(spawn.X * 16, spawn.Y * 16, CollisionRectangle.Width, CollisionRectangle.Height);

                Entity[] spawnExceptions = EntityManager.GetEntitiesWithId((int)EntityID.Player);

                // Accepts the cell when four things hold: Scripts.PlaceMeetingPosition reports
                // nothing for the clearance box, a tile lies directly beneath (offset 0, 1), the
                // rectangle overlaps no tile now, and no Frozen entity overlaps it.
                if (!Scripts.PlaceMeetingPosition(CollisionRectangle.X - spawnRectangle.X, CollisionRectangle.Y - spawnRectangle.Y, spawnRectangle.Width, spawnRectangle.Height, spawnExceptions, GetHashCode()) && (PlaceMeetingTiles(0, 1) && !PlaceMeetingTiles(0, 0) && !PlaceMeetingRectangle(0, 0, EntityManager.GetEntitiesWithId((int)EntityID.Frozen))))
                {
                    // Position follows the accepted rectangle. The per-life values are then
                    // restored: speed cap, first animation frame, bullet, laser cooldown and the
                    // reset flag.
                    Position.X = CollisionRectangle.X;
                    Position.Y = CollisionRectangle.Y;
                    if (GameSettings.LimitedAbilities)
                        PlayerAbility = Ability.None;
                    VelocityMax = new Vector2(3, 15);
                    SourceRectangle = new Rectangle(0, 0, Sprite.Width, Sprite.Height);
                    // Without OneBullet every respawn gets a bullet. With OneBullet and
                    // RandomSpawn the player spawns empty-handed. With OneBullet alone the current
                    // value is kept.
                    if (!GameSettings.OneBullet)
                        HasBullet = true;
                    else if (GameSettings.RandomSpawn)
                        HasBullet = false;
                    cooldownTime = 0;
                    // reset keeps the name arrow growing in Update until the arrow is nearly full
                    // length and the countdown has elapsed.
                    reset = true;
                    return;
                }
                else
                {
                    // Moves to the next candidate. After a full pass with none accepted, the
                    // clearance box shrinks to 75% and is re-centred on the cell with offset width
                    // / 2 - 8, never below 0. From 128 this gives 96 at offset 40, then 72 at 28,
                    // 54 at 19, 40 at 12, 30 at 7, 22 at 3, and 16 or smaller at offset 0.
                    k++;
                    if (k >= locations.Count)
                    {
                        k = 0;
                        spawnRectangle = new Rectangle(spawnRectangle.X, spawnRectangle.Y, (int)(spawnRectangle.Width * 0.75f), (int)(spawnRectangle.Width * 0.75f));
                        spawnRectangle = new Rectangle(Math.Max((spawnRectangle.Width / 2) - (16 / 2), 0), Math.Max((spawnRectangle.Height / 2) - (16 / 2), 0), spawnRectangle.Width, spawnRectangle.Height);
                    }
                }
            }
        }

        /// <summary>
        /// Creates the shield unique to each player
        /// </summary>
        /// <returns>a new shield</returns>
        internal virtual Shield CreateShield()
        {
            // Spawns a shield entity at Layer + 0.05 owned through UniqueId. Unlike the projectile
            // creators it takes no position or direction and leaves the bullet alone.
            Shield shield = new Shield(Position, Layer + 0.05f, UniqueId, playerColor, PlayerIndex);
            EntityManager.AddEntity(shield);
            VibrateController(DASH_TIME);
            UseAbilityTimer();
            return shield;
        }

        /// <summary>
        /// Represents the ice projectile unique to each player
        /// </summary>
        /// <param name="position">position it's fired from</param>
        /// <param name="direction">direction it's going in</param>
        /// <returns>a new ice projectile</returns>
        internal virtual IceProjectile CreateIce(Vector2 position, Vector2 direction)
        {
            // Projectiles start 10 pixels ahead of the given centre in the fired direction and
            // move at speed 10 that way. Facing left, direction (-1, 0) places the shot 10 px to
            // the left with velocity (-10, 0). The ice shot leaves HasBullet unchanged.
            IceProjectile ice = new IceProjectile(position + (direction * 10), 0.6f, direction * 10, UniqueId, playerColor);
            EntityManager.AddEntity(ice);
            // The muzzle flash is given this player and the same 10-pixel offset as the
            // projectile.
            EntityManager.AddEntity(new BlinkEffect(ice.Position, playerColor) { Alpha = 0.5f, Player = this, Offset = direction * 10 });
            // Screen shake and controller rumble both last DASH_TIME. The shake strength is 7 here
            // and 5 for the bounce, portal and laser shots.
            Game1.ShakeViewport(DASH_TIME, 7);
            VibrateController(DASH_TIME);
            UseAbilityTimer();
            return ice;
        }

        /// <summary>
        /// Represents the phase projectile unique to each player
        /// </summary>
        /// <param name="position">position it's fired from</param>
        /// <param name="direction">direction it's going in</param>
        /// <returns>a new phase projectile</returns>
        internal virtual PhaseProjectile CreatePhase(Vector2 position, Vector2 direction)
        {
            // The phase shot spends the held bullet, like the bounce and controlled shots.
            // UseAbility only calls it while HasBullet is true.
            PhaseProjectile phase = new PhaseProjectile(position + (direction * 10), 0.6f, direction * 10, UniqueId, playerColor);
            EntityManager.AddEntity(phase);
            EntityManager.AddEntity(new BlinkEffect(phase.Position, playerColor) { Alpha = 0.5f, Player = this, Offset = direction * 10 });
            HasBullet = false;
            Game1.ShakeViewport(DASH_TIME, 7);
            VibrateController(DASH_TIME);
            UseAbilityTimer();
            return phase;
        }

        /// <summary>
        /// Represents the explosive projectile unique to each player
        /// </summary>
        /// <param name="position">position it's fired from</param>
        /// <param name="direction">direction it's going in</param>
        /// <returns>a new explosive projectile</returns>
        internal virtual ExplosiveProjectile CreateExplosive(Vector2 position, Vector2 direction)
        {
            // The explosive shot is created without a colour and leaves HasBullet unchanged.
            ExplosiveProjectile explosive = new ExplosiveProjectile(position + (direction * 10), 0.6f, direction * 10, UniqueId);
            EntityManager.AddEntity(explosive);
            EntityManager.AddEntity(new BlinkEffect(explosive.Position, playerColor) { Alpha = 0.5f, Player = this, Offset = direction * 10 });
            Game1.ShakeViewport(DASH_TIME, 7);
            VibrateController(DASH_TIME);
            UseAbilityTimer();
            return explosive;
        }

        /// <summary>
        /// Teleport to not foreground tiles
        /// </summary>
        /// <param name="position">position of the player</param>
        /// <returns>destination of the player</returns>
        internal virtual Vector2 Teleport(Vector2 position)
        {
            // Blink first tries a full 80-pixel hop in the facing direction. The landing spot must
            // be clear of tiles and solid entities, and Position.X + 80·sign(face) must lie
            // strictly between 0 and ScreenSize.X. Math.Sign keeps the hop at 80 whatever
            // magnitude face holds.
            if (!PlaceMeetingTiles(Math.Sign(face) * 80, 0) && !PlaceMeetingRectangle(Math.Sign(face) * 80, 0, EntityManager.GetSolidEntities()) && Position.X + Math.Sign(face) * 80 < Game1.ScreenSize.X && Position.X + Math.Sign(face) * 80 > 0)
            {
                // One effect is placed at the start point before moving and a second at the
                // destination afterwards.
                EntityManager.AddEntity(new BlinkEffect(position, playerColor) { Alpha = 0.5f });
                Position.X += Math.Sign(face) * 80;
                // Rebuilds the collision rectangle from the new position because LoopPlayer and
                // later collision checks read the rectangle.
                CollisionRectangle = new Rectangle((int)Position.X, (int)Position.Y, CollisionRectangle.Width, CollisionRectangle.Height);
                LoopPlayer();
                // The returned destination is the sprite centre, not the top-left Position.
                Vector2 destination = new Vector2(Position.X + Sprite.Width / 2f, Position.Y + Sprite.Height / 2f);
                EntityManager.AddEntity(new BlinkEffect(destination, playerColor) { Alpha = 0.5f });
                SoundEffectManager.PlaySound("Blink");
                UseAbilityTimer();
                return destination;
            }
            else if (!PlaceMeetingTiles(Math.Sign(face) * 24, 0))
            {
                // Fallback, used when the 80-pixel spot is blocked or off screen but the first 24
                // pixels hold no tiles. The player then walks one pixel at a time until the next
                // pixel would hit a tile. Only tiles stop this walk; solid entities do not.
                EntityManager.AddEntity(new BlinkEffect(position, playerColor) { Alpha = 0.5f });

                int count = 0;

                while (!PlaceMeetingTiles(Math.Sign(face), 0))
                {
                    Position.X += Math.Sign(face);
                    CollisionRectangle = new Rectangle((int)Position.X, (int)Position.Y, CollisionRectangle.Width, CollisionRectangle.Height);
                    count++;
                    // count is checked after each step, so the walk covers at most 81 pixels. If
                    // the walk crosses a screen edge, LoopPlayer wraps the result.
                    if (count > 80)
                        break;
                }

                LoopPlayer();

                Vector2 destination = new Vector2(Position.X + Sprite.Width / 2f, Position.Y + Sprite.Height / 2f);
                EntityManager.AddEntity(new BlinkEffect(destination, playerColor) { Alpha = 0.5f });
                SoundEffectManager.PlaySound("Blink");
                UseAbilityTimer();
                return destination;
            }

            // Vector2.Zero means no teleport happened; in that case there are no effects, no sound
            // and no cooldown.
            return Vector2.Zero;
        }

        /// <summary>
        /// Represents the bounce bullet unique to each player
        /// </summary>
        /// <param name="position">position it's fired from</param>
        /// <param name="direction">direction it's going in</param>
        /// <returns>a new bounce bullet</returns>
        internal virtual BounceProjectile CreateBounce(Vector2 position, Vector2 direction)
        {
            // Bounce shot: spawned 10 px ahead at speed 10, spends the bullet, starts the
            // cooldown, and uses shake strength 5.
            BounceProjectile bounce = new BounceProjectile(position + (direction * 10), 0.6f, direction * 10, UniqueId, playerColor);

            EntityManager.AddEntity(bounce);
            EntityManager.AddEntity(new BlinkEffect(bounce.Position, playerColor) { Alpha = 0.5f, Player = this, Offset = direction * 10 });

            HasBullet = false;

            UseAbilityTimer();

            Game1.ShakeViewport(DASH_TIME, 5);
            VibrateController(DASH_TIME);
            return bounce;
        }

        /// <summary>
        /// search the currently available bullets and fins the closest one, then drags it towards the player
        /// </summary>
        /// <returns>Returns the bullet being pulled</returns>
        internal virtual BulletPickup UseMagnet()
        {
            // The magnet works only while the player has no bullet. Otherwise it returns null
            // without touching the cooldown.
            if (!HasBullet)
            {
                // Search limit: pickups 1000 pixels or farther away are ignored. Distances are
                // truncated to whole pixels and compared with <, so of two pickups at 12.3 and
                // 12.9 the one found first wins.
                float shortestDistance = 1000;
                BulletPickup closestBullet = null;

                foreach (var b in EntityManager.GetEntitiesWithId((int)EntityID.Bullet).Cast<BulletPickup>())
                {
                    // Skips pickups whose DragToPlayer is already set, so two players cannot claim
                    // the same one.
                    if (b != null && b.DragToPlayer == null)
                    {
                        // Compares centres. The +3 matches the 6×6 pickup box created in
                        // SwitchState, and the +8 is the half-size offset this class uses for the
                        // player's centre in its particle and pickup positions.
                        int distance = (int)Vector2.Distance(new Vector2(b.Position.X + 3, b.Position.Y + 3), new Vector2(Position.X + 8, Position.Y + 8));

                        if (distance < shortestDistance)
                        {
                            shortestDistance = distance;
                            closestBullet = b;
                        }
                    }
                }

                if (closestBullet != null)
                {
                    // Assigning DragToPlayer hands the pickup to this player. The cooldown starts
                    // only when a pickup was actually claimed.
                    closestBullet.DragToPlayer = this;
                    VibrateController(DASH_TIME);
                    UseAbilityTimer();
                    return closestBullet;
                }
            }

            return null;
        }

        /// <summary>
        /// Represents the controlled bullet unique to each player
        /// </summary>
        /// <param name="position">position it's fired from</param>
        /// <param name="direction">direction it's going in</param>
        /// <returns>a new controlled bullet</returns>
        internal virtual ControlledProjectile CreateControlled(Vector2 position, Vector2 direction)
        {
            // Controlled shot. Unlike the other shots, it also receives PlayerIndex.
            ControlledProjectile controlled = new ControlledProjectile(position + (direction * 10), 0.6f, direction * 10, UniqueId, playerColor, PlayerIndex);

            EntityManager.AddEntity(controlled);
            EntityManager.AddEntity(new BlinkEffect(controlled.Position, playerColor) { Alpha = 0.5f, Player = this, Offset = direction * 10 });

            HasBullet = false;

            Game1.ShakeViewport(DASH_TIME, 7);
            VibrateController(DASH_TIME);
            // Under LimitedAbilities this shot clears the ability and its index directly, right
            // after firing.
            if (GameSettings.LimitedAbilities)
            {
                PlayerAbility = Ability.None;
                AbilityIndex = -1;
            }
            return controlled;
        }

        /// <summary>
        /// Represents the portal bullet unique to each player
        /// </summary>
        /// <param name="position">position it's fired from</param>
        /// <param name="direction">direction it's going in</param>
        /// <returns>a new portal bullet</returns>
        internal virtual PortalProjectile CreatePortal(Vector2 position, Vector2 direction)
        {
            // The portal shot does not spend the bullet. UseAbilityTimer counts the existing
            // portal bullets to decide when a limited Portal ability is used up.
            PortalProjectile portal = new PortalProjectile(position + (direction * 10), 0.6f, direction * 10, UniqueId, playerColor);
            EntityManager.AddEntity(portal);
            EntityManager.AddEntity(new BlinkEffect(portal.Position, playerColor) { Alpha = 0.5f, Player = this, Offset = direction * 10 });
            UseAbilityTimer();

            Game1.ShakeViewport(DASH_TIME, 5);
            VibrateController(DASH_TIME);
            return portal;
        }

        /// <summary>
        /// Represents the laser unique to each player
        /// </summary>
        /// <param name="position">position it's fired from</param>
        /// <param name="direction">direction it's going in</param>
        /// <returns>a new laser</returns>
        internal virtual Laser CreateLaser(Vector2 position, int direction)
        {
            // direction is 0 when facing right and 1 when facing left, as chosen in the Charging
            // branch. The beam origin is the sprite's right edge (offset Sprite.Width) for 0 and
            // its left edge (offset 0) for 1, at half height.
            Laser laser = new Laser(position + new Vector2((1 - direction) * Sprite.Width, Sprite.Height / 2f), Layer + 0.05f, direction, UniqueId, playerColor, PlayerIndex);
            EntityManager.AddEntity(laser);
            // Places a flash 10 px in front of the sprite centre, tied to this player with the
            // same offset.
            EntityManager.AddEntity(new BlinkEffect(new Vector2(position.X + Sprite.Width / 2f, position.Y + Sprite.Height / 2f) + new Vector2(face * 10, 0), playerColor) { Alpha = 0.5f, Player = this, Offset = new Vector2(face * 10, 0) });

            // Recoil: 7 is subtracted from knockback.X against the facing direction. Move adds
            // knockback to motion and multiplies it by 0.9 each call, so the push fades: 7, 6.3,
            // 5.67 and so on.
            knockback.X -= face * 7;
            Game1.ShakeViewport(DASH_TIME, 5);
            VibrateController(DASH_TIME);
            UseAbilityTimer();
            return laser;
        }

        /// <summary>
        /// use our ability
        /// </summary>
        private void UseAbility(Ability ability)
        {
            // Shots spawn from the sprite centre in the facing direction. The phase, bounce and
            // controlled shots fire only while a bullet is held. Abilities without a case, None
            // and DoubleJump, do nothing here.
            switch (ability)
            {
                case Ability.Ice:
                    CreateIce(new Vector2(Position.X + Sprite.Width / 2f, Position.Y + Sprite.Height / 2f), new Vector2(face, 0));
                    break;

                case Ability.PhaseBullet:
                    if (HasBullet)
                        CreatePhase(new Vector2(Position.X + Sprite.Width / 2f, Position.Y + Sprite.Height / 2f), new Vector2(face, 0));
                    break;

                case Ability.Shield:
                    CreateShield();
                    break;

                case Ability.Explosive:
                    CreateExplosive(new Vector2(Position.X + Sprite.Width / 2f, Position.Y + Sprite.Height / 2f), new Vector2(face, 0));
                    break;

                case Ability.Blink:
                    Teleport(new Vector2(Position.X + Sprite.Width / 2f, Position.Y + Sprite.Height / 2f));
                    break;

                case Ability.Bounce:
                    if (HasBullet)
                        CreateBounce(new Vector2(Position.X + Sprite.Width / 2f, Position.Y + Sprite.Height / 2f), new Vector2(face, 0));
                    break;

                case Ability.Magnet:
                    UseMagnet();
                    break;

                // Invulnerable switches to Invisible and starts the invulnerability timer, which
                // InvisibleMovement polls to return to Default.
                case Ability.Invulnerable:
                    SwitchState(State.Invisible);
                    invurnableTimer.Start();
                    break;

                case Ability.ControlledBullet:
                    // Aim: yAxis is clamped at 0 and rounded. A rounded 1 fires with direction (0,
                    // -1); anything else fires along (face, 0). So 0.7 aims vertically, while 0.3
                    // or any negative value aims sideways. 0.5 rounds to 0 under Math.Round's
                    // default round-half-to-even rule.
                    if (HasBullet)
                        CreateControlled(new Vector2(Position.X + Sprite.Width / 2f, Position.Y + Sprite.Height / 2f), new Vector2(face * (Math.Round(Math.Max(yAxis, 0)) > 0 ? 0 : 1), -(int)Math.Round(Math.Max(yAxis, 0))));
                    break;

                case Ability.Dash:
                    SwitchState(State.Dashing);
                    break;

                // Smash only starts in the air. On the ground nothing happens and no cooldown is
                // used.
                case Ability.Smash:
                    if (!OnGround)
                        SwitchState(State.Falling);
                    break;

                case Ability.Portal:
                    CreatePortal(new Vector2(Position.X + Sprite.Width / 2f, Position.Y + Sprite.Height / 2f), new Vector2(face, 0));
                    break;

                // Laser only begins charging here; SwitchState starts the charge timer on entry.
                case Ability.Laser:
                    SwitchState(State.Charging);
                    break;
            }
        }

        /// <summary>
        /// Called after an ability is used. Without LimitedAbilities it restarts abilityTimer with
        /// the ability's enum value as interval; that timer gates the next UseAbility in Default
        /// and feeds the cooldown tint in Draw. With LimitedAbilities the ability is removed
        /// instead, except Portal, which lasts until portals come in pairs.
        /// </summary>
        public void UseAbilityTimer()
        {
            if (GameSettings.LimitedAbilities)
            {
                if (PlayerAbility != Ability.Portal)
                {
                    PlayerAbility = Ability.None;
                    AbilityIndex = -1;
                    return;
                }
                else
                {
                    // Counts the portal bullets of both kinds that this player created. It runs
                    // right after the new portal is added, so the first shot counts 1 (odd,
                    // ability kept) and the second counts 2 (even, ability removed), as long as
                    // the earlier portal still exists.
                    int totalPortal = 0;

                    foreach (Entity entity in EntityManager.GetEntitiesWithCreatorId(UniqueId))
                    {
                        if (entity != null)
                        {
                            if ((EntityID)entity.ID == EntityID.PortalBullet || (EntityID)entity.ID == EntityID.PowerPortalBullet)
                            {
                                totalPortal++;
                            }
                        }
                    }

                    // Zero is excluded, so a call with no portals present leaves the ability in
                    // place.
                    if (totalPortal % 2 == 0 && totalPortal != 0)
                    {
                        PlayerAbility = Ability.None;
                        AbilityIndex = -1;
                        return;
                    }

                }
            }
            else
            {
                abilityTimer.Start();
                abilityTimer.Interval = (int)PlayerAbility;
            }
        }

        /// <summary>
        /// Represents the basic projectile unique to each player
        /// </summary>
        /// <param name="position">position it's fired from</param>
        /// <param name="direction">direction it's going in</param>
        /// <returns>a new basic projectile</returns>
        internal virtual Projectile CreateProjectile(Vector2 position, Vector2 direction)
        {
            // Basic shot: spawned 10 px ahead at speed 10 and spends the bullet, with no ability
            // cooldown involved. The double jump also calls it with direction (0, 1).
            BasicProjectile projectile = new BasicProjectile(position + (direction * 10), 0.6f, direction * 10, UniqueId, playerColor);
            EntityManager.AddEntity(projectile);
            EntityManager.AddEntity(new BlinkEffect(position + (direction * 10), playerColor) { Alpha = 0.5f, Player = this, Offset = direction * 10 });
            Game1.ShakeViewport(DASH_TIME, 7);
            VibrateController(DASH_TIME);
            HasBullet = false;
            return projectile;
        }

        /// <summary>
        /// handles the xAxis and yAxis of the keyboard and gamepad
        /// </summary>
        public virtual void HandleInput()
        {
            // Input is read only while the countdown timer's ElapsedTime is 0. Otherwise the axes
            // and buttons are forced to released, so no movement, jumping or firing happens.
            if (GameController.CountdownTimer.ElapsedTime == 0)
            {
                xAxis = Game1.Input[PlayerIndex].XAxis;
                yAxis = Game1.Input[PlayerIndex].YAxis;

                // The sprite flips with the stick direction. Zero input keeps the previous flip,
                // just as Face keeps the previous facing.
                if (xAxis < 0)
                    SpriteEffect = SpriteEffects.FlipHorizontally;
                else if (xAxis > 0)
                    SpriteEffect = SpriteEffects.None;

                jump = Game1.Input[PlayerIndex].ButtonStates["action_jump"];

                Face = xAxis != 0 ? Math.Sign(xAxis) : Face;

                fireBullet = Game1.Input[PlayerIndex].ButtonStates["action_fire"];
                fireAbility = Game1.Input[PlayerIndex].ButtonStates["action_ability"];

                // Animation frame: 3 while fire is Pressed or IsPressed, otherwise 2 when rising
                // faster than 2, 4 when falling faster than 1, and 0 in all other cases. This
                // reads the velocity from before this frame's physics, since HandleInput runs
                // first.
                if (fireBullet == InputState.Pressed || fireBullet == InputState.IsPressed)
                {
                    CurrentFrame = 3;
                }
                else if (!OnGround && velocity.Y < -2)
                    CurrentFrame = 2;
                else if (!OnGround && velocity.Y > 1)
                {
                    CurrentFrame = 4;
                }
                else
                    CurrentFrame = 0;
            }
            else
            {
                xAxis = 0;
                yAxis = 0;
                jump = InputState.IsReleased;
                fireAbility = InputState.IsReleased;
                fireBullet = InputState.IsReleased;
            }
        }

        /// <summary>
        /// The player controllers rumble effect
        /// </summary>
        /// <param name="milliseconds">time in milliseconds</param>
        /// <param name="power">power of the rumble</param>
        public virtual void VibrateController(int milliseconds, float power = 1)
        {
            // Rumble goes to the controller at PlayerIndex. The Charging branch calls this every
            // frame with duration 0 and a growing power.
            Game1.Input[PlayerIndex].VibrateController(milliseconds, power);
        }

        /// <summary>
        /// Handles the animation sequence
        /// </summary>
        /// <returns>returns an animation rectangle to draw</returns>
        public override Rectangle AnimationRectangle()
        {
            // Sheet layout is one row per skin and one column per animation frame. For a 16×16
            // frame, skin 2 and frame 3 select (48, 32, 16, 16). The modulo keeps an out-of-range
            // frame number on the sheet.
            int width = Sprite.Width;
            int height = Sprite.Height;
            var frameRow = skinIndex;
            var frameColumn = CurrentFrame % Sprite.Columns;
            return new Rectangle(width * frameColumn, height * frameRow, width, height);
        }

        /// <summary>
        /// Updates the player's movement
        /// </summary>
        /// <param name="gameTime">the windows game time</param>
        public override void Update(GameTime gameTime)
        {
            // Squash and stretch relax toward 1 by 0.025 per frame, so a jump's 1.33 height
            // returns to 1 in 14 frames.
            scaleFloat.X = Scripts.Approach(scaleFloat.X, 1, 0.025f);
            scaleFloat.Y = Scripts.Approach(scaleFloat.Y, 1, 0.025f);

            // While Game1's running check passes and StatsAndAchievements.stare is false:
            // overlapping an extra tile with id 30 accumulates milliseconds, and leaving it resets
            // the count. Reaching 120000 ms, two minutes without leaving, sets stare, which also
            // stops further checks.
            if (Game1.IsSteamRunning && !Game1.StatsAndAchievements.stare)
            {
                if (InstanceMeetingTileID(0, 0, 30) != null)
                {
                    timeStared += (float)gameTime.ElapsedGameTime.TotalMilliseconds;
                }
                else
                {
                    timeStared = 0;
                }

                if (timeStared > 120000)
                {
                    Game1.StatsAndAchievements.stare = true;
                }
            }


            // Trails are updated and removed in reverse order so that RemoveAt never shifts
            // entries that have not been visited yet.
            for (int i = trails.Count - 1; i >= 0; i--)
            {
                trails[i].Update(gameTime);
                if (!trails[i].IsActive)
                {
                    trails.RemoveAt(i);
                    continue;
                }
            }

            switch (PlayerState)
            {
                // Charging: the player moves like in Default, but cannot jump, fire or start a
                // cling, and the horizontal cap drains while the laser charges.
                case State.Charging:
                    {
                        HandleInput();

                        // Charging ends on release or after 8000 of charge time. The laser fires
                        // only if at least CHARGE_TIME (2000) has passed. A quick tap therefore
                        // cancels without firing and without starting the cooldown, because only
                        // CreateLaser calls UseAbilityTimer.
                        if (fireAbility == InputState.Released || chargingTimer.ElapsedTime >= 8000)
                        {
                            if (chargingTimer.ElapsedTime >= CHARGE_TIME)
                                CreateLaser(new Vector2(Position.X, Position.Y), face == 1 ? 0 : 1);
                            SwitchState(State.Default);
                        }

                        // Rumble power grows with the square of the charge fraction: 2000 gives
                        // 0.0625, 4000 gives 0.25 and 8000 gives 1.
                        VibrateController(0, (float)Math.Pow(chargingTimer.ElapsedTime / 8000d, 2));

                        // player variables
                        tempAcc = DEFAULT_ACCELRATION;
                        tempFric = DEFAULT_FRICTION;

                        // when a player is off the ground, you can slide
                        if (OnGround)
                        {
                            // if player is on the ground, stop sliding
                            foreach (var t in Map.ExtraTiles)
                            {
                                if (t.slippery)
                                    if ((t.fragile && t.solid) || !t.fragile)
                                        if (CollisionRectangle.Intersects(new Rectangle(t.collisionRectangle.X, t.collisionRectangle.Y - 1, t.collisionRectangle.Width, t.collisionRectangle.Height)))
                                        {
                                            // Each slippery tile underfoot cuts acceleration to
                                            // 20% and friction to 10%; the tile is tested one
                                            // pixel higher so standing on it counts. Two such
                                            // tiles compound to 4% and 1%. A fragile slippery tile
                                            // counts only while it is still solid.
                                            tempAcc *= 0.2f;
                                            tempFric *= SLIDE_GRAVITY;
                                        }
                            }

                            // if on the ground we're able to skate
                            velocity.Y = Math.Min(0, velocity.Y);
                        }
                        else
                        {
                            // when a player is off the ground, you can slide
                            tempAcc = AIR_ACCELERATION;
                            tempFric = AIR_FRICTION;

                            // Collects the tiles touching the player's right and left sides while
                            // airborne; sticky ones among them slow the slide below.
                            var rightTiles = from x in InstanceMeetingTile(1, 0)
                                        select x into s
                                        select s;

                            var leftTiles = InstanceMeetingTile(-1, 0).OrderBy(x => x.tileID).ToList();

                            var sideTiles = rightTiles.Union(leftTiles);

                            bool foundSmoothColision = false;

                            foreach (var t in sideTiles)
                            {
                                if (t.sticky)
                                {
                                    if (t.realAlpha > 0)
                                    {
                                        // On a sticky wall with realAlpha above 0, a fall faster
                                        // than 1% of the vertical cap (0.15 at cap 15) is stopped
                                        // outright. The speed is then eased toward 0.15 by 0.001
                                        // per frame. Setting wLast to 0 lets the next wall jump go
                                        // off either wall.
                                        if (velocity.Y > VelocityMax.Y * 0.01f)
                                        {
                                            velocity.Y = 0;
                                            foundSmoothColision = true;
                                        }

                                        velocity.Y = Scripts.Approach(velocity.Y, VelocityMax.Y * 0.01f, 0.001f);
                                        wLast = 0;
                                    }
                                }
                            }


                            if (!foundSmoothColision)
                            {
                                // Other walls slow only falling: downward speed grows by
                                // SLIDE_GRAVITY (0.1) per frame. Rising near a wall, or moving in
                                // free air, uses AIR_ACCELERATION (0.25) as gravity.
                                if (CollisionLeft || CollisionRight)
                                {
                                    if (velocity.Y >= 0)
                                        velocity.Y = Scripts.Approach(velocity.Y, VelocityMax.Y, SLIDE_GRAVITY);
                                    else
                                        velocity.Y = Scripts.Approach(velocity.Y, VelocityMax.Y, AIR_ACCELERATION);
                                }
                                else
                                    velocity.Y = Scripts.Approach(velocity.Y, VelocityMax.Y, AIR_ACCELERATION);
                            }
                        }

                        // When input opposes the current motion, friction toward 0 is applied
                        // first, then acceleration toward cap × |xAxis|, both in the same frame.
                        // Example: on the ground with velocity 2 and full left input, friction 1
                        // gives 1, then acceleration 0.5 gives 0.5. Input is ignored while
                        // sticking to a wall.
                        if (xAxis < 0 && !sticking)
                        {
                            if (velocity.X > 0)
                                velocity.X = Scripts.Approach(velocity.X, 0, tempFric);
                            velocity.X = Scripts.Approach(velocity.X, -VelocityMax.X * Math.Abs(xAxis), tempAcc);
                        }

                        else if (xAxis > 0 && !sticking)
                        {
                            if (velocity.X < 0)
                                velocity.X = Scripts.Approach(velocity.X, 0, tempFric);
                            velocity.X = Scripts.Approach(velocity.X, VelocityMax.X * Math.Abs(xAxis), tempAcc);
                        }

                        if (!Moving)
                        {
                            velocity.X = Scripts.Approach(velocity.X, 0, tempFric);
                        }

                        // Move applies the velocity and sets vxNew and vyNew, which the spike test
                        // below uses as this frame's pixel step.
                        Move();
                        LoopPlayer();

                        // player dies and respawns
                        if (InstanceMeetingSpike(vxNew, vyNew))
                        {
                            // Spike death: Knockback starts. In Deathmatch and NoChill the victim
                            // loses a kill (not below 0), and GotKilled receives the victim
                            // itself.
                            SwitchState(State.Knockback);

                            if (GameSettings.Gamemode == Mode.Deathmatch || GameSettings.Gamemode == Mode.NoChill)
                            {
                                Kills = Math.Max(Kills - 1, 0);
                                GotKilled?.Invoke(this);
                            }

                            VibrateController(DASH_TIME);
                        }

                        // The cap drains by 0.025 per frame, going from 3 to 0 in 120 frames of
                        // charging. Leaving Charging sets it back to 3.
                        VelocityMax.X = Scripts.Approach(VelocityMax.X, 0, 0.025f);

                        // The emitter arguments are derived from the draining cap, so they change
                        // as the charge builds. At cap 3 the first derived term is 1 and the
                        // ICE_TIME term is 52; at cap 0 they are 1.3 and 40.
                        ParticleSystem.ImplosionEmitter(this, 1 - (VelocityMax.X - 3) * 0.1f, new Color(71, 255, 215), new Color(71, 139, 255), ICE_TIME + (int)(VelocityMax.X * 4), 1.025f + VelocityMax.X * 0.01f, Layer + 0.05f);
                        break;
                    }
                // Falling (smash): fixed air control, no jumping, and gravity three times the
                // default, 0.75 per frame toward the cap. It ends on landing or after bouncing off
                // a player.
                case State.Falling:
                    {
                        HandleInput();

                        // player variables
                        tempAcc = AIR_ACCELERATION;
                        tempFric = AIR_FRICTION;

                        // going down
                        velocity.Y = Scripts.Approach(velocity.Y, VelocityMax.Y, DEFAULT_GRAVITY * 3);

                        if (xAxis < 0)
                        {
                            if (velocity.X > 0)
                                velocity.X = Scripts.Approach(velocity.X, 0, tempFric);
                            velocity.X = Scripts.Approach(velocity.X, -VelocityMax.X * Math.Abs(xAxis), tempAcc);
                        }
                        else if (xAxis > 0)
                        {
                            if (velocity.X < 0)
                                velocity.X = Scripts.Approach(velocity.X, 0, tempFric);
                            velocity.X = Scripts.Approach(velocity.X, VelocityMax.X * Math.Abs(xAxis), tempAcc);
                        }

                        if (!Moving)
                        {
                            velocity.X = Scripts.Approach(velocity.X, 0, tempFric);
                        }

                        // Stomp check against every player entity while moving down. Targets that
                        // are dead, knocked back, invulnerable or invisible are skipped.
                        foreach (Player entity in EntityManager.GetEntitiesWithId((int)EntityID.Player).Cast<Player>())
                        {
                            if (entity != null)
                            {
                                if (entity.PlayerState != State.Dead && entity.PlayerState != State.Knockback && entity.PlayerState != State.Invurnable && entity.PlayerState != State.Invisible && velocity.Y > 0)
                                {
                                    // The offset vyNew + 1 is the last pixel step plus one, so a
                                    // target within that distance below counts as hit.
                                    if (PlaceMeetingRectangle(0, vyNew + 1, entity))
                                    {
                                        // The smasher bounces up at half speed: a fall of 7.5
                                        // becomes -3.75.
                                        velocity.Y *= -0.5f;

                                        // A dashing target still triggers the bounce and ends the
                                        // smash, but is not killed.
                                        if (entity.PlayerState != State.Dashing)
                                        {
                                            ++Kills;

                                            entity.SwitchState(State.Knockback);

                                            entity.GotKilled?.Invoke(this);

                                            // Outside LastManStanding, a kill in NoChill raises
                                            // the killer's horizontal cap by 0.25. When the victim
                                            // held a bullet and the killer did not, the killer
                                            // gets one, unless OneBullet is on.
                                            if (GameSettings.Gamemode != Mode.LastManStanding)
                                            {
                                                if (GameSettings.Gamemode == Mode.NoChill)
                                                {
                                                    VelocityMax += new Vector2(0.25f, 0);
                                                }

                                                if (entity.HasBullet && !HasBullet && !GameSettings.OneBullet)
                                                {
                                                    HasBullet = true;
                                                }
                                            }
                                        }

                                        // The smash ends after any bounce.
                                        VibrateController(DASH_TIME);

                                        SwitchState(State.Default);
                                    }

                                    // Fragile tiles at the next step's offset break with a
                                    // particle burst. This runs inside the per-player loop, once
                                    // for each player that passes the state and speed test.
                                    var tiles = InstanceMeetingTile(0, vyNew);

                                    if (tiles.Count > 0)
                                    {
                                        foreach (ExtraTiles t in tiles)
                                        {
                                            if (t.fragile)
                                            {
                                                t.RemoveTile();
                                                ParticleSystem.Emitter(t.collisionRectangle, t.color, t.color, 0.1f, 1000, 90, 1, 0, 1, 0, 1.01f, 200, 1, 1, t.layer, "Pixel", Particle.ParticleEffect.FadeOut, ParticleSystem.Positioning.Random, false, t.realAlpha);
                                            }
                                        }
                                    }
                                }
                            }
                        }

                        Move();
                        LoopPlayer();

                        // when player hits the ground
                        if (OnGround)
                        {
                            // Landing ends the smash.
                            SwitchState(State.Default);
                        }
                        break;
                    }
                // Default gives full control, in this order: input, then fire and ability, cling
                // expiry, acceleration and gravity, the cling test, wall and ground jumps, and
                // stealing. Move, LoopPlayer and the spike test come last and use the step Move
                // produced.
                case State.Default:

                    // this is to get our timer for our time in the air
                    HandleInput();

                    // airTimer starts on the first airborne frame only. airTrigger blocks a
                    // restart until landing, and the double jump needs the timer elapsed, AIR_TIME
                    // after leaving the ground.
                    if (!OnGround && !airTrigger)
                    {
                        airTimer.Start();
                        airTrigger = true;
                    }

                    if (OnGround)
                        airTrigger = false;

                    // creates the projectile
                    if (!GameController.SlowMotion)
                    {
                        // Firing reacts to Pressed only, not IsPressed, and needs a bullet.
                        if (fireBullet == InputState.Pressed)
                        {
                            if (HasBullet)
                            {
                                CreateProjectile(new Vector2(Position.X + (Sprite.Width / 2f), Position.Y + (Sprite.Height / 2f)), new Vector2(face, 0));
                            }
                        }

                        // An ability needs an elapsed cooldown timer and the ability button in the
                        // Pressed state.
                        if (abilityTimer.Elapsed)
                        {
                            if (fireAbility == InputState.Pressed)
                            {
                                UseAbility(PlayerAbility);
                            }
                        }
                    }
                    else
                    {
                        // In slow motion the axes and jump are cleared after HandleInput has read
                        // them, so the player drifts without steering or jumping.
                        xAxis = 0;
                        yAxis = 0;
                        jump = InputState.IsReleased;
                    }

                    // cling to walls
                    if (clingTimer.Elapsed)
                    {
                        // The cling ends when clingTimer elapses, CLING_TIME after it started.
                        sticking = false;
                        clingTimer.Stop();
                    }

                    // move Test

                    CollisionRectangle = new Rectangle((int)Position.X, (int)Position.Y, CollisionRectangle.Width, CollisionRectangle.Height);

                    // player variables
                    tempAcc = DEFAULT_ACCELRATION;
                    tempFric = DEFAULT_FRICTION;

                    // when a player is off the ground, you can slide
                    if (OnGround)
                    {
                        // if player is on the ground, stop sliding
                        foreach (var t in Map.ExtraTiles)
                        {
                            if (t.slippery)
                                if ((t.fragile && t.solid) || !t.fragile)
                                    if (CollisionRectangle.Intersects(new Rectangle(t.collisionRectangle.X, t.collisionRectangle.Y - 1, t.collisionRectangle.Width, t.collisionRectangle.Height)))
                                    {
                                        tempAcc *= 0.2f;
                                        tempFric *= SLIDE_GRAVITY;
                                    }
                        }

                        // if on the ground we're able to skate
                        wLast = 0;
                        // Ground contact resets the wall-jump alternation and removes downward
                        // speed, but keeps any upward speed.
                        velocity.Y = Math.Min(0, velocity.Y);
                    }
                    else
                    {
                        // when a player is off the ground, you can slide
                        tempAcc = AIR_ACCELERATION;
                        tempFric = AIR_FRICTION;

                        var rightTiles = from x in InstanceMeetingTile(1, 0)
                                    select x into s
                                    select s;

                        var leftTiles = InstanceMeetingTile(-1, 0).OrderBy(x => x.tileID).ToList();

                        var sideTiles = rightTiles.Union(leftTiles);

                        bool foundSmoothColision = false;

                        foreach (var t in sideTiles)
                        {
                            if (t.sticky)
                            {
                                if (t.realAlpha > 0)
                                {
                                    if (velocity.Y > VelocityMax.Y * 0.01f)
                                    {
                                        velocity.Y = 0;
                                        foundSmoothColision = true;
                                    }

                                    velocity.Y = Scripts.Approach(velocity.Y, VelocityMax.Y * 0.01f, 0.001f);
                                    wLast = 0;
                                }
                            }
                        }


                        if (!foundSmoothColision)
                        {
                            if (CollisionLeft || CollisionRight)
                            {
                                if (velocity.Y >= 0)
                                    velocity.Y = Scripts.Approach(velocity.Y, VelocityMax.Y, SLIDE_GRAVITY);
                                else
                                    velocity.Y = Scripts.Approach(velocity.Y, VelocityMax.Y, AIR_ACCELERATION);
                            }
                            else
                                velocity.Y = Scripts.Approach(velocity.Y, VelocityMax.Y, AIR_ACCELERATION);
                        }
                    }

                    // tells if player is stuck to a wall or not
                    if ((!CollisionRight && !CollisionLeft) || OnGround)
                    {
                        // canStick is re-armed only away from walls or on the ground, so each wall
                        // contact allows one cling.
                        canStick = true;
                        sticking = false;
                    }

                    // player clingWall
                    if ((xAxis < 0 && CollisionLeft) || (xAxis > 0 && CollisionRight))
                    {
                        // Pushing into a wall while airborne starts a cling: horizontal input is
                        // ignored until clingTimer elapses.
                        if (canStick && !OnGround)
                        {
                            clingTimer.Start();
                            sticking = true;
                            canStick = false;
                        }
                    }

                    if (xAxis < 0 && !sticking)
                    {
                        if (velocity.X > 0)
                            velocity.X = Scripts.Approach(velocity.X, 0, tempFric);
                        velocity.X = Scripts.Approach(velocity.X, -VelocityMax.X * Math.Abs(xAxis), tempAcc);
                    }

                    if (xAxis > 0 && !sticking)
                    {
                        if (velocity.X < 0)
                            velocity.X = Scripts.Approach(velocity.X, 0, tempFric);
                        velocity.X = Scripts.Approach(velocity.X, VelocityMax.X * Math.Abs(xAxis), tempAcc);
                    }

                    if (!Moving)
                    {
                        velocity.X = Scripts.Approach(velocity.X, 0, tempFric);
                    }

                    // for the up jump
                    if (jump == InputState.Pressed && CollisionLeft && !OnGround && wLast >= 0)
                    {
                        // Left-wall jump. wLast records the last wall used: it must be 0 or more
                        // here, becomes 1 if it was 0, and is negated to -1. A second left-wall
                        // jump therefore waits for a right-wall jump, a landing or a sticky wall.
                        scaleFloat.Y = 1.33f;
                        scaleFloat.X = 0.67f;

                        if (wLast == 0)
                            wLast = 1;
                        wLast *= -1;

                        // With jumpHeight 5, holding toward the wall gives the steep jump: -6 up
                        // and 3.3 away. Otherwise the jump is -5.5 up and the full horizontal cap
                        // away.
                        if (xAxis < 0)
                        {
                            velocity.Y = -jumpHeight * 1.2f;
                            velocity.X = jumpHeight * 0.66f;
                            SoundEffectManager.PlaySound("Jump");
                        }
                        else
                        {
                            velocity.Y = -jumpHeight * 1.1f;
                            velocity.X = VelocityMax.X;
                            SoundEffectManager.PlaySound("Jump");
                        }
                    }

                    // for the right jump
                    if (jump == InputState.Pressed && CollisionRight && !OnGround && wLast <= 0)
                    {
                        scaleFloat.Y = 1.33f;
                        scaleFloat.X = 0.67f;

                        // Mirror of the left-wall jump: it needs wLast of 0 or less and leaves
                        // wLast at 1.
                        if (wLast == 0)
                            wLast = -1;
                        wLast *= -1;

                        if (xAxis > 0)
                        {
                            velocity.Y = -jumpHeight * 1.2f;
                            velocity.X = -jumpHeight * 0.66f;
                            SoundEffectManager.PlaySound("Jump");
                        }
                        else
                        {
                            velocity.Y = -jumpHeight * 1.1f;
                            velocity.X = -VelocityMax.X;
                            SoundEffectManager.PlaySound("Jump");
                        }
                    }

                    // default jump
                    jumpHeight = 5;
                    // jumpHeight returns to 5 every frame before a ground jump can raise it, so a
                    // boost lasts one jump. Releasing jump while rising halves the upward speed,
                    // turning -5 into -2.5.
                    if (jump == InputState.Pressed)
                    {
                        if (OnGround)
                        {
                            var cTiles = InstanceMeetingTile(0, 1);

                            foreach (ExtraTiles t in cTiles)
                            {
                                if (t.jumpBoost)
                                {
                                    if (t.realAlpha > 0)
                                    {
                                        // A jump-boost tile underfoot with realAlpha above 0
                                        // raises the jump speed to 8 and stretches the tile.
                                        jumpHeight = 8;
                                        t.Scale = new Vector2(1, 1.5f);
                                    }
                                }
                            }


                            // player can jump
                            velocity.Y = -jumpHeight;


                            scaleFloat.Y = 1.33f;
                            scaleFloat.X = 0.67f;

                            // With yAxis above 0.8 and only one-way tiles underfoot, the jump is
                            // cancelled and the player moves one pixel down into the platform.
                            // Once the rebuilt rectangle overlaps it, PlaceMeetingTiles marks the
                            // player as inside and the platform stops blocking.
                            if (yAxis > 0.8f)
                            {
                                var cTilesC = InstanceMeetingCollisionTile(0, 1);
                                var cTilesE = InstanceMeetingTile(0, 1);

                                if (JumpThru(cTilesC, cTilesE))
                                {
                                    Position.Y += 1;
                                    velocity.Y = 0;
                                    scaleFloat.Y = 0.67f;
                                    scaleFloat.X = 1.33f;
                                }
                            }

                            SoundEffectManager.PlaySound("Jump");
                        }
                        // player is in the air
                        else
                        {
                            // performs the double jump
                            if (HasBullet && PlayerAbility == Ability.DoubleJump)
                                if ((velocity.Y > -(VelocityMax.Y / 2)) && airTimer.Elapsed)
                                {
                                    // The air timer is stopped and cleared even when the jump is
                                    // then refused next to a wall, so there is at most one
                                    // double-jump attempt per airborne stretch.
                                    airTimer.Stop();
                                    airTimer.Elapsed = false;

                                    // The double jump fires the held bullet straight down, so it
                                    // costs the bullet, and then sets the vertical speed to
                                    // -jumpHeight.
                                    if (!CollisionRight && !CollisionLeft)
                                    {
                                        if (HasBullet)
                                        {
                                            // creates the projectile for the double jump!
                                            CreateProjectile(new Vector2(Position.X + (Sprite.Width / 2f), Position.Y + (Sprite.Height / 2f)), new Vector2(0, 1));
                                        }

                                        velocity.Y = -jumpHeight;
                                        SoundEffectManager.PlaySound("Jump");

                                        if (GameSettings.LimitedAbilities)
                                        {
                                            PlayerAbility = Ability.None;
                                            AbilityIndex = -1;
                                        }
                                    }
                                }
                        }
                    }
                    else if (jump == InputState.Released && velocity.Y < 0)
                        velocity.Y *= 0.5f;

                    // Stealing: a player without a bullet can take one from a holder by falling
                    // onto them from above. Its feet minus 4 pixels must be at or above the
                    // holder's top, and the holder must not be dead, knocked back, invulnerable or
                    // invisible. The thief bounces at half jump speed (-2.5) and the holder's
                    // vertical speed halves.
                    if (GameSettings.CanSteal)
                    {
                        if (!HasBullet)
                        {
                            foreach (Player player in EntityManager.GetEntitiesWithId((int)EntityID.Player).Cast<Player>())
                            {
                                if (player != null)
                                {
                                    if (player.HasBullet)
                                    {
                                        if (player.PlayerState != State.Dead && player.PlayerState != State.Knockback && player.PlayerState != State.Invurnable && player.PlayerState != State.Invisible)
                                            if ((Position.Y + CollisionRectangle.Height - 4 <= player.Position.Y) && !OnGround && velocity.Y > 0)
                                            {
                                                if (PlaceMeetingRectangle(0, 0, player))
                                                {
                                                    velocity.Y = -jumpHeight / 2;
                                                    player.velocity.Y *= 0.5f;
                                                    player.HasBullet = false;
                                                    HasBullet = true;
                                                }
                                            }
                                    }
                                }
                            }
                        }
                    }

                    Move();
                    LoopPlayer();

                    // player dies and respawns
                    if (InstanceMeetingSpike(vxNew, vyNew))
                    {
                        SwitchState(State.Knockback);

                        if (GameSettings.Gamemode == Mode.Deathmatch || GameSettings.Gamemode == Mode.NoChill)
                        {
                            Kills = Math.Max(Kills - 1, 0);
                            GotKilled?.Invoke(this);
                        }

                        VibrateController(DASH_TIME);
                    }

                    break;

                // Knockback: the body flies freely with no tile collision, under gravity of 0.1
                // per frame toward the cap, using the same sub-pixel accumulation as Move.
                case State.Knockback:

                    // player variables
                    velocity.Y = Scripts.Approach(velocity.Y, VelocityMax.Y, SLIDE_GRAVITY);

                    CX += velocity.X * Game1.Delta;
                    CY += velocity.Y * Game1.Delta;
                    vxNew = (int)Math.Round(CX);
                    vyNew = (int)Math.Round(CY);
                    CX -= vxNew;
                    CY -= vyNew;

                    Position.X += vxNew;
                    Position.Y += vyNew;

                    // Outside NoChill the player becomes Dead once more than 16 pixels past the
                    // left or top edge, or past the right or bottom edge. In NoChill the player
                    // instead respawns through Reset after KNOCKBACK_TIME and gets INVURNABLE_TIME
                    // of invulnerability.
                    if (GameSettings.Gamemode != Mode.NoChill)
                    {
                        if (Position.X < -16 || Position.X > Game1.ScreenSize.X || Position.Y < -16 || Position.Y > Game1.ScreenSize.Y)
                            SwitchState(State.Dead);
                    }
                    else
                    {
                        if (knockbackTimer.Elapsed)
                        {
                            Reset();
                            invurnableTimer.Start();
                            SwitchState(State.Invurnable);
                            knockbackTimer.Stop();
                        }
                    }

                    break;

                // Invurnable and Invisible both move through InvisibleMovement, which also ends
                // them when the invulnerability timer elapses.
                case State.Invurnable:
                    InvisibleMovement();
                    break;

                case State.Invisible:
                    InvisibleMovement();
                    break;

                // Frozen: no input. Gravity is 0.25 in the air, downward speed is cut on the
                // ground, and horizontal speed decays by 0.05 per frame until FROZEN_TIME passes.
                case State.Frozen:
                    if (frozenTimer.Elapsed)
                    {
                        SwitchState(State.Default);
                        frozenTimer.Stop();
                    }
                    else
                    {
                        if (!OnGround)
                            velocity.Y = Scripts.Approach(velocity.Y, VelocityMax.Y, AIR_ACCELERATION);
                        else
                            velocity.Y = Math.Min(0, velocity.Y);
                        velocity.X = Scripts.Approach(velocity.X, 0, 0.05f);
                        Move();
                        LoopPlayer();
                    }
                    break;

                // Dashing: the velocity set on entry is applied unchanged, with no gravity or
                // input, until DASH_TIME elapses. Move still zeroes an axis that is blocked.
                case State.Dashing:
                    Move();
                    LoopPlayer();
                    if (dashingTimer.Elapsed)
                    {
                        SwitchState(State.Default);
                        dashingTimer.Stop();
                    }

                    break;
            }

            // Idle glow runs only while fully still and holding a bullet. flameAlpha falls by
            // 0.01·Delta from 1 and then snaps back to 1, a pulse of about 100 frames at Delta 1.
            // scale rises from 1 at alpha 1 to 1.6 at alpha 0, so the glow grows as it fades.
            if (velocity.Length() == 0 && xAxis == 0 && HasBullet)
            {
                if (fading)
                {
                    flameAlpha -= (float)(0.01f * Game1.Delta);

                    if (flameAlpha <= 0)
                    {
                        fading = false;
                    }
                }
                else
                {
                    flameAlpha = 1;
                    fading = true;
                }

                scale = 1.6f - ((flameAlpha / 1) * 0.6f);
            }

            // The name arrow grows in two cases: OneBullet is on, the countdown is running and
            // this player holds the bullet; or a respawn is pending during or after the countdown.
            // Each frame closes 10% of the gap to 32 (0, 3.2, 6.08, ...), crossing 31.8 after 49
            // frames at Delta 1. Otherwise it shrinks by 10% of its length.
            if (GameSettings.OneBullet && GameController.CountdownTimer.Running && HasBullet || (reset && (GameController.CountdownTimer.Running || GameController.CountdownTimer.Elapsed)))
            {
                arrowLength += (float)((32 - arrowLength) * SLIDE_GRAVITY * Game1.Delta);

                if (reset)
                {
                    // reset clears only once the arrow is nearly full and the countdown has
                    // elapsed.
                    if (arrowLength > 31.8f && GameController.CountdownTimer.Elapsed)
                    {
                        reset = false;
                    }
                }
            }
            else
                arrowLength += (float)((0 - arrowLength) * SLIDE_GRAVITY * Game1.Delta);

            // updates sprites
            base.Update(gameTime);
        }

        /// <summary>
        /// allows the character to move around and do stuff while being invurnable or invisible
        /// </summary>
        private void InvisibleMovement()
        {
            // this is to get our timer for our time in the air
            if (!OnGround && !airTrigger)
            {
                // Same movement physics as Default, but without firing, abilities, the double
                // jump, stealing, jump sounds or spike deaths. Here fragile slippery tiles count
                // whether solid or not.
                airTimer.Start();
                airTrigger = true;
            }

            if (OnGround)
                airTrigger = false;

            // creates the projectile
            if (!GameController.SlowMotion)
            {
                // Input is read only outside slow motion. In slow motion the axes and jump are
                // cleared.
                HandleInput();

                if (xAxis < 0)
                    SpriteEffect = SpriteEffects.FlipHorizontally;
                else if (xAxis > 0)
                    SpriteEffect = SpriteEffects.None;
            }
            else
            {
                xAxis = 0;
                yAxis = 0;
                jump = InputState.IsReleased;
            }

            // cling to walls
            if (clingTimer.Elapsed)
            {
                sticking = false;
                clingTimer.Stop();
            }

            // move Test
            CollisionRectangle = new Rectangle((int)Position.X, (int)Position.Y, CollisionRectangle.Width, CollisionRectangle.Height);

            // player variables
            tempAcc = DEFAULT_ACCELRATION;
            tempFric = DEFAULT_FRICTION;

            // when a player is off the ground, you can slide
            if (OnGround)
            {
                // if player is on the ground, stop sliding
                foreach (var t in Map.ExtraTiles)
                {
                    if (t.slippery)
                        if (CollisionRectangle.Intersects(new Rectangle(t.collisionRectangle.X, t.collisionRectangle.Y - 1, t.collisionRectangle.Width, t.collisionRectangle.Height)))
                        {
                            tempAcc *= 0.2f;
                            tempFric *= SLIDE_GRAVITY;
                        }
                }

                // if on the ground we're able to skate
                wLast = 0;
                velocity.Y = Math.Min(0, velocity.Y);
            }
            else
            {
                // when a player is off the ground, you can slide
                tempAcc = AIR_ACCELERATION;
                tempFric = AIR_FRICTION;

                var rightTiles = from x in InstanceMeetingTile(1, 0)
                            select x into s
                            select s;

                var leftTiles = InstanceMeetingTile(-1, 0).OrderBy(x => x.tileID).ToList();

                var sideTiles = rightTiles.Union(leftTiles);

                bool foundSmoothColision = false;

                foreach (var t in sideTiles)
                {
                    if (t.sticky)
                    {
                        if (t.realAlpha > 0)
                        {
                            if (velocity.Y > VelocityMax.Y * 0.01f)
                            {
                                velocity.Y = 0;
                                foundSmoothColision = true;
                            }

                            velocity.Y = Scripts.Approach(velocity.Y, VelocityMax.Y * 0.01f, 0.001f);
                            wLast = 0;
                        }
                    }
                }


                if (!foundSmoothColision)
                {
                    if (CollisionLeft || CollisionRight)
                    {
                        if (velocity.Y >= 0)
                            velocity.Y = Scripts.Approach(velocity.Y, VelocityMax.Y, SLIDE_GRAVITY);
                        else
                            velocity.Y = Scripts.Approach(velocity.Y, VelocityMax.Y, AIR_ACCELERATION);
                    }
                    else
                        velocity.Y = Scripts.Approach(velocity.Y, VelocityMax.Y, AIR_ACCELERATION);
                }
            }

            // tells if player is stuck to a wall or not
            if ((!CollisionRight && !CollisionLeft) || OnGround)
            {
                canStick = true;
                sticking = false;
            }

            // player clingWall
            if ((xAxis < 0 && CollisionLeft) || (xAxis > 0 && CollisionRight))
            {
                if (canStick && !OnGround)
                {
                    clingTimer.Start();
                    sticking = true;
                    canStick = false;
                }
            }

            if (xAxis < 0 && !sticking)
            {
                if (velocity.X > 0)
                    velocity.X = Scripts.Approach(velocity.X, 0, tempFric);
                velocity.X = Scripts.Approach(velocity.X, -VelocityMax.X * Math.Abs(xAxis), tempAcc);
            }

            if (xAxis > 0 && !sticking)
            {
                if (velocity.X < 0)
                    velocity.X = Scripts.Approach(velocity.X, 0, tempFric);
                velocity.X = Scripts.Approach(velocity.X, VelocityMax.X * Math.Abs(xAxis), tempAcc);
            }

            if (!Moving)
            {
                velocity.X = Scripts.Approach(velocity.X, 0, tempFric);
            }

            // for the up jump
            if (jump == InputState.Pressed && CollisionLeft && !OnGround && wLast >= 0)
            {
                scaleFloat.Y = 1.33f;
                scaleFloat.X = 0.67f;

                if (wLast == 0)
                    wLast = 1;
                wLast *= -1;

                if (xAxis < 0)
                {
                    velocity.Y = -jumpHeight * 1.2f;
                    velocity.X = jumpHeight * 0.66f;
                }
                else
                {
                    velocity.Y = -jumpHeight * 1.1f;
                    velocity.X = VelocityMax.X;
                }
            }

            // for the right jump
            if (jump == InputState.Pressed && CollisionRight && !OnGround && wLast <= 0)
            {
                scaleFloat.Y = 1.33f;
                scaleFloat.X = 0.67f;

                if (wLast == 0)
                    wLast = -1;
                wLast *= -1;

                if (xAxis > 0)
                {
                    velocity.Y = -jumpHeight * 1.2f;
                    velocity.X = -jumpHeight * 0.66f;
                }
                else
                {
                    velocity.Y = -jumpHeight * 1.1f;
                    velocity.X = -VelocityMax.X;
                }
            }

            // default jump
            jumpHeight = 5;
            if (jump == InputState.Pressed)
            {
                if (OnGround)
                {
                    var cTiles = InstanceMeetingTile(0, 1);

                    foreach (ExtraTiles t in cTiles)
                    {
                        if (t.jumpBoost)
                        {
                            if (t.realAlpha > 0)
                            {
                                jumpHeight = 8;
                                t.Scale = new Vector2(1, 1.5f);
                            }
                        }
                    }

                    // player can jump
                    velocity.Y = -jumpHeight;


                    scaleFloat.Y = 1.33f;
                    scaleFloat.X = 0.67f;

                    if (yAxis > 0.8f)
                    {
                        var cTilesC = InstanceMeetingCollisionTile(0, 1);
                        var cTilesE = InstanceMeetingTile(0, 1);

                        if (JumpThru(cTilesC, cTilesE))
                        {
                            Position.Y += 1;
                            velocity.Y = 0;
                            scaleFloat.Y = 0.67f;
                            scaleFloat.X = 1.33f;
                        }
                    }

                }
            }
            else if (jump == InputState.Released && velocity.Y < 0)
                velocity.Y *= 0.5f;

            Move();
            LoopPlayer();

            // The invulnerability timer ends both Invurnable and Invisible.
            if (invurnableTimer.Elapsed)
            {
                SwitchState(State.Default);
                invurnableTimer.Stop();
            }
        }

        /// <summary>
        /// check if the player is touching a solid block or another block
        /// </summary>
        /// <param name="xOffset">how much you offset the players x</param>
        /// <param name="yOffset">how much you offset the players y</param>
        /// <param name="physicalObjects">entire set of physical entity objects</param>
        /// <returns>true if the player is touching a solid</returns>
        public Entity InstanceMeetingRectangle(int xOffset, int yOffset, Entity[] physicalObjects)
        {
            // Returns the first non-null entity other than this one that overlaps the rectangle
            // moved by the offset, or null when nothing touches. Shifting the other rectangle by
            // -offset is the same as moving this one by +offset.
            foreach (Entity physicalObject in physicalObjects)
            {
                if (physicalObject != null)
                    if (physicalObject != this && CollisionRectangle.Intersects(new Rectangle(physicalObject.CollisionRectangle.X - xOffset, physicalObject.CollisionRectangle.Y - yOffset, physicalObject.CollisionRectangle.Width, physicalObject.CollisionRectangle.Height)))
                    {
                        return physicalObject;
                    }
            }

            return null;
        }

        /// <summary>
        /// Trick vertical collision checker to varify exclusive jumpthru platform
        /// </summary>
        /// <param name="tiles">colliding collisionTiles</param>
        /// <param name="eTiles">colliding extraTiles</param>
        /// <returns>whether the player is on a exclusive jumpthru platform</returns>
        private bool JumpThru(List<CollisionTiles> tiles, List<ExtraTiles> eTiles)
        {
            // True only for a non-empty contact set made entirely of one-way tiles. [one-way]
            // gives true; [one-way, solid block] or no tiles at all gives false. Only the oneway
            // flag is checked, so any other tile in contact prevents the drop.
            bool foundOther = false;
            bool foundOneway = false;

            foreach (CollisionTiles cTile in tiles)
            {
                if (cTile.oneway)
                {
                    foundOneway = true;
                }
                else
                {
                    foundOther = true;
                }
            }

            foreach (ExtraTiles eTile in eTiles)
            {
                if (eTile.oneway)
                {
                    foundOneway = true;
                }
                else
                {
                    foundOther = true;
                }
            }

            if (foundOneway && !foundOther)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// check if the player is touching a solid block Extra tile
        /// </summary>
        /// <param name="xOffset">how much you offset the players x</param>
        /// <param name="yOffset">how much you offset the players y</param>
        /// <returns>true if the player is touching a solid</returns>
        public List<ExtraTiles> InstanceMeetingTile(int xOffset, int yOffset)
        {
            // Returns every extra tile overlapping at the offset, whatever its flags; callers
            // filter for sticky, jumpBoost and similar flags.
            List<ExtraTiles> retVal = new List<ExtraTiles>();

            foreach (ExtraTiles tile in Map.ExtraTiles)
            {
                if (CollisionRectangle.Intersects(new Rectangle(tile.collisionRectangle.X - xOffset, tile.collisionRectangle.Y - yOffset, tile.collisionRectangle.Width, tile.collisionRectangle.Height)))
                {
                    retVal.Add(tile);
                }
            }

            return retVal;
        }

        /// <summary>
        /// check if the player is touching a solid block Extra tile
        /// </summary>
        /// <param name="xOffset">how much you offset the players x</param>
        /// <param name="yOffset">how much you offset the players y</param>
        /// <returns>true if the player is touching a solid</returns>
        public List<CollisionTiles> InstanceMeetingCollisionTile(int xOffset, int yOffset)
        {
            // Same test over map collision tiles; in this class only the drop-through check uses
            // it.
            List<CollisionTiles> retVal = new List<CollisionTiles>();

            foreach (CollisionTiles tile in Map.CollisionTiles)
            {
                if (CollisionRectangle.Intersects(new Rectangle(tile.collisionRectangle.X - xOffset, tile.collisionRectangle.Y - yOffset, tile.collisionRectangle.Width, tile.collisionRectangle.Height)))
                {
                    retVal.Add(tile);
                }
            }

            return retVal;
        }

        /// <summary>
        /// check if the player is touching a solid block Extra tile by one instance of it's ID
        /// </summary>
        /// <param name="xOffset">how much you offset the players x</param>
        /// <param name="yOffset">how much you offset the players y</param>
        /// <returns>true if the player is touching a solid</returns>
        public ExtraTiles InstanceMeetingTileID(int xOffset, int yOffset, int id)
        {
            // Returns the first extra tile with the given id that overlaps at the offset, or null.
            foreach (ExtraTiles tile in Map.ExtraTiles)
                if (tile.tileID == id)
                    if (CollisionRectangle.Intersects(new Rectangle(tile.collisionRectangle.X - xOffset, tile.collisionRectangle.Y - yOffset, tile.collisionRectangle.Width, tile.collisionRectangle.Height)))
                    {
                        return tile;
                    }

            return null;
        }

        /// <summary>
        /// check if the player is touching a solid block Extra tile
        /// </summary>
        /// <param name="xOffset">how much you offset the players x</param>
        /// <param name="yOffset">how much you offset the players y</param>
        /// <returns>true if the player is touching a solid</returns>
        public ExtraTiles InstanceMeetingWater(int xOffset, int yOffset)
        {
            // Returns the first water tile overlapping at the offset, or null. Move passes (0, 0)
            // to test the current position.
            foreach (ExtraTiles tile in Map.ExtraTiles)
                if (tile.water && CollisionRectangle.Intersects(new Rectangle(tile.collisionRectangle.X - xOffset, tile.collisionRectangle.Y - yOffset, tile.collisionRectangle.Width, tile.collisionRectangle.Height)))
                {
                    return tile;
                }

            return null;
        }

        /// <summary>
        /// check if the player is touching a solid block Extra tile
        /// </summary>
        /// <param name="xOffset">how much you offset the players x</param>
        /// <param name="yOffset">how much you offset the players y</param>
        /// <returns>true if the player is touching a solid</returns>
        public bool InstanceMeetingSpike(int xOffset, int yOffset)
        {
            // A spike kills only when the step leads into it and the player does not already
            // overlap it. spikeDir filters the step: for 2 or 4 only the vertical part counts, for
            // 1 or 3 only the horizontal part, otherwise both. With step (2, 3), spikeDir 1 tests
            // (2, 0), spikeDir 2 tests (0, 3) and spikeDir 0 tests (2, 3).
            foreach (ExtraTiles tile in Map.ExtraTiles)
                if (tile.spike)
                    if (CollisionRectangle.Intersects(new Rectangle(tile.collisionRectangle.X - xOffset * ((tile.spikeDir == 2 || tile.spikeDir == 4) ? 0 : 1), tile.collisionRectangle.Y - yOffset * ((tile.spikeDir == 1 || tile.spikeDir == 3) ? 0 : 1), tile.collisionRectangle.Width, tile.collisionRectangle.Height)) && !CollisionRectangle.Intersects(tile.collisionRectangle))
                        return true;

            return false;
        }

        /// <summary>
        /// check if the player is touching a solid block Extra tile
        /// </summary>
        /// <param name="xOffset">how much you offset the players x</param>
        /// <param name="yOffset">how much you offset the players y</param>
        /// <returns>true if the player is touching a solid</returns>
        public List<ExtraTiles> InstanceMeetingFragile(int xOffset, int yOffset)
        {
            // Returns all fragile extra tiles overlapping at the offset. Move passes (0, 1) to
            // find the ones underfoot.
            List<ExtraTiles> retVal = new List<ExtraTiles>();

            foreach (ExtraTiles tile in Map.ExtraTiles)
            {
                if (tile.fragile)
                    if (CollisionRectangle.Intersects(new Rectangle(tile.collisionRectangle.X - xOffset, tile.collisionRectangle.Y - yOffset, tile.collisionRectangle.Width, tile.collisionRectangle.Height)))
                    {
                        retVal.Add(tile);
                    }
            }

            return retVal;
        }

        /// <summary>
        /// moves the player in the specified direction
        /// </summary>
        private void Move()
        {
            // insidePlatform is cleared at the start of each move and set again by
            // PlaceMeetingTiles whenever a one-way tile overlaps. lastVY keeps the vertical speed
            // from before collision for the landing squash below.
            insidePlatform = false;
            lastVY = velocity.Y;

            // moves with velocity, knockback, and riding the platform
            CX += (velocity.X + knockback.X + velocityPlatform.X) * Game1.Delta;
            CY += (velocity.Y + knockback.Y + velocityPlatform.Y) * Game1.Delta;
            // Sub-pixel accumulation: CX and CY hold the leftover fraction. At 0.4 per frame the
            // totals go 0.4 (0 px), 0.8 (1 px, leaving -0.2), 0.2 (0 px), 0.6 (1 px, leaving
            // -0.4), so slow speeds still move. Math.Round rounds halves to even: 0.5 gives 0 and
            // 1.5 gives 2.
            vxNew = (int)Math.Round(CX);
            vyNew = (int)Math.Round(CY);
            CX -= vxNew;
            CY -= vyNew;

            // In water (solid water, if fragile) horizontal velocity, knockback and platform push
            // lose a third per Delta unit, except while dashing. This frame's step is already
            // fixed, so the drag takes effect from the next frame.
            var waterTile = InstanceMeetingWater(0, 0);

            if (waterTile != null)
            {
                if ((waterTile.fragile && waterTile.solid) || !waterTile.fragile)
                {
                    if (PlayerState != State.Dashing)
                    {
                        velocity.X -= (float)(velocity.X * 0.33f * Game1.Delta);
                        knockback.X -= (float)(knockback.X * 0.33f * Game1.Delta);
                        velocityPlatform.X -= (float)(velocityPlatform.X * 0.33f * Game1.Delta);

                        // Splashes once per entry: splash stays set while in water and clears when
                        // leaving, when dashing through, or in non-solid fragile water. A splash
                        // also needs the water tile to report no water at (0, -1), and water or a
                        // tile at (0, 1).
                        if (!splash && !waterTile.InstanceMeetingWater(0, -1) && (waterTile.InstanceMeetingWater(0, 1) || waterTile.PlaceMeetingTiles(0, 1)))
                        {
                            EntityManager.AddEntity(new WaterSplash("WaterSplash", new Vector2(Position.X + 8, waterTile.collisionRectangle.Y), waterTile.color, waterTile.realAlpha) { Alpha = waterTile.realAlpha });
                            SoundEffectManager.PlaySound("Splash");
                            splash = true;
                        }
                    }
                    else
                        splash = false;
                }
                else
                    splash = false;
            }
            else
                splash = false;

            // Trails form while holding a bullet and not dashing, or while dashing without one,
            // and never while Invisible. One copy is added per pixel of this frame's step, along
            // its direction: a step of (3, 4) has length 5 and adds copies at 0 to 4 pixels along
            // it.
            if ((HasBullet && PlayerState != State.Dashing) || (!HasBullet && PlayerState == State.Dashing))
            {
                if (PlayerState != State.Invisible)
                {
                    // creating the trail
                    for (int i = 0; i < Vector2.Distance(Vector2.Zero, new Vector2(vxNew, vyNew)); i++)
                    {
                        // Calculate the angle the particle should move in given the initial speed.
                        var angle = Math.Atan2(vyNew, vxNew);

                        var angleSine = (float)Math.Sin(angle);

                        var angleCosine = (float)Math.Cos(angle);

                        trails.Add(new PlayerTrail("PlayerWhite", new Vector2(Position.X + (i * angleCosine), Position.Y + (i * angleSine)), 0, curColor, scaleFloat, SpriteEffect, SourceRectangle, UniqueId));
                    }
                }
            }

            // Ground state before the move, compared with the state after it to detect a landing.
            lastOnGround = OnGround;

            // Horizontal coord movement
            if (PlaceMeetingTiles(vxNew, 0) || PlaceMeetingRectangle(vxNew, 0, EntityManager.GetSolidEntities()))
            {
                // Horizontal first: if the full step hits a tile or solid entity, the player
                // creeps one pixel at a time up to contact and every horizontal speed source is
                // zeroed, so vxNew adds nothing. The vertical step is resolved afterwards from the
                // new X, so a player blocked sideways still falls.
                while (!PlaceMeetingTiles(Math.Sign(vxNew), 0) && !PlaceMeetingRectangle(Math.Sign(vxNew), 0, EntityManager.GetSolidEntities()))
                {
                    Position.X += Math.Sign(vxNew);
                    CollisionRectangle = new Rectangle((int)(Position.X + rectangleOffset.X), CollisionRectangle.Y, CollisionRectangle.Width, CollisionRectangle.Height);
                }

                vxNew = 0;
                velocity.X = 0;
                knockback.X = 0;
                velocityPlatform.X = 0;
            }

            Position.X += vxNew;
            CollisionRectangle = new Rectangle((int)(Position.X + rectangleOffset.X), CollisionRectangle.Y, CollisionRectangle.Width, CollisionRectangle.Height);
            
            // Vertical coord movement
            if (PlaceMeetingTiles(0, vyNew) || PlaceMeetingRectangle(0, vyNew, EntityManager.GetSolidEntities()))
            {
                // Same for the vertical axis: landing or hitting a ceiling zeroes vertical
                // velocity, knockback and platform push.
                while (!PlaceMeetingTiles(0, Math.Sign(vyNew)) && !PlaceMeetingRectangle(0, Math.Sign(vyNew), EntityManager.GetSolidEntities()))
                {
                    Position.Y += Math.Sign(vyNew);
                    CollisionRectangle = new Rectangle(CollisionRectangle.X, (int)(Position.Y + rectangleOffset.Y), CollisionRectangle.Width, CollisionRectangle.Height);
                }

                vyNew = 0;
                velocity.Y = 0;
                knockback.Y = 0;
                velocityPlatform.Y = 0;
            }

            Position.Y += vyNew;
            CollisionRectangle = new Rectangle(CollisionRectangle.X, (int)(Position.Y + rectangleOffset.Y), CollisionRectangle.Width, CollisionRectangle.Height);


            // Fragile tiles underfoot after the move are started, with this player passed in.
            List<ExtraTiles> eTiles = InstanceMeetingFragile(0, 1);

            foreach (ExtraTiles tile in eTiles)
            {
                tile.StartFragile(this);
            }


            // Landing frame (on the ground now, not before, and not Invurnable): the squash scales
            // with landing speed. With lastVY 7.5 and cap 15, X = 1.23 + 0.25 = 1.48 and Y = 0.77
            // - 0.25 = 0.52, never below 0.2. The glow also restarts half faded.
            if (OnGround && (lastOnGround != OnGround) && PlayerState != State.Invurnable)
            {
                scaleFloat.X = 1.23f + (0.5f * (lastVY / VelocityMax.Y));
                scaleFloat.Y = Math.Max(0.77f - (0.5f * (lastVY / VelocityMax.Y)), 0.2f);

                flameAlpha = 0.5f;
                fading = true;

                // Dust appears above a landing speed of 5 when out of water. At 7.5 its colour
                // factor is ((7.5/5) - 1)/2 = 0.25 and its size term is 7.5·0.4 - 2 = 1.
                if (lastVY > 5f && InstanceMeetingWater(0, 0) == null)
                {
                    ParticleSystem.Dust(new Vector2(Position.X + 8, Position.Y + 16), 1000, Color.White * (((lastVY / 5f) - 1) / 2), (lastVY * 0.4f) - 2, Layer + 0.05f);
                }

                SoundEffectManager.PlaySound("Land");
            }

            // Knockback fades by 10% and platform push by 5% per move. Each is set to zero once
            // both of its components are below 1 while the player's own velocity is non-zero on
            // both axes.
            knockback *= 0.9f;
            velocityPlatform *= 0.95f;

            if (Math.Abs(knockback.X) < 1 && Math.Abs(knockback.Y) < 1 && velocity.X != 0 && velocity.Y != 0)
            {
                knockback = Vector2.Zero;
            }

            if (Math.Abs(velocityPlatform.X) < 1 && Math.Abs(velocityPlatform.Y) < 1 && velocity.X != 0 && velocity.Y != 0)
            {
                velocityPlatform = Vector2.Zero;
            }
        }

        /// <summary>
        /// verifies if the player is in contact with a tile in a specified direction.
        /// </summary>
        /// <param name="xOffset">x direction offset in pixels</param>
        /// <param name="yOffset">y direction offset in pixels</param>
        /// <returns>true if the player is going to be in contact with a tile with the specified offset.</returns>
        public override bool PlaceMeetingTiles(int xOffset, int yOffset)
        {
            // Contact test for map and extra tiles at an offset; solid tiles that are not one-way
            // always block. Touching edges do not count as intersecting, so a 16-pixel-tall player
            // at y 0 with ground at y 16 is grounded at offset (0, 1) but not at (0, 0).
            foreach (CollisionTiles collisionTile in Map.CollisionTiles)
            {
                if (!collisionTile.oneway)
                {
                    if (collisionTile.solid)
                        if (CollisionRectangle.Intersects(new Rectangle(collisionTile.collisionRectangle.X - xOffset, collisionTile.collisionRectangle.Y - yOffset, collisionTile.collisionRectangle.Width, collisionTile.collisionRectangle.Height)))
                        {
                            return true;
                        }
                }
                else
                {
                    // One-way tiles: any overlap with the current rectangle marks insidePlatform.
                    // From then on, and whenever velocity.Y is negative, one-way tiles stop
                    // blocking, which lets players pass up through them and drop through. The flag
                    // stays set until the next Move clears it.
                    if (collisionTile.solid)
                        if (CollisionRectangle.Intersects(new Rectangle(collisionTile.collisionRectangle.X, collisionTile.collisionRectangle.Y, collisionTile.collisionRectangle.Width, collisionTile.collisionRectangle.Height)))
                            insidePlatform = true;
                    if (velocity.Y >= 0 && !insidePlatform)
                        if (collisionTile.solid)
                            if (CollisionRectangle.Intersects(new Rectangle(collisionTile.collisionRectangle.X - xOffset, collisionTile.collisionRectangle.Y - yOffset, collisionTile.collisionRectangle.Width, collisionTile.collisionRectangle.Height)))
                            {

                                return true;
                            }
                }
            }

            foreach (ExtraTiles extraTile in Map.ExtraTiles)
            {
                if (extraTile.solid)
                {
                    if (!extraTile.oneway)
                    {
                        if (CollisionRectangle.Intersects(new Rectangle(extraTile.collisionRectangle.X - xOffset, extraTile.collisionRectangle.Y - yOffset, extraTile.collisionRectangle.Width, extraTile.collisionRectangle.Height)))
                        {
                            return true;
                        }
                    }
                    else
                    {
                        // For one-way extra tiles the inside test shifts by xOffset but not by
                        // yOffset.
                        if (CollisionRectangle.Intersects(new Rectangle(extraTile.collisionRectangle.X - xOffset, extraTile.collisionRectangle.Y, extraTile.collisionRectangle.Width, extraTile.collisionRectangle.Height)))
                            insidePlatform = true;
                        if (velocity.Y >= 0 && !insidePlatform)
                            if (CollisionRectangle.Intersects(new Rectangle(extraTile.collisionRectangle.X - xOffset, extraTile.collisionRectangle.Y - yOffset, extraTile.collisionRectangle.Width, extraTile.collisionRectangle.Height)))
                            {
                                return true;
                            }
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// loops player from side to side of the screen
        /// </summary>
        private void LoopPlayer()
        {
            // Wraps by the standard screen size when the rectangle's centre crosses an edge: a
            // centre at x ≤ 0 moves right by the width, and one at x ≥ the width moves left. The
            // rectangle is rebuilt from Position so later checks see the wrapped place.
            if (CollisionRectangle.X + (CollisionRectangle.Width / 2) <= 0)
            {
                Position.X += Game1.StandardScreenSize.X;
                CollisionRectangle = new Rectangle((int)Position.X, CollisionRectangle.Y, CollisionRectangle.Width, CollisionRectangle.Height);
            }
            else if (CollisionRectangle.X + (CollisionRectangle.Width / 2) >= Game1.StandardScreenSize.X)
            {
                Position.X -= Game1.StandardScreenSize.X;
                CollisionRectangle = new Rectangle((int)Position.X, CollisionRectangle.Y, CollisionRectangle.Width, CollisionRectangle.Height);
            }

            // Same wrap on the vertical axis, using the standard screen height.
            if (CollisionRectangle.Y + (CollisionRectangle.Height / 2) <= 0)
            {
                Position.Y += Game1.StandardScreenSize.Y;
                CollisionRectangle = new Rectangle(CollisionRectangle.X, (int)Position.Y, CollisionRectangle.Width, CollisionRectangle.Height);
            }
            else if (CollisionRectangle.Y + (CollisionRectangle.Height / 2) >= Game1.StandardScreenSize.Y)
            {
                Position.Y -= Game1.StandardScreenSize.Y;
                CollisionRectangle = new Rectangle(CollisionRectangle.X, (int)Position.Y, CollisionRectangle.Width, CollisionRectangle.Height);
            }
        }

        /// <summary>
        /// Tells if the player is going to do something
        /// </summary>
        /// <param name="nextState">the next State</param>
        public virtual void SwitchState(State nextState)
        {
            // on exit
            switch (PlayerState)
            {
                // Exit actions for the old state run before the entry actions and the assignment,
                // so switching to the same state runs both. Leaving Knockback zeroes velocity and
                // restores the per-player layer, 0.2 plus 0.02 per index (index 2 gives 0.24).
                case State.Knockback:
                    CurrentFrame = 0;
                    velocity = Vector2.Zero;
                    Layer = 0.2f + (PlayerIndex * 0.02f);
                    Phaseable = false;
                    break;

                case State.Invurnable:
                    CurrentFrame = 0;
                    Phaseable = false;
                    Alpha = 1;
                    break;

                case State.Dead:
                    Alpha = 1;
                    Phaseable = false;
                    break;

                case State.Frozen:
                    curColor = playerColor;
                    break;

                // Leaving a dash keeps a third of the dash velocity: 9 becomes 3.
                case State.Dashing:
                    CurrentFrame = 0;
                    velocity /= 3;
                    break;

                case State.Falling:
                    CurrentFrame = 0;
                    break;
                    
                // Leaving Invisible is marked with smoke and rumble.
                case State.Invisible:
                    CurrentFrame = 0;
                    Phaseable = false;
                    Alpha = 1;
                    EntityManager.AddEntity(new Smoke(Position, Layer + 0.05f));
                    VibrateController(DASH_TIME);
                    break;
                // Leaving Charging stops the charge timer and sets the horizontal cap back to 3,
                // after charging drained it.
                case State.Charging:
                    chargingTimer.Stop();
                    VelocityMax.X = 3;
                    break;
                default:
                    break;
            }

            // on enter
            switch (nextState)
            {
                case State.Charging:
                    chargingTimer.Start();
                    break;
                // Smash entry: the player starts falling at half the vertical cap (7.5 at cap 15)
                // and the ability cooldown starts.
                case State.Falling:
                    velocity.Y = VelocityMax.Y / 2;
                    scaleFloat = new Vector2(0.67f, 1.33f);
                    CurrentFrame = 3;
                    UseAbilityTimer();
                    VibrateController(DASH_TIME);
                    break;

                // Knockback entry is a random fling. Each random fraction is raised to at least
                // 0.2 and scaled by 3, giving horizontal speed from 0.6 to 3 in a random direction
                // and upward speed from 0.6 to 3. The layer is set to 0.8 while flying.
                case State.Knockback:
                    CurrentFrame = 1;
                    knockback = Vector2.Zero;

                    // when a player dies, move the convas up
                    Layer = 0.8f;

                    var random = new Random(DateTime.Now.Ticks.GetHashCode());

                    var X = 3 * (float)Math.Max(random.NextDouble(), 0.2f) * (random.Next(0, 2) == 0 ? 1 : -1);
                    var Y = -3 * (float)Math.Max(random.NextDouble(), 0.2f);

                    velocity = new Vector2(X, Y);
                    Phaseable = true;
                    SoundEffectManager.PlaySound("Die");

                    // The sprite faces the direction of the fling.
                    SpriteEffect = X < 0 ? SpriteEffects.FlipHorizontally : SpriteEffects.None;
                    Deaths++;

                    // With OneBullet, a held bullet is spawned as a pickup thrown opposite the
                    // fling at double its speed.
                    if (GameSettings.OneBullet && HasBullet)
                        SpawnBullet(new BulletPickup("Ammo", Position, 0.05f, new Rectangle((int)Position.X + 8, (int)Position.Y + 8, 6, 6), new Vector2(-velocity.X * 2, -velocity.Y * 2), playerColor, false));

                    // knockbackTimer drives the NoChill respawn in Update.
                    knockbackTimer.Start();

                    VibrateController(DASH_TIME);

                    ParticleSystem.SplatterBlood(new Vector2(Position.X + 8, Position.Y + 8), DASH_TIME, 50, 3, 3, PlayerColor);

                    break;

                case State.Invurnable:
                    Alpha = 0.25f;
                    Phaseable = true;
                    break;

                // Dead: alpha 0 and phaseable; Update has no branch for this state.
                case State.Dead:
                    Alpha = 0;
                    Phaseable = true;
                    CurrentFrame = 1;
                    break;

                // Frozen entry: the ice animation restarts at frame 0 and Draw advances it with
                // iceTimer. A particle burst plays, and the trail colour turns light blue until
                // exit. frozenTimer counts FROZEN_TIME.
                case State.Frozen:
                    VibrateController(DASH_TIME);
                    index = 0;
                    iceTimer.Start();
                    ParticleSystem.Burst("Pixel", new Vector2(Position.X + 8, Position.Y + 8), 75, 200, new Color(166, 238, 242), new Color(152, 221, 236), Layer + 0.05f, 0, 360, 5, 25, 5, 1, 50, 0.8f);
                    curColor = Color.LightBlue;
                    frozenTimer.Start();
                    SoundEffectManager.PlaySound("IceAbility");
                    break;

                // Dash direction comes from the stick as atan2(-yAxis, xAxis), and cos and sin
                // give a velocity of three times the horizontal cap. Full right input gives angle
                // 0 and velocity (9, 0) at cap 3. With no input the dash follows the facing: face
                // -1 gives angle π and velocity (-9, about 0).
                case State.Dashing:
                    CurrentFrame = 3;
                    float angle = (float)Math.Atan2(-yAxis, xAxis);

                    if (xAxis == 0 && yAxis == 0)
                    {
                        angle = (float)Math.Atan2(0, face);
                    }

                    velocity = new Vector2((float)Math.Cos(angle) * VelocityMax.X * 3, (float)Math.Sin(angle) * VelocityMax.X * 3);
                    dashingTimer.Start();
                    UseAbilityTimer();
                    VibrateController(DASH_TIME);
                    break;

                // Invisible entry starts the cooldown. The invulnerability timer that ends this
                // state is started by UseAbility, not here.
                case State.Invisible:
                    Alpha = 0.25f;
                    Phaseable = true;
                    EntityManager.AddEntity(new Smoke(Position, Layer + 0.05f));
                    UseAbilityTimer();
                    VibrateController(DASH_TIME);
                    break;
                default:
                    break;
            }

            // Assigned last so the exit switch above could still read the old state.
            PlayerState = nextState;
        }

        /// <summary>
        /// spawns a bullet that the player released
        /// </summary>
        /// <param name="bullet">bullet to spawn</param>
        /// <returns>returns the bullet</returns>
        internal virtual BulletPickup SpawnBullet(BulletPickup bullet)
        {
            // Virtual hook for dropped bullets; adds the pickup to the entity manager and returns
            // it.
            EntityManager.AddEntity(bullet);
            return bullet;
        }

        /// <summary>
        /// Draws the players
        /// </summary>
        /// <param name="spriteBatch">spriteBatch that draws the player</param>
        public override void Draw(SpriteBatch spriteBatch)
        {
            // puts out all the trails
            spriteBatch.Draw(trailsTarget, Vector2.Zero, null, Color.White * 0.5f, 0, Vector2.Zero, 1, SpriteEffects.None, Layer - 0.01f);

            var whitePlayer = SpriteManager.GetSprite("PlayerWhite");

            var pixel = SpriteManager.GetSprite("Pixel");

            // The body is drawn at the rectangle's horizontal centre and the sprite's bottom edge,
            // relative to Sprite.Origin, with scaleFloat as squash and stretch.
            spriteBatch.Draw(Sprite.Texture, new Vector2(Position.X + (CollisionRectangle.Width / 2f), Position.Y + Sprite.Height), SourceRectangle, Color.White * Alpha, Rotation, Sprite.Origin, scaleFloat, SpriteEffect, Layer);

            // Falling adds the smash overlay in player colour, just above the body.
            if (PlayerState == State.Falling)
            {
                var playerSmash = SpriteManager.GetSprite("Smash");
                spriteBatch.Draw(playerSmash.Texture, new Vector2(Position.X + (CollisionRectangle.Width / 2f), Position.Y + Sprite.Height), null, playerColor * Alpha, Rotation, playerSmash.Origin, scaleFloat, SpriteEffects.None, Layer + 0.02f);
            }

            // Idle glow: a white silhouette in the trail colour, faded by flameAlpha and enlarged
            // by scale. Its origin moves with scaleFloat.Y.
            if (velocity.Length() == 0 && xAxis == 0 && HasBullet)
            {
                spriteBatch.Draw(whitePlayer.Texture, new Vector2(Position.X + (CollisionRectangle.Width / 2f), Position.Y + (Sprite.Height / 2f)), SourceRectangle, curColor * flameAlpha * Alpha, Rotation, new Vector2(Sprite.Width / 2f, (Sprite.Origin.Y / 2) - ((1 - scaleFloat.Y) * Sprite.Height / 2)), scaleFloat * scale, SpriteEffect, Layer - 0.01f);
            }

            // Wrap copies: when the sprite straddles an edge, DrawEffects repeats it one screen
            // width or height over, so the part past the edge shows on the other side. This is
            // skipped during Knockback.
            if (PlayerState != State.Knockback)
            {
                if (Position.X < 0)
                {
                    DrawEffects(new Vector2(Game1.StandardScreenSize.X, 0), spriteBatch, Sprite, whitePlayer);
                }
                else if (Position.X + Sprite.Width > Game1.StandardScreenSize.X)
                {
                    DrawEffects(new Vector2(-Game1.StandardScreenSize.X, 0), spriteBatch, Sprite, whitePlayer);
                }

                if (Position.Y < 0)
                {
                    DrawEffects(new Vector2(0, Game1.StandardScreenSize.Y), spriteBatch, Sprite, whitePlayer);
                }
                else if (Position.Y + Sprite.Height > Game1.StandardScreenSize.Y)
                {
                    DrawEffects(new Vector2(0, -Game1.StandardScreenSize.Y), spriteBatch, Sprite, whitePlayer);
                }
            }

            if (PlayerState == State.Frozen)
            {
                var iceEffect = SpriteManager.GetSprite("IceEffect");

                // The ice animation advances one column each time iceTimer elapses, restarting the
                // timer, and stops at the last column. It advances only when Draw runs.
                if (iceTimer.Elapsed)
                {
                    if (index < iceEffect.Columns - 1)
                    {
                        index++;
                        iceTimer.Start();
                    }
                    else
                    {
                        iceTimer.Stop();
                    }
                }

                spriteBatch.Draw(iceEffect.Texture, Position, new Rectangle(iceEffect.Width * index, 0, iceEffect.Width, iceEffect.Height), Color.White * Alpha, 0, iceEffect.Origin, 1, SpriteEffects.None, 0.6f);
            }

            // Arrow and name appear once arrowLength passes 1, with opacity arrowLength / 32, full
            // at 32. The line is 2 wide and arrowLength tall, rotated 180 degrees. The name sits
            // 10 pixels beyond the line's end, centred by half its measured size.
            if (arrowLength > 1)
            {
                // gets the arrow
                var arrowSprite = SpriteManager.GetSprite("ColorArrow");

                // puts the arrow under the players head
                spriteBatch.Draw(arrowSprite.Texture, new Vector2(Position.X + Sprite.Origin.X, Position.Y - 5), null, Color.White * (arrowLength / 32), MathHelper.ToRadians(90), new Vector2(arrowSprite.Origin.X, arrowSprite.Origin.Y), 1, SpriteEffects.None, 1f);

                // puts the line under each arrow
                spriteBatch.Draw(pixel.Texture, new Vector2(Position.X + Sprite.Origin.X + 1, Position.Y - 5), null, Color.White * (arrowLength / 32), MathHelper.ToRadians(180), Vector2.Zero, new Vector2(2, arrowLength), SpriteEffects.None, 1f);

                // draw the players name above it
                spriteBatch.DrawString(Game1.SpriteFont, playerName, new Vector2(Position.X + Sprite.Origin.X + 1, Position.Y - 10 - arrowLength), Color.White * (arrowLength / 32), 0, Game1.SpriteFont.MeasureString(playerName) / 2, 1, SpriteEffects.None, 1f);
            }

            // A white flash is drawn while the charge is between CHARGE_TIME and CHARGE_TIME + 40.
            if (chargingTimer.ElapsedTime >= CHARGE_TIME && chargingTimer.ElapsedTime <= CHARGE_TIME + 40)
                spriteBatch.Draw(whitePlayer.Texture, new Vector2(Position.X + (CollisionRectangle.Width / 2f), Position.Y + Sprite.Height), SourceRectangle, Color.White * Alpha, Rotation, Sprite.Origin, scaleFloat, SpriteEffect, Layer + 0.01f);

            // tell how much time you have left before you can use your time
            float percent = MathHelper.Clamp((float)(abilityTimer.ElapsedTime / (float)abilityTimer.Interval), 0, 1);

            // Cooldown tint: percent is elapsed / interval, clamped to 0..1. The lower (1 -
            // percent) of the sprite is redrawn in player colour at one eighth opacity, shifted
            // down by the cropped rows so it lines up. For a 16-pixel sprite at 25%, the top 4
            // rows are cut and the bottom 12 stay tinted, shrinking as the cooldown completes.
            spriteBatch.Draw(Sprite.Texture, new Vector2(Position.X + (CollisionRectangle.Width / 2f), Position.Y + Sprite.Height + (int)(Sprite.Height * percent)), new Rectangle(SourceRectangle.X, (int)(Sprite.Height * percent) + SourceRectangle.Y, Sprite.Width, Sprite.Height - (int)(Sprite.Height * percent)), playerColor * (Alpha / 8), 0f, Sprite.Origin, scaleFloat, SpriteEffect, Layer + 0.02f);
        }

        /// <summary>
        /// For a wrapped copy at the given offset, draws the idle glow, the cooldown tint and the
        /// body. Unlike Draw, it draws the glow without checking stillness or the bullet.
        /// </summary>
        private void DrawEffects(Vector2 offset, SpriteBatch spriteBatch, Sprite player, Sprite playerWhite)
        {
            // tell how much time you have left before you can use your time
            float percent = MathHelper.Clamp((float)(abilityTimer.ElapsedTime / (float)abilityTimer.Interval), 0, 1);
            spriteBatch.Draw(playerWhite.Texture, new Vector2(Position.X + (CollisionRectangle.Width / 2f) + offset.X, Position.Y + offset.Y + (player.Height / 2f)), SourceRectangle, curColor * flameAlpha * Alpha, Rotation, new Vector2(player.Width / 2f, (player.Origin.Y / 2) - ((1 - scaleFloat.Y) * player.Height / 2)), scaleFloat * scale, SpriteEffect, Layer - 0.01f);
            spriteBatch.Draw(player.Texture, new Vector2(Position.X + (CollisionRectangle.Width / 2f) + offset.X, Position.Y + player.Height + (int)((player.Height * percent) + offset.Y)), new Rectangle(SourceRectangle.X, (int)(player.Height * percent) + SourceRectangle.Y, player.Width, player.Height - (int)(player.Height * percent)), playerColor * (Alpha / 8), 0f, player.Origin, scaleFloat, SpriteEffect, Layer + 0.02f);
            spriteBatch.Draw(player.Texture, new Vector2(Position.X + (CollisionRectangle.Width / 2f) + offset.X, Position.Y + offset.Y + player.Height), SourceRectangle, Color.White * Alpha, Rotation, player.Origin, scaleFloat, SpriteEffect, Layer);
        }
    }
}
