/*
 * Drives one player's join panel on the character menu: a flag that slides onto the screen when
 * the player presses select, holds a color picker and, unless abilities are limited, an ability
 * picker, and toggles a ready state. Update must run before Draw each frame. It copies the picker
 * color into the flag, moves the pickers to follow the sliding flag and sets which picker is
 * highlighted. Outside a Steam lobby, readying removes this flag's color from every other flag's
 * list in MenuScreen.Flags, and unreadying or leaving puts it back, so two local players cannot
 * hold one color. Inside a lobby the choice is published as lobby member data instead.
 */
namespace GalriTro
{
    using Steamworks;
    using System;
    using System.Linq;
    using GalriTro.Input;
    using GalriTro.Manager;
    using GalriTro.Tools;
    using Microsoft.Xna.Framework;
    using Microsoft.Xna.Framework.Graphics;

    internal class SelectFlag
    {
        #region Fields

        /// <summary>
        /// Tint shown on the flag. Update overwrites it from the color picker every frame, so a
        /// value set through Color lasts only until the next Update.
        /// </summary>
        private Color color;
        /// <summary>
        /// While ready, neither picker is highlighted. menu_select toggles it, and cancel or a
        /// controller disconnect clears it.
        /// </summary>
        private bool ready;
        /// <summary>
        /// When false, the flag eases off-screen and the only input handled is menu_select, which
        /// joins the player.
        /// </summary>
        private bool connected;
        /// <summary>
        /// Indexes Game1.Input. Values above 3 put the flag on the bottom row, drawn flipped and
        /// sliding up from below; 0 to 3 use the top row.
        /// </summary>
        private int playerIndex;
        private Vector2 position;
        private ColorSelect colorSelect;
        private readonly AbilitySelect abilitySelect;
        /// <summary>
        /// Ability sent to the lobby on ready: the picked index, or a random 1 to 14 when index 0,
        /// the random option, was picked. Only the lobby path sets it.
        /// </summary>
        public int realAbility = 0;
        /// <summary>
        /// Highlighted picker: 0 is the ability picker and 1 is the color picker. With only two
        /// rows, up and down both just swap between them.
        /// </summary>
        public int selected = 0;
        /// <summary>
        /// Description per ability index, read in Draw as info[Ability], so its 15 entries must
        /// line up with the picker's indices, with index 0 as the random option. Cooldowns print
        /// with one decimal, so 10.001f shows as 10.0.
        /// </summary>
        private readonly string[] info = new string[]
        {
            "Random ability",
            "Reflect bullets in front of you for 2.5 seconds\n\nCooldown: " + string.Format("{0:0.0}", 12.5f) + "sec",
            "Convert your bullet into a freezing projectile causing hit entity to be immobilized for 1 second\n\nCooldown: " + string.Format("{0:0.0}", 8.5f) + "sec",
            "Use your bullet to jump a second time in the air and shoot beneath you\n\nCooldown: None",
            "Shoot your bullet through a wall\n\nCooldown: " + string.Format("{0:0.0}", 9f) + "sec",
            "Stickybomb that kills if the target is killed but only pushes after 1.5 seconds\n\nCooldown: " + string.Format("{0:0.0}", 7f) + "sec",
            "Teleport 5 tiles forward in the direction you're going. Works through walls\n\nCooldown: " + string.Format("{0:0.0}", 10f) + "sec",
            "Your bullet will bounce one extra time on any surface\n\nCooldown: " + string.Format("{0:0.0}", 8f) + "sec",
            "Drag the nearest ammo to your player, no one can take that ammo whilst it's being dragged\n\nCooldown: " + string.Format("{0:0.0}", 10.001f) + "sec",
            "You become invulnerable for 1 second\n\nCooldown: " + string.Format("{0:0.0}", 11f) + "sec",
            "Control your bullets direction with the movement controls by pressing the ability button and pressing a direction\n\nCooldown: " + string.Format("{0:0.0}", 9.001f) + "sec",
            "Dash forward and stop all bullets you collide with\n\nCooldown: " + string.Format("{0:0.0}", 11.001f) + "sec",
            "Do a dive and kill anyone who gets in your way, steal their bullet if they have one\n\nCooldown: " + string.Format("{0:0.0}", 10.5f) + "sec",
            "Shoot portals where only bullets can go through\n\nCooldown: None",
            "Piercing laser, shoots a straight line of laser after charging or being charged for too long\n\nCooldown: " + string.Format("{0:0.0}", 10.501f) + "sec"
        };
        /// <summary>
        /// Edge gate for vertical navigation. A move is taken only while this is true, and it stays
        /// false until YAxis is back at exactly 0, so holding the stick moves one step.
        /// </summary>
        private bool released = false;
        /// <summary>
        /// Position at which this flag's color was removed from the other flags' lists on ready,
        /// used to reinsert it there on unready or leave. -1 skips the reinsert.
        /// </summary>
        public int lastColorIndex = 0;
        /// <summary>
        /// Animated height of the ability description panel, eased between 0 and 128. Draw also
        /// divides it by 128 to get the panel's opacity and box scale.
        /// </summary>
        private float infoHeight;

        #endregion

        #region Constructors

        /// <summary>
        /// Starts the flag hidden. Top-row flags sit at y -164; bottom-row flags sit 16 above the
        /// bottom edge, in 160-pixel steps from an offset that centers the standard-size layout, so
        /// player 5 sits at that offset plus 160. In a Steam lobby the single flag is centered
        /// horizontally and hidden above.
        /// </summary>
        public SelectFlag(int playerIndex)
        {
            this.playerIndex = playerIndex;
            released = false;

            if (playerIndex > 3)
                position = new Vector2((Game1.ScreenSize.X - Game1.StandardScreenSize.X) / 2 + (playerIndex - 4) * 160, Game1.ScreenSize.Y - 16);
            else
                position = new Vector2((Game1.ScreenSize.X - Game1.StandardScreenSize.X) / 2 + playerIndex * 160, -164);

            if (SteamLobby.InLobby)
                position = new Vector2(Game1.ScreenSize.X / 2 - SpriteManager.GetSprite("Flag").Width / 2, -164);

            // These picker positions are only a starting point, because Update sets their Y again
            // every frame from the flag's position.
            colorSelect = new ColorSelect(playerIndex, new Vector2(position.X + 80, position.Y + 170), playerIndex)
            {
                Selected = true
            };

            abilitySelect = new AbilitySelect(playerIndex, new Vector2(position.X + 80, position.Y + 140));

            // With limited abilities the ability picker is never updated or drawn, so the color
            // row is preselected and navigation is skipped.
            if (GameSettings.LimitedAbilities)
                selected = 1;
        }

        #endregion

        #region Properties

        public Color Color
        {
            get { return color; }
            set { color = value; }
        }

        public bool Ready
        {
            get { return ready; }
            set { ready = value; }
        }

        public int PlayerIndex
        {
            get { return playerIndex; }
            set { playerIndex = value; }
        }

        public bool Connected
        {
            get { return connected; }
            set { connected = value; }
        }

        /// <summary>
        /// Used as the index into info in Draw, so it must stay within 0 to 14 while the
        /// description panel is shown.
        /// </summary>
        public int Ability
        {
            get
            {
                if (abilitySelect != null)
                    return abilitySelect.Index;
                return -1;
            }
        }

        internal ColorSelect ColorSelect
        {
            get { return colorSelect; }
            set { colorSelect = value; }
        }

        #endregion

        #region Methods

        /// <summary>
        /// Runs the pickers, lays them out against the flag's current Y and chooses the highlighted
        /// one. It then handles navigation, cancel, disconnect and select, and finally eases the
        /// flag toward its shown or hidden position.
        /// </summary>
        public void Update()
        {
            colorSelect.Update();

            if (!GameSettings.LimitedAbilities)
                abilitySelect.Update();

            // Read after colorSelect.Update, so the ready handling below uses this frame's pick.
            color = colorSelect.Color;

            // Bottom-row flags are flipped, so the pickers stack in reverse: color at 170 and
            // ability at 40 below the flag's Y, against 10 and 140 for top-row flags.
            if (playerIndex > 3)
            {
                colorSelect.Y = (int)position.Y + 170;
                if (!GameSettings.LimitedAbilities)
                    abilitySelect.Y = (int)position.Y + 40;
            }
            else
            {
                colorSelect.Y = (int)position.Y + 10;
                if (!GameSettings.LimitedAbilities)
                    abilitySelect.Y = (int)position.Y + 140;
            }

            // Neither picker is highlighted while the player is ready or not joined; otherwise
            // selected decides which one is.
            if (ready || !connected)
            {
                colorSelect.Selected = false;
                if (!GameSettings.LimitedAbilities)
                    abilitySelect.Selected = false;
            }
            else
            {
                switch (selected)
                {
                    case 0:
                        colorSelect.Selected = false;
                        if (!GameSettings.LimitedAbilities)
                            abilitySelect.Selected = true;
                        break;
                    case 1:
                        colorSelect.Selected = true;
                        if (!GameSettings.LimitedAbilities)
                            abilitySelect.Selected = false;
                        break;
                }
            }

            if (!GameSettings.LimitedAbilities)
            {
                // After a move the gate reopens only on an exactly neutral stick. A button press
                // leaves YAxis at 0, so the gate re-arms on the next frame.
                if (released)
                {
                    if (Game1.Input[playerIndex].YAxis < 0 || Game1.Input[playerIndex].ButtonStates["menu_up"] == InputState.Pressed)
                    {
                        if (selected > 0)
                            selected--;
                        else
                            selected = 1;

                        SoundEffectManager.PlaySound("Click");
                        released = false;
                    }
                    if (Game1.Input[playerIndex].YAxis > 0 || Game1.Input[playerIndex].ButtonStates["menu_down"] == InputState.Pressed)
                    {
                        if (selected < 1)
                            selected++;
                        else
                            selected = 0;

                        SoundEffectManager.PlaySound("Click");
                        released = false;
                    }
                }
                else if (Game1.Input[playerIndex].YAxis == 0)
                    released = true;
            }

            if (connected)
            {
                // Cancel first backs out of ready. Only a cancel while not ready leaves the slot
                // and starts the flag sliding away.
                if (Game1.Input[playerIndex].ButtonStates["menu_cancel"] == InputState.Pressed)
                {
                    if (ready)
                    {
                        ready = false;

                        if (!SteamLobby.InLobby)
                        {
                            foreach (SelectFlag flag in MenuScreen.Flags)
                            {
                                if (flag != this)
                                {
                                    if (lastColorIndex != -1)
                                    {
                                        // Puts the color back into each other flag's list at the
                                        // remembered position, clamped to Count - 1. Flags whose
                                        // Index is at or after that spot are moved right, matching
                                        // the shift of the list.
                                        flag.colorSelect.Colors.Insert(Math.Min(lastColorIndex, flag.colorSelect.Colors.Count - 1), color);

                                        if (flag.colorSelect.Index >= lastColorIndex)
                                            flag.colorSelect.MoveRight();
                                    }
                                }
                            }
                        }
                        else
                        {
                            // In a lobby, the color and ability are cleared to -1 and ready false
                            // is published to the other members.
                            SteamMatchmaking.SetLobbyMemberData(SteamLobby.ID, "colorIndex", "-1");
                            SteamMatchmaking.SetLobbyMemberData(SteamLobby.ID, "abilityIndex", "-1");
                            SteamMatchmaking.SetLobbyMemberData(SteamLobby.ID, "ready", ready.ToString());
                        }
                    }
                    else
                        connected = false;
                }

                if (Game1.Input[playerIndex].Disconnected)
                {
                    // wasReady is kept because only a ready flag had removed its color from the
                    // others, so an unready flag has nothing to return.
                    bool wasReady = ready;
                    ready = false;
                    connected = false;

                    if (!SteamLobby.InLobby)
                    {
                        foreach (SelectFlag flag in MenuScreen.Flags)
                        {
                            if (flag != this)
                            {
                                if (wasReady && lastColorIndex != -1)
                                {
                                    flag.colorSelect.Colors.Insert(Math.Min(lastColorIndex, flag.colorSelect.Colors.Count - 1), color);

                                    if (flag.colorSelect.Index >= lastColorIndex)
                                        flag.colorSelect.MoveRight();
                                }
                            }
                        }
                    }
                    else
                    {
                        SteamMatchmaking.SetLobbyMemberData(SteamLobby.ID, "colorIndex", "-1");
                        SteamMatchmaking.SetLobbyMemberData(SteamLobby.ID, "abilityIndex", "-1");
                        SteamMatchmaking.SetLobbyMemberData(SteamLobby.ID, "ready", ready.ToString());
                    }
                }

                if (Game1.Input[playerIndex].ButtonStates["menu_select"] == InputState.Pressed)
                {
                    // Select toggles ready. The ready branch claims the color and the other branch
                    // releases it.
                    ready = !ready;

                    // If ready then vibrate controller, remove that color from all flags
                    if (ready)
                    {
                        // Shake
                        Game1.ShakeViewport(100, 10f);
                        Game1.Input[playerIndex].VibrateController(100, 1f);
                        Game1.Input[playerIndex].SetColor(color);

                        SoundEffectManager.PlaySound("Ready");

                        if (!SteamLobby.InLobby)
                        {
                            foreach (SelectFlag flag in MenuScreen.Flags)
                            {
                                if (flag != this)
                                {
                                    // Each other flag drops this color, and lastColorIndex keeps
                                    // the position from the last flag that held it. For example,
                                    // with the color at 2 and another flag's cursor at 3, that
                                    // cursor is moved left, matching the list shift.
                                    int index = flag.colorSelect.Colors.IndexOf(color);
                                    if (index != -1)
                                    {
                                        flag.colorSelect.Colors.RemoveAt(index);

                                        if (flag.colorSelect.Index >= index)
                                            flag.colorSelect.MoveLeft();

                                        lastColorIndex = index;
                                    }
                                }
                            }
                        }
                        else
                        {
                            // A picked index of 0 means random, so a concrete ability is drawn
                            // before publishing. Next's upper bound of 15 is exclusive, giving 1
                            // to 14.
                            byte abilityIndex = (byte)abilitySelect.Index;
                            if (abilityIndex == 0)
                                abilityIndex = (byte)new Random(DateTime.Now.Ticks.GetHashCode()).Next(1, 15);
                            realAbility = abilityIndex;

                            // Publishes the color's position in OriginalColors rather than the
                            // picker's current index.
                            SteamMatchmaking.SetLobbyMemberData(SteamLobby.ID, "colorIndex", ColorSelect.OriginalColors.IndexOf(color).ToString());
                            SteamMatchmaking.SetLobbyMemberData(SteamLobby.ID, "abilityIndex", abilityIndex.ToString());
                            SteamMatchmaking.SetLobbyMemberData(SteamLobby.ID, "ready", ready.ToString());
                        }
                    }
                    // If not ready then add that selected color back to other flag lists if they are not included
                    else
                    {
                        // Undoes the SetColor applied to the controller on ready.
                        Game1.Input[playerIndex].ResetColor();

                        if (!SteamLobby.InLobby)
                        {
                            foreach (SelectFlag flag in MenuScreen.Flags)
                            {
                                if (flag != this)
                                {
                                    if (lastColorIndex != -1)
                                    {
                                        // This insert is clamped to Count, so a remembered
                                        // position past the end appends the color.
                                        flag.colorSelect.Colors.Insert(Math.Min(lastColorIndex, flag.colorSelect.Colors.Count), color);

                                        if (flag.colorSelect.Index >= lastColorIndex)
                                            flag.colorSelect.MoveRight();
                                    }
                                }
                            }
                        }
                        else
                        {
                            SteamMatchmaking.SetLobbyMemberData(SteamLobby.ID, "colorIndex", "-1");
                            SteamMatchmaking.SetLobbyMemberData(SteamLobby.ID, "abilityIndex", "-1");
                            SteamMatchmaking.SetLobbyMemberData(SteamLobby.ID, "ready", ready.ToString());
                        }
                    }
                }

                // Eases the joined flag toward its shown Y by 10% of the remaining distance per
                // Delta unit: 0 for the top row, 180 above the bottom edge for the bottom row.
                // From -164 with Delta 1 it moves to -147.6, then -132.84.
                if (playerIndex > 3)
                    position.Y += (float)((Game1.ScreenSize.Y - 180 - position.Y) * 0.1f * Game1.Delta);
                else
                    position.Y += (float)((0 - position.Y) * 0.1f * Game1.Delta);
            }
            else
            {
                // A flag that is not joined eases back to its hidden Y (-164, or 16 above the
                // bottom edge), and a select press joins the player.
                if (playerIndex > 3)
                    position.Y += (float)((Game1.ScreenSize.Y - 16 - position.Y) * 0.1f * Game1.Delta);
                else
                    position.Y += (float)((-164 - position.Y) * 0.1f * Game1.Delta);

                if (Game1.Input[playerIndex].ButtonStates["menu_select"] == InputState.Pressed)
                {
                    SoundEffectManager.PlaySound("PressPlay");
                    connected = true;
                }
            }
        }

        /// <summary>
        /// Draws the pickers, the animated ability description panel, the flag with its ornament,
        /// and a ready overlay. Bottom-row flags are flipped vertically and their panel opens
        /// downward instead of upward.
        /// </summary>
        public void Draw(SpriteBatch spriteBatch)
        {
            colorSelect.Draw(spriteBatch);

            if (!GameSettings.LimitedAbilities)
            {
                abilitySelect.Draw(spriteBatch);

                // While the ability picker is highlighted, infoHeight grows toward 128; otherwise
                // it decays toward 0. With Delta 1 from 0, it reaches 12.8 and then 24.32.
                if (abilitySelect.Selected)
                    infoHeight += (float)((128 - infoHeight) * 0.1f * Game1.Delta);
                else
                    infoHeight -= (float)(infoHeight * 0.1f * Game1.Delta);

                // Below 1 the panel is treated as closed and skipped.
                if (infoHeight > 1)
                {
                    // The measured text height, scaled by infoHeight / 128, sizes the box. The
                    // text itself is only faded, not scaled.
                    string text = Scripts.ParseString(info[Ability], 120);

                    if (playerIndex > 3)
                    {
                        Texture2D pixel = SpriteManager.GetSprite("Pixel").Texture;

                        // Bottom row: the box opens downward from 58 below the flag's Y. A white
                        // line sits at the top and a second follows the scaled text height, over a
                        // flag-colored fill at depth 0.95 behind lines and text at 0.99.
                        spriteBatch.Draw(pixel, new Vector2((int)position.X, (int)position.Y) + new Vector2(16, 58), null, Color.White * (infoHeight / 128f), 0, Vector2.Zero, new Vector2(128, 1), SpriteEffects.None, 0.99f);
                        spriteBatch.Draw(pixel, new Vector2((int)position.X, (int)position.Y) + new Vector2(16, 62 + Game1.SpriteFont.MeasureString(text).Y * (infoHeight / 128f)), null, Color.White * (infoHeight / 128f), 0, Vector2.Zero, new Vector2(128, 1), SpriteEffects.None, 0.99f);
                        spriteBatch.Draw(pixel, new Vector2((int)position.X, (int)position.Y) + new Vector2(16, 58), null, color * (infoHeight / 128f), 0, Vector2.Zero, new Vector2(128, ((int)Game1.SpriteFont.MeasureString(text).Y + 4) * (infoHeight / 128f) + 1), SpriteEffects.None, 0.95f);

                        spriteBatch.DrawString(Game1.SpriteFont, text, new Vector2((int)position.X, (int)position.Y) + new Vector2(24, 61), Color.White * (infoHeight / 128f), 0, Vector2.Zero, 1, SpriteEffects.None, 0.99f);

                        // Arrows
                        Sprite arrow = SpriteManager.GetSprite("ColorArrow");
                        spriteBatch.Draw(arrow.Texture, new Vector2((int)position.X, (int)position.Y) + new Vector2(80, 57), null, Color.White * (infoHeight / 128f), MathHelper.ToRadians(270), arrow.Origin, 1, SpriteEffects.None, 0.99f);
                    }
                    else
                    {
                        Texture2D pixel = SpriteManager.GetSprite("Pixel").Texture;

                        // Top row mirrors this upward: the fixed edge is at 120, and the moving
                        // line and the fill start above it by the scaled text height.
                        spriteBatch.Draw(pixel, new Vector2((int)position.X, (int)position.Y) + new Vector2(16, 120), null, Color.White * (infoHeight / 128f), 0, Vector2.Zero, new Vector2(128, 1), SpriteEffects.None, 0.99f);
                        spriteBatch.Draw(pixel, new Vector2((int)position.X, (int)position.Y) + new Vector2(16, 117 - Game1.SpriteFont.MeasureString(text).Y * (infoHeight / 128f)), null, Color.White * (infoHeight / 128f), 0, Vector2.Zero, new Vector2(128, 1), SpriteEffects.None, 0.99f);
                        spriteBatch.Draw(pixel, new Vector2((int)position.X, (int)position.Y) + new Vector2(16, 120 - ((int)Game1.SpriteFont.MeasureString(text).Y + 3) * (infoHeight / 128f)), null, color * (infoHeight / 128f), 0, Vector2.Zero, new Vector2(128, ((int)Game1.SpriteFont.MeasureString(text).Y + 4) * (infoHeight / 128f)), SpriteEffects.None, 0.95f);

                        spriteBatch.DrawString(Game1.SpriteFont, text, new Vector2((int)position.X, (int)position.Y) + new Vector2(24, 119 - (int)Game1.SpriteFont.MeasureString(text).Y), Color.White * (infoHeight / 128f), 0, Vector2.Zero, 1, SpriteEffects.None, 0.99f);

                        // Arrows
                        Sprite arrow = SpriteManager.GetSprite("ColorArrow");
                        // The arrow points the opposite way from the bottom row's (90 versus 270
                        // degrees) and sits just past the panel's fixed edge.
                        spriteBatch.Draw(arrow.Texture, new Vector2((int)position.X, (int)position.Y) + new Vector2(80, 123), null, Color.White * (infoHeight / 128f), MathHelper.ToRadians(90), arrow.Origin, 1, SpriteEffects.None, 0.99f);
                    }
                }
            }

            // The flag is drawn at 70% of its color at depth 0.9 with a white ornament at 0.91.
            // These depths, up to 0.99 for panel text, set the stacking when the batch sorts by
            // depth.
            if (playerIndex > 3)
            {
                // Draw the flag itself
                spriteBatch.Draw(SpriteManager.GetSprite("Flag").Texture, new Vector2(position.X, position.Y), null, color * 0.7f, 0, Vector2.Zero, 1, SpriteEffects.FlipVertically, 0.9f);
                // Ornaments
                spriteBatch.Draw(SpriteManager.GetSprite("FlagOrnament").Texture, new Vector2(position.X, position.Y), null, Color.White, 0, Vector2.Zero, 1, SpriteEffects.FlipVertically, 0.91f);
            }
            else
            {
                // Draw the flag itself
                spriteBatch.Draw(SpriteManager.GetSprite("Flag").Texture, new Vector2(position.X, position.Y), null, color * 0.7f, 0, Vector2.Zero, 1, SpriteEffects.None, 0.9f);
                // Ornaments
                spriteBatch.Draw(SpriteManager.GetSprite("FlagOrnament").Texture, new Vector2(position.X, position.Y), null, Color.White, 0, Vector2.Zero, 1, SpriteEffects.None, 0.91f);
            }

            // Ready flags get the ready badge at 0.96 and a 20% black dimming of the flag at 0.95,
            // both flipped for the bottom row.
            if (connected && ready)
            {
                spriteBatch.Draw(SpriteManager.GetSprite("FlagReady").Texture, new Vector2((int)position.X, (int)position.Y), null, Color.White, 0, Vector2.Zero, 1, playerIndex > 3 ? SpriteEffects.FlipVertically : SpriteEffects.None, 0.96f);
                spriteBatch.Draw(SpriteManager.GetSprite("Flag").Texture, new Vector2(position.X, position.Y), null, Color.Black * 0.2f, 0, Vector2.Zero, 1, playerIndex > 3 ? SpriteEffects.FlipVertically : SpriteEffects.None, 0.95f);
            }
        }

        #endregion
    }
}
