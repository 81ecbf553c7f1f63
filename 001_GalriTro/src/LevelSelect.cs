/*
 * Runs the level-selection screen: a 4 by 5 grid of map names whose rows are tied to texture
 * packs, with a live, animated preview of the highlighted map. Initialize places the cursor on
 * prevMap when it names a map in the grid, otherwise at row 0, column 0, and loads that map as the
 * preview. Each frame, Update advances timers, entities, the map and particles and eases the glide
 * offsets back toward zero. HandleInput moves the cursor (wrapping at the edges), reloads the
 * preview and kicks glide to ±1. Draw then renders the preview shifted by glide plus a fixed HUD.
 * Selecting a map, or letting a random roll run out, hands the chosen map and its pack to
 * MenuScreen.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using System;
using GalriTro.Input;
using GalriTro.Manager;
using GalriTro.Time;
using GalriTro.Tools;

namespace GalriTro
{
    class LevelSelect : IGameScreen
    {
        private readonly IGameScreenManager screenManager;
        /// <summary>
        /// Per input device: [i, 0] gates horizontal moves and [i, 1] gates vertical ones. A flag
        /// becomes true only once that axis reads exactly 0, so a held stick moves the cursor once
        /// per push. It starts false, so a stick already held when the screen opens does nothing
        /// until it is centred.
        /// </summary>
        private bool[,] released;
        /// <summary>
        /// Column index, the map within a pack, in the range 0..4.
        /// </summary>
        private int selectedItem;
        /// <summary>
        /// Row index in the range 0..3; it picks both the row of maps and the entry in
        /// texturePacks.
        /// </summary>
        private int selectedItemY;

        /// <summary>
        /// Set by the creator before Initialize so the cursor returns to the map played last; a
        /// name not found in the grid leaves the cursor at 0,0.
        /// </summary>
        public string prevMap;

        /// <summary>
        /// Slide offsets: [0] horizontal and [1] vertical. They are set to +1 or -1 on each move,
        /// and Draw scales them by 64 for the preview and by 4 for the arrows.
        /// </summary>
        private float[] glide;
        /// <summary>
        /// Once set, manual navigation and selection stop and random steps run until randomTimer
        /// elapses; nothing in this class clears it.
        /// </summary>
        private bool random;
        /// <summary>
        /// Last random step: 0 up, 1 down, 2 left, 3 right.
        /// </summary>
        private int direction;
        /// <summary>
        /// Milliseconds accumulated toward the next 100 ms random step.
        /// </summary>
        private float timeSinceChange;
        /// <summary>
        /// Device that last moved the cursor; Draw uses it to choose between controller glyphs and
        /// keyboard button art.
        /// </summary>
        private int lastIndex;

        /// <summary>
        /// Indexed [row, column]; row r uses texturePacks[r].
        /// </summary>
        private string[,] maps;
        private string[] texturePacks;
        private Map map;

        public bool IsPaused { get; private set; }
        /// <summary>
        /// Limits how long random mode runs before it commits to the current cell.
        /// </summary>
        private Timer randomTimer;

        public LevelSelect(IGameScreenManager screenManager)
        {
            this.screenManager = screenManager;
            // Clears particles left by the previous screen before this one builds its own.
            ParticleSystem.Dispose();
            randomTimer = new Timer(1500);
            glide = new float[2];
            // One row of release flags for each entry in Game1.Input.
            released = new bool[Game1.Input.Length, 2];
        }

        public void Initialize(ContentManager contentManager)
        {
            // Each row lists the five maps of one pack, for example maps[1, 3] is "Terror" in the
            // "Cave" pack.
            maps = new string[4, 5]
            {
              { "Chasm", "Fields", "Slippery", "Retained", "Ice Ice Baby" }
            , { "Steep", "Stonehenge", "United", "Terror", "Smash" }
            , { "Proper", "Gradle", "Return", "Mystify", "Hanging" }
            , { "Tragedy", "Superbowl", "Spatial", "Tumf", "Falling" }
            };
            texturePacks = new string[4] { "Tundra", "Cave", "Cabin", "Molten" };
            map = new Map();
            // The search runs column by column; if a name appeared twice, the last match in that
            // order would win. A null prevMap still enters the loop and simply matches nothing.
            if (prevMap != "")
            {
                for (int j = 0; j < maps.GetLength(1); j++)
                {
                    for (int i = 0; i < maps.GetLength(0); i++)
                    {
                        if (maps[i, j] == prevMap)
                        {
                            selectedItem = j;
                            selectedItemY = i;
                        }
                    }
                }
            }

            // Loads the preview with the same arguments MenuScreen later receives.
            map.InitilizeMap(maps[selectedItemY, selectedItem], texturePacks[selectedItemY], "");
        }

        public void Pause()
            => IsPaused = true;

        public void Resume()
            => IsPaused = false;

        public void Update(GameTime gameTime)
        {
            // Timers must advance here so randomTimer.Elapsed can become true during HandleInput.
            TimeManager.UpdateTimers(gameTime);
            EntityManager.Update(gameTime);
            map.Update(gameTime);
            // Each frame removes 10% of the offset, scaled by Game1.Delta, so it decays
            // geometrically. Example with Delta 1: 1, 0.9, 0.81 and so on, approaching but rarely
            // reaching zero.
            for (int i = 0; i < glide.Length; i++)
            {
                if (glide[i] != 0)
                    glide[i] -= (float)(glide[i] * 0.1f * Game1.Delta);
            }

            ParticleSystem.Update(gameTime);
        }

        public void Draw(SpriteBatch spriteBatch)
        {
            // The scale is applied first, then the translation, so the offset is in window pixels.
            // It is the surplus of ScreenSize over StandardScreenSize plus glide times 64, which
            // makes the preview start 64 pixels off and slide back.
            spriteBatch.Begin(SpriteSortMode.FrontToBack, BlendState.AlphaBlend, SamplerState.PointClamp, null, null, null,
                Matrix.CreateScale(Settings.Scale, Settings.Scale, 1) *
                Matrix.CreateTranslation((Game1.ScreenSize.X - Game1.StandardScreenSize.X + (int)(glide[0] * 64)), (Game1.ScreenSize.Y - Game1.StandardScreenSize.Y + (int)(glide[1] * 64)), 0));
            map.DrawBackground(spriteBatch);
            map.Draw(spriteBatch, true);
            EntityManager.Draw(spriteBatch);
            ParticleSystem.Draw(spriteBatch, false);
            spriteBatch.End();

            // The second batch has the same base transform but no glide, so HUD elements stay
            // still while the preview slides.
            spriteBatch.Begin(SpriteSortMode.FrontToBack, BlendState.AlphaBlend, SamplerState.PointClamp, null, null, null,
                Matrix.CreateScale(Settings.Scale, Settings.Scale, 1) *
                Matrix.CreateTranslation((Game1.ScreenSize.X - Game1.StandardScreenSize.X), (Game1.ScreenSize.Y - Game1.StandardScreenSize.Y), 0));

            // The frame overlay is drawn only when the window exceeds the standard size in either
            // dimension.
            if (Game1.StandardScreenSize.X < Game1.ScreenSize.X || Game1.StandardScreenSize.Y < Game1.ScreenSize.Y)
            {
                Sprite overlay = SpriteManager.GetSprite("LevelOverlay");
                spriteBatch.Draw(overlay.Texture, Vector2.Zero, null, Color.White, 0, overlay.Origin, 1, SpriteEffects.None, 0.5f);
            }

            //direction indicators
            Sprite arrow = SpriteManager.GetSprite("ColorArrow");
            // The arrows are pushed outward by a quarter of the extra window size. Math.Min and
            // Math.Max let only the arrow on the side of the move bump; for example, glide[0] = -1
            // shifts the left arrow 4 units left and leaves the right arrow alone.
            spriteBatch.Draw(arrow.Texture, new Vector2(17 - (Game1.ScreenSize.X - Game1.StandardScreenSize.X) / 4 + Math.Min(glide[0] * 4, 0), (Game1.StandardScreenSize.Y / 2)), null, Color.White, 0, arrow.Origin, 1, SpriteEffects.FlipHorizontally, 1);
            spriteBatch.Draw(arrow.Texture, new Vector2(Game1.StandardScreenSize.X - 17 + (Game1.ScreenSize.X - Game1.StandardScreenSize.X) / 4 + Math.Max(glide[0] * 4, 0) - 1, (Game1.StandardScreenSize.Y / 2)), null, Color.White, 0, arrow.Origin, 1, SpriteEffects.None, 1);
            // The vertical arrows reuse the same sprite rotated 90 degrees, with flipping choosing
            // up or down.
            spriteBatch.Draw(arrow.Texture, new Vector2((Game1.StandardScreenSize.X / 2), 8 - (Game1.ScreenSize.Y - Game1.StandardScreenSize.Y) / 4 + Math.Min(glide[1] * 4, 0)), null, Color.White, MathHelper.ToRadians(90), arrow.Origin, 1, SpriteEffects.FlipHorizontally, 1);
            spriteBatch.Draw(arrow.Texture, new Vector2((Game1.StandardScreenSize.X / 2), Game1.StandardScreenSize.Y - 8 + (Game1.ScreenSize.Y - Game1.StandardScreenSize.Y) / 4 + Math.Max(glide[1] * 4, 0) - 1), null, Color.White, MathHelper.ToRadians(90), arrow.Origin, 1, SpriteEffects.None, 1);

            //gui elements
            Sprite overlay2 = SpriteManager.GetSprite("LevelSelectOverlay");
            spriteBatch.Draw(overlay2.Texture, Vector2.Zero, null, Color.White * 0.9f, 0, overlay2.Origin, 1, SpriteEffects.None, 0.95f);
            // The origin at half the measured text width centres the map name on the screen
            // midline. Its y sits below the pack title by the height of the pack name in the small
            // font plus 28.
            spriteBatch.DrawString(Game1.SpriteFont, maps[selectedItemY, selectedItem], new Vector2(Game1.StandardScreenSize.X / 2, Game1.SpriteFont.MeasureString(texturePacks[selectedItemY]).Y + 28), Color.White * 0.9f, 0, new Vector2((int)Game1.SpriteFont.MeasureString(maps[selectedItemY, selectedItem]).X / 2, 0), 1, SpriteEffects.None, 1);//horizontal position
            spriteBatch.DrawString(Game1.SpriteFontBig, texturePacks[selectedItemY].ToUpper(), new Vector2(Game1.StandardScreenSize.X / 2, 20), Color.White * 0.9f, 0, new Vector2((int)Game1.SpriteFontBig.MeasureString(texturePacks[selectedItemY]).X / 2, 0), 1, SpriteEffects.None, 1);

            Sprite button = SpriteManager.GetSprite("MenuButton");
            Vector2 buttonPosition = new Vector2(Game1.StandardScreenSize.X - 64, 48); 
            // Frame index into a horizontal sprite strip (index times width). Without a connected
            // controller it uses MenuButton frame 1 for Random and 0 for Custom; otherwise it uses
            // the Controls sheet frame bound to the action.
            int index = 1;
            if (Game1.Input[lastIndex].Connected)
            {
                button = SpriteManager.GetSprite("Controls");
                index = Game1.Input[lastIndex].GetButtonIndex("menu_random");
            }
            // The icon sits two text heights above the label's baseline position.
            spriteBatch.Draw(button.Texture, buttonPosition - new Vector2(0, Game1.SpriteFont.MeasureString("Random").Y * 2), new Rectangle(index * button.Width, 0, button.Width, button.Height), Color.White * 0.5f, 0, button.Origin, 1, SpriteEffects.None, 1);
            spriteBatch.DrawString(Game1.SpriteFont, "Random", buttonPosition - new Vector2(Game1.SpriteFont.MeasureString("Random").X / 2, 0), Color.White * 0.5f, 0, new Vector2(0, Game1.SpriteFont.MeasureString("Random").Y), 1, SpriteEffects.None, 1);//horizontal position
            button = SpriteManager.GetSprite("MenuButton");
            buttonPosition = new Vector2(64, 48);
            index = 0;
            if (Game1.Input[lastIndex].Connected)
            {
                button = SpriteManager.GetSprite("Controls");
                index = Game1.Input[lastIndex].GetButtonIndex("menu_custom");
            }
            spriteBatch.Draw(button.Texture, buttonPosition - new Vector2(0, Game1.SpriteFont.MeasureString("Custom").Y * 2), new Rectangle(index * button.Width, 0, button.Width, button.Height), Color.White * 0.5f, 0, button.Origin, 1, SpriteEffects.None, 1);
            spriteBatch.DrawString(Game1.SpriteFont, "Custom", buttonPosition - new Vector2(Game1.SpriteFont.MeasureString("Custom").X / 2, 0), Color.White * 0.5f, 0, new Vector2(0, Game1.SpriteFont.MeasureString("Custom").Y), 1, SpriteEffects.None, 1);//horizontal position

            spriteBatch.End();
        }

        /// <summary>
        /// Polls every input device each frame. Touch/back, D-pad and action flags from BaseInput,
        /// plus the C key, are honoured only on the last device, and each consumed flag is cleared
        /// so it fires once.
        /// </summary>
        public void HandleInput(GameTime gameTime)
        {
            for (int i = 0; i < Game1.Input.Length; i++)
            {
                // Cancel works even during a random roll and returns to ModeSelectScreen.
                if (Game1.Input[i].ButtonStates["menu_cancel"] == InputState.Pressed || (Game1.BaseInput.BackButtonPressed && i == Game1.Input.Length - 1))
                {
                    Game1.BaseInput.BackButtonPressed = false;
                    SoundEffectManager.PlaySound("MenuBlip");
                    ParticleSystem.Dispose();
                    screenManager.ChangeScreen(new ModeSelectScreen(screenManager));
                }

                if ((Keyboard.GetState().IsKeyDown(Keys.C) && i == Game1.Input.Length - 1) || Game1.Input[i].ButtonStates["menu_custom"] == InputState.Pressed)
                {
                    // The custom-level screen opens only when Game1.IsSteamRunning; otherwise the
                    // press is ignored.
                    if (Game1.IsSteamRunning)
                    {
                        SoundEffectManager.PlaySound("MenuBlip");
                        screenManager.ChangeScreen(new CustomLevelScreen(screenManager, maps[selectedItemY, selectedItem]));
                    }
                }

                // While rolling, cursor moves, the random key and select are all ignored.
                if (!random)
                {
                    if (Keyboard.GetState().IsKeyDown(Keys.R) || Game1.Input[i].ButtonStates["menu_random"] == InputState.Pressed)
                    {
                        random = true;
                        randomTimer.Start();
                    }

                    if (released[i, 0])
                    {
                        if (Game1.Input[i].XAxis > 0 || Game1.Input[i].ButtonStates["menu_right"] == InputState.Pressed || (Game1.BaseInput.DPadRightPressed && i == Game1.Input.Length - 1))
                        {
                            // Wraps right from column 4 to column 0.
                            if (selectedItem < maps.GetLength(1) - 1)
                                selectedItem++;
                            else
                                selectedItem = 0;
                            // Horizontal moves keep the same pack, so particles are cleared only
                            // on row 2; vertical moves always clear them because the pack changes.
                            if (selectedItemY == 2)
                                ParticleSystem.Dispose();
                            Game1.BaseInput.DPadRightPressed = false;
                            map.InitilizeMap(maps[selectedItemY, selectedItem], texturePacks[selectedItemY], "");
                            // The sign matches the direction of travel and becomes the preview's
                            // slide offset in Draw.
                            glide[0] = 1;
                            SoundEffectManager.PlaySound("Click");
                            // Blocks further horizontal moves from this device until its X axis
                            // returns to 0.
                            released[i, 0] = false;
                            lastIndex = i;
                        }
                        else if (Game1.Input[i].XAxis < 0 || Game1.Input[i].ButtonStates["menu_left"] == InputState.Pressed || (Game1.BaseInput.DPadLeftPressed && i == Game1.Input.Length - 1))
                        {
                            if (selectedItem > 0)
                                selectedItem--;
                            else
                                selectedItem = maps.GetLength(1) - 1;
                            if (selectedItemY == 2)
                                ParticleSystem.Dispose();
                            Game1.BaseInput.DPadLeftPressed = false;
                            map.InitilizeMap(maps[selectedItemY, selectedItem], texturePacks[selectedItemY], "");
                            glide[0] = -1;
                            SoundEffectManager.PlaySound("Click");
                            released[i, 0] = false;
                            lastIndex = i;
                        }
                    }
                    else if (Game1.Input[i].XAxis == 0)
                    {
                        released[i, 0] = true;
                    }

                    if (released[i, 1])
                    {
                        if (Game1.Input[i].YAxis > 0 || Game1.Input[i].ButtonStates["menu_down"] == InputState.Pressed || (Game1.BaseInput.DPadDownPressed && i == Game1.Input.Length - 1))
                        {
                            // Wraps down from row 3 to row 0, which also switches the texture
                            // pack.
                            if (selectedItemY < maps.GetLength(0) - 1)
                                selectedItemY++;
                            else
                                selectedItemY = 0;
                            Game1.BaseInput.DPadDownPressed = false;
                            map.InitilizeMap(maps[selectedItemY, selectedItem], texturePacks[selectedItemY], "");
                            ParticleSystem.Dispose();
                            glide[1] = 1;
                            SoundEffectManager.PlaySound("Click");
                            released[i, 1] = false;
                            lastIndex = i;
                        }
                        else if (Game1.Input[i].YAxis < 0 || Game1.Input[i].ButtonStates["menu_up"] == InputState.Pressed || (Game1.BaseInput.DPadUpPressed && i == Game1.Input.Length - 1))
                        {
                            if (selectedItemY > 0)
                                selectedItemY--;
                            else
                                selectedItemY = maps.GetLength(0) - 1;
                            Game1.BaseInput.DPadUpPressed = false;
                            map.InitilizeMap(maps[selectedItemY, selectedItem], texturePacks[selectedItemY], "");
                            ParticleSystem.Dispose();
                            glide[1] = -1;
                            SoundEffectManager.PlaySound("Click");
                            released[i, 1] = false;
                            lastIndex = i;
                        }
                    }
                    else if (Game1.Input[i].YAxis == 0)
                    {
                        released[i, 1] = true;
                    }

                    // Opens MenuScreen with the highlighted map, its row's pack and an empty third
                    // argument.
                    if (Game1.Input[i].ButtonStates["menu_select"] == InputState.Pressed || (Game1.BaseInput.ActionButtonPressed && i == Game1.Input.Length - 1))
                    {
                        Game1.BaseInput.ActionButtonPressed = false;
                        SoundEffectManager.PlaySound("MenuBlip");
                        screenManager.ChangeScreen(new MenuScreen(screenManager, maps[selectedItemY, selectedItem], texturePacks[selectedItemY], ""));
                    }
                }
            }

            // Takes one random step per 100 ms of accumulated game time, with at most one step per
            // frame.
            if (random)
            {
                timeSinceChange += (float)gameTime.ElapsedGameTime.TotalMilliseconds;
                if (timeSinceChange > 100)
                {
                    // A fresh generator is seeded from the tick count on each step.
                    Random random = new Random(gameTime.TotalGameTime.Ticks.GetHashCode());
                    // Returns 0 to 3, because the upper bound is exclusive.
                    direction = random.Next(0, 4);

                    // These steps mirror the manual moves but leave released and lastIndex
                    // untouched.
                    if (direction == 0)
                    {
                        if (selectedItemY > 0)
                            selectedItemY--;
                        else
                            selectedItemY = maps.GetLength(0) - 1;
                        map.InitilizeMap(maps[selectedItemY, selectedItem], texturePacks[selectedItemY], "");
                        ParticleSystem.Dispose();
                        glide[1] = -1;
                        SoundEffectManager.PlaySound("Click");
                    }
                    else if (direction == 1)
                    {
                        if (selectedItemY < maps.GetLength(0) - 1)
                            selectedItemY++;
                        else
                            selectedItemY = 0;
                        map.InitilizeMap(maps[selectedItemY, selectedItem], texturePacks[selectedItemY], "");
                        ParticleSystem.Dispose();
                        glide[1] = 1;
                        SoundEffectManager.PlaySound("Click");
                    }
                    else if (direction == 2)
                    {
                        if (selectedItem > 0)
                            selectedItem--;
                        else
                            selectedItem = maps.GetLength(1) - 1;
                        if (selectedItemY == 2)
                            ParticleSystem.Dispose();
                        map.InitilizeMap(maps[selectedItemY, selectedItem], texturePacks[selectedItemY], "");
                        glide[0] = -1;
                        SoundEffectManager.PlaySound("Click");
                    }
                    else if (direction == 3)
                    {
                        if (selectedItem < maps.GetLength(1) - 1)
                            selectedItem++;
                        else
                            selectedItem = 0;
                        if (selectedItemY == 2)
                            ParticleSystem.Dispose();
                        map.InitilizeMap(maps[selectedItemY, selectedItem], texturePacks[selectedItemY], "");
                        glide[0] = 1;
                        SoundEffectManager.PlaySound("Click");
                    }

                    // Subtracting keeps the remainder, so 130 ms accumulated leaves 30 ms toward
                    // the next step.
                    timeSinceChange -= 100;
                }
                // When the timer elapses, whichever cell the roll landed on is sent to MenuScreen.
                if (randomTimer.Elapsed)
                {
                    screenManager.ChangeScreen(new MenuScreen(screenManager, maps[selectedItemY, selectedItem], texturePacks[selectedItemY], ""));
                }
            }
        }

        public void Dispose()
        {
            // Clears the shared entity and particle state this screen filled, then releases the
            // preview map and the random timer.
            EntityManager.RemoveAll();
            ParticleSystem.Dispose();
            map.Dispose();
            randomTimer.Dispose();
        }
    }
}
