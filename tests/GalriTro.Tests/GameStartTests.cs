using System.Reflection;
using GalriTro.Manager;
using Xunit;

namespace GalriTro.Tests
{
    public class GameStartTests
    {
        [Fact]
        public void GameStartsOnTheMainMenu()
        {
            using (var game = new Game1(new string[0]))
            {
                for (int i = 0; i < 3; i++)
                    game.RunOneFrame();

                var screenManager = (IGameScreenManager)typeof(Game1).GetField("screenManager", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(game);

                Assert.IsType<MainMenuScreen>(screenManager.GetCurrentScreen());
                Assert.Equal(8, Game1.Input.Length);
            }
        }
    }
}
