using System.Linq;
using System.Threading;
using GalriTro.Manager;
using GalriTro.Network;
using GalriTro.Tools;
using Microsoft.Xna.Framework;
using Steamworks;
using Xunit;

namespace GalriTro.Tests
{
    [Collection("Game")]
    public class OnlineTests
    {
        private readonly GameFixture fixture;

        public OnlineTests(GameFixture fixture)
        {
            this.fixture = fixture;
        }

        [Fact]
        public void ClientPeerStateReachesTheNetworkPeerOfItsSender()
        {
            // This process is its own remote player: the P2P packet goes out and comes back through the stand-in's socket.
            CSteamID me = SteamUser.GetSteamID();
            Sprite sprite = SpriteManager.GetSprite("Player");
            SpriteManager.AddSprite("0", sprite.Texture, sprite.Origin, sprite.Columns, sprite.Rows);
            var networker = new Networker();
            networker.connections.Add(new Connection(me, false));
            var peer = new NetworkPeer("0", new Vector2(64, 64), 0.2f, new Rectangle(64, 64, 16, 16), 1, Color.Red, false, Player.Ability.None, -1, me);
            networker.peers.Add(peer);
            var client = new ClientPeer("0", new Vector2(32, 32), 0.2f, new Rectangle(32, 32, 16, 16), 0, Color.Blue, false, Player.Ability.None, -1, networker);
            networker.client = client;
            networker.ReadMessages();

            client.SwitchState(Player.State.Dead);
            for (int i = 0; i < 50 && peer.PlayerState != Player.State.Dead; i++)
            {
                Thread.Sleep(10);
                networker.ReadMessages();
            }

            Assert.Equal(Player.State.Dead, peer.PlayerState);
            Assert.True(networker.CheckConnection());
            EntityManager.RemoveAll();
        }

        [Fact]
        public void SmashTriggeredOnOneSideMovesTheSameTileStraightOnTheOther()
        {
            EntityManager.RemoveAll();
            new Map().InitilizeMap("Tragedy", "Molten");
            var networker = new Networker();
            networker.connections.Add(new Connection(SteamUser.GetSteamID(), false));
            networker.LoadTiles();
            ExtraTiles smash = Map.ExtraTiles.First(tile => tile.smash && tile.index == 0);
            Vector2 start = smash.Position;

            // what a bullet does on the shooter's side: the tile goes down, the others hear it as an angle
            smash.SmashTriggered(smash.uniqueID, 1);
            for (int i = 0; i < 50 && smash.velocity == Vector2.Zero; i++)
            {
                Thread.Sleep(10);
                networker.ReadMessages();
            }
            Game1.TimeScale = 1;
            Game1.Delta = 1 / 60.0;
            for (int i = 0; i < 10; i++)
                smash.Update(new GameTime());

            Assert.Equal(start.X, smash.Position.X);
            Assert.True(smash.Position.Y > start.Y);
            EntityManager.RemoveAll();
        }

        [Fact]
        public void LobbyDataTheLeaderWritesIsWhatMembersRead()
        {
            SteamLobby.Create(ELobbyType.k_ELobbyTypePrivate, 4);
            fixture.Game.RunOneFrame();
            try
            {
                Assert.True(SteamLobby.IsLeader);
                Assert.Equal(SteamFriends.GetFriendPersonaName(SteamUser.GetSteamID()) + "'s Lobby", SteamLobby.LobbyName);

                GameSettings.Gamemode = Mode.NoChill;
                GameSettings.Rounds = 7;
                GameSettings.CanSteal = true;
                GameSettings.LimitedAbilities = true;
                var menu = new MenuScreen(fixture.ScreenManager, "Chasm", "Tundra");
                menu.Initialize(null);
                menu.Dispose();
                Assert.Equal(bool.TrueString, SteamMatchmaking.GetLobbyData(SteamLobby.ID, "playerSelect"));

                GameSettings.Gamemode = Mode.LastManStanding;
                GameSettings.Rounds = 1;
                GameSettings.CanSteal = false;
                GameSettings.LimitedAbilities = false;
                SteamLobby.LoadGameSettings();

                Assert.Equal(Mode.NoChill, GameSettings.Gamemode);
                Assert.Equal(7, GameSettings.Rounds);
                Assert.True(GameSettings.CanSteal);
                Assert.True(GameSettings.LimitedAbilities);
            }
            finally
            {
                SteamLobby.Leave();
                GameSettings.LimitedAbilities = GameSettings.CanSteal = false;
            }
        }
    }
}
