/*
 * Tests networking, lobby, Workshop and avatar code against the Steam API. Callbacks are pumped by
 * running single game frames or by polling ReadMessages. The local Steam ID is used for the remote
 * side, so packets return to the same process. Other lobby members are created by writing member
 * files into the folder named by an environment variable, each file name built from a fixed base
 * plus the id of a started sleep process. Tests that create lobbies, processes or entities release
 * them afterwards, mostly in finally blocks.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using GalriTro.Manager;
using GalriTro.Network;
using GalriTro.Tools;
using ICSharpCode.SharpZipLib.Zip;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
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
            // A connection for the local ID, matching the ID the peer below carries, so packets
            // that come back are routed to that peer.
            networker.connections.Add(new Connection(me, false));
            var peer = new NetworkPeer("0", new Vector2(64, 64), 0.2f, new Rectangle(64, 64, 16, 16), 1, Color.Red, false, Player.Ability.None, -1, me);
            networker.peers.Add(peer);
            var client = new ClientPeer("0", new Vector2(32, 32), 0.2f, new Rectangle(32, 32, 16, 16), 0, Color.Blue, false, Player.Ability.None, -1, networker);
            networker.client = client;
            networker.ReadMessages();

            client.SwitchState(Player.State.Dead);
            // Polls up to 50 times at 10 ms, about half a second, and stops as soon as the peer
            // shows Dead, because delivery is not immediate.
            for (int i = 0; i < 50 && peer.PlayerState != Player.State.Dead; i++)
            {
                Thread.Sleep(10);
                networker.ReadMessages();
            }

            Assert.Equal(Player.State.Dead, peer.PlayerState);
            // The round trip must leave the connection reported as live.
            Assert.True(networker.CheckConnection());
            // Empties the static entity list before the next test.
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
            // Fixes the static time scale, and the delta at one sixtieth of a second, so ten
            // Updates move the tile by a nonzero amount.
            Game1.TimeScale = 1;
            Game1.Delta = 1 / 60.0;
            for (int i = 0; i < 10; i++)
                smash.Update(new GameTime());

            // The same X with a larger Y means the tile moved straight down on screen, not off
            // along the angle it was sent as.
            Assert.Equal(start.X, smash.Position.X);
            Assert.True(smash.Position.Y > start.Y);
            EntityManager.RemoveAll();
        }

        [Fact]
        public void LobbyDataTheLeaderWritesIsWhatMembersRead()
        {
            // Lobby creation finishes on a callback, so one frame is run before the checks.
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
                // Initializing and disposing the menu as leader writes the settings to the lobby.
                // One more frame lets that land before "playerSelect" is read back as the string
                // "True".
                var menu = new MenuScreen(fixture.ScreenManager, "Chasm", "Tundra");
                menu.Initialize(null);
                menu.Dispose();
                fixture.Game.RunOneFrame();
                Assert.Equal(bool.TrueString, SteamMatchmaking.GetLobbyData(SteamLobby.ID, "playerSelect"));

                // The local values are overwritten, so LoadGameSettings can only bring the earlier
                // ones back from the lobby data.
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
                // The lobby and both static flags are shared by every test in the collection, so
                // they are reset even when an assert fails.
                SteamLobby.Leave();
                GameSettings.LimitedAbilities = GameSettings.CanSteal = false;
            }
        }

        [Fact]
        public void AWorkshopLevelPublishedAfterStartIsDownloadedByAJoiner()
        {
            // a level uploaded after the game's Workshop read its list
            string level = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            // The zip holds one "data" entry. Its first line is the texture name, followed by the
            // text of the built-in Chasm level, and both are compared after the download.
            string data = File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "Levels", "Chasm"));
            using (var zip = new ZipOutputStream(File.Create(level)))
            {
                zip.PutNextEntry(new ZipEntry("data"));
                byte[] bytes = Encoding.UTF8.GetBytes("Cave\n" + data);
                zip.Write(bytes, 0, bytes.Length);
            }
            // CreateItem completes on a callback that fills in the new published id. One frame is
            // run so id is set before StartItemUpdate uses it.
            ulong id = 0;
            var created = CallResult<CreateItemResult_t>.Create((result, failure) => id = result.m_nPublishedFileId.m_PublishedFileId);
            created.Set(SteamUGC.CreateItem(SteamUtils.GetAppID(), EWorkshopFileType.k_EWorkshopFileTypeCommunity));
            fixture.Game.RunOneFrame();
            UGCUpdateHandle_t update = SteamUGC.StartItemUpdate(SteamUtils.GetAppID(), new PublishedFileId_t(id));
            SteamUGC.SetItemContent(update, level);
            SteamUGC.SubmitItemUpdate(update, "");

            // the leader picks it; another player, who joined first, owns the lobby once this process leaves and joins again
            SteamLobby.Create(ELobbyType.k_ELobbyTypePublic, 4);
            fixture.Game.RunOneFrame();
            CSteamID lobby = SteamLobby.ID;
            // The leader's menu carries the Workshop id, so a member can fetch the level by that
            // id.
            var leader = new MenuScreen(fixture.ScreenManager, "Late", "Cave", data) { workshopID = id };
            leader.Initialize(null);
            leader.Dispose();
            fixture.Game.RunOneFrame();
            using Process other = Process.Start("sleep", "60");
            try
            {
                // Its Joined value of 0 is earlier than the time recorded for this process, which
                // makes that member the earliest one.
                File.WriteAllText(Path.Combine(Environment.GetEnvironmentVariable("STEAM_STANDIN_DIR"), "lobbies", lobby.ToString(), "members", (0x0110000100000000UL + (ulong)other.Id) + ".json"), "{\"Joined\":0}");
                SteamLobby.Leave();
                SteamMatchmaking.JoinLobby(lobby);
                // Several frames are run so the join, and what follows it, completes before the
                // checks.
                for (int i = 0; i < 4; i++)
                    fixture.Game.RunOneFrame();

                Assert.False(SteamLobby.IsLeader);
                Assert.IsType<MenuScreen>(fixture.ScreenManager.GetCurrentScreen());
                // The downloaded item is looked up by published id. Its texture and level text
                // must match what was zipped.
                WorkshopItem item = Workshop.itemContent.Find(entry => entry.publishID == id);
                Assert.Equal("Cave", item.texture);
                Assert.Equal(data, item.levelData);
            }
            finally
            {
                SteamLobby.Leave();
                other.Kill();
            }
        }

        [Fact]
        public void LobbyScreensMakeEachAvatarTextureOnceAndReleaseItWhenTheyClose()
        {
            int avatar = SteamFriends.GetLargeFriendAvatar(SteamUser.GetSteamID());
            var lobby = new OnlineLobby(fixture.ScreenManager, false);
            var menu = new MenuScreen(fixture.ScreenManager, "Chasm", "Tundra");
            // Each screen keeps its own cache. Asking twice for the same avatar handle gives the
            // same texture object, and disposing a screen disposes the textures it made.
            Texture2D lobbyAvatar = lobby.GetImageAsTexture2D(avatar);
            Texture2D menuAvatar = menu.GetImageAsTexture2D(avatar);

            Assert.Same(lobbyAvatar, lobby.GetImageAsTexture2D(avatar));
            Assert.Same(menuAvatar, menu.GetImageAsTexture2D(avatar));
            lobby.Dispose();
            menu.Dispose();
            Assert.True(lobbyAvatar.IsDisposed && menuAvatar.IsDisposed);
        }

        [Fact]
        public void PlayerSelectOfAFullLobbyDrawsAtLargeScale()
        {
            fixture.ScreenManager.ChangeScreen(new MainMenuScreen(fixture.ScreenManager, false));
            SteamLobby.Create(ELobbyType.k_ELobbyTypePrivate, 8);
            fixture.Game.RunOneFrame();
            var others = new Process[7];
            // Scale is static, so it is saved here and restored in finally.
            int scale = Settings.Scale;
            try
            {
                for (int i = 0; i < others.Length; i++)
                {
                    others[i] = Process.Start("sleep", "60");
                    // Seven members besides this process fill the 8-slot lobby. Each Joined value
                    // is the current tick count plus i, so no two members share a join time.
                    File.WriteAllText(Path.Combine(Environment.GetEnvironmentVariable("STEAM_STANDIN_DIR"), "lobbies", SteamLobby.ID.ToString(), "members", (0x0110000100000000UL + (ulong)others[i].Id) + ".json"), "{\"Joined\":" + (DateTime.UtcNow.Ticks + i) + "}");
                }
                fixture.Game.RunOneFrame();
                var menu = new MenuScreen(fixture.ScreenManager, "Chasm", "Tundra");
                menu.Initialize(null);
                // Scale 3 is set after Initialize and just before Draw, so drawing runs with eight
                // players at the large scale.
                Settings.Scale = 3;

                menu.Draw(Game1.spriteBatch);

                // members counts the seven other players, not this process.
                Assert.Equal(7, menu.members.Count);
                menu.Dispose();
            }
            finally
            {
                Settings.Scale = scale;
                SteamLobby.Leave();
                foreach (Process other in others)
                    other?.Kill();
            }
        }
    }
}
