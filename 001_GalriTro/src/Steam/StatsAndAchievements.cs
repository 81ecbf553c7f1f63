using System.Linq;
using Steamworks;
using GalriTro.Tools;

namespace GalriTro.Steam;

public class StatsAndAchievements
{
    #region Variables
    public enum Achievement
    {
        ACH_STARE,
        ACH_FIRE,
        ACH_BOMB,
        ACH_TRIGGER_HAPPY,
        ACH_DEATH,
        ACH_LMS,
        ACH_NOCHILL
    };

    /// <summary>
    /// Each enum member's name is the achievement's Steam API name through ToString(), so renaming
    /// a member breaks the lookup. Name and desc here are only used until a successful load
    /// replaces them with Steam's display attributes.
    /// </summary>
    private Achievement_t[] achievements = [
        new Achievement_t(Achievement.ACH_STARE, "Creep", "Stare at the snowman for more than 2 minutes"),
        new Achievement_t(Achievement.ACH_FIRE, "Maniac", "Get all the kills in a game with a kill limit higher than two"),
        new Achievement_t(Achievement.ACH_BOMB, "Explosives Expert", "Get two or more kills with the bomb ability"),
        new Achievement_t(Achievement.ACH_TRIGGER_HAPPY, "Trigger Happy", "Fire over 2000 bullets total"),
        new Achievement_t(Achievement.ACH_DEATH, "Death", "Play over 50 Deathmatch games"),
        new Achievement_t(Achievement.ACH_LMS, "Last man standing", "Play over 50 Last man standing games"),
        new Achievement_t(Achievement.ACH_NOCHILL, "Chill out dude", "Play over 50 No chill games"),
    ];

    // Our GameID
    private CGameID gameID;

    // Did we get the stats from Steam?
    private bool requestedStats;
    private bool statsValid;

    public bool storeStats;
    /// <summary>
    /// Counters and flags are set by game code. Nothing reaches Steam until statsValid is true, and
    /// values are pushed only while storeStats is set.
    /// </summary>
    public int bulletsFired, deathmatch, lastmanstanding, nochill;
    public bool fire, stare, bomb; 
    #endregion
    // Constructor
    public StatsAndAchievements()
    {
        gameID = new CGameID(SteamUtils.GetAppID());

        // The callbacks are held in fields so they stay registered for the object's lifetime.
        userStatsReceived = Callback<UserStatsReceived_t>.Create(OnUserStatsReceived);
        userStatsStored = Callback<UserStatsStored_t>.Create(OnUserStatsStored);

        requestedStats = false;
        statsValid = false;
    }

    public void Update()
    {
        // Stats are requested only once unless the request fails.
        if (!requestedStats)
        {
            // Is Steam loaded? If not we can't get stats.
            if (!Game1.IsSteamRunning)
            {
                // Without Steam this stops further requests, but statsValid stays false, so
                // nothing is ever unlocked or stored.
                requestedStats = true;
                return;
            }

            bool success = SteamUserStats.RequestCurrentStats();
            // A failed request leaves requestedStats false, so the next Update tries again.
            requestedStats = success;
        }

        // If the stats aren't valid we can't set / get it
        if (!statsValid)
            return;

        foreach (Achievement_t achievement in achievements)
        {
            // Unlock achievements
            if (!achievement.achieved)
            {
                switch (achievement.achievementID)
                {
                    case Achievement.ACH_BOMB:
                        if (bomb) UnlockAchievement(achievement);
                        break;
                    case Achievement.ACH_FIRE:
                        if (fire) UnlockAchievement(achievement);
                        break;
                    case Achievement.ACH_STARE:
                        if (stare) UnlockAchievement(achievement);
                        break;
                    case Achievement.ACH_TRIGGER_HAPPY:
                        // Thresholds compare with >=, so exactly 2000 bullets or exactly 50 games
                        // already unlocks.
                        if (bulletsFired >= 2000) UnlockAchievement(achievement);
                        break;
                    case Achievement.ACH_DEATH:
                        if (deathmatch >= 50) UnlockAchievement(achievement);
                        break;
                    case Achievement.ACH_LMS:
                        if (lastmanstanding >= 50) UnlockAchievement(achievement);
                        break;
                    case Achievement.ACH_NOCHILL:
                        if (nochill >= 50) UnlockAchievement(achievement);
                        break;
                }
            }
        }

        // Store stats in the Steam database if neccesary
        if (storeStats)
        {
            // set stats
            SteamUserStats.SetStat("BulletsFired", bulletsFired);
            // These stat names must match the ones read back in OnUserStatsReceived.
            SteamUserStats.SetStat("Deathmatches", deathmatch);
            SteamUserStats.SetStat("LastManStanding", lastmanstanding);
            SteamUserStats.SetStat("NoChill", nochill);
            bool success = SteamUserStats.StoreStats();
            // If this failed, we never sent anything to the server, try
            // again later.
            storeStats = !success;
        }
    }


    //-----------------------------------------------------------------------------
    // Purpose: We have stats data from Steam. It is authoritative, so update
    //			our data with those results now.
    //-----------------------------------------------------------------------------
    private void OnUserStatsReceived(UserStatsReceived_t callback)
    {
        if (!Game1.IsSteamRunning)
            return;

        // we may get callbacks for other games' stats arriving, ignore them
        if ((ulong)gameID == callback.m_nGameID)
        {
            // Any other result leaves statsValid false, so Update keeps doing nothing.
            if (EResult.k_EResultOK == callback.m_eResult)
            {
                statsValid = true;

                // load achievements
                foreach (Achievement_t ach in achievements)
                {
                    // The call writes straight into the achievement's field. Display texts are
                    // refreshed only when that read succeeds.
                    bool ret = SteamUserStats.GetAchievement(ach.achievementID.ToString(), out ach.achieved);
                    if (ret)
                    {
                        ach.name = SteamUserStats.GetAchievementDisplayAttribute(ach.achievementID.ToString(), "name");
                        ach.desc = SteamUserStats.GetAchievementDisplayAttribute(ach.achievementID.ToString(), "desc");
                    }
                }

                //load stats
                SteamUserStats.GetStat("BulletsFired", out bulletsFired);
                SteamUserStats.GetStat("Deathmatches", out deathmatch);
                SteamUserStats.GetStat("LastManStanding", out lastmanstanding);
                SteamUserStats.GetStat("NoChill", out nochill);
            }
        }
    }

    //-----------------------------------------------------------------------------
    // Purpose: Our stats data was stored!
    //-----------------------------------------------------------------------------
    private void OnUserStatsStored(UserStatsStored_t pCallback)
    {
        // we may get callbacks for other games' stats arriving, ignore them
        if ((ulong)gameID == pCallback.m_nGameID)
        {
            if (EResult.k_EResultInvalidParam == pCallback.m_eResult)
            {
                // One or more stats we set broke a constraint. They've been reverted,
                // and we should re-iterate the values now to keep in sync.
                // Fake up a callback here so that we re-load the values.
                UserStatsReceived_t callback = new UserStatsReceived_t();
                callback.m_eResult = EResult.k_EResultOK;
                callback.m_nGameID = (ulong)gameID;
                // The faked callback still passes through the IsSteamRunning check.
                OnUserStatsReceived(callback);
            }
        }
    }

    /// <summary>
    /// Sets the flag locally at once. The server only sees it after StoreStats runs in the next
    /// Update.
    /// </summary>
    private void UnlockAchievement(Achievement_t achievement)
    {
        achievement.achieved = true;

        // mark it down
        SteamUserStats.SetAchievement(achievement.achievementID.ToString());

        // Store stats end of frame
        storeStats = true;
    }

    protected Callback<UserStatsReceived_t> userStatsReceived;
    protected Callback<UserStatsStored_t> userStatsStored;
    protected Callback<UserAchievementStored_t> userAchievementStored;

    private class Achievement_t
    {
        public Achievement achievementID;
        public string name;
        public string desc;
        public bool achieved;

        /// <summary>
        /// Creates an Achievement
        /// </summary>
        /// <param name="achievementID"></param>
        /// <param name="name"></param>
        /// <param name="desc"></param>
        public Achievement_t(Achievement achievementID, string name, string desc)
        {
            this.achievementID = achievementID;
            this.name = name;
            this.desc = desc;
            achieved = false;
        }
    };
}
