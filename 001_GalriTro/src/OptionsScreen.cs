/*
 * Runs an options menu for one player. It shows graphics, sound and game settings, moves a
 * highlighted row with the stick or buttons, and changes the highlighted setting through Game1
 * calls or direct Settings writes. HandleInput first moves selectedItem, then applies left, right
 * or select to the row it lands on, all in the same call. Draw reads the same Settings values back
 * to print each row and places two arrows beside the highlighted row. Update only shrinks the
 * per-row glide offsets that HandleInput sets to plus or minus one, which makes the arrows kick
 * outward after a change. Dispose writes the settings to a config file.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;
using GalriTro.Manager;
using GalriTro.Tools;

namespace GalriTro
{
    /// <summary>
    /// All screen state lives in instance fields, but every setting shown here is read from and
    /// written to the static Settings and Game1 members, so changes are global rather than per
    /// screen.
    /// </summary>
    class OptionsScreen : IGameScreen, System.IDisposable
    {
        /// <summary>
        /// Set by Pause and Resume only; nothing in this class reads it, so any effect of pausing
        /// depends on the caller.
        /// </summary>
        public bool IsPaused { get; private set; }

        private readonly IGameScreenManager screenManager;
        /// <summary>
        /// Index into menuItems of the highlighted row, from 0 to 7. Navigation skips row 0 outside
        /// windowed mode and row 3 while V-Sync is on.
        /// </summary>
        private int selectedItem;
        /// <summary>
        /// Index into Game1.Input for the controls that drive this menu; it also picks which
        /// player's color is used for the highlight.
        /// </summary>
        private readonly int playerIndex;
        /// <summary>
        /// Highlight color for the selected row. It stays White when no player entity matches
        /// playerIndex, and White is also the condition that turns on the background particles in
        /// Update and Draw.
        /// </summary>
        private Color playerColor;
        /// <summary>
        /// One offset per menu row. It is set to -1 or 1 when that row's value changes, shrunk each
        /// Update, and multiplied by 4 in Draw to push the arrow on the pressed side outward by up
        /// to 4 units.
        /// </summary>
        private float[] glide;
        /// <summary>
        /// Row labels. Their order fixes the indices used by selectedItem, the switch in
        /// HandleInput and the fixed row positions in Draw, so reordering them means changing all
        /// three.
        /// </summary>
        private readonly string[] menuItems;
        /// <summary>
        /// Debounce flag for vertical navigation. It is cleared after each move and set again only
        /// when the stick's YAxis is back at 0, so holding the stick moves one row instead of one
        /// row per frame.
        /// </summary>
        private bool released;
        /// <summary>
        /// Framerates cycled by the Framerate row; fpsIndex points into this array and wraps at
        /// both ends.
        /// </summary>
        private readonly int[] preSetFPS;
        private int fpsIndex;

        /// <summary>
        /// Picks the starting framerate slot, the highlight color and the first selectable row from
        /// the current settings and entities.
        /// </summary>
        public OptionsScreen(IGameScreenManager screenManager, int playerIndex)
        {
            this.screenManager = screenManager;
            this.playerIndex = playerIndex;
            preSetFPS = new int[5] { 30, 60, 120, 144, 240 };
            // Looks up the current refresh rate among the presets. A rate not in the list, such as
            // 75, gives -1, which is reset to the 30 slot, so the first right press then selects
            // 60.
            fpsIndex = System.Array.IndexOf(preSetFPS, Settings.RefreshRate);
            if (fpsIndex == -1) fpsIndex = 0;
            menuItems = new string[] { "Screensize :", "Displaymode :", "V-Sync :", "Framerate :", "Music Volume :", "SFX Volume :", "Vibration :", "Splatter: " };
            glide = new float[menuItems.Length];
            playerColor = Color.White;
            // Scans the player entities for one whose PlayerIndex equals this screen's
            // playerIndex; when one is found, its color replaces White.
            foreach (Player player in EntityManager.GetEntitiesWithId((int)EntityID.Player))
            {
                if (player != null)
                {
                    if (player.PlayerIndex == playerIndex)
                    {
                        playerColor = player.PlayerColor;
                        continue;
                    }
                }
            }
            // The screen size row can't be changed outside windowed mode, so the cursor starts on
            // Displaymode instead.
            if (Settings.DisplayMode != Settings.Display.Windowed) selectedItem = 1;
        }

        /// <summary>
        /// No content is loaded here; the font and sprites are fetched from Game1 and SpriteManager
        /// on every Draw.
        /// </summary>
        public void Initialize(ContentManager contentManager)
        {
            // Nothing to do.
        }

        public void Pause()
        {
            IsPaused = true;
        }

        public void Resume()
        {
            IsPaused = false;
        }

        public void Update(GameTime gameTime)
        {
            // Eases every row's glide back toward zero; rows at exactly zero are left alone.
            for (int i = 0; i < glide.Length; i++)
            {
                if (glide[i] != 0)
                {
                   // Removes 10% of the offset per step, scaled by Game1.Delta. With Delta 1, a
                   // value of 1 becomes 0.9, then 0.81, so the arrow drifts back toward its rest
                   // position.
                   glide[i] -= (float)(glide[i] * 0.1f * Game1.Delta);
                }
            }
            // Background particles run only when no player color was found. The emitter covers the
            // whole screen and uses MainColor with red and green cut to a quarter as its start
            // color.
            if (playerColor == Color.White)
            {
                ParticleSystem.Emitter(new Rectangle(0, 0, Game1.ScreenSize.X, Game1.ScreenSize.Y), new Color((int)(Game1.MainColor.R * 0.25f), (int)(Game1.MainColor.G * 0.25f), Game1.MainColor.B), Game1.MainColor, 0.05f, 2500, 0, 5, 360, 0.05f, 0.25f, 1f, 2500, 1f, 0, 0.05f, "Particle", Particle.ParticleEffect.FadeInOut, ParticleSystem.Positioning.Random);
                ParticleSystem.Update(gameTime);
            }
        }

        public void Draw(SpriteBatch spriteBatch)
        {
            // Draws nothing unless this screen is the manager's current screen, so a screen opened
            // on top of it hides it completely.
            if (screenManager.GetCurrentScreen() == this)
            {
                // The scale matrix lets every position below be given in unscaled screen units;
                // the same Settings.Scale is multiplied into the displayed resolution.
                spriteBatch.Begin(SpriteSortMode.FrontToBack, BlendState.AlphaBlend, SamplerState.PointClamp, null, null, null, Matrix.CreateScale(Settings.Scale, Settings.Scale, 1));
                if (playerColor == Color.White)
                {
                    ParticleSystem.Draw(spriteBatch);
                }
                // Layout anchor at the horizontal center, 90 units above the vertical center. Rows
                // sit 16 units apart under section headers at +24, +112 and +168: graphics rows at
                // +40 to +88, sound at +128 and +144, game settings at +184 and +200.
                Vector2 position = new Vector2(Game1.ScreenSize.X / 2, Game1.ScreenSize.Y / 2 - 90);
                spriteBatch.DrawString(Game1.SpriteFont, "OPTIONS", position, Color.White, 0, Game1.SpriteFont.MeasureString("OPTIONS") / 2, 1, SpriteEffects.None, 1);
                Sprite line = SpriteManager.GetSprite("MenuLine");
                // Two MenuLine sprites flank the title, and the right one is mirrored; the small
                // lines below do the same for each section header.
                spriteBatch.Draw(line.Texture, new Vector2(position.X - 39, position.Y), null, Color.White, 0, line.Origin, 1, SpriteEffects.None, 1);
                spriteBatch.Draw(line.Texture, new Vector2(position.X + line.Origin.X + 39, position.Y), null, Color.White, 0, line.Origin, 1, SpriteEffects.FlipHorizontally, 1);
                spriteBatch.DrawString(Game1.SpriteFont, "GRAPHICS", new Vector2(position.X, position.Y + 24), Color.White * 0.6f, 0, new Vector2((int)Game1.SpriteFont.MeasureString("GRAPHICS").X / 2, (int)Game1.SpriteFont.MeasureString("GRAPHICS").Y / 2), 1, SpriteEffects.None, 1);
                Sprite smallLine = SpriteManager.GetSprite("MenuLineSmall");
                spriteBatch.Draw(smallLine.Texture, new Vector2(position.X - 50, position.Y + 24), null, Color.White * 0.6f, 0, smallLine.Origin, 1, SpriteEffects.None, 1);
                spriteBatch.Draw(smallLine.Texture, new Vector2(position.X + smallLine.Origin.X + 50, position.Y + 24), null, Color.White * 0.6f, 0, smallLine.Origin, 1, SpriteEffects.FlipHorizontally, 1);
                // Row 0 is drawn at half alpha in Borderless or Fullscreen mode, matching
                // navigation that skips it there.
                float alpha = 1;
                if (Settings.DisplayMode == Settings.Display.Borderless || Settings.DisplayMode == Settings.Display.Fullscreen)
                    alpha = 0.5f;
                // Labels use their full measured width as the origin, so they end on the center
                // line, while values use an origin x of 0 and start 4 units to its right. The
                // highlighted row uses playerColor at 90%, and the others use white at 60%.
                spriteBatch.DrawString(Game1.SpriteFont, menuItems[0], new Vector2(position.X, position.Y + 40), (selectedItem == 0 ? playerColor * 0.9f : Color.White * 0.6f) * alpha, 0, new Vector2((int)Game1.SpriteFont.MeasureString(menuItems[0]).X, (int)Game1.SpriteFont.MeasureString(menuItems[0]).Y / 2), 1, SpriteEffects.None, 1);
                // Shows the window size, which is the base size times the scale; for example, a
                // base of 320 by 180 at scale 4 reads 1280x720.
                string screenSizeText = Game1.ScreenSize.X * Settings.Scale + "x" + Game1.ScreenSize.Y * Settings.Scale;
                spriteBatch.DrawString(Game1.SpriteFont, screenSizeText, new Vector2(position.X + 4, position.Y + 40), (selectedItem == 0 ? playerColor * 0.9f : Color.White * 0.6f) * alpha, 0, new Vector2(0, (int)Game1.SpriteFont.MeasureString(screenSizeText).Y / 2), 1, SpriteEffects.None, 1);
                spriteBatch.DrawString(Game1.SpriteFont, menuItems[1], new Vector2(position.X, position.Y + 56), (selectedItem == 1 ? playerColor * 0.9f : Color.White * 0.6f), 0, new Vector2((int)Game1.SpriteFont.MeasureString(menuItems[1]).X, (int)Game1.SpriteFont.MeasureString(menuItems[1]).Y / 2f), 1, SpriteEffects.None, 1);
                string displayModeText = Settings.DisplayMode.ToString();
                spriteBatch.DrawString(Game1.SpriteFont, displayModeText, new Vector2(position.X + 4, position.Y + 56), (selectedItem == 1 ? playerColor * 0.9f : Color.White * 0.6f), 0, new Vector2(0, (int)Game1.SpriteFont.MeasureString(displayModeText).Y / 2), 1, SpriteEffects.None, 1);
                spriteBatch.DrawString(Game1.SpriteFont, menuItems[2], new Vector2(position.X, position.Y + 72), (selectedItem == 2 ? playerColor * 0.9f : Color.White * 0.6f), 0, new Vector2((int)Game1.SpriteFont.MeasureString(menuItems[2]).X, (int)Game1.SpriteFont.MeasureString(menuItems[2]).Y / 2f), 1, SpriteEffects.None, 1);
                string vSyncText = Settings.VerticalSync ? "On" : "Off";
                spriteBatch.DrawString(Game1.SpriteFont, vSyncText, new Vector2(position.X + 4, position.Y + 72), (selectedItem == 2 ? playerColor * 0.9f : Color.White * 0.6f), 0, new Vector2(0, (int)Game1.SpriteFont.MeasureString(vSyncText).Y / 2), 1, SpriteEffects.None, 1);
                // The framerate label and value are dimmed to half while V-Sync is on, because
                // that row is skipped during navigation.
                spriteBatch.DrawString(Game1.SpriteFont, menuItems[3], new Vector2(position.X, position.Y + 88), (selectedItem == 3 ? playerColor * 0.9f : Color.White * 0.6f) * (Settings.VerticalSync ? 0.5f : 1.0f), 0, new Vector2((int)Game1.SpriteFont.MeasureString(menuItems[3]).X, (int)Game1.SpriteFont.MeasureString(menuItems[3]).Y / 2f), 1, SpriteEffects.None, 1);
                string framerateText = Settings.RefreshRate.ToString();
                spriteBatch.DrawString(Game1.SpriteFont, framerateText, new Vector2(position.X + 4, position.Y + 88), (selectedItem == 3 ? playerColor * 0.9f : Color.White * 0.6f) * (Settings.VerticalSync ? 0.5f : 1.0f), 0, new Vector2(0, (int)Game1.SpriteFont.MeasureString(framerateText).Y / 2), 1, SpriteEffects.None, 1);
                spriteBatch.DrawString(Game1.SpriteFont, "SOUND", new Vector2(position.X, position.Y + 112), Color.White * 0.6f, 0, new Vector2((int)Game1.SpriteFont.MeasureString("SOUND").X / 2, (int)Game1.SpriteFont.MeasureString("SOUND").Y / 2), 1, SpriteEffects.None, 1);
                spriteBatch.Draw(smallLine.Texture, new Vector2(position.X - 50, position.Y + 112), null, Color.White * 0.6f, 0, smallLine.Origin, 1, SpriteEffects.None, 1);
                spriteBatch.Draw(smallLine.Texture, new Vector2(position.X + smallLine.Origin.X + 50, position.Y + 112), null, Color.White * 0.6f, 0, smallLine.Origin, 1, SpriteEffects.FlipHorizontally, 1);
                spriteBatch.DrawString(Game1.SpriteFont, menuItems[4], new Vector2(position.X, position.Y + 128), (selectedItem == 4 ? playerColor * 0.9f : Color.White * 0.6f), 0, new Vector2((int)Game1.SpriteFont.MeasureString(menuItems[4]).X, (int)Game1.SpriteFont.MeasureString(menuItems[4]).Y / 2), 1, SpriteEffects.None, 1);
                Sprite selectionArrow = SpriteManager.GetSprite("ColorArrow");
                // Arrows sit 112 units either side of the center. On row 0 they appear only in
                // windowed mode, so no arrow marks a disabled screen size row.
                if (selectedItem == 0 && Settings.DisplayMode == Settings.Display.Windowed)
                {
                    spriteBatch.Draw(selectionArrow.Texture, position + new Vector2(112 + System.Math.Max(glide[selectedItem] * 4, 0), 40), null, Color.White, 0, selectionArrow.Origin, 1, SpriteEffects.None, 1);
                    spriteBatch.Draw(selectionArrow.Texture, position + new Vector2(-112 + System.Math.Min(glide[selectedItem] * 4, 0), 40), null, Color.White, 0, selectionArrow.Origin, 1, SpriteEffects.FlipHorizontally, 1);
                }
                // For rows 1 to 7, the arrow y is the section's first row offset plus 16 per row
                // into that section. For example, row 2 gives 40 + 2 × 16 = 72, row 5 gives 128 +
                // (5 - 4) × 16 = 144, and row 7 gives 184 + (7 - 6) × 16 = 200.
                if (selectedItem == 1 || selectedItem == 2 || selectedItem == 3 || selectedItem == 4 || selectedItem == 5 || selectedItem == 6 || selectedItem == 7)
                {
                    int height = 40;
                    int offset = 0;
                    if (selectedItem == 4 || selectedItem == 5)
                    {
                        height = 128;
                        offset = 4;
                    }
                    else if (selectedItem == 6 || selectedItem == 7)
                    {
                        height = 184;
                        offset = 6;
                    }
                    // Max and Min with 0 split the glide by sign. A positive glide, from a right
                    // press, moves only the right arrow outward, and a negative glide moves only
                    // the left one.
                    spriteBatch.Draw(selectionArrow.Texture, position + new Vector2(112 + System.Math.Max(glide[selectedItem] * 4, 0), height + (selectedItem - offset) * 16), null, Color.White, 0, selectionArrow.Origin, 1, SpriteEffects.None, 1);
                    // This left arrow sits one unit further left than the row 0 arrow.
                    spriteBatch.Draw(selectionArrow.Texture, position + new Vector2(-112 + System.Math.Min(glide[selectedItem] * 4, 0) - 1, height + (selectedItem - offset) * 16), null, Color.White, 0, selectionArrow.Origin, 1, SpriteEffects.FlipHorizontally, 1);
                }
                // Builds a text bar with one "|" for each 0.1 step below the music volume, so
                // louder music gives a longer bar. Once the float counter has reached 0.9, which
                // happens only near full volume, "Max" is appended after that bar.
                string volumeBar = "";
                for (float i = 0; i < MediaPlayer.Volume; i += 0.1f)
                {
                    volumeBar += "|";
                    if (i >= 0.9f)
                    {
                        volumeBar += "Max";
                    }
                }
                spriteBatch.DrawString(Game1.SpriteFont, volumeBar, new Vector2(position.X + 4, position.Y + 128), (selectedItem == 4 ? playerColor * 0.9f : Color.White * 0.6f), 0, new Vector2(0, (int)Game1.SpriteFont.MeasureString(volumeBar).Y / 2), 1, SpriteEffects.None, 1);
                spriteBatch.DrawString(Game1.SpriteFont, menuItems[5], new Vector2(position.X, position.Y + 144), (selectedItem == 5 ? playerColor * 0.9f : Color.White * 0.6f), 0, new Vector2((int)Game1.SpriteFont.MeasureString(menuItems[5]).X, (int)Game1.SpriteFont.MeasureString(menuItems[5]).Y / 2), 1, SpriteEffects.None, 1);
                volumeBar = "";
                // Same bar for Settings.SFXVolume; music volume is read from MediaPlayer instead,
                // so each bar follows its own source.
                for (float i = 0; i < Settings.SFXVolume; i += 0.1f)
                {
                    volumeBar += "|";
                    if (i >= 0.9f)
                    {
                        volumeBar += "Max";
                    }
                }
                spriteBatch.DrawString(Game1.SpriteFont, volumeBar, new Vector2(position.X + 4, position.Y + 144), (selectedItem == 5 ? playerColor * 0.9f : Color.White * 0.6f), 0, new Vector2(0, (int)Game1.SpriteFont.MeasureString(volumeBar).Y / 2), 1, SpriteEffects.None, 1);
                // Third section header, for the Vibration and Splatter rows, drawn like the other
                // two.
                spriteBatch.DrawString(Game1.SpriteFont, "GAME SETTINGS", new Vector2(position.X, position.Y + 168), Color.White * 0.6f, 0, new Vector2((int)Game1.SpriteFont.MeasureString("GAME SETTINGS").X / 2, (int)Game1.SpriteFont.MeasureString("GAME SETTINGS").Y / 2), 1, SpriteEffects.None, 1);
                spriteBatch.Draw(smallLine.Texture, new Vector2(position.X - 50, position.Y + 168), null, Color.White * 0.6f, 0, smallLine.Origin, 1, SpriteEffects.None, 1);
                spriteBatch.Draw(smallLine.Texture, new Vector2(position.X + smallLine.Origin.X + 50, position.Y + 168), null, Color.White * 0.6f, 0, smallLine.Origin, 1, SpriteEffects.FlipHorizontally, 1);
                spriteBatch.DrawString(Game1.SpriteFont, menuItems[6], new Vector2(position.X, position.Y + 184), (selectedItem == 6 ? playerColor * 0.9f : Color.White * 0.6f), 0, new Vector2((int)Game1.SpriteFont.MeasureString(menuItems[6]).X, (int)Game1.SpriteFont.MeasureString(menuItems[6]).Y / 2), 1, SpriteEffects.None, 1);
                // Vibration and Splatter show On or Off straight from their Settings flags, so a
                // toggle appears on the next Draw.
                string vibrationText = Settings.Vibration ? "On" : "Off";
                spriteBatch.DrawString(Game1.SpriteFont, vibrationText, new Vector2(position.X + 4, position.Y + 184), (selectedItem == 6 ? playerColor * 0.9f : Color.White * 0.6f), 0, new Vector2(0, (int)Game1.SpriteFont.MeasureString(vibrationText).Y / 2), 1, SpriteEffects.None, 1);
                spriteBatch.DrawString(Game1.SpriteFont, menuItems[7], new Vector2(position.X, position.Y + 200), (selectedItem == 7 ? playerColor * 0.9f : Color.White * 0.6f), 0, new Vector2((int)Game1.SpriteFont.MeasureString(menuItems[7]).X, (int)Game1.SpriteFont.MeasureString(menuItems[7]).Y / 2), 1, SpriteEffects.None, 1);
                string splatterText = Settings.Splatter ? "On" : "Off";
                spriteBatch.DrawString(Game1.SpriteFont, splatterText, new Vector2(position.X + 4, position.Y + 200), (selectedItem == 7 ? playerColor * 0.9f : Color.White * 0.6f), 0, new Vector2(0, (int)Game1.SpriteFont.MeasureString(splatterText).Y / 2), 1, SpriteEffects.None, 1);
                spriteBatch.End();
            }
        }

        /// <summary>
        /// Handles input in a fixed order: cancel, then vertical navigation, then the action for
        /// the highlighted row, then the disconnect check.
        /// </summary>
        public void HandleInput(GameTime gameTime)
        {
            // Cancel or back plays a blip and leaves the screen, but the rest of this method still
            // runs during the same call.
            if (Game1.Input[playerIndex].ButtonStates["menu_cancel"] == Input.InputState.Pressed || Game1.BaseInput.BackButtonPressed)
            {
                SoundEffectManager.PlaySound("MenuBlip");
                screenManager.QuitCurrentScreen();
            }
            if (released)
            {
                // A positive YAxis, the menu_down button or the D-pad counts as down. All three go
                // through the released check, so each one moves at most one row until it is
                // re-armed.
                if (Game1.Input[playerIndex].YAxis > 0 || Game1.Input[playerIndex].ButtonStates["menu_down"] == Input.InputState.Pressed || Game1.BaseInput.DPadDownPressed)
                {
                    if (selectedItem < menuItems.Length - 1)
                    {
                        selectedItem++;
                        // Skips the framerate row while V-Sync is on, going from V-Sync straight
                        // to Music Volume.
                        if (selectedItem == 3 && Settings.VerticalSync)
                            selectedItem = 4;
                    }
                    else
                    {
                        // Wraps from the last row to the first selectable one: 0 in windowed mode,
                        // otherwise 1.
                        selectedItem = Settings.DisplayMode != Settings.Display.Windowed ? 1 : 0;
                    }
                    SoundEffectManager.PlaySound("Click");
                    released = false;
                }
                else
                {
                    if (Game1.Input[playerIndex].YAxis < 0 || Game1.Input[playerIndex].ButtonStates["menu_up"] == Input.InputState.Pressed || Game1.BaseInput.DPadUpPressed)
                    {
                        if (selectedItem > 0)
                        {
                            selectedItem--;
                            // Going up past a disabled framerate row lands on V-Sync instead.
                            if (selectedItem == 3 && Settings.VerticalSync)
                                selectedItem = 2;
                            // Landing on row 0 in Borderless or Fullscreen wraps straight to the
                            // last row, so moving up from Displaymode never lands on the disabled
                            // screen size row.
                            if (selectedItem == 0 && (Settings.DisplayMode == Settings.Display.Borderless || Settings.DisplayMode == Settings.Display.Fullscreen))
                                selectedItem = menuItems.Length - 1;
                        }
                        else
                        {
                            // Moving up from row 0 wraps to the last row, Splatter.
                            selectedItem = menuItems.Length - 1;
                        }
                        SoundEffectManager.PlaySound("Click");
                        released = false;
                    }
                }
            }
            else
            {
                // Re-arms navigation once the stick is centred. A button press leaves YAxis at 0,
                // so after a button move released returns on the next call.
                if (Game1.Input[playerIndex].YAxis == 0)
                {
                    released = true;
                }
            }

            // Applies left, right or select to whichever row is highlighted after navigation, so a
            // row reached in this call also reacts to a horizontal press in the same call.
            switch (selectedItem)
            {
                // Screen size
                case 0:
                    // Screen size changes only in windowed mode. Right passes true and left passes
                    // false, and glide kicks the arrow on the pressed side.
                    if (Settings.DisplayMode == Settings.Display.Windowed)
                    {
                        if (Game1.Input[playerIndex].ButtonStates["menu_right"] == Input.InputState.Pressed || Game1.BaseInput.DPadRightPressed)
                        {
                            SoundEffectManager.PlaySound("Click");
                            Game1.ChangeScreenSize(true);
                            glide[selectedItem] = 1;
                        }
                        if (Game1.Input[playerIndex].ButtonStates["menu_left"] == Input.InputState.Pressed || Game1.BaseInput.DPadLeftPressed)
                        {
                            SoundEffectManager.PlaySound("Click");
                            Game1.ChangeScreenSize(false);
                            glide[selectedItem] = -1;
                        }
                    }
                    break;
                // Display mode
                case 1:
                    // Display mode steps with left passing false and right passing true. Leaving
                    // windowed mode disables row 0 for navigation and dims it in Draw.
                    if (Game1.Input[playerIndex].ButtonStates["menu_left"] == Input.InputState.Pressed || Game1.BaseInput.DPadLeftPressed)
                    {
                        SoundEffectManager.PlaySound("Click");
                        Game1.ChangeDisplayMode(false);
                        glide[selectedItem] = -1;
                    }
                    if (Game1.Input[playerIndex].ButtonStates["menu_right"] == Input.InputState.Pressed || Game1.BaseInput.DPadRightPressed)
                    {
                        SoundEffectManager.PlaySound("Click");
                        Game1.ChangeDisplayMode(true);
                        glide[selectedItem] = 1;
                    }
                    break;
                // Vertical Sync
                case 2:
                    // Select, left and right each simply flip V-Sync; only left and right also
                    // kick an arrow. Turning V-Sync on makes navigation skip the framerate row and
                    // dims it.
                    if (Game1.Input[playerIndex].ButtonStates["menu_select"] == Input.InputState.Pressed || Game1.BaseInput.ActionButtonPressed)
                    {
                        SoundEffectManager.PlaySound("MenuBlip");
                        Game1.ToggleVsync();
                    }
                    if (Game1.Input[playerIndex].ButtonStates["menu_left"] == Input.InputState.Pressed || Game1.BaseInput.DPadLeftPressed)
                    {
                        SoundEffectManager.PlaySound("MenuBlip");
                        Game1.ToggleVsync();
                        glide[selectedItem] = -1;
                    }
                    if (Game1.Input[playerIndex].ButtonStates["menu_right"] == Input.InputState.Pressed || Game1.BaseInput.DPadRightPressed)
                    {
                        SoundEffectManager.PlaySound("MenuBlip");
                        Game1.ToggleVsync();
                        glide[selectedItem] = 1;
                    }
                    break;
                // Framerate
                case 3:
                    // Left steps back through the presets and wraps from 30 to 240, and right
                    // steps forward and wraps from 240 to 30. The chosen value goes to
                    // Game1.SetFPS, and Draw shows Settings.RefreshRate.
                    if (Game1.Input[playerIndex].ButtonStates["menu_left"] == Input.InputState.Pressed || Game1.BaseInput.DPadLeftPressed)
                    {
                        SoundEffectManager.PlaySound("Click");
                        if (fpsIndex > 0) fpsIndex -= 1;
                        else fpsIndex = preSetFPS.Length - 1;
                        glide[selectedItem] = -1;
                        Game1.SetFPS(preSetFPS[fpsIndex]);
                    }
                    if (Game1.Input[playerIndex].ButtonStates["menu_right"] == Input.InputState.Pressed || Game1.BaseInput.DPadRightPressed)
                    {
                        SoundEffectManager.PlaySound("Click");
                        if (fpsIndex < preSetFPS.Length - 1) fpsIndex += 1;
                        else fpsIndex = 0;
                        glide[selectedItem] = 1;
                        Game1.SetFPS(preSetFPS[fpsIndex]);
                    }
                    break;
                // Music Volume
                case 4:
                    // Music volume: left passes true and right passes false to ToggleMusicVolume,
                    // the opposite of the screen size and display mode calls.
                    if (Game1.Input[playerIndex].ButtonStates["menu_left"] == Input.InputState.Pressed || Game1.BaseInput.DPadLeftPressed)
                    {
                        SoundEffectManager.PlaySound("Click");
                        Game1.ToggleMusicVolume(true);
                        glide[selectedItem] = -1;
                    }
                    if (Game1.Input[playerIndex].ButtonStates["menu_right"] == Input.InputState.Pressed || Game1.BaseInput.DPadRightPressed)
                    {
                        SoundEffectManager.PlaySound("Click");
                        Game1.ToggleMusicVolume(false);
                        glide[selectedItem] = 1;
                    }
                    break;
                // SFX Volume
                case 5:
                    // Effect volume uses the same pattern, with left passing true and right
                    // passing false.
                    if (Game1.Input[playerIndex].ButtonStates["menu_left"] == Input.InputState.Pressed || Game1.BaseInput.DPadLeftPressed)
                    {
                        SoundEffectManager.PlaySound("Click");
                        Game1.ToggleSFXVolume(true);
                        glide[selectedItem] = -1;
                    }
                    if (Game1.Input[playerIndex].ButtonStates["menu_right"] == Input.InputState.Pressed || Game1.BaseInput.DPadRightPressed)
                    {
                        SoundEffectManager.PlaySound("Click");
                        Game1.ToggleSFXVolume(false);
                        glide[selectedItem] = 1;
                    }
                    break;
                // Vibration
                case 6:
                    // Vibration is flipped through Game1 by select, left or right, the same way as
                    // V-Sync.
                    if (Game1.Input[playerIndex].ButtonStates["menu_select"] == Input.InputState.Pressed || Game1.BaseInput.ActionButtonPressed)
                    {
                        SoundEffectManager.PlaySound("MenuBlip");
                        Game1.ToggleVibration();
                    }
                    if (Game1.Input[playerIndex].ButtonStates["menu_left"] == Input.InputState.Pressed || Game1.BaseInput.DPadLeftPressed)
                    {
                        SoundEffectManager.PlaySound("MenuBlip");
                        Game1.ToggleVibration();
                        glide[selectedItem] = -1;
                    }
                    if (Game1.Input[playerIndex].ButtonStates["menu_right"] == Input.InputState.Pressed || Game1.BaseInput.DPadRightPressed)
                    {
                        SoundEffectManager.PlaySound("MenuBlip");
                        Game1.ToggleVibration();
                        glide[selectedItem] = 1;
                    }
                    break;
                // Splatter
                case 7:
                    // Splatter is flipped directly on Settings with no Game1 call; select, left
                    // and right each flip it once.
                    if (Game1.Input[playerIndex].ButtonStates["menu_select"] == Input.InputState.Pressed || Game1.BaseInput.ActionButtonPressed)
                    {
                        SoundEffectManager.PlaySound("MenuBlip");
                        Settings.Splatter = !Settings.Splatter;
                    }
                    if (Game1.Input[playerIndex].ButtonStates["menu_left"] == Input.InputState.Pressed || Game1.BaseInput.DPadLeftPressed)
                    {
                        SoundEffectManager.PlaySound("MenuBlip");
                        Settings.Splatter = !Settings.Splatter;
                        glide[selectedItem] = -1;
                    }
                    if (Game1.Input[playerIndex].ButtonStates["menu_right"] == Input.InputState.Pressed || Game1.BaseInput.DPadRightPressed)
                    {
                        SoundEffectManager.PlaySound("MenuBlip");
                        Settings.Splatter = !Settings.Splatter;
                        glide[selectedItem] = 1;
                    }
                    break;
            }
            // A disconnected controller closes the menu after this call's navigation and row
            // action have been applied.
            if (Game1.Input[playerIndex].Disconnected)
            {
                screenManager.QuitCurrentScreen();
            }
        }

        /// <summary>
        /// Saves the current settings to settings.config, a relative path, when the screen is
        /// disposed; nothing else in this class writes them to disk.
        /// </summary>
        public void Dispose()
        {
            Settings.SaveConfig("settings.config");
        }
    }
}
