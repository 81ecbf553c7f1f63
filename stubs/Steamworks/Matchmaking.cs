// Stand-in for Steamworks.NET and the Steam client on ONE machine (see README.md, "Stand-ins (stubs/)"): not Valve's code.
// This file: lobbies (SteamMatchmaking). One folder a lobby under <shared>/lobbies/<lobby id>/:
//   lobby.json            owner, type, member limit, joinable, lobby data: written only by the owner;
//   members/<user>.json   join time and member data: written only by that member.
// Members whose process is gone do not count; a lobby without members is gone.
// The owner's changes to lobby.json within one frame go out together at the next RunCallbacks, as Steam
// sends an owner's lobby data changes together: the others never see half of them.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Steamworks
{
    /// <summary>
    /// Steam's ELobbyType also has invisible and private-unique lobby kinds; only these three are
    /// declared here, with the same values Steam uses.
    /// </summary>
    public enum ELobbyType
    {
        k_ELobbyTypePrivate = 0,
        k_ELobbyTypeFriendsOnly = 1,
        k_ELobbyTypePublic = 2,
    }

    public enum ELobbyDistanceFilter
    {
        k_ELobbyDistanceFilterWorldwide = 3,
    }

    public enum EChatRoomEnterResponse
    {
        k_EChatRoomEnterResponseSuccess = 1,
    }

    public enum EChatMemberStateChange
    {
        k_EChatMemberStateChangeEntered = 1,
    }

    public struct LobbyCreated_t
    {
        public EResult m_eResult;
        public ulong m_ulSteamIDLobby;
    }

    public struct LobbyEnter_t
    {
        public ulong m_ulSteamIDLobby;
        public uint m_EChatRoomEnterResponse;
    }

    public struct LobbyDataUpdate_t
    {
        public ulong m_ulSteamIDLobby;
        public ulong m_ulSteamIDMember;
        public byte m_bSuccess;
    }

    /// <summary>
    /// Steam's LobbyChatUpdate_t also carries the lobby id and the user who made the change. This
    /// one carries only the changed user and the change flags, so a handler cannot tell which lobby
    /// an update is about.
    /// </summary>
    public struct LobbyChatUpdate_t
    {
        public ulong m_ulSteamIDUserChanged;
        public uint m_rgfChatMemberStateChange;
    }

    public struct LobbyMatchList_t
    {
        public uint m_nLobbiesMatching;
    }

    public struct GameLobbyJoinRequested_t
    {
        public CSteamID m_steamIDLobby;
    }

    public static class SteamMatchmaking
    {
        // Steam's values for what the code does not name.
        private const uint EnterDoesntExist = 2, EnterNotAllowed = 3, EnterFull = 4;
        private const uint MemberLeft = 2;

        internal class LobbyFile
        {
            public ulong Owner { get; set; }
            public int Type { get; set; }
            public int Limit { get; set; }
            public bool Joinable { get; set; }
            public Dictionary<string, string> Data { get; set; } = new Dictionary<string, string>();
        }

        internal class MemberFile
        {
            public long Joined { get; set; }
            public Dictionary<string, string> Data { get; set; } = new Dictionary<string, string>();
        }

        /// <summary>What a lobby looks like now: its file, its live members in join order, its owner.</summary>
        internal class LobbyState
        {
            public LobbyFile Lobby;
            public List<(ulong id, MemberFile file)> Members;
            public ulong Owner;
        }

        private class Membership
        {
            public MemberFile File;
            public LobbyState LastSeen;
        }

        private static readonly Dictionary<ulong, LobbyState> frameCache = new Dictionary<ulong, LobbyState>();
        private static readonly Dictionary<ulong, LobbyState> lastGood = new Dictionary<ulong, LobbyState>();
        private static readonly Dictionary<ulong, Membership> joined = new Dictionary<ulong, Membership>();
        private static List<ulong> matchList = new List<ulong>();
        private static readonly Dictionary<ulong, LobbyFile> unsent = new Dictionary<ulong, LobbyFile>();

        private static string LobbyDir(ulong lobby) => Path.Combine(Standin.Dir("lobbies"), lobby.ToString());
        private static string LobbyFilePath(ulong lobby) => Path.Combine(LobbyDir(lobby), "lobby.json");
        private static string MemberPath(ulong lobby, ulong user) => Path.Combine(LobbyDir(lobby), "members", user + ".json");

        internal static void ClearCache() => frameCache.Clear();

        internal static LobbyState Read(ulong lobby)
        {
            if (lobby == 0 || !new CSteamID(lobby).IsLobby())
                return null;
            if (frameCache.TryGetValue(lobby, out var cached))
                return cached;
            lastGood.TryGetValue(lobby, out var previous);
            LobbyState state = null;
            string dir = LobbyDir(lobby);
            if (Directory.Exists(dir))
            {
                var file = Standin.ReadJson<LobbyFile>(LobbyFilePath(lobby), out bool missing);
                if (unsent.TryGetValue(lobby, out var mine))
                    file = mine;
                if (file == null && !missing && previous != null)
                    file = previous.Lobby;
                if (file != null)
                    state = new LobbyState { Lobby = file, Members = ReadMembers(lobby, previous) };
            }
            if (state != null)
            {
                Settle(state);
                lastGood[lobby] = state;
            }
            else
                lastGood.Remove(lobby);
            frameCache[lobby] = state;
            return state;
        }

        /// <summary>The recorded owner while it is a member, else the earliest member.</summary>
        private static void Settle(LobbyState state)
        {
            state.Lobby.Data ??= new Dictionary<string, string>();
            state.Owner = state.Members.Any(m => m.id == state.Lobby.Owner) ? state.Lobby.Owner
                : state.Members.Count > 0 ? state.Members[0].id : 0;
        }

        private static List<(ulong id, MemberFile file)> ReadMembers(ulong lobby, LobbyState previous)
        {
            string[] paths;
            try
            {
                paths = Directory.GetFiles(Path.Combine(LobbyDir(lobby), "members"));
            }
            catch (Exception e) when (e is IOException || e is UnauthorizedAccessException)
            {
                return previous?.Members ?? new List<(ulong, MemberFile)>();
            }
            var members = new List<(ulong id, MemberFile file)>();
            foreach (string path in paths)
            {
                string name = Path.GetFileName(path);
                if (!name.EndsWith(".json") || !ulong.TryParse(name.Substring(0, name.Length - 5), out ulong user))
                    continue;
                if (!Standin.IsAlive(user))
                    continue;
                var file = Standin.ReadJson<MemberFile>(path, out bool missing);
                if (file == null)
                {
                    if (missing || previous == null)
                        continue;
                    int at = previous.Members.FindIndex(m => m.id == user);
                    if (at < 0)
                        continue;
                    file = previous.Members[at].file;
                }
                file.Data ??= new Dictionary<string, string>();
                members.Add((user, file));
            }
            return members.OrderBy(m => m.file.Joined).ThenBy(m => m.id).ToList();
        }

        private static bool IsOwner(CSteamID lobby, out LobbyState state)
        {
            state = Read(lobby.m_SteamID);
            return state != null && state.Owner == Standin.MyId && joined.ContainsKey(lobby.m_SteamID);
        }

        /// <summary>The owner rewrites lobby.json (and so writes itself as owner).</summary>
        private static bool WriteLobby(ulong lobby, LobbyFile old, Action<LobbyFile> change)
        {
            var file = new LobbyFile
            {
                Owner = Standin.MyId,
                Type = old.Type,
                Limit = old.Limit,
                Joinable = old.Joinable,
                Data = new Dictionary<string, string>(old.Data),
            };
            change(file);
            unsent[lobby] = file;
            frameCache.Remove(lobby);
            return true;
        }

        /// <summary>Writes the owner's changes of this frame (RunCallbacks); what cannot be written now waits.</summary>
        internal static void Flush()
        {
            foreach (var pair in unsent.ToList())
            {
                try
                {
                    if (Directory.Exists(LobbyDir(pair.Key)))
                        Standin.WriteJson(LobbyFilePath(pair.Key), pair.Value);
                    unsent.Remove(pair.Key);
                }
                catch (Exception e) when (e is IOException || e is UnauthorizedAccessException) { }
            }
        }

        private static bool WriteMember(ulong lobby, MemberFile file)
        {
            try
            {
                Standin.WriteJson(MemberPath(lobby, Standin.MyId), file);
            }
            catch (Exception e) when (e is IOException || e is UnauthorizedAccessException)
            {
                return false;
            }
            frameCache.Remove(lobby);
            return true;
        }

        private static ulong NewLobbyId()
        {
            while (true)
            {
                ulong id = CSteamID.LobbyBase + (ulong)Random.Shared.NextInt64(1, uint.MaxValue);
                if (!Directory.Exists(LobbyDir(id)))
                    return id;
            }
        }

        /// <summary>
        /// cMaxMembers has no upper bound here, whereas Steam allows a lobby at most 250 members.
        /// </summary>
        public static SteamAPICall_t CreateLobby(ELobbyType eLobbyType, int cMaxMembers)
        {
            ulong id = NewLobbyId();
            var me = new MemberFile { Joined = DateTime.UtcNow.Ticks };
            try
            {
                Directory.CreateDirectory(Path.Combine(LobbyDir(id), "members"));
                Standin.WriteJson(MemberPath(id, Standin.MyId), me);
                Standin.WriteJson(LobbyFilePath(id), new LobbyFile
                {
                    Owner = Standin.MyId,
                    Type = (int)eLobbyType,
                    Limit = cMaxMembers,
                    Joinable = true,
                });
            }
            catch (Exception e) when (e is IOException || e is UnauthorizedAccessException)
            {
                Standin.DeleteDirectory(LobbyDir(id));
                return Standin.Post(new LobbyCreated_t { m_eResult = EResult.k_EResultInvalidParam });
            }
            frameCache.Remove(id);
            joined[id] = new Membership { File = me, LastSeen = Read(id) };
            var call = Standin.Post(new LobbyCreated_t { m_eResult = EResult.k_EResultOK, m_ulSteamIDLobby = id });
            Standin.Post(new LobbyEnter_t { m_ulSteamIDLobby = id, m_EChatRoomEnterResponse = (uint)EChatRoomEnterResponse.k_EChatRoomEnterResponseSuccess });
            return call;
        }

        public static SteamAPICall_t JoinLobby(CSteamID steamIDLobby)
        {
            ulong id = steamIDLobby.m_SteamID;
            uint response = (uint)EChatRoomEnterResponse.k_EChatRoomEnterResponseSuccess;
            frameCache.Remove(id);
            var state = Read(id);
            if (!joined.ContainsKey(id))
            {
                if (state == null || state.Members.Count == 0)
                    response = EnterDoesntExist;
                else if (!state.Lobby.Joinable)
                    response = EnterNotAllowed;
                else if (state.Lobby.Limit > 0 && state.Members.Count >= state.Lobby.Limit)
                    response = EnterFull;
                else
                {
                    var me = new MemberFile { Joined = DateTime.UtcNow.Ticks };
                    if (WriteMember(id, me))
                        joined[id] = new Membership { File = me, LastSeen = Read(id) };
                    else
                        response = EnterDoesntExist;
                }
            }
            return Standin.Post(new LobbyEnter_t { m_ulSteamIDLobby = id, m_EChatRoomEnterResponse = response });
        }

        public static void LeaveLobby(CSteamID steamIDLobby)
        {
            ulong id = steamIDLobby.m_SteamID;
            if (!joined.Remove(id))
                return;
            frameCache.Remove(id);
            var state = Read(id);
            var others = state?.Members.Where(m => m.id != Standin.MyId).ToList() ?? new List<(ulong, MemberFile)>();
            unsent.Remove(id);
            if (others.Count == 0)
            {
                Standin.DeleteDirectory(LobbyDir(id));
            }
            else
            {
                if (state.Owner == Standin.MyId)
                {
                    // The earliest remaining member owns the lobby.
                    var file = state.Lobby;
                    try
                    {
                        Standin.WriteJson(LobbyFilePath(id), new LobbyFile
                        {
                            Owner = others[0].id,
                            Type = file.Type,
                            Limit = file.Limit,
                            Joinable = file.Joinable,
                            Data = file.Data,
                        });
                    }
                    catch (Exception e) when (e is IOException || e is UnauthorizedAccessException) { }
                }
                try
                {
                    File.Delete(MemberPath(id, Standin.MyId));
                }
                catch (Exception e) when (e is IOException || e is UnauthorizedAccessException) { }
            }
            frameCache.Remove(id);
            lastGood.Remove(id);
        }

        internal static void LeaveAll()
        {
            foreach (ulong id in joined.Keys.ToList())
                LeaveLobby(new CSteamID(id));
        }

        public static CSteamID GetLobbyOwner(CSteamID steamIDLobby)
        {
            return new CSteamID(Read(steamIDLobby.m_SteamID)?.Owner ?? 0);
        }

        public static string GetLobbyData(CSteamID steamIDLobby, string pchKey)
        {
            var state = Read(steamIDLobby.m_SteamID);
            if (state == null || pchKey == null)
                return "";
            return state.Lobby.Data.TryGetValue(pchKey, out string value) && value != null ? value : "";
        }

        public static bool SetLobbyData(CSteamID steamIDLobby, string pchKey, string pchValue)
        {
            if (pchKey == null || !IsOwner(steamIDLobby, out var state))
                return false;
            pchValue ??= "";
            if (state.Lobby.Owner == Standin.MyId && state.Lobby.Data.TryGetValue(pchKey, out string old) && old == pchValue)
                return true;
            return WriteLobby(steamIDLobby.m_SteamID, state.Lobby, file => file.Data[pchKey] = pchValue);
        }

        public static int GetLobbyDataCount(CSteamID steamIDLobby)
        {
            return Read(steamIDLobby.m_SteamID)?.Lobby.Data.Count ?? 0;
        }

        /// <summary>
        /// Both buffer sizes are ignored, and the whole key and value come back. Steam fits them
        /// into the sizes given.
        /// </summary>
        public static bool GetLobbyDataByIndex(CSteamID steamIDLobby, int iLobbyData, out string pchKey, int cchKeyBufferSize, out string pchValue, int cchValueBufferSize)
        {
            pchKey = "";
            pchValue = "";
            var state = Read(steamIDLobby.m_SteamID);
            if (state == null || iLobbyData < 0 || iLobbyData >= state.Lobby.Data.Count)
                return false;
            var pair = state.Lobby.Data.ElementAt(iLobbyData);
            pchKey = pair.Key ?? "";
            pchValue = pair.Value ?? "";
            return true;
        }

        public static int GetLobbyMemberLimit(CSteamID steamIDLobby)
        {
            return Read(steamIDLobby.m_SteamID)?.Lobby.Limit ?? 0;
        }

        public static bool SetLobbyMemberLimit(CSteamID steamIDLobby, int cMaxMembers)
        {
            if (!IsOwner(steamIDLobby, out var state))
                return false;
            return WriteLobby(steamIDLobby.m_SteamID, state.Lobby, file => file.Limit = cMaxMembers);
        }

        public static bool SetLobbyType(CSteamID steamIDLobby, ELobbyType eLobbyType)
        {
            if (!IsOwner(steamIDLobby, out var state))
                return false;
            return WriteLobby(steamIDLobby.m_SteamID, state.Lobby, file => file.Type = (int)eLobbyType);
        }

        public static bool SetLobbyJoinable(CSteamID steamIDLobby, bool bLobbyJoinable)
        {
            if (!IsOwner(steamIDLobby, out var state))
                return false;
            return WriteLobby(steamIDLobby.m_SteamID, state.Lobby, file => file.Joinable = bLobbyJoinable);
        }

        /// <summary>
        /// This counts the members of any lobby in the shared folder, whether or not this user has
        /// joined it. Steam gives member counts and lists only for a lobby the current user is in.
        /// </summary>
        public static int GetNumLobbyMembers(CSteamID steamIDLobby)
        {
            return Read(steamIDLobby.m_SteamID)?.Members.Count ?? 0;
        }

        public static CSteamID GetLobbyMemberByIndex(CSteamID steamIDLobby, int iMember)
        {
            var state = Read(steamIDLobby.m_SteamID);
            if (state == null || iMember < 0 || iMember >= state.Members.Count)
                return new CSteamID(0);
            return new CSteamID(state.Members[iMember].id);
        }

        public static string GetLobbyMemberData(CSteamID steamIDLobby, CSteamID steamIDUser, string pchKey)
        {
            var state = Read(steamIDLobby.m_SteamID);
            if (state == null || pchKey == null)
                return "";
            foreach (var member in state.Members)
            {
                if (member.id == steamIDUser.m_SteamID)
                    return member.file.Data.TryGetValue(pchKey, out string value) && value != null ? value : "";
            }
            return "";
        }

        public static void SetLobbyMemberData(CSteamID steamIDLobby, string pchKey, string pchValue)
        {
            if (pchKey == null || !joined.TryGetValue(steamIDLobby.m_SteamID, out var membership))
                return;
            pchValue ??= "";
            if (membership.File.Data.TryGetValue(pchKey, out string old) && old == pchValue)
                return;
            var file = new MemberFile { Joined = membership.File.Joined, Data = new Dictionary<string, string>(membership.File.Data) };
            file.Data[pchKey] = pchValue;
            if (WriteMember(steamIDLobby.m_SteamID, file))
                membership.File = file;
        }

        /// <summary>
        /// Unlike Steam, which answers a request with a LobbyDataUpdate_t callback, this posts no
        /// callback. It only reports whether the lobby can be read now.
        /// </summary>
        public static bool RequestLobbyData(CSteamID steamIDLobby)
        {
            // Lobby data is read from the shared folder whenever it is asked for.
            return Read(steamIDLobby.m_SteamID) != null;
        }

        /// <summary>
        /// The filter is neither applied nor remembered, unlike Steam, where it narrows the next
        /// RequestLobbyList by distance.
        /// </summary>
        public static void AddRequestLobbyListDistanceFilter(ELobbyDistanceFilter eLobbyDistanceFilter)
        {
            // Every lobby is on this machine.
        }

        public static SteamAPICall_t RequestLobbyList()
        {
            var found = new List<ulong>();
            string[] dirs;
            try
            {
                dirs = Directory.GetDirectories(Standin.Dir("lobbies"));
            }
            catch (Exception e) when (e is IOException || e is UnauthorizedAccessException)
            {
                dirs = new string[0];
            }
            foreach (string dir in dirs)
            {
                if (!ulong.TryParse(Path.GetFileName(dir), out ulong id) || !new CSteamID(id).IsLobby())
                    continue;
                var state = Read(id);
                if (state == null || state.Members.Count == 0)
                {
                    RemoveIfAbandoned(dir);
                    continue;
                }
                if (state.Lobby.Type == (int)ELobbyType.k_ELobbyTypePublic && state.Lobby.Joinable)
                    found.Add(id);
            }
            return Standin.Post(new LobbyMatchList_t { m_nLobbiesMatching = (uint)found.Count }, () => matchList = found);
        }

        /// <summary>A lobby folder whose members' processes are all gone (crashed) is removed after a while.</summary>
        private static void RemoveIfAbandoned(string dir)
        {
            try
            {
                if (DateTime.UtcNow - Directory.GetLastWriteTimeUtc(dir) > TimeSpan.FromSeconds(10) &&
                    DateTime.UtcNow - Directory.GetLastWriteTimeUtc(Path.Combine(dir, "members")) > TimeSpan.FromSeconds(10))
                    Standin.DeleteDirectory(dir);
            }
            catch (Exception e) when (e is IOException || e is UnauthorizedAccessException) { }
        }

        public static CSteamID GetLobbyByIndex(int iLobby)
        {
            if (iLobby < 0 || iLobby >= matchList.Count)
                return new CSteamID(0);
            return new CSteamID(matchList[iLobby]);
        }

        /// <summary>Compares every joined lobby with what was seen last and queues the differences.</summary>
        internal static void Poll()
        {
            foreach (var pair in joined.ToList())
            {
                ulong lobby = pair.Key;
                var now = Read(lobby);
                var last = pair.Value.LastSeen;
                if (now == null)
                    continue;
                pair.Value.LastSeen = now;
                if (last == null)
                    continue;

                var before = last.Members.ToDictionary(m => m.id, m => m.file);
                var after = now.Members.ToDictionary(m => m.id, m => m.file);

                foreach (var member in now.Members.Where(m => !before.ContainsKey(m.id)))
                    Standin.Post(new LobbyChatUpdate_t { m_ulSteamIDUserChanged = member.id, m_rgfChatMemberStateChange = (uint)EChatMemberStateChange.k_EChatMemberStateChangeEntered });

                var a = last.Lobby;
                var b = now.Lobby;
                if (a.Type != b.Type || a.Limit != b.Limit || a.Joinable != b.Joinable || last.Owner != now.Owner || !Same(a.Data, b.Data))
                    Standin.Post(new LobbyDataUpdate_t { m_ulSteamIDLobby = lobby, m_ulSteamIDMember = lobby, m_bSuccess = 1 });

                foreach (var member in now.Members)
                {
                    bool changed = before.TryGetValue(member.id, out var old) ? !Same(old.Data, member.file.Data) : member.file.Data.Count > 0;
                    if (changed)
                        Standin.Post(new LobbyDataUpdate_t { m_ulSteamIDLobby = lobby, m_ulSteamIDMember = member.id, m_bSuccess = 1 });
                }

                foreach (var member in last.Members.Where(m => !after.ContainsKey(m.id)))
                    Standin.Post(new LobbyChatUpdate_t { m_ulSteamIDUserChanged = member.id, m_rgfChatMemberStateChange = MemberLeft });
            }
        }

        private static bool Same(Dictionary<string, string> a, Dictionary<string, string> b)
        {
            if (a.Count != b.Count)
                return false;
            foreach (var pair in a)
            {
                if (!b.TryGetValue(pair.Key, out string value) || value != pair.Value)
                    return false;
            }
            return true;
        }
    }
}
