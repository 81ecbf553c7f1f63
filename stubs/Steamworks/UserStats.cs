// Stand-in for Steamworks.NET and the Steam client on ONE machine (see README.md, "Stand-ins (stubs/)"): not Valve's code.
// This file: stats and achievements (SteamUserStats), kept per persona name in <shared>/stats/<name>.json.
// There is no app schema here: any name is a stat (0 until set) or an achievement (not achieved until set).
using System.Collections.Generic;
using System.IO;

namespace Steamworks
{
    public struct UserStatsReceived_t
    {
        public ulong m_nGameID;
        public EResult m_eResult;
    }

    public struct UserStatsStored_t
    {
        public ulong m_nGameID;
        public EResult m_eResult;
    }

    public struct UserAchievementStored_t
    {
    }

    public static class SteamUserStats
    {
        internal class StatsFile
        {
            public Dictionary<string, int> Stats { get; set; } = new Dictionary<string, int>();
            public Dictionary<string, bool> Achievements { get; set; } = new Dictionary<string, bool>();
        }

        private static StatsFile stats;

        private static string StatsPath => Path.Combine(Standin.Dir("stats"), Standin.FileName(Standin.Name) + ".json");
        private static ulong GameId => (ulong)new CGameID(new AppId_t(Standin.AppId));

        /// <summary>Loads this persona's stats and raises UserStatsReceived_t.</summary>
        public static bool RequestCurrentStats()
        {
            var file = Standin.ReadJson<StatsFile>(StatsPath, out bool missing);
            if (file == null && !missing)
                return false; // being written: the caller asks again
            stats = file ?? new StatsFile();
            stats.Stats ??= new Dictionary<string, int>();
            stats.Achievements ??= new Dictionary<string, bool>();
            Standin.Post(new UserStatsReceived_t { m_nGameID = GameId, m_eResult = EResult.k_EResultOK });
            return true;
        }

        public static bool GetStat(string pchName, out int pData)
        {
            pData = 0;
            if (stats == null || pchName == null)
                return false;
            stats.Stats.TryGetValue(pchName, out pData);
            return true;
        }

        public static bool SetStat(string pchName, int nData)
        {
            if (stats == null || pchName == null)
                return false;
            stats.Stats[pchName] = nData;
            return true;
        }

        public static bool GetAchievement(string pchName, out bool pbAchieved)
        {
            pbAchieved = false;
            if (stats == null || pchName == null)
                return false;
            stats.Achievements.TryGetValue(pchName, out pbAchieved);
            return true;
        }

        public static bool SetAchievement(string pchName)
        {
            if (stats == null || pchName == null)
                return false;
            stats.Achievements[pchName] = true;
            return true;
        }

        /// <summary>No Steam texts exist here: "name" gives the API name, anything else "".</summary>
        public static string GetAchievementDisplayAttribute(string pchName, string pchKey)
        {
            return pchKey == "name" && pchName != null ? pchName : "";
        }

        /// <summary>Writes the stats and raises UserStatsStored_t.</summary>
        public static bool StoreStats()
        {
            if (stats == null)
                return false;
            try
            {
                Standin.WriteJson(StatsPath, stats);
            }
            catch (System.Exception e) when (e is IOException || e is System.UnauthorizedAccessException)
            {
                return false;
            }
            Standin.Post(new UserStatsStored_t { m_nGameID = GameId, m_eResult = EResult.k_EResultOK });
            return true;
        }
    }
}
