using System.Linq;
using GalriTro.Manager;
using Microsoft.Xna.Framework;
using Xunit;

namespace GalriTro.Tests
{
    [Collection("Game")]
    public class LocalMatchTests
    {
        public LocalMatchTests(GameFixture fixture)
        {
            EntityManager.RemoveAll();
            new Map().InitilizeMap("Chasm", "Tundra");
        }

        [Fact]
        public void BuiltInLevelLoadsIntoTilesAndExtras()
        {
            Assert.Equal(1, Map.Tiles[22, 0]);
            Assert.Equal(59, Map.Entities[21, 6]);
            Assert.Contains(Map.CollisionTiles, tile => tile.solid && tile.Position == new Vector2(0, 22 * 16));
            ExtraTiles ice = Map.ExtraTiles.Single(tile => tile.Position == new Vector2(6 * 16, 21 * 16));
            Assert.True(ice.solid && ice.slippery);
            Assert.Contains(Map.ExtraTiles, tile => tile.spike);
            Assert.True(Map.Snow);
            Assert.False(Map.Lava);
        }

        private static Player[] AddPlayers(int count)
        {
            var players = new Player[count];
            for (int i = 0; i < count; i++)
            {
                Sprite sprite = SpriteManager.GetSprite("Player");
                SpriteManager.AddSprite(i.ToString(), sprite.Texture, sprite.Origin, sprite.Columns, sprite.Rows);
                players[i] = new Player(i.ToString(), new Vector2(32 + i * 64, 320), 0.2f, new Rectangle(32 + i * 64, 320, 16, 16), i, Color.Red, false, Player.Ability.None, -1);
                EntityManager.AddEntity(players[i]);
            }
            return players;
        }

        private static GameController StartMatch(Mode mode, int rounds)
        {
            GameSettings.Gamemode = mode;
            GameSettings.Rounds = rounds;
            GameSettings.OneBullet = GameSettings.RandomSpawn = GameSettings.LimitedAbilities = false;
            GameController.SlowMotion = false;
            var controller = new GameController();
            controller.Initialize();
            return controller;
        }

        [Fact]
        public void LastManStandingScoresTheSurvivorAndWinsAtTheRounds()
        {
            Player[] players = AddPlayers(3);
            GameController controller = StartMatch(Mode.LastManStanding, 2);

            players[1].SwitchState(Player.State.Knockback);
            controller.Update(new GameTime());
            Assert.Equal(0, players[0].Points);

            players[2].SwitchState(Player.State.Knockback);
            controller.Update(new GameTime());
            Assert.Equal(1, players[0].Points);
            Assert.False(controller.Winner);
            Assert.True(GameController.NewRoundTimer.Running);

            players[0].Points = 2;
            controller.Update(new GameTime());
            Assert.True(controller.Winner);
        }

        [Fact]
        public void DeathmatchWinsOnKillsWhenTheRoundEnds()
        {
            Player[] players = AddPlayers(2);
            GameController controller = StartMatch(Mode.Deathmatch, 4);

            players[0].Kills = 4;
            controller.Update(new GameTime());
            Assert.False(controller.Winner);

            players[1].Kills = 3;
            players[0].SwitchState(Player.State.Knockback);
            controller.Update(new GameTime());
            Assert.True(controller.Winner);
            Assert.Equal(0, players[1].Points);
        }

        [Fact]
        public void NoChillWinsAtOnceOnExactlyTheKills()
        {
            Player[] players = AddPlayers(2);
            GameController controller = StartMatch(Mode.NoChill, 4);

            players[1].Kills = 3;
            controller.Update(new GameTime());
            Assert.False(controller.Winner);

            players[1].Kills = 4;
            controller.Update(new GameTime());
            Assert.True(controller.Winner);
        }
    }
}
