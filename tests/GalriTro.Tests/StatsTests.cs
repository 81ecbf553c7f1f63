/*
 * Sets counters on the game's StatsAndAchievements, calls Update, and reads the achievements back
 * from Steam. It then checks that a new instance loads the stored stats once callbacks run.
 */
using GalriTro.Steam;
using Steamworks;
using Xunit;

namespace GalriTro.Tests
{
    [Collection("Game")]
    public class StatsTests
    {
        public StatsTests(GameFixture fixture) { }

        private static bool Achieved(string name) => SteamUserStats.GetAchievement(name, out bool achieved) && achieved;

        [Fact]
        public void AchievementsUnlockAtTheirCountsAndTheNextStartReadsTheStats()
        {
            StatsAndAchievements stats = Game1.StatsAndAchievements;
            // Counts are set just below or at the levels the asserts expect. 1999 shots and 49
            // last-man-standing wins leave their achievements locked, while 50 deathmatch and 51
            // no-chill unlock theirs.
            stats.bulletsFired = 1999;
            stats.deathmatch = 50;
            stats.lastmanstanding = 49;
            stats.nochill = 51;
            stats.bomb = true;
            stats.fire = stats.stare = false;
            stats.Update();

            Assert.False(Achieved("ACH_TRIGGER_HAPPY"));
            Assert.True(Achieved("ACH_DEATH"));
            Assert.False(Achieved("ACH_LMS"));
            Assert.True(Achieved("ACH_NOCHILL"));
            Assert.True(Achieved("ACH_BOMB"));
            Assert.False(Achieved("ACH_FIRE") || Achieved("ACH_STARE"));

            var nextStart = new StatsAndAchievements();
            nextStart.Update();
            // The new instance's stats arrive on a callback, so callbacks are run before its
            // fields are read.
            SteamAPI.RunCallbacks();
            Assert.Equal(1999, nextStart.bulletsFired);
            Assert.Equal(49, nextStart.lastmanstanding);
        }
    }
}
