/*
 * Runs the game's MonoGame host. The constructor reads the settings and sizes the back buffer as a
 * 640x360 base resolution times an integer scale. Initialize starts Steam and controller input,
 * and LoadContent registers every sprite, font, song and sound under a string name before opening
 * the main menu. Each frame, Update polls input, applies deferred window and frame-rate changes,
 * pumps Steam callbacks and drives the screen manager. Draw renders the screens and advances a
 * screen-shake offset. Static toggles that touch Window or TargetElapsedTime only set flags, and
 * the next Update applies them.
 */
using System;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;
using NetPackage;
using Steamworks;
using GalriTro.Manager;
using GalriTro.Steam;
using GalriTro.Tools;
using GalriTro.Input;
using GalriTro.Time;

namespace GalriTro
{
    /// <summary>
    /// This is the main type for your game.
    /// </summary>
    public class Game1 : Game
    {
        /// <summary>
        /// Static so that the static settings toggles below can change the back buffer and call
        /// ApplyChanges without a Game1 instance.
        /// </summary>
        private static GraphicsDeviceManager graphics;
        public static SpriteBatch spriteBatch;
        private Workshop workshop;

        /// <summary>
        /// Shake state shared by ShakeViewport and Draw: the angle and radius trace a circle for
        /// the camera offset, and the magnitude is how much the radius shrinks per unit of Delta.
        /// </summary>
        private float shakeStartAngle;
        private static float shakeRadius;
        private static float shakeMagnitude;
        private static bool shake;

        /// <summary>
        /// Used both as the clear colour in Draw and as the far end of the menu gradient built by
        /// CreateGradient.
        /// </summary>
        private static Color backgroundColor;
        public static Color MainColor;

        /// <summary>
        /// Raw seconds of the last frame, stored by Update; callers normally read the scaled Delta
        /// property instead.
        /// </summary>
        private static double delta;
        public static float TimeScale;

        public static bool WindowsFocus { get; set; }

        /// <summary>
        /// Logical resolution in game pixels. The back buffer is always this times Settings.Scale,
        /// and in borderless or fullscreen it can differ from the 640x360 standard.
        /// </summary>
        private static Point screenSize;
        private static Point standardScreenSize;
        public static Point ScreenSize => screenSize;
        public static Vector2 CameraOffset => cameraOffset;

        public static GraphicsDeviceManager Graphics => graphics;
        public static Point StandardScreenSize => standardScreenSize;

        /// <summary>
        /// When true, the next Update moves the window to the middle of the desktop and then clears
        /// the flag.
        /// </summary>
        private static bool center = false;

        public static SpriteFont SpriteFont { get; private set; }
        public static SpriteFont SpriteFontBig { get; private set; }

        public static bool IsSteamRunning { get; set; }

        /// <summary>
        /// True until the first Update with Steam running has switched every controller to the menu
        /// action set.
        /// </summary>
        private bool fixControls;
        public static StatsAndAchievements StatsAndAchievements { get; set; }

        /// <summary>
        /// Remembers the last windowed scale, so that leaving borderless or fullscreen mode can
        /// restore it after those modes overwrite Settings.Scale.
        /// </summary>
        static int oldScale;

        private IGameScreenManager screenManager;

        public static BaseInput BaseInput;

        /// <summary>
        /// Written only in Draw, either from the shake circle or back to zero.
        /// </summary>
        private static Vector2 cameraOffset;

        /// <summary>
        /// Set by SetFPS and applied to TargetElapsedTime in the next Update, because SetFPS is
        /// static and cannot reach the instance property.
        /// </summary>
        private static double frameMilliseconds;
        private static bool settingFPS;

        /// <summary>
        /// Frame time normalised to 60 frames per second and scaled by TimeScale. At 60 fps, 1/60 s
        /// gives 1.0; at 30 fps, 0.0333 s gives 2.0; with TimeScale 0.5 at 60 fps it gives 0.5. The
        /// setter stores raw seconds and skips that scaling.
        /// </summary>
        public static double Delta { get => delta * 60 * TimeScale; set => delta = value; }

        public Game1(string[] args)
        {
            this.args = args;
            Formatter.Initialize();
            fixControls = true;

            // Every resolution calculation in the class is based on this 640x360 size.
            standardScreenSize = new Point(640, 360);
            screenSize = standardScreenSize;

            center = true;
            Window.Title = "GalriTro";

            // Settings must be loaded before the graphics manager is created, because its
            // preferred size, fullscreen flag and vsync all come from them.
            Settings.LoadConfig("settings.config");
            // Seeds the remembered windowed scale from the saved setting, before any display-mode
            // change can replace it.
            oldScale = Settings.Scale;

            MediaPlayer.Volume = Settings.MusicVolume;

            // With scale 2 the back buffer requests 1280x720. Fullscreen is set only for the
            // Fullscreen mode; borderless is applied later through Window.
            graphics = new GraphicsDeviceManager(this)
            {
                PreferredBackBufferWidth = ScreenSize.X * Settings.Scale,
                PreferredBackBufferHeight = ScreenSize.Y * Settings.Scale,
                IsFullScreen = Settings.DisplayMode == Settings.Display.Fullscreen,
                SynchronizeWithVerticalRetrace = Settings.VerticalSync,
                PreferredDepthStencilFormat = Microsoft.Xna.Framework.Graphics.DepthFormat.Depth24Stencil8,
                GraphicsProfile = Microsoft.Xna.Framework.Graphics.GraphicsProfile.HiDef
            };
            Content.RootDirectory = "Content";

            backgroundColor = new Color(15, 11, 17);
            MainColor = new Color(234, 61, 93);
        }

        protected override void Initialize()
        {
            // Only records the interval and sets the flag here; the first Update applies it to
            // TargetElapsedTime.
            SetFPS(Settings.RefreshRate);
            // Starting Steamworks.
            try
            {
                // IsSteamRunning stays false when Init returns false or the native library is
                // missing, and every later Steam call in this class is gated on that flag.
                if (SteamAPI.Init())
                    IsSteamRunning = true;
                else
                    Console.WriteLine("SteamAPI.Init() failed!");
            }
            catch (DllNotFoundException e)
            { // We check if Steam is either not installed or not running
                Console.WriteLine(e);
            }

            // Stats, achievements and workshop objects are created whether or not Steam started.
            StatsAndAchievements = new StatsAndAchievements();

            workshop = new Workshop();
            workshop.GetSubscribedFiles();

            TimeScale = 1;

            if (IsSteamRunning)
            {
                // Controller input exists only with Steam, so Input stays null otherwise and
                // Update guards its polling loop against that.
                SteamController.Init();

                // Controllers
                Input = new[] { new ControllerInput(0), new ControllerInput(1), new ControllerInput(2), new ControllerInput(3),
                                new ControllerInput(4), new ControllerInput(5), new ControllerInput(6), new ControllerInput(7)};

                // In Big Picture mode a windowed game is switched to borderless at the desktop's
                // size, so it covers the screen.
                if (SteamUtils.IsSteamInBigPictureMode() && Settings.DisplayMode == Settings.Display.Windowed)
                {
                    Settings.DisplayMode = Settings.Display.Borderless;
                    // The scale is the largest whole multiple of 640 that fits the desktop width,
                    // and the logical size is the desktop divided by it. For 1920x1080 the scale
                    // is 3 and the size is 640x360; for 1366x768 the scale is 2 and the size is
                    // 683x384.
                    Settings.Scale = (int)Math.Floor((double)GraphicsAdapter.DefaultAdapter.CurrentDisplayMode.Width / standardScreenSize.X);
                    screenSize = new Point(GraphicsAdapter.DefaultAdapter.CurrentDisplayMode.Width / Settings.Scale,
                                           GraphicsAdapter.DefaultAdapter.CurrentDisplayMode.Height / Settings.Scale);
                }
            }

            // Must exist before base.Initialize, because ShakeViewport and Draw use it and
            // LoadContent runs inside base.Initialize.
            shakeTimer = new Timer(0);
            Settings.LoadKeybinds("keybinds.config");

            // Created before base.Initialize for the same reason: LoadContent opens the main menu,
            // and Update reads this on every frame.
            BaseInput = new BaseInput();
            // MonoGame's Game.Initialize creates the graphics device and calls LoadContent, so
            // everything LoadContent needs must be set up above this line.
            base.Initialize();

            // Borderless setup is done after the device exists, because Window and ApplyChanges
            // need it. The window is pinned to the top-left and the buffer is sized to the logical
            // size times the scale.
            if (Settings.DisplayMode == Settings.Display.Borderless)
            {
                Window.IsBorderless = true;
                Window.Position = new Point(0, 0);
                graphics.PreferredBackBufferWidth = screenSize.X * Settings.Scale;
                graphics.PreferredBackBufferHeight = screenSize.Y * Settings.Scale;
                graphics.ApplyChanges();
            }
        }

        public static void ToggleVsync()
        {
            // Flips the saved setting first, so the stored value and the device state stay the
            // same.
            Settings.VerticalSync = !Settings.VerticalSync;
            graphics.SynchronizeWithVerticalRetrace = Settings.VerticalSync;
            graphics.ApplyChanges();
        }

        public static void ToggleMusicVolume(bool up)
        {
            if (!up)
            {
                if (Settings.MusicVolume < 1)
                {
                    Settings.MusicVolume += 0.1f;
                }
                else
                {
                    Settings.MusicVolume = 0;
                }
            }
            else
            {
                if (Settings.MusicVolume > 0)
                {
                    Settings.MusicVolume -= 0.1f;
                }
                else
                {
                    Settings.MusicVolume = 1;
                }
            }

            // The new value is pushed to MediaPlayer straight away, so the change is heard at
            // once. The value cycles in steps of 0.1 and wraps between 0 and 1 at either end.
            MediaPlayer.Volume = Settings.MusicVolume;
        }

        /// <summary>
        /// Cycles the stored setting in steps of 0.1 and wraps between 0 and 1, like the music
        /// toggle, but only the setting is changed; no audio object is updated in this method.
        /// </summary>
        public static void ToggleSFXVolume(bool up)
        {
            if (!up)
            {
                if (Settings.SFXVolume < 1)
                {
                    Settings.SFXVolume += 0.1f;
                }
                else
                {
                    Settings.SFXVolume = 0;
                }
            }
            else
            {
                if (Settings.SFXVolume > 0)
                {
                    Settings.SFXVolume -= 0.1f;
                }
                else
                {
                    Settings.SFXVolume = 1;
                }
            }
        }
        public static void ToggleVibration()
        {
            // Only the stored flag changes; nothing is pushed to controllers here.
            Settings.Vibration = !Settings.Vibration;
        }

        public static void ChangeScreenSize(bool increase)
        {
            if (increase)
            {
                // The largest scale is the number of whole 360-pixel heights in the display. A
                // 1080-pixel display allows 3, so increasing cycles 1, 2, 3, 1 and decreasing from
                // 1 wraps to 3.
                if (Settings.Scale < Math.Floor((float)graphics.GraphicsDevice.DisplayMode.Height / StandardScreenSize.Y))
                {
                    Settings.Scale++;
                }
                else
                {
                    Settings.Scale = 1;
                }
            }
            else
            {
                if (Settings.Scale > 1)
                {
                    Settings.Scale--;
                }
                else
                {
                    Settings.Scale = (int)Math.Floor((float)graphics.GraphicsDevice.DisplayMode.Height / StandardScreenSize.Y);
                }
            }

            // Saved as the windowed scale, so a later return from borderless or fullscreen comes
            // back to this size.
            oldScale = Settings.Scale;
            
            // Uses the standard 640x360 rather than screenSize, so this assumes windowed mode,
            // where the two are equal.
            graphics.PreferredBackBufferWidth = standardScreenSize.X * Settings.Scale;
            graphics.PreferredBackBufferHeight = standardScreenSize.Y * Settings.Scale;
            graphics.ApplyChanges();
            // The menu gradient is as large as the back buffer, so it is rebuilt after every size
            // change; otherwise the old texture would no longer match the screen.
            SpriteManager.SetTexture("MenuGlow", CreateGradient());
            // The new window size is centred on the next Update.
            center = true;
        }

        public static void ChangeDisplayMode(bool increase)
        {
            if (increase)
            {
                // Cycles through the display modes by their enum order, from Windowed up to
                // Fullscreen, and wraps at either end.
                if (Settings.DisplayMode < Settings.Display.Fullscreen)
                {
                    Settings.DisplayMode++;
                }
                else
                {
                    Settings.DisplayMode = Settings.Display.Windowed;
                }
            }
            else
            {
                if (Settings.DisplayMode > Settings.Display.Windowed)
                {
                    Settings.DisplayMode--;
                }
                else
                {
                    Settings.DisplayMode = Settings.Display.Fullscreen;
                }
            }

            // Borderless and fullscreen both fill the desktop: the scale comes from the desktop
            // width, and the logical size is the desktop divided by it, as in Initialize.
            if (Settings.DisplayMode == Settings.Display.Borderless)
            {
                Settings.Scale = (int)Math.Floor((double)GraphicsAdapter.DefaultAdapter.CurrentDisplayMode.Width / standardScreenSize.X);
                screenSize = new Point(GraphicsAdapter.DefaultAdapter.CurrentDisplayMode.Width / Settings.Scale,
                                       GraphicsAdapter.DefaultAdapter.CurrentDisplayMode.Height / Settings.Scale);
            }
            else if (Settings.DisplayMode == Settings.Display.Fullscreen)
            {
                Settings.Scale = (int)Math.Floor((double)GraphicsAdapter.DefaultAdapter.CurrentDisplayMode.Width / standardScreenSize.X);
                screenSize = new Point(GraphicsAdapter.DefaultAdapter.CurrentDisplayMode.Width / Settings.Scale,
                                       GraphicsAdapter.DefaultAdapter.CurrentDisplayMode.Height / Settings.Scale);
            }
            else
            {
                // Returning to windowed restores the saved scale and the standard logical size,
                // and asks for the window to be centred.
                Settings.Scale = oldScale;
                center = true;
                screenSize = new Point(standardScreenSize.X, standardScreenSize.Y);
            }

            // Window.IsBorderless and the window position are changed in the next Update rather
            // than here, in this static method.
            toggleBorderless = true;

            // Only the Fullscreen mode uses real fullscreen; borderless stays a window sized to
            // the desktop.
            graphics.IsFullScreen = Settings.DisplayMode == Settings.Display.Fullscreen;
            graphics.PreferredBackBufferWidth = screenSize.X * Settings.Scale;
            graphics.PreferredBackBufferHeight = screenSize.Y * Settings.Scale;
            graphics.ApplyChanges();
            // Rebuilt because the back-buffer size may have changed, as in ChangeScreenSize.
            SpriteManager.SetTexture("MenuGlow", CreateGradient());
        }

        protected override void LoadContent()
        {
            spriteBatch = new SpriteBatch(GraphicsDevice);

            // The player sheet is registered first, because the white copy below is built from its
            // pixels.
            SpriteManager.AddSprite("Player", Content.Load<Texture2D>("Textures\\spr_player"), Vector2.Zero, 5, 2);
            
            var player = SpriteManager.GetSprite("Player");
            // Anchors the player at the horizontal centre of its bottom edge.
            player.Origin = new Vector2(player.Width / 2f, player.Height);

            // A blank texture the same size as the whole player sheet, so that every frame keeps
            // its place in the white copy.
            Texture2D whiteTexture = new Texture2D(GraphicsDevice, player.Texture.Width, player.Texture.Height);
            Color[] whiteColors = new Color[whiteTexture.Width * whiteTexture.Height];

            player.Texture.GetData(whiteColors);

            for (int i = 0; i < whiteColors.Length; i++)
            {
                // Any pixel that is not fully transparent becomes opaque white, and fully
                // transparent pixels stay as they are. The result is a solid white silhouette of
                // every frame.
                if (whiteColors[i].A != 0)
                {
                    whiteColors[i] = Color.White;
                }
            }

            whiteTexture.SetData(whiteColors);
            // Registered with the same origin and the same 5 and 2 frame arguments as Player, so
            // the silhouette lines up exactly when drawn over it.
            SpriteManager.AddSprite("PlayerWhite", whiteTexture, player.Origin, 5, 2);

            player = null;

            SpriteManager.AddSprite("Bullet", Content.Load<Texture2D>("Textures\\spr_bullet"), new Vector2(12, 2), 1, 1);
            SpriteManager.AddSprite("IceBullet", Content.Load<Texture2D>("Textures\\spr_ice_bullet"), new Vector2(4, 4), 1, 1);
            SpriteManager.AddSprite("Ammo", Content.Load<Texture2D>("Textures\\spr_ammo"), Vector2.Zero, 1, 1);
            SpriteManager.AddSprite("AmmoGlow", Content.Load<Texture2D>("Textures\\spr_ammo_glow"), new Vector2(2, 2), 1, 1);
            SpriteManager.AddSprite("Shield", Content.Load<Texture2D>("Textures\\spr_shield"), new Vector2(0, 2), 6, 1);
            SpriteManager.AddSprite("BulletSmoke", Content.Load<Texture2D>("Textures\\spr_gunsmoke"), new Vector2(28, 3.5f), 3, 1);
            SpriteManager.AddSprite("BulletHit", Content.Load<Texture2D>("Textures\\spr_bullet_hit"), new Vector2(20, 10), 3, 1);
            SpriteManager.AddSprite("Flash", Content.Load<Texture2D>("Textures\\spr_flash"), new Vector2(10, 10), 2, 1);
            SpriteManager.AddSprite("FlashBig", Content.Load<Texture2D>("Textures\\spr_flash_big"), new Vector2(32, 32), 2, 1);
            SpriteManager.AddSprite("Fragment", Content.Load<Texture2D>("Textures\\spr_explosion_fragment"), new Vector2(16, 16), 6, 1);
            SpriteManager.AddSprite("Smoke", Content.Load<Texture2D>("Textures\\spr_explosion_smoke"), new Vector2(24, 24), 6, 1);
            SpriteManager.AddSprite("IceEffect", Content.Load<Texture2D>("Textures\\spr_ice_effect"), new Vector2(8, 8), 6, 1);
            SpriteManager.AddSprite("DustEffect", Content.Load<Texture2D>("Textures\\spr_dust"), new Vector2(8, 8), 8, 1);
            SpriteManager.AddSprite("AbilityPickup", Content.Load<Texture2D>("Textures\\spr_ability_pickup"), Vector2.Zero, 1, 1);
            SpriteManager.AddSprite("Smash", Content.Load<Texture2D>("Textures\\spr_smash"), new Vector2(12, 8), 1, 1);
            SpriteManager.AddSprite("Portal", Content.Load<Texture2D>("Textures\\spr_portal"), new Vector2(1, 8), 1, 1);
            SpriteManager.AddSprite("MovingPlatform", Content.Load<Texture2D>("Textures\\Tilesets\\spr_platform"), Vector2.Zero, 1, 1);
            SpriteManager.AddSprite("MovingPlatform2", Content.Load<Texture2D>("Textures\\Tilesets\\spr_platform2"), Vector2.Zero, 1, 1);
            SpriteManager.AddSprite("WaterSplash", Content.Load<Texture2D>("Textures\\Tilesets\\spr_water_splash"), new Vector2(10, 16), 10, 1);
            SpriteManager.AddSprite("WaterSplashSmall", Content.Load<Texture2D>("Textures\\Tilesets\\spr_water_splash_small"), new Vector2(5, 16), 10, 1);
            SpriteManager.AddSprite("WaterWave", Content.Load<Texture2D>("Textures\\Tilesets\\spr_water_wave"), new Vector2(0, 1), 8, 1);
            SpriteManager.AddSprite("WaterWaveSmall", Content.Load<Texture2D>("Textures\\Tilesets\\spr_water_wave_small"), new Vector2(0, 1), 8, 1);
            SpriteManager.AddSprite("LightMask", Content.Load<Texture2D>("Textures\\Tilesets\\spr_light"), new Vector2(32, 32), 1, 1);
            SpriteManager.AddSprite("CustomEffect", Content.Load<Texture2D>("Textures\\spr_custom_effect"), Vector2.Zero, 1, 1);

            SpriteManager.AddSprite("FragilePlatform", Content.Load<Texture2D>("Textures\\Tilesets\\spr_fragile_platform"), new Vector2(8, 8), 4, 1);

            SpriteManager.AddSprite("Target", Content.Load<Texture2D>("Textures\\spr_target"), Vector2.Zero, 1, 1);

            SpriteManager.AddSprite("Tundra", Content.Load<Texture2D>("Textures\\Tilesets\\spr_tundra"), Vector2.Zero, 1, 1);
            SpriteManager.AddSprite("TundraBG", Content.Load<Texture2D>("Textures\\Tilesets\\spr_tundra_BG"), Vector2.Zero, 1, 1);

            SpriteManager.AddSprite("Molten", Content.Load<Texture2D>("Textures\\Tilesets\\spr_molten"), Vector2.Zero, 1, 1);
            SpriteManager.AddSprite("MoltenBG", Content.Load<Texture2D>("Textures\\Tilesets\\spr_molten_BG"), Vector2.Zero, 1, 1);
            SpriteManager.AddSprite("Lava", Content.Load<Texture2D>("Textures\\Tilesets\\spr_lava"), Vector2.Zero, 6, 1);

            SpriteManager.AddSprite("Cave", Content.Load<Texture2D>("Textures\\Tilesets\\spr_cave"), Vector2.Zero, 1, 1);
            SpriteManager.AddSprite("CaveBG", Content.Load<Texture2D>("Textures\\Tilesets\\spr_cave_BG"), Vector2.Zero, 1, 1);

            SpriteManager.AddSprite("Cabin", Content.Load<Texture2D>("Textures\\Tilesets\\spr_cabin"), Vector2.Zero, 1, 1);
            SpriteManager.AddSprite("CabinBG", Content.Load<Texture2D>("Textures\\Tilesets\\spr_cabin_BG"), Vector2.Zero, 1, 1);

            SpriteManager.AddSprite("ExtraTiles", Content.Load<Texture2D>("Textures\\Tilesets\\spr_tile_extras"), Vector2.Zero, 1, 1);

            // These three names are registered with no texture; MenuGlow shows that
            // SpriteManager.SetTexture can replace a sprite's texture later.
            SpriteManager.AddSprite("Custom", null, Vector2.Zero, 1, 1);
            SpriteManager.AddSprite("CustomExtra", null, Vector2.Zero, 1, 1);
            SpriteManager.AddSprite("CustomBG", null, Vector2.Zero, 1, 1);

            SpriteManager.AddSprite("ColorCircle", Content.Load<Texture2D>("Textures\\spr_color_circle"), new Vector2(5, 5), 1, 1);
            SpriteManager.AddSprite("Prism", Content.Load<Texture2D>("Textures\\spr_prism"), new Vector2(16, 16), 1, 1);
            SpriteManager.AddSprite("ColorSelected", Content.Load<Texture2D>("Textures\\spr_color_selected"), new Vector2(6, 6), 1, 1);
            SpriteManager.AddSprite("ColorArrow", Content.Load<Texture2D>("Textures\\spr_color_arrow"), new Vector2(2, 5), 1, 1);

            SpriteManager.AddSprite("LevelOverlay", Content.Load<Texture2D>("Textures\\spr_level_overlay"), new Vector2(160, 90), 1, 1);
            SpriteManager.AddSprite("TitleSmall", Content.Load<Texture2D>("Textures\\spr_title_small"), new Vector2(35, 10), 1, 1);

            SpriteManager.AddSprite("LevelSelectOverlay", Content.Load<Texture2D>("Textures\\spr_level_select"), new Vector2(160, 90), 1, 1);
            SpriteManager.AddSprite("MenuOverlay", Content.Load<Texture2D>("Textures\\spr_menu_overlay"), new Vector2(160, 90), 1, 1);

            SpriteManager.AddSprite("Title", Content.Load<Texture2D>("Textures\\spr_title"), new Vector2(320, 220), 1, 1);
            SpriteManager.AddSprite("MenuLine", Content.Load<Texture2D>("Textures\\spr_menu_line"), new Vector2(128, 7), 1, 1);
            SpriteManager.AddSprite("MenuLineSmall", Content.Load<Texture2D>("Textures\\spr_menu_line_small"), new Vector2(105, 4), 1, 1);
            SpriteManager.AddSprite("MenuGlow2", Content.Load<Texture2D>("Textures\\spr_menu_glow2"), new Vector2(0, 360), 1, 1);
            // Generated at run time rather than loaded, so its size follows the current back
            // buffer.
            SpriteManager.AddSprite("MenuGlow", CreateGradient(), Vector2.Zero, 1, 1);
            SpriteManager.AddSprite("LobbyBorder", Content.Load<Texture2D>("Textures\\spr_lobby_borders"), new Vector2(48, 48), 4, 1);

            SpriteManager.AddSprite("Controls", Content.Load<Texture2D>("Textures\\spr_controls"), new Vector2(7, 8), 23, 1);
            SpriteManager.AddSprite("ControllerRec", Content.Load<Texture2D>("Textures\\spr_controller_rec"), new Vector2(114.5f, 97.5f), 1, 1);

            SpriteManager.AddSprite("Particle", Content.Load<Texture2D>("Textures\\spr_particle"), new Vector2(16, 16), 4, 1);
            SpriteManager.AddSprite("ParticleGlow", Content.Load<Texture2D>("Textures\\spr_particle_glow"), new Vector2(15, 15), 1, 1);
            SpriteManager.AddSprite("Pixel", Content.Load<Texture2D>("Textures\\spr_pixel"), Vector2.Zero, 1, 1);
            SpriteManager.AddSprite("MenuOrb", Content.Load<Texture2D>("Textures\\spr_menu_orb"), new Vector2(8, 8), 1, 1);
            SpriteManager.AddSprite("KillsIcon", Content.Load<Texture2D>("Textures\\spr_kills_icon"), Vector2.Zero, 1, 1);
            // The outline is made from the icon registered on the line above, so the icon must be
            // added first; the same holds for DeathIcon below.
            SpriteManager.AddSprite("KillsIconOutline", Scripts.GenerateOutlineTexture(SpriteManager.GetSprite("KillsIcon").Texture, GraphicsDevice), Vector2.Zero, 1, 1);
            SpriteManager.AddSprite("DeathIcon", Content.Load<Texture2D>("Textures\\spr_death_icon"), Vector2.Zero, 1, 1);
            SpriteManager.AddSprite("DeathIconOutline", Scripts.GenerateOutlineTexture(SpriteManager.GetSprite("DeathIcon").Texture, GraphicsDevice), Vector2.Zero, 1, 1);
            SpriteManager.AddSprite("Triangle", Content.Load<Texture2D>("Textures\\spr_flag_arrow"), new Vector2(0, 5), 1, 1);
            SpriteManager.AddSprite("WinnerBanner", Content.Load<Texture2D>("Textures\\spr_winner_banner"), Vector2.Zero, 1, 1);
            SpriteManager.AddSprite("CooldownBox", Content.Load<Texture2D>("Textures\\spr_cooldown_box"), Vector2.Zero, 1, 1);
            SpriteManager.AddSprite("Flag", Content.Load<Texture2D>("Textures\\spr_flag"), Vector2.Zero, 1, 1);
            SpriteManager.AddSprite("FlagOrnament", Content.Load<Texture2D>("Textures\\spr_flag_ornament"), Vector2.Zero, 1, 1);
            SpriteManager.AddSprite("FlagReady", Content.Load<Texture2D>("Textures\\spr_flag_ready"), Vector2.Zero, 1, 1);
            SpriteManager.AddSprite("Abilities", Content.Load<Texture2D>("Textures\\spr_abilities"), new Vector2(10, 10), 1, 1);

            SpriteManager.AddSprite("MenuButton", Content.Load<Texture2D>("Textures\\spr_buttons"), new Vector2(7, 8), 2, 1);
            SpriteManager.AddSprite("Deathmatch", Content.Load<Texture2D>("Textures\\spr_deathmatch"), new Vector2(48, 48), 1, 1);
            SpriteManager.AddSprite("NoChill", Content.Load<Texture2D>("Textures\\spr_noChill"), new Vector2(48, 48), 1, 1);
            SpriteManager.AddSprite("ScoreAttack", Content.Load<Texture2D>("Textures\\spr_poverty"), new Vector2(48, 48), 1, 1);
            SpriteManager.AddSprite("LastManStanding", Content.Load<Texture2D>("Textures\\spr_lastman"), new Vector2(48, 48), 1, 1);

            SpriteManager.AddSprite("InputContainer", Content.Load<Texture2D>("Textures\\spr_input_container"), new Vector2(34, 0), 2, 1);
            SpriteManager.AddSprite("InputLine", Content.Load<Texture2D>("Textures\\spr_input_line"), Vector2.Zero, 1, 1);
            SpriteManager.AddSprite("InputLine2", Content.Load<Texture2D>("Textures\\spr_input_line2"), Vector2.Zero, 1, 1);

            SpriteManager.AddSprite("LobbyBox", Content.Load<Texture2D>("Textures\\spr_lobby_box"), new Vector2(267f, 0), 1, 1);
            SpriteManager.AddSprite("LobbyInfo", Content.Load<Texture2D>("Textures\\spr_lobby_info"), new Vector2(267f, 0), 1, 1);
            SpriteManager.AddSprite("LobbyIcons", Content.Load<Texture2D>("Textures\\spr_lobby_icons"), Vector2.Zero, 8, 1);

            // Two sizes of the same pixel font, shared through static properties.
            SpriteFont = Content.Load<SpriteFont>("Textures\\spr_pixel_font");
            SpriteFontBig = Content.Load<SpriteFont>("Textures\\spr_pixel_font_big");

            // Songs
            SongManager.AddSongObject("TundraSong", Content.Load<Song>("Music\\Tundra"));
            // Songs and sounds are looked up elsewhere by these string keys, so renaming a key
            // here changes what callers must ask for.
            SongManager.AddSongObject("CaveSong", Content.Load<Song>("Music\\Cave"));
            SongManager.AddSongObject("CabinSong", Content.Load<Song>("Music\\Cabin"));
            SongManager.AddSongObject("MoltenSong", Content.Load<Song>("Music\\Molten"));
            SongManager.AddSongObject("MenuSong", Content.Load<Song>("Music\\Lines_of_Code"));

            // Sounds
            SoundEffectManager.AddSoundObject("Click", Content.Load<SoundEffect>("SoundEffects\\click"));
            SoundEffectManager.AddSoundObject("Jump", Content.Load<SoundEffect>("SoundEffects\\jump"));
            SoundEffectManager.AddSoundObject("Blink", Content.Load<SoundEffect>("SoundEffects\\blink"));
            SoundEffectManager.AddSoundObject("Hit", Content.Load<SoundEffect>("SoundEffects\\hit"));
            SoundEffectManager.AddSoundObject("Explosion", Content.Load<SoundEffect>("SoundEffects\\explosion"));
            SoundEffectManager.AddSoundObject("Shoot", Content.Load<SoundEffect>("SoundEffects\\shoot"));
            SoundEffectManager.AddSoundObject("Reflect", Content.Load<SoundEffect>("SoundEffects\\reflect"));
            SoundEffectManager.AddSoundObject("Pause", Content.Load<SoundEffect>("SoundEffects\\pause"));
            SoundEffectManager.AddSoundObject("Land", Content.Load<SoundEffect>("SoundEffects\\land"));
            SoundEffectManager.AddSoundObject("PressPlay", Content.Load<SoundEffect>("SoundEffects\\press_play"));
            SoundEffectManager.AddSoundObject("Die", Content.Load<SoundEffect>("SoundEffects\\die"));
            SoundEffectManager.AddSoundObject("RoundAlarm", Content.Load<SoundEffect>("SoundEffects\\round_alarm"));
            SoundEffectManager.AddSoundObject("IceAbility", Content.Load<SoundEffect>("SoundEffects\\ice_ability"));
            SoundEffectManager.AddSoundObject("Ready", Content.Load<SoundEffect>("SoundEffects\\ready"));
            SoundEffectManager.AddSoundObject("Splash", Content.Load<SoundEffect>("SoundEffects\\splash"));
            SoundEffectManager.AddSoundObject("MenuBlip", Content.Load<SoundEffect>("SoundEffects\\menu_blip"));
            SoundEffectManager.AddSoundObject("Shield", Content.Load<SoundEffect>("SoundEffects\\shield"));
            SoundEffectManager.AddSoundObject("Start", Content.Load<SoundEffect>("SoundEffects\\start"));
            SoundEffectManager.AddSoundObject("Laser", Content.Load<SoundEffect>("SoundEffects\\laser"));

            // Every song played through MediaPlayer loops.
            MediaPlayer.IsRepeating = true;

            // Needs the sprite batch and the loaded content, so it is created only after all
            // assets are registered.
            screenManager = new GameScreenManager(spriteBatch, Content);

            // Lets a screen end the game by raising the manager's exit event.
            screenManager.OnGameExit += Exit;

            // The main menu is the first screen after content loads.
            screenManager.ChangeScreen(new MainMenuScreen(screenManager, true));

            if (IsSteamRunning)
            {
                steamLobby = new SteamLobby(screenManager);
                // When launched with "+connect_lobby", the next argument is parsed as the 64-bit
                // Steam lobby ID, and that lobby is joined straight away.
                if (args.Length > 0 && args[0] == "+connect_lobby")
                {
                    SteamMatchmaking.JoinLobby(new CSteamID(ulong.Parse(args[1])));
                }
            }
        }

        /// <summary>
        /// Builds a diagonal glow the size of the back buffer. MainColor sits in the top-left
        /// corner and blends quickly into the background colour toward the bottom-right, with
        /// slight per-pixel noise.
        /// </summary>
        private static Texture2D CreateGradient()
        {
            System.Random random = new System.Random();
            // Sized from the preferred back buffer, so callers must set those values and apply
            // them before calling this.
            Texture2D gradientTexture = new Texture2D(graphics.GraphicsDevice, graphics.PreferredBackBufferWidth, graphics.PreferredBackBufferHeight);
            Color[] gradientColors = new Color[graphics.PreferredBackBufferWidth * graphics.PreferredBackBufferHeight];

            Vector2 textureSize = new Vector2(graphics.PreferredBackBufferWidth, graphics.PreferredBackBufferHeight);
            Vector2 gradientNormalizedOrigin = Vector2.Zero;

            // ranges -1 to 1
            double gradientStartX = (gradientNormalizedOrigin.X / textureSize.X) * 2 - 1;
            double gradientStartY = (gradientNormalizedOrigin.Y / textureSize.Y) * 2 - 1;
            double gradientEndX = (textureSize.X / textureSize.X) * 2 - 1;
            double gradientEndY = (textureSize.Y / textureSize.Y) * 2 - 1;

            // The start maps to (-1,-1) and the end to (1,1), so the angle is -3π/4 and both
            // cosine and sine are about -0.707.
            double angle = Math.Atan2(gradientStartY - gradientEndY, gradientStartX - gradientEndX);
            double cosAngle = Math.Cos(angle);
            double sinAngle = Math.Sin(angle);

            // The start and end are projected onto the gradient axis: t is about 1.414 and r about
            // -1.414.
            double t = (gradientStartX * cosAngle) + (gradientStartY * sinAngle);
            double r = (gradientEndX * cosAngle) + (gradientEndY * sinAngle);

            for (int y = 0; y < textureSize.Y; y++)
            {
                for (int x = 0; x < textureSize.X; x++)
                {
                    double point_X = (x / textureSize.X) * 2 - 1;
                    double point_Y = (y / textureSize.Y) * 2 - 1;

                    double point = (point_X * cosAngle) + (point_Y * sinAngle);

                    // This works out to 0.5 + (px+py)/4: 0 at the top-left, 0.5 on the
                    // anti-diagonal and 1 at the bottom-right. The sixth-power curve then lifts
                    // 0.5 to about 0.984, so only the area near the top-left corner keeps much of
                    // MainColor.
                    double value = (t - point) / (t - r);

                    // Modify the gradient value
                    value = 1 - Math.Pow(value - 1, 6);

                    // Clamp the value between 0 and 1
                    value = MathHelper.Clamp((float)value, 0, 1);

                    // A random offset of -0.005 to 0.005 on the blend amount gives a slight
                    // per-pixel noise in the colour steps.
                    Color gradientColor = Color.Lerp(MainColor, backgroundColor, (float)(value + random.Next(-5, 6) / 1000f));
                    // Row-major index: with a 1280-pixel-wide buffer, pixel (3,2) goes to 3 +
                    // 2*1280 = 2563.
                    gradientColors[(int)(x + (y * textureSize.X))] = gradientColor;
                }
            }

            gradientTexture.SetData(gradientColors);

            return gradientTexture;
        }

        public static void SetFPS(int fps)
        {
            // For 60 fps this gives 16.667 ms. Update turns that into 166,667 ticks of 100 ns
            // each. The rate is also saved to the settings.
            frameMilliseconds = (1.0 / fps) * 1000;
            settingFPS = true;
            Settings.RefreshRate = fps;
        }

        /// <summary>
        /// UnloadContent will be called once per game and is the place to unload
        /// game-specific content.
        /// </summary>
        protected override void UnloadContent()
        {
            // The screen manager is disposed before the content manager unloads the assets its
            // screens may still hold.
            if (screenManager != null)
            {
                screenManager.Dispose();
                screenManager = null;
            }

            Content.Unload();

            // Leaves any joined Steam lobby, so the game does not stay in it after it exits.
            SteamController.Shutdown();
            if (SteamLobby.ID.IsValid())
            {
                SteamMatchmaking.LeaveLobby(SteamLobby.ID);
            }
        }

        private SteamLobby steamLobby;

        /// <summary>
        /// Allows the game to run logic such as updating the world,
        /// handling input, and playing audio.
        /// </summary>
        /// <param name="gameTime">Provides a snapshot of timing values.</param>
        protected override void Update(GameTime gameTime)
        {
            // Stored first, so everything later in this frame reads the current Delta.
            delta = gameTime.ElapsedGameTime.TotalSeconds;

            // Tells the controllers whether a GameScreen is anywhere in the screen list, which
            // changes how GetData reads them.
            bool gameLevel = screenManager.GameScreens.Find(item => item.GetType() == typeof(GameScreen)) != null;

            // Input is null when Steam did not start, so the null check skips polling entirely in
            // that case.
            for (int i = 0; Input != null && i < Input.Length; i++)
            {
                Input[i].GetData(gameLevel);
            }
            
            if (settingFPS)
            {
                // Applies a frame rate chosen through SetFPS; one millisecond is 10,000 ticks.
                TargetElapsedTime = TimeSpan.FromTicks((long)(frameMilliseconds * 10000.0));
                settingFPS = false;
            }

            // Applies the borderless change requested by ChangeDisplayMode and pins the window to
            // the top-left.
            if (toggleBorderless)
            {
                Window.IsBorderless = Settings.DisplayMode == Settings.Display.Borderless;
                Window.Position = new Point(0, 0);
                toggleBorderless = false;
            }

            if (center)
            {
                // Centres the window on the desktop. A 1280x720 buffer on a 1920x1080 display is
                // placed at (320,180).
                Window.Position = new Point(GraphicsAdapter.DefaultAdapter.CurrentDisplayMode.Width / 2 - graphics.PreferredBackBufferWidth / 2, 
                                            GraphicsAdapter.DefaultAdapter.CurrentDisplayMode.Height / 2 - graphics.PreferredBackBufferHeight / 2);

                center = false;
            }


            // Keeps the fixed time step opposite to vsync: variable steps while vsync is on and
            // fixed steps at TargetElapsedTime while it is off. The property is written only when
            // it disagrees with the setting.
            if (IsFixedTimeStep == Settings.VerticalSync)
            {
                IsFixedTimeStep = !Settings.VerticalSync;
            }
            WindowsFocus = IsActive;

            if (Game1.IsSteamRunning)
            {
                // Steam callbacks are pumped on every frame, so Steam results are handled during
                // Update.
                StatsAndAchievements.Update();

                SteamAPI.RunCallbacks();

                // On the first Steam frame, all eight controllers are switched to the menu action
                // set, once.
                if (fixControls)
                {
                    for (int i = 0; i < Input.Length; i++)
                    {
                        Input[i].SetActionSet("MenuControls");
                    }
                    fixControls = false;
                }

            }

            // Input is read before the screens handle it, and screens handle input before they
            // update, so each screen acts on this frame's input.
            BaseInput.GetInput();
            screenManager.HandleInput(gameTime);
            screenManager.Update(gameTime);

            base.Update(gameTime);
        }

        private static Timer shakeTimer;

        /// <summary>
        /// Starts a camera shake that Draw plays out. A time of exactly 1 means a single-frame
        /// shake by flag; any other time runs the shake timer for that many milliseconds.
        /// </summary>
        public static void ShakeViewport(int timeInMilliseconds, float magnitude)
        {
            if (timeInMilliseconds == 1)
            {
                shake = true;
            }
            else
            {
                shakeTimer.Interval = timeInMilliseconds;
                shakeTimer.Start();
            }
            // The radius starts at the full magnitude and shrinks by magnitude divided by time for
            // each unit of Delta. For magnitude 6 over 300 ms, it loses 0.02 per 60 fps frame.
            shakeMagnitude = magnitude / timeInMilliseconds;
            shakeRadius = magnitude;
        }

        private static bool toggleBorderless;

        /// <summary>
        /// This is called when the game should draw itself.
        /// </summary>
        /// <param name="gameTime">Provides a snapshot of timing values.</param>
        protected override void Draw(GameTime gameTime)
        {
            // Only the colour target is cleared, to the background colour.
            GraphicsDevice.Clear(ClearOptions.Target, backgroundColor, 0.0f, 0);

            screenManager.Draw(spriteBatch);

            // The offset is computed after the screens have drawn, so what is set here is used by
            // the next frame's Draw.
            if (shakeTimer.Running || shake)
            {
                // A new generator is made on each frame, seeded from the current clock.
                System.Random random = new System.Random(DateTime.Now.Ticks.GetHashCode());
                // The offset lies on a circle of the current radius at the current angle. The
                // radius then shrinks and is never allowed below zero.
                cameraOffset = new Vector2((float)(Math.Sin(shakeStartAngle) * shakeRadius), (float)(Math.Cos(shakeStartAngle) * shakeRadius));
                shakeRadius = Math.Max(shakeRadius - (float)(shakeMagnitude * Delta), 0);
                // The angle advances by 150 to 209 units times Delta, so the shake direction jumps
                // around from frame to frame.
                shakeStartAngle += (float)((150 + random.Next(60)) * Delta);

                // A one-frame shake is cleared after a single pass.
                if (shake)
                {
                    shake = false;
                }

                if (shakeTimer.Elapsed)
                {
                    shakeTimer.Stop();
                }
            }
            else
            {
                // With no shake active, the offset and shake state go back to rest, ready for the
                // next ShakeViewport.
                cameraOffset = Vector2.Zero;
                shakeRadius = 0;
                shakeStartAngle = 0;
            }

            base.Draw(gameTime);
        }

        /// <summary>
        /// Eight Steam controller slots, 0 to 7, created in Initialize only when Steam is running;
        /// otherwise null.
        /// </summary>
        public static GalriTro.Input.ControllerInput[] Input;

        /// <summary>
        /// Command-line arguments kept from the constructor for the lobby check in LoadContent.
        /// </summary>
        private readonly string[] args;
    }
}
