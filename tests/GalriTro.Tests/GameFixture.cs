using System;
using System.IO;
using System.Reflection;
using GalriTro.Manager;
using Xunit;

namespace GalriTro.Tests
{
    /// <summary>
    /// One running Game1 for the tests that need its window, content and input slots (a second Game1 would initialize Formatter twice).
    /// It is left to the end of the process: closing its window from another test thread can hang in Mesa's software renderer.
    /// </summary>
    public class GameFixture
    {
        public Game1 Game { get; }
        internal IGameScreenManager ScreenManager { get; }
        internal IGameScreen StartScreen { get; }

        public GameFixture()
        {
            // Set before Game1 is built; a new random temp folder per process.
            Environment.SetEnvironmentVariable("STEAM_STANDIN_DIR", Path.Combine(Path.GetTempPath(), Path.GetRandomFileName()));
            Game = new Game1(new string[0]);
            for (int i = 0; i < 3; i++)
                Game.RunOneFrame();

            // Private field read by reflection; if renamed, GetField returns null and this throws.
            ScreenManager = (IGameScreenManager)typeof(Game1).GetField("screenManager", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(Game);
            StartScreen = ScreenManager.GetCurrentScreen();
        }
    }

    /// <summary>
    /// Must match [Collection("Game")]; xUnit shares one fixture there and runs those classes
    /// serially.
    /// </summary>
    [CollectionDefinition("Game")]
    public class GameCollection : ICollectionFixture<GameFixture> { }
}
