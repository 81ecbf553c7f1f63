/*
 * Checks, through the shared game fixture, that the game starts on the main menu and has eight
 * input slots.
 */
using Xunit;

namespace GalriTro.Tests
{
    [Collection("Game")]
    public class GameStartTests
    {
        private readonly GameFixture fixture;

        public GameStartTests(GameFixture fixture) => this.fixture = fixture;

        [Fact]
        public void GameStartsOnTheMainMenu()
        {
            Assert.IsType<MainMenuScreen>(fixture.StartScreen);
            Assert.Equal(8, Game1.Input.Length);
        }
    }
}
