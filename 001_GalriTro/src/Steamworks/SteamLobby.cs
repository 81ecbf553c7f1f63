using Steamworks;
using System;
using System.Collections.Generic;
using GalriTro;
using GalriTro.Manager;

namespace Steamworks
{
    /// <summary>
    /// Used to interact with a Steam Lobby
    /// </summary>
    internal class SteamLobby
    {
        /// <summary>
        /// Only these three types have a label. PrivacySetting throws KeyNotFoundException for any
        /// other currentType.
        /// </summary>
        private static readonly Dictionary<ELobbyType, string> typeDictionary = new Dictionary<ELobbyType, string>()
        {
            { ELobbyType.k_ELobbyTypePrivate, "Private" },
            { ELobbyType.k_ELobbyTypeFriendsOnly, "Friends Only" },
            { ELobbyType.k_ELobbyTypePublic, "Public" }
        };

        /// <summary>
        /// Steam id for the current lobby, "invalid" if not in a lobby
        /// </summary>
        public static CSteamID ID { get; private set; }
        /// <summary>
        /// True if the local player is the leader of the lobby
        /// </summary>
        public static bool IsLeader
        {
            get
            {
                if (ID.IsValid() && ID.IsLobby()) return SteamMatchmaking.GetLobbyOwner(ID) == SteamUser.GetSteamID();
                else return false;
            }
        }
        /// <summary>
        /// True if the local player is in a lobby
        /// </summary>
        public static bool InLobby
        {
            // A default CSteamID has id 0 and Leave resets it to 0, so 0 means no lobby.
            get { return ID.m_SteamID != 0; }
        }
        /// <summary>
        /// Set by the current lobby leader
        /// </summary>
        public static string LobbyName
        {
            get { return SteamMatchmaking.GetLobbyData(ID, "name"); }
            set { if (IsLeader) SteamMatchmaking.SetLobbyData(ID, "name", value); }
        }
        public static string PrivacySetting { get { return typeDictionary[currentType]; } }
        public static int PlayerLimit { get { return SteamMatchmaking.GetLobbyMemberLimit(ID); } }

        private static ELobbyType currentType;
        private static bool createdLobby;

        //Callbacks
        protected Callback<LobbyEnter_t> cLobbyEnter;
        protected Callback<GameLobbyJoinRequested_t> cJoinRequest;
        protected Callback<LobbyCreated_t> cLobbyCreated;

        // references
        private readonly IGameScreenManager screenManager;

        public SteamLobby(IGameScreenManager screenManager)
        {
            this.screenManager = screenManager;
            // Kept in fields so the callbacks stay registered for as long as this instance lives.
            cLobbyEnter = Callback<LobbyEnter_t>.Create(OnLobbyEntered);
            cJoinRequest = Callback<GameLobbyJoinRequested_t>.Create(OnJoinRequest);
            cLobbyCreated = Callback<LobbyCreated_t>.Create(OnLobbyCreated);
        }

        public static void Create(ELobbyType type, int maxPlayers)
        {
            // CreateLobby completes asynchronously, and ID is only set in OnLobbyCreated.
            // createdLobby tells OnLobbyEntered, which also fires for the creator, not to switch
            // screens.
            SteamMatchmaking.CreateLobby(type, maxPlayers);
            currentType = type;
            createdLobby = true;
        }

        /// <summary>
        /// Leader only. 
        /// </summary>
        public static void SetPlayerLimit(int maxPlayers)
        {
            if(IsLeader) SteamMatchmaking.SetLobbyMemberLimit(ID, maxPlayers);
        }

        /// <summary>
        /// Leader only. increase to select the next option, decrease to select previous option. wraps around.
        /// </summary>
        public static void SetPrivacyType(bool increase)
        {
            if (IsLeader)
            {
                if (increase)
                {
                    // Cycles by the enum's numeric values (Private 0, FriendsOnly 1, Public 2),
                    // wrapping at both ends.
                    if ((int)currentType < 2) currentType++;
                    else currentType = 0;
                }
                else
                {
                    if ((int)currentType > 0) currentType--;
                    else currentType = ELobbyType.k_ELobbyTypePublic;
                }
                SteamMatchmaking.SetLobbyType(ID, currentType);
            }
        }

        public static void Leave()
        {
            if (ID.IsValid())
            {
                SteamMatchmaking.LeaveLobby(ID);
                ID = new CSteamID(0);
            }
        }

        //Listens for the local player to finish creating the lobby
        private void OnLobbyCreated(LobbyCreated_t pCallback)
        {
            if (pCallback.m_eResult == EResult.k_EResultOK)
            {
                ID = new CSteamID(pCallback.m_ulSteamIDLobby);
                string lobbyName = SteamFriends.GetFriendPersonaName(SteamUser.GetSteamID());

                //replaces all unsupported characters in the lobby name with a symbol
                for (int i = 0; i < lobbyName.Length; i++)
                {
                    // Replace swaps every occurrence of that character for a single character, so
                    // the length and the loop index stay valid.
                    if (Game1.SpriteFont.Characters.IndexOf(lobbyName[i]) == -1)
                        lobbyName = lobbyName.Replace(lobbyName[i], '£');
                }

                SteamMatchmaking.SetLobbyData(ID, "name", lobbyName + "'s Lobby");
                // Stored as "False" and parsed back with Boolean.TryParse in OnLobbyEntered.
                SteamMatchmaking.SetLobbyData(ID, "playerSelect", false.ToString());
                SteamMatchmaking.SetLobbyData(ID, "type", currentType.ToString());
            }
        }

        //Set by the current leader. used to keep variables synced for every player
        public static void LoadGameSettings()
        {
            // Applies every lobby key whose name matches a GameSettings property, ignoring case.
            // Only bool, int and Mode properties are set, and unparsable values leave the setting
            // unchanged.
            for(int i = 0; i < SteamMatchmaking.GetLobbyDataCount(ID); i++)
            {
                string key, value;
                // Key and value are read into 255-character buffers.
                SteamMatchmaking.GetLobbyDataByIndex(ID, i, out key, 255, out value, 255);

                var properties = typeof(GameSettings).GetProperties();
                var result = Array.Find(properties, item => item.Name.ToLower() == key.ToLower());
                if (result != null)
                {
                    Type type = result.GetValue(null).GetType();

                    if(type == typeof(Boolean))
                    {
                        bool boolValue;
                        if (Boolean.TryParse(value, out boolValue))
                            result.SetValue(null, boolValue);
                    }
                    else if(type == typeof(Int32))
                    {
                        int intValue;
                        if (Int32.TryParse(value, out intValue))
                            result.SetValue(null, intValue);
                    }
                    else if(type == typeof(Mode))
                    {
                        Mode mode;
                        // Enum.TryParse also accepts numeric strings such as "99"; IsDefined
                        // rejects any that name no Mode member.
                        if (Enum.TryParse(value, out mode) && Enum.IsDefined(typeof(Mode), mode))
                            result.SetValue(null, mode);
                    }
                }

            }
        }

        // Called whenever game setting variables change. // used for making the game settings screen showable to all players
        public static void SetGameSettings()
        {
            var properties = typeof(GameSettings).GetProperties();
            foreach (var property in properties)
            {
                // Written with ToString, which LoadGameSettings parses back for bool, int and
                // Mode.
                string value = property.GetValue(null).ToString();

                SteamMatchmaking.SetLobbyData(ID, property.Name, value);
            }
        }

        // Listens for when the local player has finished entering a lobby
        public void OnLobbyEntered(LobbyEnter_t pCallback)
        {
            if (pCallback.m_EChatRoomEnterResponse == (uint)EChatRoomEnterResponse.k_EChatRoomEnterResponseSuccess)
            {
                //if we didnt create the lobby and have not entered it yet
                if (ID.m_SteamID != pCallback.m_ulSteamIDLobby && !createdLobby)
                {
                    ID = new CSteamID(pCallback.m_ulSteamIDLobby);
                    string playerSelect = SteamMatchmaking.GetLobbyData(ID, "playerSelect");
                    bool atPlayerSelect = false;
                    // A missing or unparsable "playerSelect" counts as false and the joiner lands
                    // in OnlineLobby; otherwise they go to MenuScreen.
                    if(!String.IsNullOrEmpty(playerSelect) && !Boolean.TryParse(playerSelect, out atPlayerSelect)) atPlayerSelect = false;
                    if(!atPlayerSelect) screenManager.ChangeScreen(new OnlineLobby(screenManager, false));
                    else screenManager.ChangeScreen(new MenuScreen(screenManager, string.Empty, string.Empty, ""));
                }
                createdLobby = false;
            }
        }

        // activates on hitting join on an inline lobby
        private void OnJoinRequest(GameLobbyJoinRequested_t pCallback)
        {
            // Fired when the user joins a lobby from an invite or the friends list. Entry
            // completes in OnLobbyEntered.
            SteamMatchmaking.JoinLobby(pCallback.m_steamIDLobby);
        }
    }
}
