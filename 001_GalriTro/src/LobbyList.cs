/*
 * Browses Steam lobbies. Initialize asks Steam matchmaking for a worldwide lobby list, and the
 * result arrives later in OnLobbyResult, which rebuilds lobbyList and keeps the highlighted lobby
 * selected if it is still present. Update animates a loading message while there is nothing to
 * list and drives the background particles. Draw renders a header row and then one row per lobby,
 * built from that lobby's data keys. HandleInput moves the selection, refreshes the list, joins
 * the highlighted lobby or returns to the main menu. The callback, the input handling and the
 * drawing all share lobbyList and yPos, so yPos has to stay within the array bounds.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Steamworks;
using GalriTro.Manager;
using GalriTro.Tools;

namespace GalriTro
{
    class LobbyList : IGameScreen, IDisposable
    {
        /// <summary>
        /// Used to switch screens when the player backs out or joins a lobby.
        /// </summary>
        private readonly IGameScreenManager screenManager;
        /// <summary>
        /// Keeps the Steam callback registration that routes LobbyMatchList_t results to
        /// OnLobbyResult; it is released in Dispose.
        /// </summary>
        protected Callback<LobbyMatchList_t> lobbyListResult;
        /// <summary>
        /// A null value means a request is pending, and an empty array means Steam found no
        /// lobbies; Draw shows different text for each case.
        /// </summary>
        public CSteamID[] lobbyList;
        /// <summary>
        /// Index of the highlighted row; OnLobbyResult clamps it to 0..Length-1, and HandleInput
        /// wraps it around the ends.
        /// </summary>
        private int yPos;
        /// <summary>
        /// Holds one flag per entry of Game1.Input; after a move, a player can move again only once
        /// their stick's YAxis returns to 0, so a held stick moves the selection only once.
        /// </summary>
        private bool[] released;
        /// <summary>
        /// Milliseconds accumulated toward the next step of the loading dots.
        /// </summary>
        private float dotTimer;
        /// <summary>
        /// Cycles between 15 and 18 characters as dots are added and removed.
        /// </summary>
        private string loadingString;

        #region Properties

        /// <summary>
        /// Whether or not the game screen is paused.
        /// Used for freezing or hiding the screen.
        /// </summary>
        public bool IsPaused { get; private set; }

        #endregion

        #region Constructors and Initialization

        /// <summary>
        /// Creates a new instance of the LobbyList class.
        /// </summary>
        /// <param name="screenManager"></param>
        public LobbyList(IGameScreenManager screenManager)
        {
            this.screenManager = screenManager;

            lobbyList = null;
            // Registers OnLobbyResult as the handler and keeps the registration in a field so that
            // Dispose can release it.
            lobbyListResult = Callback<LobbyMatchList_t>.Create(OnLobbyResult);
            // Sized to match Game1.Input so that HandleInput can use the same index for both
            // arrays.
            released = new bool[Game1.Input.Length];
            loadingString = "Loading lobbies";
        }

        /// <summary>
        /// Initializes the required components for the game screen.
        /// </summary>
        /// <param name="contentManager"></param>
        public void Initialize(ContentManager contentManager)
        {
            // The distance filter is added before the request so that it applies to this search.
            SteamMatchmaking.AddRequestLobbyListDistanceFilter(ELobbyDistanceFilter.k_ELobbyDistanceFilterWorldwide);
            // The answer comes back asynchronously through OnLobbyResult, and until then lobbyList
            // stays null and the loading text is shown.
            SteamMatchmaking.RequestLobbyList();
        }

        /// <summary>
        /// Lobby result callback method.
        /// </summary>
        /// <param name="pCallback"></param>
        private void OnLobbyResult(LobbyMatchList_t pCallback)
        {
            // An ID of 0 stands for "nothing highlighted" and is tested for below.
            CSteamID currentlyHighlighted = new CSteamID(0);
            // Remembers which lobby was highlighted before the array is replaced, so the same
            // lobby can be found again in the new results.
            if (lobbyList != null && lobbyList.Length > 0)
                currentlyHighlighted = lobbyList[yPos];

            // The match count is unsigned in the callback struct, so it is cast to int to size the
            // array.
            lobbyList = new CSteamID[(int)pCallback.m_nLobbiesMatching];
            for (int i = 0; i < pCallback.m_nLobbiesMatching; i++)
            {
                // Fills each slot by index from the result set that was just delivered.
                lobbyList[i] = SteamMatchmaking.GetLobbyByIndex(i);
            }

            if (currentlyHighlighted.m_SteamID != 0)
            {
                // Follows the same lobby to its new position; for example, a lobby highlighted at
                // index 2 that now comes first sets yPos to 0.
                int index = Array.IndexOf(lobbyList, currentlyHighlighted);
                if (index != -1)
                    yPos = index;
                else if (yPos > lobbyList.Length - 1)
                    yPos = lobbyList.Length - 1;
            }

            // Final clamp for every path; for example, yPos 4 with three new lobbies becomes 2,
            // and an empty list gives -1, which the next check raises to 0.
            if (yPos > lobbyList.Length - 1)
                yPos = lobbyList.Length - 1;
            if (yPos < 0)
                yPos = 0;
        }

        #endregion

        #region Update and Draw

        /// <summary>
        /// Pauses the game screen.
        /// </summary>
        public void Pause()
        {
            IsPaused = true;
        }

        /// <summary>
        /// Resumes the game screen.
        /// </summary>
        public void Resume()
        {
            IsPaused = false;
        }

        /// <summary>
        /// Updates the game screen.
        /// </summary>
        /// <param name="gameTime">Time passed since last call to Update.</param>
        public void Update(GameTime gameTime)
        {
            // The dots animate only while there is no row to draw.
            if (lobbyList == null || lobbyList.Length == 0)
            {
                dotTimer += (float)gameTime.ElapsedGameTime.TotalMilliseconds;

                // Every 500 ms the text gains a dot, going from 15 to 18 characters and then back
                // to 15. Subtracting 500 instead of resetting to 0 keeps the leftover time, so for
                // example 516 ms leaves 16 ms toward the next step.
                if (dotTimer > 500)
                {
                    if (loadingString.Length == 15)
                        loadingString = "Loading lobbies.";
                    else if (loadingString.Length == 16)
                        loadingString = "Loading lobbies..";
                    else if (loadingString.Length == 17)
                        loadingString = "Loading lobbies...";
                    else if (loadingString.Length == 18)
                        loadingString = "Loading lobbies";
                    dotTimer -= 500;
                }
            }

            // Emits ambient particles every frame whatever the state of the list, using a colour
            // whose red and green are a quarter of the main colour's; for example, R 200 becomes
            // 50.
            ParticleSystem.Emitter(new Rectangle(0, 0, Game1.ScreenSize.X, Game1.ScreenSize.Y), new Color((byte)(Game1.MainColor.R * 0.25f), (byte)(Game1.MainColor.G * 0.25f), Game1.MainColor.B), Game1.MainColor, 0.05f, 2500, 0f, 5, 360, 0.05f, 0.25f, 1f, 2500, 1f,  0, 0.05f, "Particle", Particle.ParticleEffect.FadeInOut, ParticleSystem.Positioning.Random, false, 1f);
            ParticleSystem.Update(gameTime);
        }

        /// <summary>
        /// Draws the object.
        /// </summary>
        /// <param name="spriteBatch">SpriteBatch reference.</param>
        public void Draw(SpriteBatch spriteBatch)
        {
            // The first batch is unscaled and draws only the menu glow at the top-left corner.
            spriteBatch.Begin(SpriteSortMode.FrontToBack, null, null, null, null, null);
            Sprite overlay = SpriteManager.GetSprite("MenuGlow");
            spriteBatch.Draw(overlay.Texture, Vector2.Zero, null, Color.White, 0f, Vector2.Zero, 1f, SpriteEffects.None, 0.9f);
            spriteBatch.End();

            // The second batch is scaled by Settings.Scale with point sampling, so the layout
            // values below are in unscaled screen units.
            spriteBatch.Begin(SpriteSortMode.FrontToBack, null, SamplerState.PointClamp, null, null, null, Matrix.CreateScale(Settings.Scale, Settings.Scale, 1f));
            ParticleSystem.Draw(spriteBatch, false);

            Sprite refreshIndicator = SpriteManager.GetSprite("MenuButton");
            Vector2 refreshIndicatorPosition = new Vector2(Game1.ScreenSize.X - 16, Game1.ScreenSize.Y - 16);
            // Uses frame 1 of the MenuButton sheet for keyboard play; with a connected controller
            // it switches to the Controls sheet frame for "menu_random", the same action that
            // triggers a refresh in HandleInput.
            int buttonIndex = 1;
            if (Game1.Input[0].Connected)
            {
                refreshIndicator = SpriteManager.GetSprite("Controls");
                buttonIndex = Game1.Input[0].GetButtonIndex("menu_random");
            }
            // The origin is the sprite's bottom-right corner, so the icon ends 16 units in from
            // the bottom-right of the screen.
            spriteBatch.Draw(refreshIndicator.Texture, refreshIndicatorPosition, new Rectangle(buttonIndex * refreshIndicator.Width, 0, refreshIndicator.Width, refreshIndicator.Height), Color.White * 0.5f, 0f, new Vector2(refreshIndicator.Width, refreshIndicator.Height), 1f, SpriteEffects.None, 1f);
            // The label is right-aligned and vertically centred on the icon, 3 units to the left
            // of it.
            spriteBatch.DrawString(Game1.SpriteFont, "Refresh", refreshIndicatorPosition - new Vector2(refreshIndicator.Width + 3, refreshIndicator.Height / 2), Color.White * 0.5f, 0f, new Vector2(Game1.SpriteFont.MeasureString("Refresh").X, Game1.SpriteFont.MeasureString("Refresh").Y / 2), 1f, SpriteEffects.None, 1f);

            Sprite lobbyInfo = SpriteManager.GetSprite("LobbyInfo");
            Sprite lobbyBox = SpriteManager.GetSprite("LobbyBox");
            Sprite icons = SpriteManager.GetSprite("LobbyIcons");

            // The header column offsets line up with the icon and text offsets used for each row
            // below.
            spriteBatch.Draw(lobbyInfo.Texture, new Vector2(Game1.ScreenSize.X / 2, 46), null, Color.White, 0f, lobbyInfo.Origin, 1f, SpriteEffects.None, 1f);
            spriteBatch.DrawString(Game1.SpriteFont, "NAME", new Vector2(Game1.ScreenSize.X / 2 - lobbyInfo.Origin.X + 3, 47), Color.White, 0f, Vector2.Zero, 1f, SpriteEffects.None, 1f);
            spriteBatch.DrawString(Game1.SpriteFont, "MODE", new Vector2(Game1.ScreenSize.X / 2 - 35 - 27, 47), Color.White, 0f, Vector2.Zero, 1f, SpriteEffects.None, 1f);
            spriteBatch.DrawString(Game1.SpriteFont, "SETTINGS", new Vector2(Game1.ScreenSize.X / 2 + 96 - 27, 47), Color.White, 0f, Vector2.Zero, 1f, SpriteEffects.None, 1f);
            spriteBatch.DrawString(Game1.SpriteFont, "#", new Vector2(Game1.ScreenSize.X / 2 + (lobbyInfo.Origin.X - 26), 47), Color.White, 0f, Vector2.Zero, 1f, SpriteEffects.None, 1f);

            // Row i sits at i * (lobbyBox.Height + 1) below the first row, leaving a 1-unit gap;
            // for example, with a box 10 high, row 2 starts 22 units down.
            if (lobbyList != null && lobbyList.Length > 0)
            {
                for (int i = 0; i < lobbyList.Length; i++)
                {
                    // Lobby data is requested again every frame for every lobby, and reads made
                    // before it arrives can be empty, which is why the parsing below falls back to
                    // defaults.
                    SteamMatchmaking.RequestLobbyData(lobbyList[i]);
                    int memberLimit = SteamMatchmaking.GetLobbyMemberLimit(lobbyList[i]);
                    int memberCount = SteamMatchmaking.GetNumLobbyMembers(lobbyList[i]);
                    string hostname = SteamMatchmaking.GetLobbyData(lobbyList[i], "name");
                    bool worked;
                    Mode gameMode;
                    // A missing or unknown mode name leaves worked false; numeric text also
                    // parses, but a value not matched by the switch still leaves mode empty.
                    worked = Enum.TryParse(SteamMatchmaking.GetLobbyData(lobbyList[i], "Gamemode"), out gameMode);
                    int rounds = CheckInt(SteamMatchmaking.GetLobbyData(lobbyList[i], "Rounds"));
                    bool canSteal = CheckBool(SteamMatchmaking.GetLobbyData(lobbyList[i], "CanSteal"));
                    bool oneBullet = CheckBool(SteamMatchmaking.GetLobbyData(lobbyList[i], "OneBullet"));
                    bool randomSpawn = CheckBool(SteamMatchmaking.GetLobbyData(lobbyList[i], "RandomSpawn"));
                    bool limitedBullets = CheckBool(SteamMatchmaking.GetLobbyData(lobbyList[i], "LimitedBullets"));
                    bool limitedAbilities = CheckBool(SteamMatchmaking.GetLobbyData(lobbyList[i], "LimitedAbilities"));

                    // An empty mode marks the mode as unknown and later decides how the mode icon
                    // and rounds are drawn.
                    string mode = string.Empty;

                    if (worked)
                    {
                        switch (gameMode)
                        {
                            case Mode.LastManStanding: mode = "LAST MAN STANDING"; break;
                            case Mode.Deathmatch: mode = "DEATHMATCH"; break;
                            case Mode.NoChill: mode = "NO CHILL"; break;
                        }
                    }

                    // Each setting icon is drawn at 0.6 alpha when the setting is off and at full
                    // alpha when it is on. This icon uses frame 0 of the LobbyIcons strip; random
                    // spawn and steal use frames 1 and 2.
                    float alpha = 0.6f;

                    if (oneBullet)
                        alpha = 1f;
                    spriteBatch.Draw(icons.Texture, new Vector2(Game1.ScreenSize.X / 2 + 97 - 27, 53 + lobbyInfo.Height + (i * (lobbyBox.Height + 1))), new Rectangle(0, 0, icons.Width, icons.Height), Color.White * alpha, 0f, Vector2.Zero, 1f, SpriteEffects.None, 1f);

                    alpha = 0.6f;
                    if (randomSpawn)
                        alpha = 1f;
                    spriteBatch.Draw(icons.Texture, new Vector2(Game1.ScreenSize.X / 2 + 120 - 27, 53 + lobbyInfo.Height + (i * (lobbyBox.Height + 1))), new Rectangle(icons.Width, 0, icons.Width, icons.Height), Color.White * alpha, 0f, Vector2.Zero, 1f, SpriteEffects.None, 1f);

                    alpha = 0.6f;
                    if (canSteal)
                        alpha = 1f;
                    spriteBatch.Draw(icons.Texture, new Vector2(Game1.ScreenSize.X / 2 + 143 - 27, 53 + lobbyInfo.Height + (i * (lobbyBox.Height + 1))), new Rectangle(icons.Width * 2, 0, icons.Width, icons.Height), Color.White * alpha, 0f, Vector2.Zero, 1f, SpriteEffects.None, 1f);

                    alpha = 0.6f;

                    // The mode icon frame is 3 plus the enum value; for example, an enum value of
                    // 1 selects frame 4. When the mode is unknown, frame 3 is drawn dimmed and no
                    // round count is shown.
                    int index = 3;
                    if (mode != string.Empty)
                    {
                        alpha = 1f;
                        index += (int)gameMode;

                        // The round count is right-aligned to end at the mode icon's x position.
                        spriteBatch.DrawString(Game1.SpriteFont, rounds.ToString(), new Vector2(Game1.ScreenSize.X / 2 + 177 - 27, 52 + lobbyInfo.Height + (i * (lobbyBox.Height + 1))), Color.White * alpha, 0f, new Vector2(Game1.SpriteFont.MeasureString(rounds.ToString()).X, 0f), 1f, SpriteEffects.None, 1f);
                    }
                    spriteBatch.Draw(icons.Texture, new Vector2(Game1.ScreenSize.X / 2 + 177 - 27, 53 + lobbyInfo.Height + (i * (lobbyBox.Height + 1))), new Rectangle(icons.Width * index, 0, icons.Width, icons.Height), Color.White * alpha, 0f, Vector2.Zero, 1f, SpriteEffects.None, 1f);

                    alpha = 0.6f;
                    if (limitedBullets)
                        alpha = 1f;
                    // Limited bullets and limited abilities use frames 6 and 7 of the strip.
                    spriteBatch.Draw(icons.Texture, new Vector2(Game1.ScreenSize.X / 2 + 189 - 27, 53 + lobbyInfo.Height + (i * (lobbyBox.Height + 1))), new Rectangle(icons.Width * 6, 0, icons.Width, icons.Height), Color.White * alpha, 0f, Vector2.Zero, 1f, SpriteEffects.None, 1f);

                    alpha = 0.6f;
                    if (limitedAbilities)
                        alpha = 1f;
                    spriteBatch.Draw(icons.Texture, new Vector2(Game1.ScreenSize.X / 2 + 220 - 27, 53 + lobbyInfo.Height + (i * (lobbyBox.Height + 1))), new Rectangle(icons.Width * 7, 0, icons.Width, icons.Height), Color.White * alpha, 0f, Vector2.Zero, 1f, SpriteEffects.None, 1f);

                    // Row backgrounds are faint; the selected row gets a tint instead of white.
                    alpha = 0.33f;

                    Color color = Color.White;
                    if (yPos == i)
                        color = new Color(234, 61, 93);

                    // Depth 0.9 is below the text's 1.0, so with FrontToBack sorting the box is
                    // drawn first and the text on top of it.
                    spriteBatch.Draw(lobbyBox.Texture, new Vector2(Game1.ScreenSize.X / 2, 50 + lobbyInfo.Height + (i * (lobbyBox.Height + 1))), null, color * alpha, 0f, lobbyBox.Origin, 1f, SpriteEffects.None, 0.9f);
                    spriteBatch.DrawString(Game1.SpriteFont, hostname, new Vector2(Game1.ScreenSize.X / 2 - lobbyBox.Origin.X + 4, 52 + lobbyInfo.Height + (i * (lobbyBox.Height + 1))), Color.White, 0f, Vector2.Zero, 1f, SpriteEffects.None, 1f);
                    spriteBatch.DrawString(Game1.SpriteFont, mode, new Vector2(Game1.ScreenSize.X / 2 - 35 - 27, 52 + lobbyInfo.Height + (i * (lobbyBox.Height + 1))), Color.White, 0f, Vector2.Zero, 1f, SpriteEffects.None, 1f);
                    // The player count is right-aligned 3 units inside the box's right edge.
                    spriteBatch.DrawString(Game1.SpriteFont, memberCount + "/" + memberLimit, new Vector2(Game1.ScreenSize.X / 2 + lobbyBox.Origin.X - 3, 52 + lobbyInfo.Height + (i * (lobbyBox.Height + 1))), Color.White, 0f, new Vector2(Game1.SpriteFont.MeasureString(memberCount + "/" + memberLimit).X, 0f), 1f, SpriteEffects.None, 1f);
                }
            }
            else if (lobbyList == null)
            {
                // Shown while a request is pending, which includes just after a refresh.
                spriteBatch.DrawString(Game1.SpriteFont, loadingString, new Vector2(Game1.ScreenSize.X / 2, 51 + lobbyInfo.Height), Color.White * 0.5f, 0f, new Vector2(Game1.SpriteFont.MeasureString(loadingString).X / 2, 0f), 1f, SpriteEffects.None, 1f);
            }
            else if (lobbyList.Length == 0)
            {
                // Shown when a request has finished but matched no lobbies.
                spriteBatch.DrawString(Game1.SpriteFont, "Found no lobbies", new Vector2(Game1.ScreenSize.X / 2, 51 + lobbyInfo.Height), Color.White * 0.5f, 0f, new Vector2(Game1.SpriteFont.MeasureString("Found no lobbies").X / 2, 0f), 1f, SpriteEffects.None, 1f);
            }
            spriteBatch.End();
        }

        /// <summary>
        /// Checks if the integer returned from gamemode data is not null or empty.
        /// </summary>
        /// <param name="integer">Return data from a lobby.</param>
        /// <returns>The parsed data. -1 if the data is null, empty or not a valid integer.</returns>
        private int CheckInt(string integer)
        {
            // Returns the parsed value, or -1 when the text is missing or not an integer; for
            // example, "12" gives 12, while "" and "abc" give -1.
            int value;
            if (!string.IsNullOrEmpty(integer) && int.TryParse(integer, out value))
                return value;
            else
                return -1;
        }
        /// <summary>
        /// Checks if the boolean returned from gamemode data is not null or empty.
        /// </summary>
        /// <param name="boolean">Return data from a lobby.</param>
        /// <returns>The parsed data. False if the data is null, empty or not a valid boolean.</returns>
        private bool CheckBool(string boolean)
        {
            // bool.TryParse accepts "true" or "false" in any letter case, so text such as "1" or
            // an empty value yields false.
            bool value;
            if (!string.IsNullOrEmpty(boolean) && bool.TryParse(boolean, out value))
                return value;
            else
                return false;
        }

        #endregion

        #region Interface Method Implementation

        /// <summary>
        /// Handles player input.
        /// </summary>
        public void HandleInput(GameTime gameTime)
        {
            // Every input slot is checked each frame; slot 0 also responds to BaseInput and the
            // keyboard R key.
            for (int i = 0; i < Game1.Input.Length; i++)
            {
                // Back
                if (Game1.Input[i].ButtonStates["menu_cancel"] == Input.InputState.Pressed || (Game1.BaseInput.BackButtonPressed && i == 0))
                {
                    // Goes back to the main menu, with its alpha set to 1 from the start.
                    MainMenuScreen mainMenuScreen = new MainMenuScreen(screenManager, false) { alpha = 1f };
                    screenManager.ChangeScreen(mainMenuScreen);
                }
                // Continue
                if (Game1.Input[i].ButtonStates["menu_select"] == Input.InputState.Pressed || (Game1.BaseInput.ActionButtonPressed && i == 0))
                {
                    // Joining is allowed only when rows exist, and the clamping in OnLobbyResult
                    // keeps yPos a valid index.
                    if (lobbyList != null && lobbyList.Length > 0)
                    {
                        // Steam completes the join asynchronously, while the screen switches to
                        // OnlineLobby at once.
                        SteamMatchmaking.JoinLobby(lobbyList[yPos]);
                        screenManager.ChangeScreen(new OnlineLobby(screenManager, false));
                    }
                }

                // Random
                if ((Keyboard.GetState().IsKeyDown(Keys.R) && i == 0) || Game1.Input[i].ButtonStates["menu_random"] == Input.InputState.Pressed)
                {
                    // Setting the list to null brings back the loading text and turns off joining
                    // and navigation until OnLobbyResult fills the list again.
                    lobbyList = null;
                    SteamMatchmaking.RequestLobbyList();
                }

                // Up/Down
                if (released[i] && lobbyList != null && lobbyList.Length > 0)
                {
                    // Moving down past the last row wraps to the first; after a move, this slot is
                    // locked until its stick is centred again.
                    if ((Game1.Input[i].ButtonStates["menu_down"] == Input.InputState.Pressed) || Game1.Input[i].YAxis > 0f || (Game1.BaseInput.DPadDownPressed && i == 0))
                    {
                        if (yPos < lobbyList.Length - 1)
                            yPos++;
                        else
                            yPos = 0;

                        SoundEffectManager.PlaySound("Click");
                        released[i] = false;
                    }
                    else if ((Game1.Input[i].ButtonStates["menu_up"] == Input.InputState.Pressed) || Game1.Input[i].YAxis < 0f || (Game1.BaseInput.DPadUpPressed && i == 0))
                    {
                        // Moving up past the first row wraps to the last.
                        if (yPos > 0)
                            yPos--;
                        else
                            yPos = lobbyList.Length - 1;

                        SoundEffectManager.PlaySound("Click");
                        released[i] = false;
                    }
                }
                else if (Game1.Input[i].YAxis == 0f)
                {
                    // Unlocks movement for this slot once its stick is centred, which is also when
                    // no move happened this frame or there are no rows.
                    released[i] = true;
                }
            }
        }

        #endregion

        #region Dispose

        public void Dispose()
        {
            // Releases the callback so that OnLobbyResult is no longer called after this screen is
            // gone.
            lobbyListResult.Dispose();
        }

        #endregion
    }
}
