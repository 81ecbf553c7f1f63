/*
 * Tests local-match rules against the static map, entity, sprite and settings state, which is why
 * the class joins the "Game" collection. Each test starts from an empty entity list and the
 * "Chasm" level with the "Tundra" textures. Helpers add players with their own sprite copies and
 * start a GameController with the side options off. Tests then set player states or scores and
 * call Update once to see the result. Other tests cover shots whose shooter id matches no player,
 * extra-tile colours, pickup placement, particles, sprite frames, and the colour pool of the
 * player-select flags.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using GalriTro.Input;
using GalriTro.Manager;
using GalriTro.Tools;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Xunit;

namespace GalriTro.Tests
{
    [Collection("Game")]
    public class LocalMatchTests
    {
        public LocalMatchTests(GameFixture fixture)
        {
            // xUnit builds a new instance for each test, so this reset runs before every test. The
            // fixture parameter is taken but not used here.
            EntityManager.RemoveAll();
            new Map().InitilizeMap("Chasm", "Tundra");
        }

        [Fact]
        public void BuiltInLevelLoadsIntoTilesAndExtras()
        {
            // Tiles and Entities are indexed [row, column] in 16-pixel cells. Row 22, column 0 is
            // the pixel (0, 352), the same spot checked for a solid collision tile.
            Assert.Equal(1, Map.Tiles[22, 0]);
            Assert.Equal(59, Map.Entities[21, 6]);
            Assert.Contains(Map.CollisionTiles, tile => tile.solid && tile.Position == new Vector2(0, 22 * 16));
            // Column 6, row 21 is pixel (96, 336), the same cell as Entities[21, 6]. The extra
            // tile found there must be both solid and slippery.
            ExtraTiles ice = Map.ExtraTiles.Single(tile => tile.Position == new Vector2(6 * 16, 21 * 16));
            Assert.True(ice.solid && ice.slippery);
            Assert.Contains(Map.ExtraTiles, tile => tile.spike);
            Assert.True(Map.Snow);
            Assert.False(Map.Lava);
        }

        /// <summary>
        /// Each player gets a copy of the "Player" sprite registered under the same string that is
        /// passed first to its constructor. Players stand 64 pixels apart from x = 32 (32, 96, 160)
        /// at y = 320, with 16-pixel boxes.
        /// </summary>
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

        /// <summary>
        /// GameSettings and SlowMotion are static and outlive each test. The mode, the round count,
        /// the three side options and slow motion are therefore set here before Initialize.
        /// </summary>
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

            // With one of three players knocked back, the round goes on and nobody scores.
            players[1].SwitchState(Player.State.Knockback);
            controller.Update(new GameTime());
            Assert.Equal(0, players[0].Points);

            // Once only player 0 is left it gets a point. One point against two rounds is not a
            // win yet, and the new-round timer starts.
            players[2].SwitchState(Player.State.Knockback);
            controller.Update(new GameTime());
            Assert.Equal(1, players[0].Points);
            Assert.False(controller.Winner);
            Assert.True(GameController.NewRoundTimer.Running);

            // Reaching the round count makes the next Update declare a winner.
            players[0].Points = 2;
            controller.Update(new GameTime());
            Assert.True(controller.Winner);
        }

        [Fact]
        public void DeathmatchWinsOnKillsWhenTheRoundEnds()
        {
            Player[] players = AddPlayers(2);
            GameController controller = StartMatch(Mode.Deathmatch, 4);

            // Kills reaching the round value do not end the match while the round is still open.
            players[0].Kills = 4;
            controller.Update(new GameTime());
            Assert.False(controller.Winner);

            // Knocking back player 0 ends the round with one player standing. The match then ends,
            // and player 1, the survivor, gets no survivor point in this mode.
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

            // Three kills out of four are not enough. At exactly four, the next Update ends the
            // match without a round having ended.
            players[1].Kills = 3;
            controller.Update(new GameTime());
            Assert.False(controller.Winner);

            players[1].Kills = 4;
            controller.Update(new GameTime());
            Assert.True(controller.Winner);
        }

        [Fact]
        public void ShotsOfAShooterWhoIsGoneStillKnockTheirVictimsBack()
        {
            Player[] players = AddPlayers(3);
            // A shooter id far beyond any added player, so no entity owns these shots.
            const int gone = 1000000;
            GameController.SlowMotion = false;
            var shots = new Projectile[]
            {
                new BasicProjectile(Vector2.Zero, 0.6f, Vector2.Zero, gone, Color.Red),
                new BounceProjectile(Vector2.Zero, 0.6f, Vector2.Zero, gone, Color.Red),
                new PhaseProjectile(Vector2.Zero, 0.6f, Vector2.Zero, gone, Color.Red),
                new ControlledProjectile(Vector2.Zero, 0.6f, Vector2.Zero, gone, Color.Red, 0)
            };
            // Each of the four shot kinds must knock player 0 back even though its owner cannot be
            // found. The state is reset to Default before each hit.
            foreach (Projectile shot in shots)
            {
                players[0].SwitchState(Player.State.Default);
                shot.EntityCollision(players[0]);
                Assert.Equal(Player.State.Knockback, players[0].PlayerState);
            }

            // a sticky bomb on a player who dies takes the player beside along
            var bomb = new ExplosiveProjectile(Vector2.Zero, 0.6f, Vector2.Zero, gone);
            // Player 2 stands 16 pixels, one tile, to the right of player 1. It is expected to be
            // caught when the bomb stuck to player 1 goes off.
            players[2].Position = players[1].Position + new Vector2(16, 0);
            bomb.EntityCollision(players[1]);
            // Knocking back the carrier is what makes the next bomb Update go off.
            players[1].SwitchState(Player.State.Knockback);
            bomb.Update(new GameTime());
            Assert.Equal(Player.State.Knockback, players[2].PlayerState);

            // A shield whose owner id matches no player is expected to switch itself off on its
            // first Update.
            var shield = new Shield(Vector2.Zero, 0.6f, gone, Color.Red, 0);
            shield.Update(new GameTime());
            Assert.False(shield.IsActive);
        }

        [Fact]
        public void CustomExtraSheetWiderThanSixTilesGivesWaterTheColourOfItsOwnTile()
        {
            // eight tiles a row: tile 9 is the second of the second row, red; the fourth of that row is green
            var sheet = new Texture2D(Game1.Graphics.GraphicsDevice, 128, 32);
            // Pixels are row-major, 128 wide. Tile 9 on an eight-wide sheet sits at column 9 % 8 =
            // 1, row 9 / 8 = 1, which is pixels 16 to 31 in both axes and is painted red. A
            // six-wide reading gives column 9 % 6 = 3, row 1, which is pixels 48 to 63 and is
            // painted green.
            var data = new Color[128 * 32];
            for (int y = 16; y < 32; y++)
                for (int x = 0; x < 16; x++)
                {
                    data[y * 128 + 16 + x] = Color.Red;
                    data[y * 128 + 48 + x] = Color.Green;
                }
            sheet.SetData(data);
            SpriteManager.AddSprite("WideExtras", sheet, Vector2.Zero, 1, 1);

            // The sprite is added as a single 1x1 frame, so eight tiles per row can only come from
            // the 128-pixel width: 128 / 16 = 8.
            var water = new ExtraTiles(Vector2.Zero, 9, "WideExtras", water: true);

            Assert.Equal(Color.Red, water.color);
        }

        [Fact]
        public void AbilityPickupThatFindsNoFreeSpotGivesUpInsteadOfHanging()
        {
            // Runs on a worker so that a pickup stuck searching for a spot fails the wait instead
            // of stalling the test run. Each active pickup is added to the entities, so later ones
            // have fewer free spots. An inactive pickup means it gave up, which is the result the
            // test wants.
            Task<bool> spawning = Task.Run(() =>
            {
                for (int i = 0; i < 1000; i++)
                {
                    var pickup = new AbilityPickup(Vector2.Zero, 0, 0.55f);
                    if (!pickup.IsActive)
                        return true;
                    EntityManager.AddEntity(pickup);
                }
                return false;
            });

            // Fails both on a timeout and when all 1000 pickups still found a spot.
            Assert.True(spawning.Wait(TimeSpan.FromSeconds(60)) && spawning.Result);
        }

        [Fact]
        public void ImplosionParticleFromBelowTheTargetLivesOnItsWayIn()
        {
            Player target = AddPlayers(1)[0];
            // The start point is 40 pixels from the target's centre (its position plus 8, 8) at 60
            // degrees. Screen y grows downward, so sin 60 > 0 puts the start below the target.
            float angle = MathHelper.ToRadians(60);
            Vector2 start = target.Position + new Vector2(8, 8) + 40 * new Vector2((float)Math.Cos(angle), (float)Math.Sin(angle));
            var particle = new Implosion(start, Vector2.Zero, target, Color.White, Color.White, 1, 1, 0.5f);

            particle.Update(new GameTime());

            Assert.True(particle.IsAlive);
        }

        [Fact]
        public void ChangingToASheetWithOtherFramesCountsItsFrames()
        {
            Player player = AddPlayers(1)[0];
            Sprite splash = SpriteManager.GetSprite("WaterSplash");

            // WaterSplash has its own columns and rows. The frame count must be recomputed from
            // that sheet, not kept from the Player sheet.
            player.ChangeSprite("WaterSplash");

            Assert.Equal(splash.Columns * splash.Rows, player.TotalFrames);
        }

        /// <summary>
        /// The button reads Pressed for exactly one flag Update and is then marked released, so
        /// each call counts as one press.
        /// </summary>
        private static void Press(int player, string button)
        {
            Game1.Input[player].ButtonStates[button] = InputState.Pressed;
            MenuScreen.Flags[player].Update();
            Game1.Input[player].ButtonStates[button] = InputState.IsReleased;
        }

        [Fact]
        public void ColoursGoBackToTheOtherFlagsOnlyFromAPlayerWhoWasReady()
        {
            // Flags is static, so it is replaced with three new flags. Each flag is marked
            // connected and updated once before any press.
            MenuScreen.Flags = new List<SelectFlag> { new SelectFlag(0), new SelectFlag(1), new SelectFlag(2) };
            foreach (SelectFlag flag in MenuScreen.Flags)
            {
                flag.Connected = true;
                flag.Update();
            }
            // Flag 0 moves one colour left and is updated so the new choice takes effect before it
            // readies.
            MenuScreen.Flags[0].ColorSelect.MoveLeft();
            MenuScreen.Flags[0].Update();

            // one who readies with the last colour, one more ready, then the first no longer ready
            Press(0, "menu_select");
            Press(2, "menu_select");
            Press(0, "menu_select");
            // After player 0 un-readies, its colour must return to the pool of flag 1, which was
            // never ready, giving eight colours.
            Assert.Equal(8, MenuScreen.Flags[1].ColorSelect.Colors.Count);

            // one who was never ready leaves
            Game1.Input[1].Disconnected = true;
            // A flag that was never ready must not hand a colour back when it leaves. Otherwise
            // flag 0's list would hold a duplicate.
            MenuScreen.Flags[1].Update();
            Game1.Input[1].Disconnected = false;
            List<Color> colors = MenuScreen.Flags[0].ColorSelect.Colors;
            Assert.Equal(colors.Distinct().Count(), colors.Count);
        }
    }
}
