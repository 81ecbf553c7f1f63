/*
 * Runs the pre-match player-select screen, either locally with eight selection flags or inside a
 * Steam lobby with one local flag plus a list of remote lobby members. In a lobby, the leader
 * publishes map name, texture and workshop ID as lobby data in Initialize. Other members read them
 * in DownloadMap, which runs again whenever the lobby-data callback registered in the constructor
 * fires. Remote members' colors, ready state and ability are mirrored into LobbyMember objects,
 * and their picked colors are withheld from the local flag's color choices. HandleInput fades a
 * black overlay in while everyone is ready, then switches to GameScreen, in a lobby only once
 * every member reports the same map hash.
 */
using System;

using System.Collections.Generic;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

using GalriTro.Tools;
using GalriTro.Input;
using GalriTro.Manager;
using GalriTro.Time;
using static GalriTro.Tools.Particle;

using Steamworks;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace GalriTro
{
    class MenuScreen : IGameScreen
    {
        private readonly IGameScreenManager screenManager;

        /// <summary>
        /// Static, so each constructor call replaces the list for every instance. In a lobby it
        /// holds only index 0, which all lobby code treats as the local player.
        /// </summary>
        internal static List<SelectFlag> Flags { get; set; }
        public bool IsPaused { get; private set; }

        /// <summary>
        /// Created only in a lobby and left null otherwise, so every use of it sits behind a
        /// SteamLobby.InLobby check. It holds remote members only; the local user is always skipped
        /// when filling it.
        /// </summary>
        public List<LobbyMember> members;
        /// <summary>
        /// Avatar and border slots, indexed by a member's position in members, so the first remote
        /// member is drawn at the first slot. Slots are offset from half the screen width, e.g. the
        /// first row sits at x ± 136, y 112.
        /// </summary>
        private readonly List<Vector2> memberPositions = new List<Vector2>
        {
            new Vector2(Game1.ScreenSize.X / 2 - 136, 112),
            new Vector2(Game1.ScreenSize.X / 2 + 136, 112),
            new Vector2(Game1.ScreenSize.X / 2 - 136, 224),
            new Vector2(Game1.ScreenSize.X / 2 + 136, 224),
            new Vector2(Game1.ScreenSize.X / 2 - 136 - 112, 112),
            new Vector2(Game1.ScreenSize.X / 2 + 136 + 112, 112),
            new Vector2(Game1.ScreenSize.X / 2, 292)
        };
        /// <summary>
        /// Opacity of the black overlay drawn last in Draw. HandleInput raises it while all players
        /// are ready and zeroes it otherwise; reaching 1 is what starts the match.
        /// </summary>
        private float transition;

        string mapName;
        string textureName;
        /// <summary>
        /// SHA-256 hex of the map text, set only on the leader in Initialize; CheckConnection
        /// prefers it over hashing mapData.
        /// </summary>
        string uniqueID;

        /// <summary>
        /// Workshop item last applied to the map in HandleInput, compared against workshopID so the
        /// item's textures and tiles are loaded once rather than every frame.
        /// </summary>
        WorkshopItem currentItem;

        /// <summary>
        /// An empty mapData means the level is read by name from the Levels folder. In a lobby the
        /// constructor also registers Steam callbacks, which Dispose releases.
        /// </summary>
        public MenuScreen(IGameScreenManager screenManager, string mapName, string textureName, string mapData = "")
        {
            this.screenManager = screenManager;

            this.textureName = textureName;
            this.mapName = mapName;
            this.mapData = mapData;

            if (SteamLobby.InLobby == false)
            {
                // HandleInput reads Flags[i] for every index of Game1.Input, so this list needs an
                // entry for each local input.
                Flags = new List<SelectFlag>
                {
                    new SelectFlag(0),
                    new SelectFlag(1),
                    new SelectFlag(2),
                    new SelectFlag(3),
                    new SelectFlag(4),
                    new SelectFlag(5),
                    new SelectFlag(6),
                    new SelectFlag(7)
                };
            }
            else
            {
                Flags = new List<SelectFlag>()
                {
                    new SelectFlag(0)
                };

                members = new List<LobbyMember>();

                // The callback objects are kept in fields so they stay registered until Dispose.
                lobbyUpdate = Callback<LobbyDataUpdate_t>.Create(OnLobbyDataChanged);
                lobbyChatUpdate = Callback<LobbyChatUpdate_t>.Create(OnLobbyChatUpdate);
            }
        }

        /// <summary>
        /// Does nothing on the leader. A member adopts the lobby's mapName only when it differs, is
        /// non-empty and exists as a file under Levels beside the executable; otherwise mapName,
        /// mapData and texture stay as they were.
        /// </summary>
        private void DownloadMap()
        {
            if (SteamLobby.IsLeader == false)
            {
                string nextLevel = SteamMatchmaking.GetLobbyData(SteamLobby.ID, "mapName");
                if (mapName != nextLevel && string.IsNullOrEmpty(nextLevel) == false)
                {
                    if (File.Exists(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, $"Levels{Path.DirectorySeparatorChar}", nextLevel)))
                    {
                        mapName = nextLevel;
                        this.mapData = File.ReadAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, $"Levels{Path.DirectorySeparatorChar}", nextLevel));

                        textureName = SteamMatchmaking.GetLobbyData(SteamLobby.ID, "texture");
                        // The texture name alone decides the snow and lava map modes: "Tundra"
                        // sets Snow, "Molten" sets Lava, any other name clears both.
                        Map.Snow = textureName == "Tundra";
                        Map.Lava = textureName == "Molten";
                    }
                }

                ulong nextWorkshop;
                // A missing or non-numeric workshopID leaves the current one untouched. A new ID
                // starts a high-priority Steam download and is stored at once, so the same item is
                // not requested again.
                if (ulong.TryParse(SteamMatchmaking.GetLobbyData(SteamLobby.ID, "workshopID"), out nextWorkshop))
                {
                    if (workshopID != nextWorkshop)
                    {
                        SteamUGC.DownloadItem(new PublishedFileId_t(nextWorkshop), true);
                        workshopID = nextWorkshop;
                    }
                }
            }
        }

        /// <summary>
        /// Hashes the UTF-8 bytes with SHA-256 and writes each byte as two lowercase hex digits,
        /// giving a 64-character string; a byte 0x0A becomes "0a". Members compare these strings as
        /// "mapID" to confirm identical map text. mapData must not be null.
        /// </summary>
        private string CreateUniqueMark(string mapData)
        {
            using (SHA256 sha256Hash = SHA256.Create())
            {
                byte[] bytes = sha256Hash.ComputeHash(Encoding.UTF8.GetBytes(mapData));
                StringBuilder builder = new StringBuilder();
                for (int i = 0; i < bytes.Length; i++)
                {
                    builder.Append(bytes[i].ToString("x2"));
                }
                return builder.ToString();
            }
        }

        /// <summary>
        /// Must run after the constructor, because it fills members and Flags[0]. The leader
        /// publishes settings and map keys. A member loads the settings and syncs the map. Both
        /// then build members from everyone already in the lobby.
        /// </summary>
        public void Initialize(ContentManager contentManager)
        {
            if (SteamLobby.InLobby == true)
            {
                if (SteamLobby.IsLeader == true)
                {
                    SteamLobby.SetGameSettings();

                    // Members read "playerSelect" with CheckBool; when it is false they are sent
                    // back to OnlineLobby.
                    SteamMatchmaking.SetLobbyData(SteamLobby.ID, "playerSelect", true.ToString());
                    SteamMatchmaking.SetLobbyData(SteamLobby.ID, "mapName", mapName);
                    SteamMatchmaking.SetLobbyData(SteamLobby.ID, "texture", textureName);
                    SteamMatchmaking.SetLobbyData(SteamLobby.ID, "workshopID", workshopID.ToString());

                    // With no mapData the hash comes from the level file named mapName, so leader
                    // and members hash the same text only if their files match.
                    if (string.IsNullOrEmpty(mapData))
                        uniqueID = CreateUniqueMark(File.ReadAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, $"Levels{Path.DirectorySeparatorChar}", mapName)));
                    else
                        uniqueID = CreateUniqueMark(mapData);
                }
                else
                {
                    SteamLobby.LoadGameSettings();
                    this.DownloadMap();
                }

                for (var i = 0; i < SteamMatchmaking.GetNumLobbyMembers(SteamLobby.ID); i++)
                {
                    CSteamID member = SteamMatchmaking.GetLobbyMemberByIndex(SteamLobby.ID, i);
                    if (member == SteamUser.GetSteamID())
                        continue;

                    int colorIndex = CheckString(SteamMatchmaking.GetLobbyMemberData(SteamLobby.ID, member, "colorIndex"));
                    int abilityIndex = CheckString(SteamMatchmaking.GetLobbyMemberData(SteamLobby.ID, member, "abilityIndex"));
                    bool ready = CheckBool(SteamMatchmaking.GetLobbyMemberData(SteamLobby.ID, member, "ready"));

                    Color color = Color.White;
                    // -1 means the member has not picked a color. A picked color is removed from
                    // the local choices and recorded in RemovedColors, so it can be given back
                    // when the member leaves or clears it.
                    if (colorIndex != -1)
                    {
                        Color picked = Flags[0].ColorSelect.OriginalColors[colorIndex];
                        Flags[0].ColorSelect.Colors.Remove(picked);
                        Flags[0].ColorSelect.RemovedColors.Add(picked);
                        Flags[0].ColorSelect.UpdateColor();
                        color = picked;
                    }

                    members.Add(new LobbyMember(member, ready, color, abilityIndex));
                }
            }
        }

        /// <summary>
        /// Returns -1 for null or empty input as the "not set" marker; otherwise int.Parse, which
        /// throws on non-numeric text.
        /// </summary>
        int CheckString(string cString)
        {
            int r = -1;
            if (string.IsNullOrEmpty(cString) == false)
                return int.Parse(cString);

            return r;
        }

        /// <summary>
        /// Null or empty counts as false. bool.Parse ignores case, so the leader's "True" is read
        /// correctly.
        /// </summary>
        bool CheckBool(string cString)
        {
            if (string.IsNullOrEmpty(cString) == false)
                return bool.Parse(cString);

            return false;
        }

        /// <summary>
        /// Ignores changes to the local user. An entry adds a member who is not ready, white and
        /// without an ability. Any other state change removes the member and returns their color.
        /// </summary>
        private void OnLobbyChatUpdate(LobbyChatUpdate_t pCallback)
        {
            if (pCallback.m_ulSteamIDUserChanged != SteamUser.GetSteamID().m_SteamID)
            {
                if (pCallback.m_rgfChatMemberStateChange == (uint)EChatMemberStateChange.k_EChatMemberStateChangeEntered)
                    members.Add(new LobbyMember(new CSteamID(pCallback.m_ulSteamIDUserChanged), false, Color.White, -1));
                else
                {
                    LobbyMember member = members.Find(item => item.id.m_SteamID == pCallback.m_ulSteamIDUserChanged);
                    members.Remove(member);

                    Flags[0].ColorSelect.RemovedColors.Remove(member.color);
                    // The pool is rebuilt from OriginalColors minus RemovedColors rather than
                    // re-inserting one color, so the order of choices always matches the original
                    // list.
                    Flags[0].ColorSelect.Colors = new List<Color>(Flags[0].ColorSelect.OriginalColors);
                    foreach (Color remove in Flags[0].ColorSelect.RemovedColors)
                    {
                        Flags[0].ColorSelect.Colors.Remove(remove);
                    }
                    Flags[0].ColorSelect.UpdateColor();
                }
            }
        }

        public void OnLobbyDataChanged(LobbyDataUpdate_t pCallback)
        {
            if (pCallback.m_bSuccess == 1)
            {
                // An update whose member ID equals the lobby ID is a change to lobby-wide data;
                // any other ID is a member's own data.
                if (pCallback.m_ulSteamIDMember == SteamLobby.ID.m_SteamID)
                {
                    if (SteamLobby.IsLeader == false)
                    {
                        SteamLobby.LoadGameSettings();

                        // Reapplied on every lobby-data update, so while limited abilities are on
                        // the local flag's selected value keeps returning to 1.
                        if (GameSettings.LimitedAbilities)
                            Flags[0].selected = 1;

                        // A missing "playerSelect" key also reads as false and sends the member
                        // back.
                        if (!CheckBool(SteamMatchmaking.GetLobbyData(SteamLobby.ID, "playerSelect")))
                            screenManager.ChangeScreen(new OnlineLobby(screenManager, false));

                        DownloadMap();
                    }
                }
                else if (pCallback.m_ulSteamIDMember != SteamUser.GetSteamID().m_SteamID)
                {
                    var member = members.Find(item => item.id.m_SteamID == pCallback.m_ulSteamIDMember);

                    int colorIndex = CheckString(SteamMatchmaking.GetLobbyMemberData(new CSteamID(pCallback.m_ulSteamIDLobby), new CSteamID(pCallback.m_ulSteamIDMember), "colorIndex"));
                    if (colorIndex != -1)
                    {
                        Color picked = Flags[0].ColorSelect.OriginalColors[colorIndex];
                        // Skipped when the color is unchanged, so updates that only touch ready or
                        // ability do not remove the same color twice.
                        if (picked != member.color)
                        {
                            Flags[0].ColorSelect.Colors.Remove(picked);
                            Flags[0].ColorSelect.RemovedColors.Add(picked);
                            // Re-finds the local flag's current color in the shrunk list. Example:
                            // choices [A,B,C] with the local flag on C (index 2); a member picks
                            // A, leaving [B,C], and the index becomes 1.
                            Flags[0].ColorSelect.Index = Flags[0].ColorSelect.Colors.IndexOf(Flags[0].ColorSelect.Color);
                            Flags[0].ColorSelect.UpdateColor();
                            member.color = picked;
                        }
                    }
                    else if (colorIndex == -1)
                    {
                        // The member cleared their choice, so their color returns to the pool,
                        // rebuilt in original order.
                        Flags[0].ColorSelect.RemovedColors.Remove(member.color);
                        member.color = Color.White;

                        Flags[0].ColorSelect.Colors = new List<Color>(Flags[0].ColorSelect.OriginalColors);
                        foreach (Color remove in Flags[0].ColorSelect.RemovedColors)
                        {
                            Flags[0].ColorSelect.Colors.Remove(remove);
                        }
                        Flags[0].ColorSelect.UpdateColor();
                    }

                    member.ready = CheckBool(SteamMatchmaking.GetLobbyMemberData(new CSteamID(pCallback.m_ulSteamIDLobby), new CSteamID(pCallback.m_ulSteamIDMember), "ready"));
                    member.abilityIndex = CheckString(SteamMatchmaking.GetLobbyMemberData(new CSteamID(pCallback.m_ulSteamIDLobby), new CSteamID(pCallback.m_ulSteamIDMember), "abilityIndex"));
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
        /// In a lobby, every flag's PlayerIndex follows whichever input pressed any button this
        /// frame, with the highest index winning, so any local controller can drive the single
        /// lobby flag.
        /// </summary>
        public void Update(GameTime gameTime)
        {
            TimeManager.UpdateTimers(gameTime);
            EntityManager.Update(gameTime);

            foreach (SelectFlag flag in Flags)
            {
                if (SteamLobby.InLobby == true)
                {
                    for (int i = 0; i < Game1.Input.Length; i++)
                    {
                        foreach (KeyValuePair<string, InputState> button in Game1.Input[i].ButtonStates)
                        {
                            if (button.Value == InputState.Pressed)
                                flag.PlayerIndex = i;
                        }
                    }
                }

                flag.Update();
            }

            // The start tint is MainColor with red and green quartered. For example, MainColor
            // (200,100,50) gives (50,25,50).
            ParticleSystem.Emitter(new Rectangle(0, 0, Game1.ScreenSize.X, Game1.ScreenSize.Y),
                new Microsoft.Xna.Framework.Color((byte)(Game1.MainColor.R * 0.25), (byte)(Game1.MainColor.G * 0.25), Game1.MainColor.B), Game1.MainColor,
            0.05f, 2500, 0.0f, 5, 360, 0.05f, 0.25f, 1f, 2500, 1f, 0, 0.05f, "Particle", ParticleEffect.FadeInOut, ParticleSystem.Positioning.Random, false, 1f);

            ParticleSystem.Update(gameTime);
        }

        /// <summary>
        /// Publishes the local map hash as member data "mapID", writing only when it changed so an
        /// unchanged value causes no lobby updates. Returns true only when every other member's
        /// "mapID" matches; a member who has not published yet blocks the start.
        /// </summary>
        private bool CheckConnection()
        {
            var mark = CreateUniqueMark(mapData);
            if(string.IsNullOrEmpty(uniqueID) == false)
                mark = uniqueID;

            if (SteamMatchmaking.GetLobbyMemberData(SteamLobby.ID, SteamUser.GetSteamID(), "mapID") != mark)
                SteamMatchmaking.SetLobbyMemberData(SteamLobby.ID, "mapID", mark);

            for (var i = 0; i < SteamMatchmaking.GetNumLobbyMembers(SteamLobby.ID); i++)
            {
                CSteamID member = SteamMatchmaking.GetLobbyMemberByIndex(SteamLobby.ID, i);
                if (member == SteamUser.GetSteamID())
                    continue;

                string id = SteamMatchmaking.GetLobbyMemberData(SteamLobby.ID, member, "mapID");
                if (id != mark)
                    return false;
            }

            return true;
        }

        // Data used for the level share
        private string mapData;
        /// <summary>
        /// 0 means no workshop level; HandleInput loads a workshop item only for a non-zero ID.
        /// </summary>
        public ulong workshopID;

        /// <summary>
        /// Draws in passes: unscaled glow; a scaled, camera-offset pass with entities, flags,
        /// member borders, small avatars and particles; at scale above 2 an unscaled pass with
        /// large avatars; and finally the full-screen fade overlay.
        /// </summary>
        public void Draw(SpriteBatch spriteBatch)
        {
            spriteBatch.Begin(SpriteSortMode.FrontToBack, null, null, null, null, null, null);

            Sprite glow = SpriteManager.GetSprite("MenuGlow");
            spriteBatch.Draw(glow.Texture, Vector2.Zero, null, Color.White, 0.0f, Vector2.Zero, 1.0f, SpriteEffects.None, 0.9f);

            spriteBatch.End();

            spriteBatch.Begin(SpriteSortMode.FrontToBack, BlendState.AlphaBlend, SamplerState.PointClamp, null, null, null, 
                Matrix.CreateScale(Settings.Scale, Settings.Scale, 1) * Matrix.CreateTranslation(Game1.CameraOffset.X, Game1.CameraOffset.Y, 0));

            EntityManager.Draw(spriteBatch);

            foreach (SelectFlag flag in Flags)
            {
                flag.Draw(spriteBatch);
            }

            if (SteamLobby.InLobby == true)
            {
                Sprite border = SpriteManager.GetSprite("LobbyBorder");
                int i = 0;
                foreach (LobbyMember member in members)
                {
                    // Small avatars are drawn only at scale 2 or less, inside the scaled pass; the
                    // origin (32,32) centres a 64-pixel medium avatar on its slot.
                    Texture2D avatar = Settings.Scale <= 2 ? GetImageAsTexture2D(SteamFriends.GetMediumFriendAvatar(member.id)) : null;
                    if (avatar != null)
                    {
                        spriteBatch.Draw
                        (
                            avatar,
                            memberPositions[i],
                            null,
                            Color.White,
                            0,
                            new Vector2(32, 32),
                            1,
                            SpriteEffects.None,
                            1
                        );
                    }

                    // Picks the border frame: 0 not ready, 1 ready, plus 2 for the lobby owner. A
                    // ready owner uses frame 3, with its source x at three border widths. The
                    // border is tinted with the member's color.
                    int index = 0;
                    if(member.ready == true)
                        index = 1;
                    if(member.id == SteamMatchmaking.GetLobbyOwner(SteamLobby.ID))
                        index += 2;

                    spriteBatch.Draw(border.Texture, memberPositions[i], new Rectangle(border.Width * index, 0, border.Width, border.Height), 
                        member.color, 0.0f, border.Origin, 1.0f, SpriteEffects.None, 0.9f);
                    i++;
                }
            }

            ParticleSystem.Draw(spriteBatch, false);

            spriteBatch.End();

            if (Settings.Scale > 2 && SteamLobby.InLobby)
            {
                spriteBatch.Begin(SpriteSortMode.Immediate, null, SamplerState.PointClamp, null, null, null, null);
                
                for(int i = 0; i < members.Count; i++)
                {
                    CSteamID member = members[i].id;
                    // Entries with a zero ID or the local user's ID are skipped.
                    if (member.m_SteamID != 0 && member != SteamUser.GetSteamID())
                    {
                        var avatar = GetImageAsTexture2D(SteamFriends.GetLargeFriendAvatar(member));
                        if(avatar != null)
                            spriteBatch.Draw(avatar, memberPositions[i] * Settings.Scale, null, Color.White, 0, new Vector2(avatar.Width / 2, avatar.Height / 2),
                                1 + (Settings.Scale - 3f) / 3, SpriteEffects.None, 1);
                    }
                }

                spriteBatch.End();
            }

            spriteBatch.Begin(SpriteSortMode.Immediate, BlendState.AlphaBlend, SamplerState.PointClamp, null, null, null, Matrix.CreateScale(Settings.Scale, Settings.Scale, 1) * Matrix.CreateTranslation(Game1.CameraOffset.X, Game1.CameraOffset.Y, 0));

            // The one-pixel texture is stretched across the screen, with transition as its alpha.
            spriteBatch.Draw(SpriteManager.GetSprite("Pixel").Texture, Vector2.Zero, null, Color.Black * transition, 0f, Vector2.Zero,
                new Vector2(Game1.ScreenSize.X, Game1.ScreenSize.Y), SpriteEffects.None, 1f);
            spriteBatch.End();
        }

        /// <summary>
        /// Avatar textures keyed by Steam image handle; Dispose frees them all.
        /// </summary>
        private readonly Dictionary<int, Texture2D> avatars = new Dictionary<int, Texture2D>();

        /// <summary>
        /// Returns a cached texture when present. Otherwise it copies Steam's RGBA pixels, four
        /// bytes per pixel (a 64×64 avatar is 16384 bytes), into a new texture and caches it. On
        /// any failure it returns null and caches nothing, so the next frame tries again.
        /// </summary>
        public Texture2D GetImageAsTexture2D(int iImage)
        {
            if (avatars.TryGetValue(iImage, out Texture2D texture))
                return texture;

            bool isValid = SteamUtils.GetImageSize(iImage, out var width, out var height);

            if (isValid)
            {
                var image = new byte[width * height * 4];

                isValid = SteamUtils.GetImageRGBA(iImage, image, (int)(width * height * 4));

                if (isValid)
                {
                    texture = new Texture2D(Game1.Graphics.GraphicsDevice, (int)width, (int)height, false, SurfaceFormat.Color);
                    texture.SetData(image);
                    avatars[iImage] = texture;
                }
            }

            return texture;
        }

        public void HandleInput(GameTime gameTime)
        {
            // Locally, every connected flag must be ready. With none connected allReady stays
            // true, but the player-count check below stops the fade. In a lobby, the local flag
            // and every remote member must be ready.
            var allReady = true;
            if (SteamLobby.InLobby == false)
            {
                int connected = 0;
                foreach (SelectFlag flag in Flags)
                {
                    if (flag.Connected == true)
                    {
                        connected++;
                        if (flag.Ready == false)
                            allReady = false;
                    }
                }
            }
            else
            {
                if (Flags[0].Ready == true)
                {
                    foreach (LobbyMember member in members)
                    {
                        if (member.ready == false)
                            allReady = false;
                    }
                }
                else
                    allReady = false;
            }

            for (int i = 0; i < Game1.Input.Length; i++)
            {
                if (SteamLobby.InLobby == false)
                {
                    // Locally, cancel on an input whose flag is not connected returns to
                    // LevelSelect; the back button only counts for input 0.
                    if ((Game1.Input[i].ButtonStates["menu_cancel"] == InputState.Pressed || (Game1.BaseInput.BackButtonPressed && i == 0)) && Flags[i].Connected == false)
                        screenManager.ChangeScreen(new LevelSelect(screenManager) { prevMap = mapName });
                }
                else
                {
                    if (SteamLobby.IsLeader == false)
                    {
                        // A member who cancels while not connected leaves the lobby for the main
                        // menu. The leader returns to LevelSelect instead, while not ready, and
                        // keeps the lobby.
                        if ((Game1.Input[i].ButtonStates["menu_cancel"] == InputState.Pressed || Game1.BaseInput.BackButtonPressed) && Flags[0].Connected == false)
                        {
                            screenManager.ChangeScreen(new MainMenuScreen(screenManager, false));
                            SteamLobby.Leave();
                        }
                    }
                    else
                    {
                        if ((Game1.Input[i].ButtonStates["menu_cancel"] == InputState.Pressed || Game1.BaseInput.BackButtonPressed) && Flags[0].Ready == false)
                            screenManager.ChangeScreen(new LevelSelect(screenManager) { prevMap = mapName });
                    }
                }
            }

            if (allReady == true)
            {
                int playerCount = 0;

                Color[] colors = new Color[Flags.Count];
                int[] playerIndexList = new int[Flags.Count];
                int[] abilityIndexList = new int[Flags.Count];

                if (SteamLobby.InLobby == false)
                {
                    // Connected flags are packed to the front. Example: flags 1 and 4 connected
                    // give entries 0 and 1 and playerCount 2.
                    for (int i = 0; i < Flags.Count; i++)
                    {
                        if (Flags[i].Connected == true)
                        {
                            colors[playerCount] = Flags[i].Color;
                            playerIndexList[playerCount] = Flags[i].PlayerIndex;

                            if (Flags[i].Ability != -1)
                                abilityIndexList[playerCount] = Flags[i].Ability;
                            else
                                abilityIndexList[playerCount] = -1;

                            playerCount++;
                        }
                    }
                }
                else if (members.Count > 0)
                {
                    playerCount = SteamMatchmaking.GetNumLobbyMembers(SteamLobby.ID);
                    colors = new Color[playerCount];
                    abilityIndexList = new int[playerCount];

                    colors[0] = Flags[0].Color;
                    abilityIndexList[0] = Flags[0].realAbility;

                    for (int i = 1; i < playerCount; i++)
                    {
                        colors[i] = members[i - 1].color;
                        abilityIndexList[i] = members[i - 1].abilityIndex;
                    }
                }

                if (transition >= 1)
                {
                    if (SteamLobby.InLobby == true)
                    {
                        // The workshop item is applied once, after the fade completes, only for a
                        // non-zero workshopID and when no map text is loaded yet, replacing the
                        // map name, texture, modes, custom sprites and tile data.
                        if (currentItem == null || (currentItem != null && currentItem.publishID != workshopID))
                        {
                            var item = Workshop.itemContent.Find(entry => entry.publishID == workshopID);
                            if (workshopID != 0 && SteamLobby.InLobby == true && string.IsNullOrEmpty(mapData) && currentItem != item)
                            {
                                mapData = item.levelData;
                                mapName = item.name;
                                textureName = item.texture;

                                Map.Lava = item.lava;
                                Map.Snow = item.snow;

                                SpriteManager.SetTexture("Custom", item.tiles);
                                SpriteManager.SetTexture("CustomExtra", item.extraTiles);
                                SpriteManager.SetTexture("CustomBG", item.background);

                                Map.LoadTileData(item.tileData, item.smashTextures);
                                currentItem = item;
                            }
                        }
                    }

                    // A local match starts at once. A lobby match waits, re-checking each call,
                    // until all map hashes match.
                    if (SteamLobby.InLobby == false || CheckConnection() == true)
                    {
                        if (SteamLobby.InLobby == true)
                        {
                            // Fills indices in reverse, then puts the local flag's input in slot
                            // 0. Example: playerCount 3 gives [2,1,0], then [local,1,0].
                            playerIndexList = new int[playerCount];
                            for (int i = 0; i < playerCount; i++)
                            {
                                playerIndexList[i] = playerCount - 1 - i;
                            }
                            playerIndexList[0] = Flags[0].PlayerIndex;
                        }

                        screenManager.ChangeScreen(new GameScreen(screenManager, playerIndexList, colors, abilityIndexList,
                            playerCount, mapName, textureName, mapData));
                    }
                }
                else
                {
                    // Needs at least two players. At Delta 1 each call adds 0.03, so 34 calls pass
                    // 1 (33 reach only 0.99).
                    if (playerCount <= 1)
                        return;
                    transition += (float)(0.03f * Game1.Delta);
                }
            }
            else
            {
                // Any player becoming unready clears the overlay immediately rather than fading it
                // out.
                if (transition != 0)
                    transition = 0;
            }
        }

        /// <summary>
        /// Clears the shared entity and particle systems, releases the Steam callbacks (null
        /// outside a lobby), and frees the cached avatar textures.
        /// </summary>
        public void Dispose()
        {
            EntityManager.RemoveAll();
            ParticleSystem.Dispose();

            if (lobbyUpdate != null)
                lobbyUpdate.Dispose();

            if (lobbyChatUpdate != null)
                lobbyChatUpdate.Dispose();

            foreach (Texture2D avatar in avatars.Values)
                avatar.Dispose();
        }

        protected Callback<LobbyDataUpdate_t> lobbyUpdate;
        protected Callback<LobbyChatUpdate_t> lobbyChatUpdate;
    }

    /// <summary>
    /// Mutable state for one remote lobby member, updated in place by the lobby callbacks. White
    /// and ability index -1 mean nothing has been chosen yet.
    /// </summary>
    public class LobbyMember
    {
        public CSteamID id;
        public Color color;
        public bool ready;
        public int abilityIndex;

        public LobbyMember(CSteamID id, bool ready, Color color, int abilityIndex)
        {
            this.id = id;
            this.ready = ready;
            this.color = color;
            this.abilityIndex = abilityIndex;
        }
    }
}
