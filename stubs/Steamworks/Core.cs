// Stand-in for Steamworks.NET and the Steam client on ONE machine (see README.md, "Stand-ins
// (stubs/)"): not Valve's code. Processes of the game and the editor find each other through a shared
// folder (env STEAM_STANDIN_DIR, default <temp>/steam-standin) and talk over UDP on 127.0.0.1.
// This file: SteamAPI, callbacks and call results, ids, and the shared-folder plumbing.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Text;
using System.Text.Json;

namespace Steamworks
{
    public static class SteamAPI
    {
        /// <summary>Sets the stand-in up: shared folder, own id, UDP socket, user record.</summary>
        public static bool Init()
        {
            if (Standin.Initialized)
                return true;
            try
            {
                Standin.Start();
                return true;
            }
            catch (Exception e)
            {
                Console.Error.WriteLine("Steam stand-in: cannot start: " + e.Message);
                return false;
            }
        }

        /// <summary>Looks at the shared folder and the socket, then delivers what is queued.</summary>
        public static void RunCallbacks()
        {
            if (!Standin.Initialized)
                return;
            SteamMatchmaking.Flush();
            SteamMatchmaking.ClearCache();
            SteamNetworking.Pump();
            SteamMatchmaking.Poll();
            Standin.Dispatch();
        }
    }

    /// <summary>A registration for every callback of type T; lives until Dispose.</summary>
    public sealed class Callback<T> : IDisposable where T : struct
    {
        private static readonly List<Callback<T>> live = new List<Callback<T>>();
        private readonly Action<T> handler;
        private bool disposed;

        private Callback(Action<T> handler)
        {
            this.handler = handler;
        }

        public static Callback<T> Create(Action<T> handler)
        {
            var callback = new Callback<T>(handler);
            live.Add(callback);
            return callback;
        }

        public void Dispose()
        {
            disposed = true;
            live.Remove(this);
        }

        internal static void Deliver(T data)
        {
            // Handlers may create or dispose callbacks (or change screens) while they run.
            foreach (var callback in live.ToArray())
            {
                if (!callback.disposed)
                    callback.handler?.Invoke(data);
            }
        }
    }

    /// <summary>Receives the result of the one async call it was Set to.</summary>
    public sealed class CallResult<T> where T : struct
    {
        private static readonly List<CallResult<T>> waiting = new List<CallResult<T>>();
        private readonly Action<T, bool> handler;
        private ulong call;

        private CallResult(Action<T, bool> handler)
        {
            this.handler = handler;
        }

        public static CallResult<T> Create(Action<T, bool> handler)
        {
            return new CallResult<T>(handler);
        }

        public void Set(SteamAPICall_t apiCall)
        {
            call = apiCall.value;
            if (!waiting.Contains(this))
                waiting.Add(this);
        }

        internal static void Deliver(ulong apiCall, T data)
        {
            if (apiCall == 0)
                return;
            foreach (var result in waiting.ToArray())
            {
                if (result.call != apiCall)
                    continue;
                result.call = 0;
                waiting.Remove(result);
                result.handler?.Invoke(data, false);
            }
        }
    }

    public struct SteamAPICall_t
    {
        internal ulong value;
        internal SteamAPICall_t(ulong value) { this.value = value; }
    }

    public struct AppId_t
    {
        internal uint value;
        internal AppId_t(uint value) { this.value = value; }
    }

    public struct AccountID_t
    {
        internal uint value;
        internal AccountID_t(uint value) { this.value = value; }
    }

    public struct CGameID
    {
        private readonly ulong value;
        public CGameID(AppId_t appId) { value = appId.value; }
        public static explicit operator ulong(CGameID id) => id.value;
    }

    /// <summary>
    /// Users: 0x0110000100000000 + process id (account id = process id).
    /// Lobbies: 0x0186000000000000 + a random account number (account type 8 = chat room).
    /// </summary>
    public struct CSteamID : IEquatable<CSteamID>
    {
        internal const ulong UserBase = 0x0110000100000000UL;
        internal const ulong LobbyBase = 0x0186000000000000UL;

        public ulong m_SteamID;

        public CSteamID(ulong id) { m_SteamID = id; }

        public bool IsValid() => m_SteamID != 0;
        public bool IsLobby() => ((m_SteamID >> 52) & 0xF) == 8;
        public AccountID_t GetAccountID() => new AccountID_t((uint)(m_SteamID & 0xFFFFFFFFUL));

        public static bool operator ==(CSteamID a, CSteamID b) => a.m_SteamID == b.m_SteamID;
        public static bool operator !=(CSteamID a, CSteamID b) => a.m_SteamID != b.m_SteamID;
        public bool Equals(CSteamID other) => m_SteamID == other.m_SteamID;
        public override bool Equals(object obj) => obj is CSteamID other && Equals(other);
        public override int GetHashCode() => m_SteamID.GetHashCode();
        public override string ToString() => m_SteamID.ToString();
    }

    public enum EResult
    {
        k_EResultOK = 1,
        k_EResultInvalidParam = 8,
    }

    /// <summary>Shared folder, own identity, the callback queue and file helpers.</summary>
    internal static class Standin
    {
        internal static bool Initialized;
        internal static string Root;
        internal static string Name;
        internal static ulong MyId;
        internal const uint AppId = 0;

        private static ulong lastCall;
        private static readonly Queue<Action> queue = new Queue<Action>();
        private static readonly Dictionary<int, (bool alive, long checkedAt)> alive = new Dictionary<int, (bool, long)>();

        internal class UserRecord
        {
            public string Name { get; set; }
            public int Port { get; set; }
            public int Pid { get; set; }
        }

        static Standin()
        {
            string dir = Environment.GetEnvironmentVariable("STEAM_STANDIN_DIR");
            Root = Path.GetFullPath(string.IsNullOrEmpty(dir) ? Path.Combine(Path.GetTempPath(), "steam-standin") : dir);
            string name = Environment.GetEnvironmentVariable("STEAM_STANDIN_NAME");
            Name = string.IsNullOrEmpty(name) ? Environment.UserName : name;
            MyId = CSteamID.UserBase + (ulong)Environment.ProcessId;
        }

        internal static string Dir(string part) => Path.Combine(Root, part);

        internal static void Start()
        {
            foreach (var part in new[] { "users", "lobbies", "workshop", "stats" })
                Directory.CreateDirectory(Dir(part));
            int port = SteamNetworking.Open();
            WriteJson(UserFile(MyId), new UserRecord { Name = Name, Port = port, Pid = Environment.ProcessId });
            Initialized = true;
            AppDomain.CurrentDomain.ProcessExit += (s, e) => Stop();
        }

        private static void Stop()
        {
            try
            {
                SteamMatchmaking.LeaveAll();
                File.Delete(UserFile(MyId));
            }
            catch (Exception) { }
        }

        internal static string UserFile(ulong id) => Path.Combine(Dir("users"), id + ".json");

        internal static UserRecord User(ulong id)
        {
            return ReadJson<UserRecord>(UserFile(id), out _);
        }

        /// <summary>Is the process behind this user id still running?</summary>
        internal static bool IsAlive(ulong id)
        {
            if (id == MyId)
                return true;
            if (id <= CSteamID.UserBase || id - CSteamID.UserBase > int.MaxValue)
                return false;
            int pid = (int)(id - CSteamID.UserBase);
            long now = Environment.TickCount64;
            if (alive.TryGetValue(pid, out var known) && now - known.checkedAt < 2000)
                return known.alive;
            bool running;
            try
            {
                using var process = Process.GetProcessById(pid);
                running = !process.HasExited;
            }
            catch (Exception)
            {
                running = false;
            }
            alive[pid] = (running, now);
            return running;
        }

        internal static SteamAPICall_t NewCall() => new SteamAPICall_t(++lastCall);

        /// <summary>Queues a result for the next RunCallbacks: every Callback of T, and the CallResult set to this call.</summary>
        internal static SteamAPICall_t Post<T>(T data, Action before = null) where T : struct
        {
            var call = NewCall();
            Post(data, call, before);
            return call;
        }

        internal static void Post<T>(T data, SteamAPICall_t call, Action before = null) where T : struct
        {
            queue.Enqueue(() =>
            {
                before?.Invoke();
                Callback<T>.Deliver(data);
                CallResult<T>.Deliver(call.value, data);
            });
        }

        internal static void Dispatch()
        {
            // What handlers post while they run goes out next frame.
            for (int count = queue.Count; count > 0 && queue.Count > 0; count--)
                queue.Dequeue()();
        }

        /// <summary>Writes to a temp file, then moves it in place: readers see the old or the new file.</summary>
        internal static void WriteJson<T>(string path, T value)
        {
            string temp = path + ".tmp" + Environment.ProcessId;
            File.WriteAllText(temp, JsonSerializer.Serialize(value));
            File.Move(temp, path, true);
        }

        /// <summary>Null when the file is missing (missing = true) or cannot be read now (try next frame).</summary>
        internal static T ReadJson<T>(string path, out bool missing) where T : class
        {
            missing = false;
            try
            {
                return JsonSerializer.Deserialize<T>(File.ReadAllText(path));
            }
            catch (Exception e) when (e is FileNotFoundException || e is DirectoryNotFoundException)
            {
                missing = true;
            }
            catch (Exception e) when (e is IOException || e is UnauthorizedAccessException || e is JsonException)
            {
            }
            return null;
        }

        internal static void DeleteDirectory(string path)
        {
            try
            {
                if (Directory.Exists(path))
                    Directory.Delete(path, true);
            }
            catch (Exception e) when (e is IOException || e is UnauthorizedAccessException)
            {
            }
        }

        /// <summary>A persona name as a file name: letters, digits, '-' and '_' kept, the rest as %XX.</summary>
        internal static string FileName(string name)
        {
            var builder = new StringBuilder();
            foreach (byte b in Encoding.UTF8.GetBytes(name))
            {
                char c = (char)b;
                if (b < 128 && (char.IsLetterOrDigit(c) || c == '-' || c == '_'))
                    builder.Append(c);
                else
                    builder.Append('%').Append(b.ToString("X2"));
            }
            return builder.Length == 0 ? "%" : builder.ToString();
        }
    }
}
