/*
 * Runs one match. The constructor picks the music and creates a Networker when a Steam lobby is
 * active. Initialize builds the map and pre-renders its splatter. It also makes a recoloured
 * sprite and an entity for each player: local Player objects, or in a lobby a ClientPeer for slot
 * 0 and NetworkPeer objects for the other slots. It then sets up the GameController. Draw fades in
 * from black and starts the countdown once the connection check passes, then composes trails, an
 * optional stencil-masked pickup effect, the world and the HUD. HandleInput opens pause or
 * disconnect screens and leaves the match after the controller reports PressedStart. Dispose
 * clears the shared managers and GPU resources.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Steamworks;
using System;
using GalriTro.Manager;
using GalriTro.Network;
using GalriTro.Time;
using GalriTro.Tools;
using static GalriTro.Player;

namespace GalriTro
{
    class GameScreen : IGameScreen, IDisposable
    {
        public bool IsPaused { get; private set; }

        /// <summary>
        /// Seeded from the hash of the current tick count. Used only for the random song choice in
        /// the constructor.
        /// </summary>
        readonly Random rand = new Random(System.DateTime.Now.Ticks.GetHashCode());

        /// <summary>
        /// The orthographic projection maps pixel coordinates with y pointing down, so batches
        /// drawn through this effect line up with the screen. AlphaTestEffect's default test passes
        /// only texels with alpha above zero, so transparent parts of sprites do not touch the
        /// stencil.
        /// </summary>
        readonly AlphaTestEffect alphaTestEffect = new AlphaTestEffect(Game1.Graphics.GraphicsDevice) { Projection = Matrix.CreateOrthographicOffCenter(0, Game1.ScreenSize.X, Game1.ScreenSize.Y, 0, 0, 1) };
        /// <summary>
        /// Writes stencil value 1 wherever a drawn texel passes the alpha test.
        /// </summary>
        readonly DepthStencilState stencilWrite = new DepthStencilState
        {
            StencilEnable = true,
            StencilFunction = CompareFunction.Always,
            StencilPass = StencilOperation.Replace,
            ReferenceStencil = 1,
            DepthBufferEnable = false,
        };

        /// <summary>
        /// Draws only where the stencil is not 1, that is, outside the shapes written with
        /// stencilWrite.
        /// </summary>
        readonly DepthStencilState stencilMask = new DepthStencilState
        {
            StencilEnable = true,
            StencilFunction = CompareFunction.NotEqual,
            StencilPass = StencilOperation.Keep,
            ReferenceStencil = 1,
            DepthBufferEnable = false,
        };

        /// <summary>
        /// Holds the splatter layer. PreserveContents keeps what is drawn into it across frames, so
        /// splatter and persistent particles build up.
        /// </summary>
        private RenderTarget2D target;
        /// <summary>
        /// Created only when GameSettings.LimitedAbilities is set. A null value turns off the whole
        /// pickup effect pass in Draw.
        /// </summary>
        private RenderTarget2D customEffect;
        private Map map;
        private GameController gameController;

        private readonly IGameScreenManager screenManager;

        private readonly Color[] colors;
        private readonly int[] playerIndexes;
        private readonly int[] abilities;
        private readonly int playerCount;
        private readonly string mapName;
        private readonly string textureName;

        /// <summary>
        /// Horizontal scroll offset of the pickup effect texture. It wraps back to 0 at
        /// StandardScreenSize.X.
        /// </summary>
        private float bgX;

        private readonly string mapData = "";

        /// <summary>
        /// Opacity of the black overlay, from 1 (fully black) down to 0. At 0.04 per Draw the
        /// fade-in takes about 25 frames.
        /// </summary>
        private float fade;

        /// <summary>
        /// Ensures Draw starts the countdown only once.
        /// </summary>
        private bool startCountdown;

        /// <summary>
        /// Null for a local match. Its presence also decides which entity types Initialize creates.
        /// </summary>
        private Networker networker;

        public GameScreen(IGameScreenManager screenManager, int[] playerIndexes, Color[] colors, int[] abilities, int playerCount, string mapName, string textureName, string mapData = "")
        {
            this.screenManager = screenManager;
            this.playerIndexes = playerIndexes;
            this.colors = colors;
            this.playerCount = playerCount;
            this.abilities = abilities;
            this.mapName = mapName;
            this.textureName = textureName;
            this.mapData = mapData;

            fade = 1;

            // The song is named after the texture set. A "Custom" texture set picks one of four
            // songs at random.
            if (textureName != "Custom") SongManager.PlaySong(textureName + "Song");
            else
            {
                switch (rand.Next(4))
                {
                    case 0: SongManager.PlaySong("TundraSong"); break;
                    case 1: SongManager.PlaySong("CaveSong"); break;
                    case 2: SongManager.PlaySong("CabinSong"); break;
                    case 3: SongManager.PlaySong("MoltenSong"); break;
                }
            }

            if (SteamLobby.InLobby)
            {
                networker = new Networker();
            }
        }

        public void Initialize(ContentManager contentManager)
        {
            // A separately seeded local generator that shadows the field. It is used for random
            // ability choices.
            Random rand = new Random(System.DateTime.Now.Ticks.GetHashCode());

            map = new Map();
            map.InitilizeMap(mapName, textureName, mapData);

            // Pre-renders the splatter once into a transparent target, then restores the back
            // buffer as the render target.
            target = new RenderTarget2D(Game1.Graphics.GraphicsDevice, Game1.ScreenSize.X, Game1.ScreenSize.Y, false, SurfaceFormat.Color, DepthFormat.Depth24, 0, RenderTargetUsage.PreserveContents);
            Game1.Graphics.GraphicsDevice.SetRenderTarget(target);
            Game1.Graphics.GraphicsDevice.Clear(Color.Transparent);
            map.DrawSplatter(Game1.spriteBatch);
            Game1.Graphics.GraphicsDevice.SetRenderTarget(null);

            if (GameSettings.LimitedAbilities)
            {
                // Needs a stencil format because the pickup effect pass uses stencilWrite and
                // stencilMask on this target.
                customEffect = new RenderTarget2D(Game1.Graphics.GraphicsDevice, Game1.ScreenSize.X, Game1.ScreenSize.Y, false, SurfaceFormat.Color, DepthFormat.Depth24Stencil8, 0, RenderTargetUsage.DiscardContents);
            }

            // The playerIndexes, colors and abilities arrays must each hold at least playerCount
            // entries.
            for (int i = 0; i < playerCount; i++)
            {
                Player.Ability ability = Ability.Shield;
                // An ability of 0 means random. Next(1, 15) yields 1 to 14, all handled by the
                // switch, and the array entry is overwritten with the chosen value. Any value with
                // no case keeps Shield, the default.
                if (abilities[i] == 0) abilities[i] = rand.Next(1, 15);
                switch (abilities[i])
                {
                    case -1: ability = Ability.None; break;
                    case 1: ability = Ability.Shield; break;
                    case 2: ability = Ability.Ice; break;
                    case 3: ability = Ability.DoubleJump; break;
                    case 4: ability = Ability.PhaseBullet; break;
                    case 5: ability = Ability.Explosive; break;
                    case 6: ability = Ability.Blink; break;
                    case 7: ability = Ability.Bounce; break;
                    case 8: ability = Ability.Magnet; break;
                    case 9: ability = Ability.Invulnerable; break;
                    case 10: ability = Ability.ControlledBullet; break;
                    case 11: ability = Ability.Dash; break;
                    case 12: ability = Ability.Smash; break;
                    case 13: ability = Ability.Portal; break;
                    case 14: ability = Ability.Laser; break;
                }

                Sprite sprite = SpriteManager.GetSprite("Player");
                Texture2D tex = new Texture2D(Game1.Graphics.GraphicsDevice, sprite.Texture.Width, sprite.Texture.Height);
                Color[] data = new Color[tex.Width * tex.Height];
                sprite.Texture.GetData(data);

                // Pixels whose red equals blue, with zero green and not black, are recoloured with
                // the player's colour scaled by their red level. For example, (102, 0, 102) with
                // player colour (200, 100, 50) gives shade 0.4 and becomes (80, 40, 20).
                for (int i2 = 0; i2 < data.Length; i2++)
                {
                    // data of group to colorize
                    if (data[i2].R == data[i2].B && data[i2].G == 0 && data[i2].R + data[i2].G + data[i2].B > 0)
                    {
                        float shade = data[i2].R / 255f;
                        data[i2].R = (byte)(shade * colors[i].R);
                        data[i2].G = (byte)(shade * colors[i].G);
                        data[i2].B = (byte)(shade * colors[i].B);
                    }
                }
                tex.SetData(data);

                // The sprite is registered under the slot index string, the same string passed as
                // the entity's first constructor argument.
                SpriteManager.AddSprite(i.ToString(), tex, sprite.Origin, sprite.Columns, sprite.Rows);

                if (networker == null)
                {
                    // Players start off screen at (-32, -32). Their layer depth rises by 0.02 per
                    // slot, so each player has its own depth.
                    Player player = new Player(i.ToString(),
                        new Vector2(-32, -32), 0.2f + i * 0.02f, new Rectangle(-32, -32, 16, 16),
                        playerIndexes[i], colors[i], phaseable: false,
                        playerAbility: ability, abilityIndex: abilities[i]);
                    EntityManager.AddEntity(player);
                }
                else
                {
                    // Slot 0 is the local client. Slot i >= 1 takes networker.connections[i - 1],
                    // so connections must hold at least playerCount - 1 entries.
                    if (i == 0)
                    {
                        ClientPeer player = new ClientPeer(i.ToString(),
                            new Vector2(-32, -32), 0.2f + i * 0.02f, new Rectangle(-32, -32, 16, 16),
                            playerIndexes[i], colors[i], phaseable: false,
                            playerAbility: ability, abilityIndex: abilities[i], networker: networker);
                        EntityManager.AddEntity(player);

                        networker.client = player;
                    }
                    else
                    {
                        NetworkPeer player = new NetworkPeer(i.ToString(),
                            new Vector2(-32, -32), 0.2f + i * 0.02f, new Rectangle(-32, -32, 16, 16),
                            playerIndexes[i], colors[i], phaseable: false,
                            playerAbility: ability, abilityIndex: abilities[i], userID: networker.connections[i - 1].ConnectionID);
                        EntityManager.AddEntity(player);

                        networker.peers.Add(player);
                    }
                }
            }

            gameController = new GameController();

            // A networked match does not start the countdown here; Draw starts it once
            // CheckConnection succeeds.
            if (networker == null)
            {
                gameController.StartCountdown(2);
            }
            else
            {
                // Every ability spawn reported by the controller is forwarded through the
                // networker.
                gameController.AbilitySpawned += networker.SendAbilityPickup;

                networker.LoadTiles();

                gameController.networker = networker;
            }

            // The controller is initialized after its networker field is set, and players are
            // reset only after that.
            gameController.Initialize();

            foreach (Player player in EntityManager.GetEntitiesWithId((int)EntityID.Player))
            {
                if (player != null)
                {
                    player.Reset();
                }
            }
        }

        public void Pause()
        {
            IsPaused = true;
        }

        public void Resume()
        {
            IsPaused = false;
        }

        /// <summary>
        /// Runs in this order: timers, entities, controller, map, incoming network messages,
        /// particles.
        /// </summary>
        public void Update(GameTime gameTime)
        {
            TimeManager.UpdateTimers(gameTime);
            EntityManager.Update(gameTime);
            gameController.Update(gameTime);
            map.Update(gameTime);

            if (networker != null)
                networker.ReadMessages();

            ParticleSystem.Update(gameTime);
        }

        public void Draw(SpriteBatch spriteBatch)
        {
            if (fade > 0)
            {
                // && binds tighter than ||, so the fade advances for a local match or when a
                // networked match's connection check passes. Otherwise the screen stays black.
                if (networker != null && networker.CheckConnection() || networker == null)
                {
                    fade -= 0.04f;

                    if (!startCountdown)
                    {
                        gameController.StartCountdown(2);

                        startCountdown = true;
                    }
                }
            }
            else
                fade = 0;

            // Particles drawn with the true flag go into the preserved splatter target.
            Game1.Graphics.GraphicsDevice.SetRenderTarget(target);
            ParticleSystem.Draw(spriteBatch, true);
            foreach (Player player in EntityManager.GetEntitiesWithId((int)EntityID.Player))
            {
                if (player != null)
                {
                    // Each player's trails are redrawn every frame into that player's own target,
                    // which is cleared to transparent first.
                    Game1.Graphics.GraphicsDevice.SetRenderTarget(player.trailsTarget);
                    Game1.Graphics.GraphicsDevice.Clear(ClearOptions.Target, Color.Transparent, 0, 0);
                    spriteBatch.Begin(SpriteSortMode.FrontToBack, BlendState.AlphaBlend, SamplerState.PointClamp, null, null);
                    for (int i2 = 0; i2 < player.trails.Count; i2++)
                    {
                        if (player.trails[i2] != null)
                            player.trails[i2].Draw(spriteBatch);
                    }

                    spriteBatch.End();
                    Game1.Graphics.GraphicsDevice.SetRenderTarget(null);
                }
            }

            map.DrawTarget(spriteBatch);

            if (customEffect != null)
            {
                // Scrolls 0.1 units per frame and wraps at the standard width.
                if (bgX < Game1.StandardScreenSize.X)
                    bgX += 0.1f;
                else
                    bgX = 0;

                Game1.Graphics.GraphicsDevice.SetRenderTarget(customEffect);
                Game1.Graphics.GraphicsDevice.Clear(ClearOptions.DepthBuffer | ClearOptions.Target, Color.Transparent, 0, 0);

                // First pass draws the pickups that are not yet collected and writes their
                // alpha-tested shapes into the stencil.
                spriteBatch.Begin(SpriteSortMode.FrontToBack, null, SamplerState.PointClamp, stencilWrite, null, alphaTestEffect);
                foreach (AbilityPickup ability in EntityManager.GetEntitiesWithId(50))
                {
                    if (ability != null)
                    {
                        if (!ability.pickedUp)
                            ability.DrawTarget(spriteBatch);
                    }
                }
                spriteBatch.End();

                // Second pass draws two copies of the effect texture side by side, offset by bgX,
                // which gives a seamless scroll. With bgX = 100 the copies sit at -100 and
                // StandardScreenSize.X - 100. The stencil mask keeps them outside the pickup
                // shapes.
                spriteBatch.Begin(SpriteSortMode.FrontToBack, null, SamplerState.PointClamp, stencilMask, null, alphaTestEffect);

                spriteBatch.Draw(SpriteManager.GetSprite("CustomEffect").Texture, new Vector2((int)-bgX, 0), Color.White);
                spriteBatch.Draw(SpriteManager.GetSprite("CustomEffect").Texture, new Vector2(Game1.StandardScreenSize.X - (int)bgX, 0), Color.White);

                spriteBatch.End();

                Game1.Graphics.GraphicsDevice.SetRenderTarget(null);
            }

            Game1.Graphics.GraphicsDevice.Clear(new Color(33, 20, 38));

            // XNA applies this matrix to row vectors, so the camera offset and the offset for a
            // screen larger than the standard size are added after scaling and are in screen
            // units.
            spriteBatch.Begin(SpriteSortMode.FrontToBack, BlendState.AlphaBlend, SamplerState.PointClamp, null, null, null, Matrix.CreateScale(Settings.Scale, Settings.Scale, 1) * Matrix.CreateTranslation(Game1.CameraOffset.X, Game1.CameraOffset.Y, 0) * Matrix.CreateTranslation(Game1.ScreenSize.X - Game1.StandardScreenSize.X, Game1.ScreenSize.Y - Game1.StandardScreenSize.Y, 0));

            EntityManager.Draw(spriteBatch);

            ParticleSystem.Draw(spriteBatch, false);

            map.DrawBackground(spriteBatch);

            // With splatter on, the map draws without its own splatter and the preserved target is
            // layered at depth 0.5.
            if (Settings.Splatter)
            {
                map.Draw(spriteBatch, false);
                spriteBatch.Draw(target, Vector2.Zero, null, Color.White, 0, Vector2.Zero, 1, SpriteEffects.None, 0.5f);
            }
            else
                map.Draw(spriteBatch, true);

            if (customEffect != null)
            {
                // At depth 0.55 in a FrontToBack batch, the effect layer draws after the splatter
                // at 0.5 and so appears over it.
                spriteBatch.Draw(customEffect, Vector2.Zero, null, Color.White, 0, Vector2.Zero, 1, SpriteEffects.None, 0.55f);
            }

            // The overlay is drawn only when the screen is larger than the standard size in either
            // direction.
            if (Game1.StandardScreenSize.X < Game1.ScreenSize.X || Game1.StandardScreenSize.Y < Game1.ScreenSize.Y)
            {
                Sprite sprite = SpriteManager.GetSprite("LevelOverlay");
                spriteBatch.Draw(sprite.Texture, Vector2.Zero, null, Color.White, 0, sprite.Origin, 1, SpriteEffects.None, 0.95f);
            }

            spriteBatch.End();

            // HUD batch: scaled only, with no camera offset.
            spriteBatch.Begin(SpriteSortMode.FrontToBack, BlendState.AlphaBlend, SamplerState.PointClamp, null, null, null, Matrix.CreateScale(Settings.Scale, Settings.Scale, 1));

            gameController.Draw(spriteBatch);

            // The screen-sized black overlay sits at depth 1, so it draws last and covers
            // everything in this batch.
            if (fade != 0)
                spriteBatch.Draw(SpriteManager.GetSprite("Pixel").Texture, Vector2.Zero, null, Color.Black * fade, 0, Vector2.Zero, new Vector2(Game1.ScreenSize.X, Game1.ScreenSize.Y), SpriteEffects.None, 1);

            spriteBatch.End();
        }

        public void HandleInput(GameTime gameTime)
        {
            for (int i = 0; i < Game1.Input.Length; i++)
            {
                // Pause opens if the slot's pause button is pressed or held, or if the window has
                // lost focus while this screen is current. Neither applies once there is a winner.
                if ((Game1.Input[i].ButtonStates["action_pause"] == GalriTro.Input.InputState.Pressed || Game1.Input[i].ButtonStates["action_pause"] == GalriTro.Input.InputState.IsPressed) && !gameController.winner ||
                    (!Game1.WindowsFocus && screenManager.GetCurrentScreen() == this && !gameController.winner))
                    screenManager.PushScreen(new PauseScreen(screenManager, i));

                // Pairs with DisconnectScreen, which clears this flag when the player confirms.
                if (Game1.Input[i].Disconnected)
                    screenManager.PushScreen(new DisconnectScreen(screenManager, i));

                // Checked only on the last slot's iteration, so leaving the match triggers one
                // screen change per input pass.
                if (gameController.PressedStart && i == Game1.Input.Length - 1)
                {
                    // In a lobby, time scaling is reset and this member's ready, ability and
                    // colour data are reset. The leader reopens the lobby and goes to level
                    // select; other members go to the menu screen with the current map details.
                    if (SteamLobby.InLobby)
                    {
                        GameController.SlowMotion = false;
                        Game1.TimeScale = 1;

                        SteamMatchmaking.SetLobbyMemberData(SteamLobby.ID, "ready", false.ToString());
                        SteamMatchmaking.SetLobbyMemberData(SteamLobby.ID, "abilityIndex", "-1");
                        SteamMatchmaking.SetLobbyMemberData(SteamLobby.ID, "colorIndex", "-1");

                        if (SteamLobby.IsLeader)
                        {
                            SteamMatchmaking.SetLobbyJoinable(SteamLobby.ID, true);
                            screenManager.ChangeScreen(new LevelSelect(screenManager) { prevMap = mapName });
                        } else
                            screenManager.ChangeScreen(new MenuScreen(screenManager, mapName, textureName, mapData));
                    }
                    else
                    {
                        GameController.SlowMotion = false;
                        Game1.TimeScale = 1;
                        screenManager.ChangeScreen(new LevelSelect(screenManager) { prevMap = mapName });
                    }
                }
            }
        }

        public void Dispose()
        {
            // Clears the entities and particles held by the shared managers. The splatter target
            // always exists after Initialize, while customEffect may be null. Switching back to
            // the menu song happens last.
            EntityManager.RemoveAll();
            ParticleSystem.Dispose();
            gameController.Dispose();
            map.Dispose();
            target.Dispose();
            customEffect?.Dispose();
            alphaTestEffect.Dispose();
            stencilWrite.Dispose();
            stencilMask.Dispose();
            SongManager.PlaySong("MenuSong");
        }
    }
}
