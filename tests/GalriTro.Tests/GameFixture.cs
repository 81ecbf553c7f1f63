using System;
using System.Reflection;
using GalriTro.Manager;
using Xunit;

namespace GalriTro.Tests
{
    /// <summary>
    /// One running Game1 for the tests that need its window, content and input slots (a second Game1 would initialize Formatter twice).
    /// </summary>
    public class GameFixture : IDisposable
    {
        public Game1 Game { get; } = new Game1(new string[0]);
        internal IGameScreenManager ScreenManager { get; }
        internal IGameScreen StartScreen { get; }

        public GameFixture()
        {
            for (int i = 0; i < 3; i++)
                Game.RunOneFrame();

            ScreenManager = (IGameScreenManager)typeof(Game1).GetField("screenManager", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(Game);
            StartScreen = ScreenManager.GetCurrentScreen();
        }

        public void Dispose() => Game.Dispose();
    }

    [CollectionDefinition("Game")]
    public class GameCollection : ICollectionFixture<GameFixture> { }
}
