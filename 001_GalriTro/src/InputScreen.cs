/*
 * A settings screen that shows one tab per slot in Game1.Input, lets any input pick which slot is
 * edited, and lets keyboard users rebind ten actions. HandleInput moves a cursor: selectedX across
 * the tabs on row 0, selectedY down the binding rows. Releasing select on a binding row sets
 * waitForInput, and the next pressed key becomes that action's binding after it is cleared from
 * every player's bindings. Update runs timers and optional particles and toggles the blink flag
 * that Draw uses while waiting. For a connected controller the rows are hidden and menu_random
 * opens the Steam binding panel; Dispose saves the bindings.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Steamworks;
using System;
using System.Collections.Generic;
using GalriTro.Input;
using GalriTro.Manager;
using GalriTro.Time;
using GalriTro.Tools;
using static GalriTro.Tools.Particle;

namespace GalriTro
{
    class InputScreen : IGameScreen
    {
        #region Declerations

        /// <summary>
        /// Used to draw only while this screen is current and to leave the screen on cancel.
        /// </summary>
        private readonly IGameScreenManager screenManager;

        /// <summary>
        /// Index into both Game1.Input and Settings.KeybindsArray for the slot whose bindings are
        /// shown and edited; changed by select on row 0 or by the setter.
        /// </summary>
        private int selectedPlayer;
        /// <summary>
        /// Row 0 is the player tab strip; rows 1 to 10 map to bindNames and bindActions at index
        /// selectedY - 1, so selectedY 3 edits "action_pause".
        /// </summary>
        private int selectedY;
        /// <summary>
        /// Tab index on row 0, wrapping within 0 to length - 1; on any other row it is forced to 3,
        /// and Draw and HandleInput read selectedX == 3 with selectedY &gt; 0 as "cursor on a
        /// binding row".
        /// </summary>
        private int selectedX;
        public bool IsPaused { get; private set; }
        public int SelectedPlayer { get { return selectedPlayer; } set { selectedPlayer = value; } }
        /// <summary>
        /// Number of input slots, used as the wrap bound for selectedX.
        /// </summary>
        private readonly int length;
        /// <summary>
        /// Row count used as the wrap bound for selectedY.
        /// </summary>
        private readonly int height;
        private bool blinkText;
        /// <summary>
        /// Restarted each time it elapses while waiting for a key, so blinkText flips once per
        /// interval.
        /// </summary>
        private Timer blinkTime;
        /// <summary>
        /// True from choosing a binding row until a key is pressed; while set, cancel and cursor
        /// movement are ignored.
        /// </summary>
        private bool waitForInput;
        /// <summary>
        /// Set when Enter was held during the rebinding press, so the following
        /// ActionButtonReleased is swallowed instead of reopening the wait on the same row.
        /// </summary>
        private bool usedActionButton;
        /// <summary>
        /// bindNames and bindActions are parallel: entry i labels and names the same action, and
        /// their ten entries match rows 1 to 10.
        /// </summary>
        private readonly string[] bindNames = new string[] { "Jump", "Fire Bullet", "Pause/Resume", "Use Ability", "Up", "Down", "Left", "Right", "Select", "Cancel" };
        private readonly string[] bindActions = new string[] { "action_jump", "action_fire", "action_pause", "action_ability", "menu_up", "menu_down", "menu_left", "menu_right", "menu_select", "menu_cancel" };
        /// <summary>
        /// One flag per input slot guarding cursor moves: cleared after a move and set again at the
        /// end of the same pass when both axes read zero.
        /// </summary>
        bool[] released;
        public bool Particles { private get; set; }
        private enum InputType { Xbox, Playstation, Keyboard };

        #endregion

        #region Private Functions

        public InputScreen(IGameScreenManager screenManager)
        {
            // Initialize variables
            this.screenManager = screenManager;
            // All flags start true so the first move from any input is accepted.
            released = new bool[Game1.Input.Length];
            for (int i = 0; i < released.Length; i++)
                released[i] = true;
            // selectedPlayer still holds its default 0 here, so the cursor starts on the tab row.
            selectedY = selectedPlayer;
            length = (Game1.Input.Length);
            // One tab row plus ten binding rows.
            height = 11;
            blinkTime = new Timer(500);
        }

        #endregion

        #region Public Functions

        /// <summary>
        /// Initializing function for the screen
        /// </summary>
        public void Initialize(ContentManager contentManager)
        {
        }

        /// <summary>
        /// method to Pause the state
        /// </summary>
        public void Pause()
        {
            IsPaused = true;
        }

        /// <summary>
        /// method to Resume the state
        /// </summary>
        public void Resume()
        {
            IsPaused = false;
        }

        /// <summary>
        /// Update method for the screen
        /// </summary>
        /// <param name="gameTime"></param>
        public void Update(GameTime gameTime)
        {
            // Update timers
            TimeManager.UpdateTimers(gameTime);

            // Update particles
            if (Particles)
            {
                // Emits across the whole screen each frame; the first colour keeps MainColor's
                // blue and scales red and green by 0.25, so R 200 becomes 50.
                ParticleSystem.Emitter(new Rectangle(0, 0, Game1.ScreenSize.X, Game1.ScreenSize.Y),
                                       new Color((byte)(Game1.MainColor.R * 0.25f), (byte)(Game1.MainColor.G * 0.25f), Game1.MainColor.B),
                                       Game1.MainColor, 0.05f, 2500, 0, 5, 360, 0.05f, 0.25f, 1f, 2500, 1, 0, 0.05f, "Particle",
                                       ParticleEffect.FadeInOut, ParticleSystem.Positioning.Random, false, 1);
                ParticleSystem.Update(gameTime);
            }

            // Blink
            if (waitForInput)
            {
                // Blinking advances only while a key is awaited.
                if (blinkTime.Elapsed)
                {
                    blinkText = !blinkText;
                    // Restarting after each toggle makes the blink repeat.
                    blinkTime.Start();
                }
            }
        }

        /// <summary>
        /// Draw method for the screen
        /// </summary>
        /// <param name="spriteBatch"></param>
        public void Draw(SpriteBatch spriteBatch)
        {
            // Is active screen
            if (screenManager.GetCurrentScreen() == this)
            {
                // Start drawing
                spriteBatch.Begin(SpriteSortMode.FrontToBack, BlendState.AlphaBlend, SamplerState.PointClamp, null, null, null, Matrix.CreateScale(Settings.Scale, Settings.Scale, 1));

                // Draw particles
                if (Particles)
                    ParticleSystem.Draw(spriteBatch, false);

                // Get sprites
                Sprite input_container = SpriteManager.GetSprite("InputContainer");
                // Only its Origin and Texture are used, as the box behind each binding row.
                Sprite color_selected = SpriteManager.GetSprite("ColorSelected");
                // Half of the extra space over the standard screen size plus a 38-pixel margin;
                // for example a width 640 larger than standard gives 320 + 38 = 358.
                int differenceX = (Game1.ScreenSize.X - Game1.StandardScreenSize.X) / 2 + 38;
                int differenceY = (Game1.ScreenSize.Y - Game1.StandardScreenSize.Y) / 2 + 38;
                for (int i = 0; i < Game1.Input.Length; i++)
                {
                    float opac = 0.5f;
                    int selected = 0;
                    // The edited player's tab uses the second frame of the sprite sheet at 0.75
                    // opacity, and the tab under the cursor on row 0 is drawn fully opaque.
                    if (i == selectedPlayer)
                    {
                        selected = 1;
                        opac = 0.75f;
                    }
                    if (selectedY == 0 && i == selectedX)
                        opac = 1;
                    // Tabs are centred as a group: x = centre - (n - 1) * w / 2 + i * w, so four
                    // 64-wide tabs around 640 sit at 544, 608, 672 and 736.
                    spriteBatch.Draw(input_container.Texture, new Vector2(Game1.ScreenSize.X / 2 - (Game1.Input.Length - 1) * input_container.Width / 2 + i * input_container.Width, differenceY), new Rectangle(selected * input_container.Width, 0, input_container.Width, input_container.Height), Color.White * opac, 0, input_container.Origin, 1, SpriteEffects.None, 1);
                    spriteBatch.DrawString(Game1.SpriteFont, "Player " + (i + 1), new Vector2(Game1.ScreenSize.X / 2 - (Game1.Input.Length - 1) * input_container.Width / 2 + i * input_container.Width, differenceY + input_container.Height / 2f), Color.White * opac, 0, new Vector2((int)Game1.SpriteFont.MeasureString("Player " + (i + 1)).X / 2, (int)Game1.SpriteFont.MeasureString("Player " + (i + 1)).Y / 2), 1, SpriteEffects.None, 1);
                }

                // For a connected controller the binding rows are replaced by a notice and the
                // glyph of its menu_random button, taken as a frame index into the Controls sheet.
                if (Game1.Input[selectedPlayer].Connected)
                {
                    spriteBatch.DrawString(Game1.SpriteFont, "Controller Connected", new Vector2(Game1.ScreenSize.X / 2, differenceY + input_container.Height + 16), Color.White * 0.75f, 0 , Game1.SpriteFont.MeasureString("Controller Connected") / 2, 1, SpriteEffects.None, 1);
                    Sprite controls = SpriteManager.GetSprite("Controls");
                    int index = Game1.Input[selectedPlayer].GetButtonIndex("menu_random");
                    Vector2 position = new Vector2(Game1.ScreenSize.X / 2, differenceY + input_container.Height + 64);
                    spriteBatch.Draw(controls.Texture, position - new Vector2(0, Game1.SpriteFont.MeasureString("Configure").Y * 2), new Rectangle(index * controls.Width, 0, controls.Width, controls.Height), Color.White * 0.5f, 0, controls.Origin, 1, SpriteEffects.None, 1);
                    spriteBatch.DrawString(Game1.SpriteFont, "Configure", position - new Vector2(Game1.SpriteFont.MeasureString("Configure").X / 2, 0), Color.White * 0.5f, 0, new Vector2(0, Game1.SpriteFont.MeasureString("Configure").Y), 1, SpriteEffects.None, 1);
                }
                // Divider lines framing the area under the tabs.
                spriteBatch.Draw(SpriteManager.GetSprite("InputLine").Texture, new Vector2(Game1.ScreenSize.X / 2 - 128, differenceY + input_container.Height + 8), null, Color.White * 0.75f, 0, Vector2.Zero, 1, SpriteEffects.None, 1);
                spriteBatch.Draw(SpriteManager.GetSprite("InputLine").Texture, new Vector2(Game1.ScreenSize.X / 2 + 128, differenceY + input_container.Height + 8), null, Color.White * 0.75f, 0, Vector2.Zero, 1, SpriteEffects.None, 1);
                spriteBatch.Draw(SpriteManager.GetSprite("InputLine2").Texture, new Vector2(Game1.ScreenSize.X / 2, differenceY + input_container.Height - 2), null, Color.White * 0.75f, 0, new Vector2(SpriteManager.GetSprite("InputLine2").Width / 2, 0), 1, SpriteEffects.None, 1);
                // Keyboard bindings are listed only when the edited slot has no connected
                // controller.
                if (!Game1.Input[selectedPlayer].Connected)
                {
                    spriteBatch.DrawString(Game1.SpriteFont, "RESET = CTRL + R", new Vector2(Game1.ScreenSize.X - differenceX, Game1.ScreenSize.Y - differenceY), Color.White * 0.8f, 0 , Game1.SpriteFont.MeasureString("RESET = CTRL + R"), 1, SpriteEffects.None, 1);
                    int i = 0;
                    // Labels are paired with bindings by counting through the Actions enumeration,
                    // and only the first bindNames.Length entries are drawn.
                    foreach (var keybind in Settings.KeybindsArray[selectedPlayer].Actions)
                    {
                        if (i < bindNames.Length)
                            DrawKeybind(spriteBatch, new Vector2(Game1.ScreenSize.X / 2f, differenceY + input_container.Height + 44 + color_selected.Origin.Y + i * 20), color_selected, bindNames[i], keybind.Value, selectedX == 3 && selectedY == i + 1);
                        i++;
                    }
                }

                spriteBatch.End();
            }
        }
        /// <summary>
        /// Unselected rows draw at 0.5 opacity; the selected row draws at 1, or alternates between
        /// 0.75 and 0.25 while a key is awaited. The action name is right-aligned left of the box
        /// and the key name left-aligned right of it.
        /// </summary>
        void DrawKeybind(SpriteBatch spriteBatch, Vector2 position, Sprite check_box, string button, Keys bind, bool selected)
        {
            float opac = 0.5f;
            if (selected)
            {
                if (waitForInput)
                {
                    if (blinkText)
                        opac = 0.75f;
                    else
                        opac = 0.25f;
                }
                else
                    opac = 1;
            }
            spriteBatch.Draw(check_box.Texture, position, null, Color.White * opac, 0, check_box.Origin, 1, SpriteEffects.None, 1);
            spriteBatch.DrawString(Game1.SpriteFont, button, position - new Vector2(check_box.Origin.X + 2, 0), Color.White, 0, new Vector2(Game1.SpriteFont.MeasureString(button).X, Game1.SpriteFont.MeasureString(button).Y / 2), 1, SpriteEffects.None, 1);
            spriteBatch.DrawString(Game1.SpriteFont, bind.ToString(), position + new Vector2(check_box.Origin.X + 2, 0), Color.White * opac, 0, new Vector2(0, Game1.SpriteFont.MeasureString(bind.ToString()).Y / 2), 1, SpriteEffects.None, 1);
        }

        public void HandleInput(GameTime gameTime)
        {
            // All input is ignored while the window lacks focus.
            if (Game1.WindowsFocus)
            {
                // Reset bindings
                KeyboardState keys = Keyboard.GetState();
                // Ctrl+R restores the edited player's default bindings and puts every button of
                // every input into the Delay state.
                if (keys.IsKeyDown(Keys.LeftControl) || keys.IsKeyDown(Keys.RightControl))
                    if (keys.IsKeyDown(Keys.R))
                    {
                        Settings.KeybindsArray[selectedPlayer].ResetKeybinds(selectedPlayer);
                        for (int j = 0; j < Game1.Input.Length; j++)
                        {
                            // Keys are copied to a list so the dictionary is written while it is
                            // not being enumerated.
                            List<string> keyList = new List<string>(Game1.Input[j].ButtonStates.Keys);
                            foreach (string key in keyList)
                                Game1.Input[j].ButtonStates[key] = InputState.Delay;
                        }
                    }

                // Keyboard and xbox input
                for (int i = 0; i < Game1.Input.Length; i++)
                {
                    // Back
                    if (!waitForInput && (Game1.Input[i].ButtonStates["menu_cancel"] == InputState.Pressed || (Game1.BaseInput.BackButtonPressed && i == Game1.Input.Length - 1)))
                    {
                        // Cancel comes from any input's menu_cancel or from the back button, which
                        // is checked only for the last slot; clearing the flag consumes it once.
                        Game1.BaseInput.BackButtonPressed = false;
                        screenManager.QuitCurrentScreen();
                    }

                    // Change selected
                    if (released[i] && !waitForInput)
                    {
                        // Change X
                        if (selectedY == 0)
                        {
                            // Moving right wraps, so with four slots selectedX 3 becomes 0; D-pad
                            // flags are checked only for the last slot and cleared, so one press
                            // moves once.
                            if (Game1.Input[i].XAxis > 0f || Game1.Input[i].ButtonStates["menu_right"] == InputState.Pressed || ((Game1.BaseInput.DPadRightPressed && i == Game1.Input.Length - 1)))
                            {
                                if (selectedX < length - 1)
                                    selectedX++;
                                else
                                    selectedX = 0;
                                Game1.BaseInput.DPadRightPressed = false;
                                SoundEffectManager.PlaySound("Click");
                                released[i] = false;
                            }
                            else if (Game1.Input[i].XAxis < 0f || Game1.Input[i].ButtonStates["menu_left"] == InputState.Pressed || ((Game1.BaseInput.DPadLeftPressed && i == Game1.Input.Length - 1)))
                            {
                                // Moving left from 0 wraps to the last tab.
                                if (selectedX > 0)
                                    selectedX--;
                                else
                                    selectedX = length - 1;
                                Game1.BaseInput.DPadLeftPressed = false;
                                SoundEffectManager.PlaySound("Click");
                                released[i] = false;
                            }
                        }
                        else
                            selectedX = 3;

                        // Change Y
                        if (!Game1.Input[selectedPlayer].Connected)
                        {

                            // Rows can change only when the edited slot's controller is not
                            // connected; moving down from row 10 wraps to the tab row.
                            if (Game1.Input[i].YAxis > 0f || Game1.Input[i].ButtonStates["menu_down"] == InputState.Pressed || ((Game1.BaseInput.DPadDownPressed && i == Game1.Input.Length - 1)))
                            {
                                if (selectedY < height - 1)
                                    selectedY++;
                                else
                                    selectedY = 0;
                                Game1.BaseInput.DPadDownPressed = false;
                                SoundEffectManager.PlaySound("Click");
                                released[i] = false;
                            }
                            else if (Game1.Input[i].YAxis < 0f || Game1.Input[i].ButtonStates["menu_up"] == InputState.Pressed || ((Game1.BaseInput.DPadUpPressed && i == Game1.Input.Length - 1)))
                            {
                                // Moving up from the tab row wraps to row 10.
                                if (selectedY > 0)
                                    selectedY--;
                                else
                                    selectedY = height - 1;
                                Game1.BaseInput.DPadUpPressed = false;
                                SoundEffectManager.PlaySound("Click");
                                released[i] = false;
                            }
                        }
                        else
                        {
                            // A connected controller's menu_random opens the Steam binding panel
                            // for the edited slot, and the cursor is pinned to the tab row.
                            if (Game1.Input[i].ButtonStates["menu_random"] == InputState.Pressed)
                                SteamController.ShowBindingPanel(Game1.Input[selectedPlayer].handle);
                            selectedY = 0;
                        }

                        // Input released check
                        if (Game1.Input[i].XAxis == 0 && Game1.Input[i].YAxis == 0)
                            released[i] = true;
                    }

                    // Select
                    if (Game1.Input[i].ButtonStates["menu_select"] == InputState.Pressed || ((Game1.BaseInput.ActionButtonPressed && i == Game1.Input.Length - 1)))
                    {
                        // Select on row 0 makes the tab under the cursor the edited player.
                        if (selectedY == 0)
                        {
                            selectedPlayer = selectedX;
                            SoundEffectManager.PlaySound("MenuBlip");
                            Game1.BaseInput.ActionButtonPressed = false;
                        }
                    }
                    // Waiting starts on release rather than press, so the select key itself is not
                    // captured as the new binding.
                    if (Game1.Input[i].ButtonStates["menu_select"] == InputState.Released && selectedX == 3 && selectedY > 0)
                    {
                        waitForInput = true;
                        blinkText = false;
                        blinkTime.Start();
                    }
                }

                // Waiting for input
                if (waitForInput)
                {
                    // The first pressed key is taken; it is removed from every player's bindings
                    // before being assigned to the action of the current row.
                    if (keys.GetPressedKeys().Length != 0)
                    {
                        RemoveInput(keys.GetPressedKeys()[0]);
                        Settings.KeybindsArray[selectedPlayer].Actions[bindActions[selectedY - 1]] = keys.GetPressedKeys()[0];
                        // The rebound action is put into the Delay state.
                        Game1.Input[selectedPlayer].ButtonStates[bindActions[selectedY - 1]] = InputState.Delay;
                        waitForInput = false;
                        // Remembers Enter so its later release does not start a new wait.
                        usedActionButton = keys.IsKeyDown(Keys.Enter);
                        blinkTime.Stop();
                        // Returning ends this frame's handling right after the binding changes.
                        return;
                    }
                }
                else
                {
                    // The action button's release also starts waiting on a binding row, unless
                    // that release belongs to the key just bound.
                    if (Game1.BaseInput.ActionButtonReleased)
                    {
                        if (usedActionButton)
                        {
                            usedActionButton = false;
                            return;
                        }
                        if (selectedX == 3 && selectedY > 0)
                        {
                            waitForInput = true;
                            blinkText = false;
                            blinkTime.Start();
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Clears key from every action of every player, setting it to Keys.None, so after the
        /// assignment that follows it is bound only to the edited action; the copied key list lets
        /// values be written during the loop.
        /// </summary>
        void RemoveInput(Keys key)
        {
            for (int j = 0; j < Settings.KeybindsArray.Length; j++)
            {
                List<string> actionsKeyList = new List<string>(Settings.KeybindsArray[j].Actions.Keys);
                foreach (var action in actionsKeyList)
                    if (Settings.KeybindsArray[j].Actions[action] == key)
                        Settings.KeybindsArray[j].Actions[action] = Keys.None;
            }
        }

        public void Dispose()
        {
            // Bindings are written to disk when the screen is disposed, and the blink timer is
            // released.
            Settings.SaveKeybinds("keybinds.config");
            blinkTime.Dispose();
        }

        #endregion
    }
}
