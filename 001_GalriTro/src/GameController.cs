/*
 * Runs the round flow of a match between the players held by EntityManager. Initialize gives each
 * player a stats panel and a score panel, scans the tile map for open ground spots and wall-side
 * spots, and in one-bullet mode either drops a single ammo pickup or hands the bullet to one
 * player. Update runs each frame: it sounds the alarm when the countdown ends, spawns ability
 * pickups on the host, applies the active mode's round-end and match-win rules, and advances the
 * score reveal after a win. Draw shows READY/GO and stats during play, or the winner banner and
 * ScoreContainer panels after a win. The timers and SlowMotion are static, so constructing a new
 * controller resets them for every caller.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Steamworks;
using NetPackage;
using GalriTro.Tools;
using GalriTro.Manager;
using GalriTro.Time;
using GalriTro.Network;

namespace GalriTro
{
    /// <summary>
    /// Initialize must run once after the players are in EntityManager and the map is loaded, and
    /// networker must be set before it if the starting bullet or ammo state is to be broadcast.
    /// </summary>
    class GameController
    {
        #region Fields and Properties

        /// <summary>
        /// Scratch list reused every frame: first the players still standing, then the players who
        /// reached the target score. Draw reads what is left in it, so empty means "COMPUTER WON!"
        /// and two or more means a draw.
        /// </summary>
        private readonly List<string> winnerNames;
        /// <summary>
        /// Outline animations that ScoreContainer.Draw appends as each kill or death icon is
        /// revealed; drawn here and repositioned by the containers.
        /// </summary>
        private readonly List<ScanOutline> boxes;
        private readonly float[] expIncr = new float[Game1.Input.Length];
        /// <summary>
        /// Text drawn on the previous frame; Draw compares against it to spot the READY to GO
        /// switch and restart the fade.
        /// </summary>
        private string lastText;
        private float textAlpha;
        private float textScale;
        /// <summary>
        /// Grows by a tenth of the screen width per Draw call until it covers the screen, e.g. 128
        /// px per call on a 1280-wide screen, so 10 calls.
        /// </summary>
        private float bannerWidth;

        /// <summary>
        /// True from the moment a round ends until StartNewRound; in LastManStanding it also keeps
        /// the surviving player from being awarded a point on every later frame.
        /// </summary>
        public static bool SlowMotion;
        /// <summary>
        /// Set once a player reaches the target; this class never sets it back to false.
        /// </summary>
        public bool winner;
        /// <summary>
        /// Set 500 ms after a pause or action press once the score reveal has finished.
        /// </summary>
        public bool PressedStart;
        /// <summary>
        /// Set by the first press after the reveal; switches the prompt from 500 ms blinking to
        /// delay-based blinking.
        /// </summary>
        private bool trigger;

        /// <summary>
        /// Counted in Initialize; gives each player's panel index and bounds the bullet-holder
        /// index in round.
        /// </summary>
        public static int TotalPlayers;

        /// <summary>
        /// Milliseconds accumulated after the reveal, used both for the idle blink and for the wait
        /// after a press.
        /// </summary>
        private int timeTrigger;
        private bool visible;
        /// <summary>
        /// Accumulates unscaled frame delta and toggles the prompt each time it passes 1.
        /// </summary>
        private float delay;
        /// <summary>
        /// Index, in EntityManager order, of the player who gets the single bullet this round;
        /// StartNewRound cycles it.
        /// </summary>
        private int round;
        /// <summary>
        /// Reveal counter that rises from 0 to maxEffect after a win; panels show icons and numbers
        /// up to its integer part.
        /// </summary>
        private float addEffect;
        /// <summary>
        /// Integer part of addEffect at the previous Draw, so each reveal step adds its outlines
        /// only once.
        /// </summary>
        private int lastEffect;
        /// <summary>
        /// Highest kill or death count among players, computed after a win; zero means it has not
        /// been computed yet.
        /// </summary>
        private int maxEffect;
        private float timeSinceAbiltySpawn;

        private Color color;
        private readonly Random rand;

        /// <summary>
        /// Pixel positions (tile x 16) of open cells standing on ground, used as bullet spawn
        /// spots; possibleTargetPoints holds interior open cells beside a wall.
        /// </summary>
        private List<Point> possiblePositions;
        private List<Point> possibleTargetPoints;

        public static Timer CountdownTimer;
        public static Timer SlowmotionTimer;
        public static Timer NewRoundTimer;

        /// <summary>
        /// Raised on the host or offline with the new pickup's position truncated to short and its
        /// index as a byte.
        /// </summary>
        public Action<short, short, byte> AbilitySpawned;
        private List<StatsContainer> containers;
        private List<ScoreContainer> scoreContainers;

        /// <summary>
        /// Null in local play; every broadcast and pickup subscription is skipped then.
        /// </summary>
        public Networker networker;

        public bool Winner => winner;

        #endregion

        #region Initialization

        public GameController()
        {
            CountdownTimer = new Timer(0);
            SlowmotionTimer = new Timer(0);
            NewRoundTimer = new Timer(0);
            TotalPlayers = 0;
            // Seeded from this instance's hash code rather than the clock.
            rand = new Random(GetHashCode());
            winnerNames = new List<string>();
            boxes = new List<ScanOutline>();
            // TotalPlayers was just set to 0, so this is Next(0, 1) and always yields 0;
            // Initialize picks the real value.
            round = rand.Next(0, TotalPlayers+1);
            containers = new List<StatsContainer>();
            scoreContainers = new List<ScoreContainer>();
        }

        public void Initialize()
        {
            // Each non-null player takes the next panel index; the later j counters walk the same
            // order so that j == round names the same player.
            foreach(Player player in EntityManager.GetEntitiesWithId((int)EntityID.Player))
            {
                if (player != null)
                {
                    containers.Add(new StatsContainer(TotalPlayers, player, GameSettings.Rounds));
                    scoreContainers.Add(new ScoreContainer(TotalPlayers, player));
                    TotalPlayers++;
                }
            }

            possiblePositions = new List<Point>();
            possibleTargetPoints = new List<Point>();

            // Ids of extra tiles that are solid or spikes but not fragile; IndexOf keeps each id
            // once. These count as ground but are never spawn cells themselves.
            List<int> disabledTiles = new List<int>();
            foreach (ExtraTiles tile in Map.ExtraTiles)
            {
                if (tile.solid || tile.spike)
                {
                    if (disabledTiles.IndexOf(tile.tileID) == -1 && !tile.fragile)
                    {
                        disabledTiles.Add(tile.tileID);
                    }
                }
            }
            // Ids of solid collision tiles, also deduplicated.
            List<int> solidTiles = new List<int>();
            foreach (CollisionTiles tile in Map.CollisionTiles)
            {
                if (tile.solid && solidTiles.IndexOf(tile.tileID) == -1)
                {
                    solidTiles.Add(tile.tileID);
                }
            }
            // Tiles is indexed [row, column], so dimension 1 is the x range and dimension 0 the y
            // range.
            for (int x = 0; x < Map.Tiles.GetLength(1); x++)
            {
                for (int y = 0; y < Map.Tiles.GetLength(0); y++)
                {
                    // A cell qualifies when it and the cell above are not solid and its entity
                    // layer holds no disabled tile; the row above is clamped to 0, so the top row
                    // tests itself.
                    if (!solidTiles.Contains(Map.Tiles[y, x]) && !disabledTiles.Contains(Map.Entities[y, x]) && !solidTiles.Contains(Map.Tiles[Math.Max(y - 1, 0), x]))
                    {
                        // It also needs ground below, either a solid tile or a disabled entity. On
                        // the bottom row the clamp makes this test the same cell, which the outer
                        // check already found open, so bottom-row cells never qualify.
                        if (solidTiles.Contains(Map.Tiles[Math.Min(y + 1, Map.Tiles.GetLength(0) - 1), x]) || disabledTiles.Contains(Map.Entities[Math.Min(y + 1, Map.Tiles.GetLength(0) - 1), x]))
                        {
                            // Rejects spots near a player: the 64x64 box starts two tiles up and
                            // left, e.g. tile (10, 5) gives Point(160, 80) and a test box at (128,
                            // 48).
                            if (!Tools.Scripts.PlaceMeetingPosition(x * 16 - 32, y * 16 - 32, 64, 64, EntityManager.GetEntitiesWithId((int)EntityID.Player), GetHashCode()))
                            {
                                possiblePositions.Add(new Point(x * 16, y * 16));
                            }
                        }
                    }
                    // Target points skip the outer border so x - 1 and x + 1 stay inside the
                    // array, and need a solid tile or disabled entity directly left or right.
                    if (x > 0 && y > 0 && x < Map.Tiles.GetLength(1) - 1 && y < Map.Tiles.GetLength(0) - 1 && !solidTiles.Contains(Map.Tiles[y, x]) && !disabledTiles.Contains(Map.Entities[y, x]))
                    {
                        if (solidTiles.Contains(Map.Tiles[y, x - 1]) || disabledTiles.Contains(Map.Entities[y, x - 1]) || solidTiles.Contains(Map.Tiles[y, x + 1]) || disabledTiles.Contains(Map.Entities[y, x + 1]))
                        {
                            possibleTargetPoints.Add(new Point(x * 16, y * 16));
                        }
                    }
                }
            }
            // Shuffling makes the walk below start from a random spot rather than scanning the map
            // in column order.
            Tools.Scripts.Shuffle(possiblePositions);
            Tools.Scripts.Shuffle(possibleTargetPoints);
            // Picks the first bullet holder, e.g. with 3 players one of 0, 1 or 2.
            round = rand.Next(0, TotalPlayers);
            //Setting one bullet on map
            if (GameSettings.OneBullet)
            {
                if (GameSettings.RandomSpawn)
                {
                    // Only the lobby leader or an offline game places the bullet; clients get it
                    // through the CreateBullet packet.
                    if ((SteamLobby.InLobby && SteamLobby.IsLeader) || !SteamLobby.InLobby)
                    {
                        // Walks the shuffled spots and accepts each with a 5% chance. After a miss
                        // at the last index, i is set to -1 and then incremented, so the walk
                        // wraps back to index 0.
                        int i = 0;
                        while (true)
                        {
                            if (rand.NextDouble() < 0.05)
                            {
                                // A 6x6 pickup box anchored on the chosen spot.
                                BulletPickup bullet = new BulletPickup("Ammo", new Vector2(possiblePositions[i].X, possiblePositions[i].Y), 0.15f, new Rectangle(possiblePositions[i].X, possiblePositions[i].Y, 6, 6), Vector2.Zero, new Color(255, 0, 255), true);
                                EntityManager.AddEntity(bullet);
                                if (networker != null)
                                {
                                    // The host listens for pickups and sends the new bullet
                                    // reliably with its NetID so peers create the same entity.
                                    bullet.PickedUp += networker.client.OnBulletPicked;
                                    networker.BroadcastPackage(new CreateBullet(bullet.Position.X, bullet.Position.Y, bullet.Velocity.X, bullet.Velocity.Y, bullet.NetID, true), EP2PSend.k_EP2PSendReliable);
                                }
                                break;
                            }
                            else if (i >= possiblePositions.Count - 1)
                            {
                                i = -1;
                            }
                            i++;
                        }
                    }
                }
                else
                {
                    int j = 0;
                    foreach (Player player in EntityManager.GetEntitiesWithId((int)EntityID.Player))
                    {
                        if (player != null)
                        {
                            // On clients the holder flags are left untouched and only j advances,
                            // keeping the count in step with the host.
                            if ((SteamLobby.InLobby && SteamLobby.IsLeader) || !SteamLobby.InLobby)
                            {
                                if (j == round)
                                {
                                    player.HasBullet = true;
                                }
                                else
                                {
                                    player.HasBullet = false;
                                }
                                // The type test is an exact match, so only players whose runtime
                                // type is NetworkPeer get their ammo state sent, keyed by Steam
                                // user id.
                                if (networker != null && player.GetType() == typeof(NetworkPeer))
                                {
                                    networker.BroadcastPackage(new AmmoState(player.HasBullet, ((NetworkPeer)player).userID.m_SteamID), EP2PSend.k_EP2PSendReliable);
                                }
                            }
                            j++;
                        }
                    }
                }
            }
        }
        #endregion

        public void Dispose()
        {
            CountdownTimer.Dispose();
            NewRoundTimer.Dispose();
            SlowmotionTimer.Dispose();
        }

        public void StartCountdown(float timeInSeconds)
        {
            // Seconds become the timer's milliseconds, e.g. 2 becomes 2000.
            CountdownTimer.Interval = (int)(timeInSeconds * 1000);
            CountdownTimer.Start();
        }

        public void Update(GameTime gameTime)
        {
            // Stopping right away means the alarm plays once per countdown.
            if(CountdownTimer.Elapsed)
            {
                SoundEffectManager.PlaySound("RoundAlarm");
                CountdownTimer.Stop();
            }
            int abilitiesOnMap = 0;
            // Counts the non-null entities returned for this id, iterated as AbilityPickup.
            foreach(AbilityPickup entity in EntityManager.GetEntitiesWithId(50))
            {
                if(entity != null)
                {
                    abilitiesOnMap++;
                }
            }
            if ((SteamLobby.InLobby && SteamLobby.IsLeader) || !SteamLobby.InLobby)
            {
                // Spawning continues while the count is below players + 1, e.g. under 5 pickups
                // with 4 players.
                if (GameSettings.LimitedAbilities && abilitiesOnMap < TotalPlayers+1)
                {
                    timeSinceAbiltySpawn += (float)gameTime.ElapsedGameTime.TotalMilliseconds;
                    // The factor min(1, t/10000) has to exceed 0.95 before the product can, so
                    // nothing spawns in the first 9.5 s after the last spawn; from 10 s on each
                    // frame has a 5% chance.
                    if (rand.NextDouble() * Math.Min(1, timeSinceAbiltySpawn / 10000) > 0.95f)
                    {
                        // The index is drawn from Next(0, Width/20 - 1), e.g. a 200-pixel-wide
                        // sheet gives indices 0 to 8.
                        AbilityPickup pickup = new AbilityPickup(Vector2.Zero, rand.Next(0, (SpriteManager.GetSprite("Abilities").Width / 20) - 1), 0.55f);
                        // The clock restarts even if the pickup turns out inactive.
                        timeSinceAbiltySpawn = 0;
                        // The pickup is built at Vector2.Zero and its final position is read from
                        // the pickup itself; inactive ones are neither added nor announced.
                        if (pickup.IsActive)
                        {
                            EntityManager.AddEntity(pickup);
                            AbilitySpawned?.Invoke((short)pickup.Position.X, (short)pickup.Position.Y, (byte)pickup.index);
                        }
                    }
                }
            }
            
            // Prompt handling starts only once the reveal has reached its end.
            if (addEffect == maxEffect && winner)
            {
                timeTrigger+= gameTime.ElapsedGameTime.Milliseconds;

                if (trigger)
                {
                    // Dividing by TimeScale keeps the blink at real speed while the game runs in
                    // slow motion.
                    delay += (float)(Game1.Delta/Game1.TimeScale);

                    if (delay >= 1)
                    {
                        delay -= 1;
                        visible = !visible;
                    }
                    // PressedStart is raised once 500 ms have passed since the last press.
                    if (timeTrigger > 500) { PressedStart = true; }

                }
                else
                {
                    // Before any press the prompt blinks every 500 ms.
                    if (timeTrigger > 500)
                    {
                        visible = !visible;
                        timeTrigger = 0;
                    }
                }
                foreach (Player player in EntityManager.GetEntitiesWithId((int)EntityID.Player))
                {
                    if (player != null)
                    {
                        // Any player's pause press or the base action button counts, and each
                        // press restarts the 500 ms wait.
                        if (Game1.Input[player.PlayerIndex].ButtonStates["action_pause"] == Input.InputState.Pressed || Game1.BaseInput.ActionButtonPressed)
                        {
                            trigger = true;
                            timeTrigger = 0;
                        }
                    }
                }

            }

            switch (GameSettings.Gamemode)
            {
                case Mode.LastManStanding:
                    // The round-end timer fires once, starts the next round and is stopped.
                    if (NewRoundTimer.Elapsed)
                    { StartNewRound(); 
                        NewRoundTimer.Stop();
                    }
                    // Players count as standing unless they are in knockback or dead.
                    winnerNames.Clear();
                    foreach (Player player in EntityManager.GetEntitiesWithId((int)EntityID.Player))
                    {
                        if (player != null && player.PlayerState != Player.State.Knockback && player.PlayerState != Player.State.Dead)
                        {
                            winnerNames.Add(player.playerName);
                        }
                    }

                    // The round is over once one player or none is standing.
                    if (winnerNames.Count <= 1)
                    {
                        // The point goes to the last player standing only on the first frame of
                        // the round end; after that SlowMotion is set and the timer runs. If
                        // nobody is standing, no point is given.
                        if (!SlowMotion && !NewRoundTimer.Running)
                        {
                            foreach (Player player in EntityManager.GetEntitiesWithId((int)EntityID.Player))
                            {
                                if (player != null)
                                {
                                    if (winnerNames.Count > 0 && player.playerName == winnerNames[0])
                                    {
                                        player.Points+=1;
                                    }
                                }
                            }
                        }
                        // The list is refilled with the players who reached the target score; the
                        // banner colour follows the last of them.
                        winnerNames.Clear();
                        foreach (Player player in EntityManager.GetEntitiesWithId((int)EntityID.Player))
                        {
                            if (player != null && player.Points >= GameSettings.Rounds)
                            {
                                winnerNames.Add(player.playerName);
                                color = player.PlayerColor;
                            }
                        }
                        // A match win drops time to 1/20 speed and sets winner, which blocks the
                        // new-round branch below.
                        if (!winner && winnerNames.Count > 0)
                        {
                            winner = true;
                            SlowMotion = true;
                            Game1.TimeScale = 0.05f;  
                        }
                        // Otherwise the game runs at half speed and schedules the next round 2000
                        // ms later.
                        if (!winner && !NewRoundTimer.Running)
                        {
                            SlowMotion = true;
                            Game1.TimeScale = 0.5f;
                            NewRoundTimer.Interval = 2000;
                            NewRoundTimer.Start();
                        }
                    }
                    break;
                // Same flow as LastManStanding except no point is awarded here; the match target
                // is checked against Kills.
                case Mode.Deathmatch:
                    if (NewRoundTimer.Elapsed)
                    {
                        StartNewRound();
                        NewRoundTimer.Stop();
                    }
                    winnerNames.Clear();
                    foreach (Player player in EntityManager.GetEntitiesWithId((int)EntityID.Player))
                    {
                        if (player != null && player.PlayerState != Player.State.Knockback && player.PlayerState != Player.State.Dead)
                        {
                            winnerNames.Add(player.playerName);
                        }
                    }
                    if (winnerNames.Count <= 1)
                    {
                        winnerNames.Clear();
                        foreach (Player player in EntityManager.GetEntitiesWithId((int)EntityID.Player))
                        {
                            if (player != null && player.Kills >= GameSettings.Rounds)
                            {
                                winnerNames.Add(player.playerName);
                                color = player.PlayerColor;
                            }
                        }
                        if (!winner && winnerNames.Count > 0)
                        {
                            winner = true;
                            SlowMotion = true;
                            Game1.TimeScale = 0.05f;
                        }
                        if (!winner && !NewRoundTimer.Running)
                        {
                            SlowMotion = true;
                            Game1.TimeScale = 0.5f;
                            NewRoundTimer.Interval = 2000;
                            NewRoundTimer.Start();
                        }
                    }
                    break;
                // No rounds in this mode: a player wins when Kills equals Rounds exactly.
                case Mode.NoChill:
                    winnerNames.Clear();
                    foreach (Player player in EntityManager.GetEntitiesWithId((int)EntityID.Player))
                    {
                        if (player != null)
                        {
                            if (player.Kills == GameSettings.Rounds)
                            {
                                winnerNames.Add(player.playerName);
                                color = player.PlayerColor;
                            }
                        }
                    }
                    // The two count checks together mean exactly one player must hit the target on
                    // the same frame to win.
                    if (winnerNames.Count <= 1 && !winner && winnerNames.Count > 0)
                    {
                        winner = true;
                        SlowMotion = true;
                        Game1.TimeScale = 0.05f;
                    }
                    break;
                default:
                    break;
            }
            // On the first frame after a win, maxEffect becomes the highest kill or death count;
            // once it is above zero this block is skipped.
            if (winner && maxEffect == 0)
            {
                //Check for fire achievement
                int maxKills = 0;
                foreach(Player player in EntityManager.GetEntitiesWithId((int)EntityID.Player))
                {
                    if (player != null)
                    {
                        if(player.Kills > maxEffect) { maxEffect = player.Kills; }
                        // maxKills counts players with at least one kill, but only when Rounds is
                        // above 2; the fire flag needs exactly one such player.
                        if(player.Kills > 0 && GameSettings.Rounds > 2) { maxKills++; }
                        if(player.Deaths > maxEffect) { maxEffect = player.Deaths; }
                    }
                }
                // Stats are updated only while Steam is running: one counter per mode, and
                // storeStats asks for them to be saved.
                if (Game1.IsSteamRunning)
                {
                    if(maxKills == 1) { Game1.StatsAndAchievements.fire = true; }
                    switch (GameSettings.Gamemode)
                    {
                        case Mode.Deathmatch:
                            Game1.StatsAndAchievements.deathmatch++;
                            break;
                        case Mode.LastManStanding:
                            Game1.StatsAndAchievements.lastmanstanding++;
                            break;
                        case Mode.NoChill:
                            Game1.StatsAndAchievements.nochill++;
                            break;
                    }
                    Game1.StatsAndAchievements.storeStats = true;
                }
            }
            if (!winner)
            {
                // READY fades at 0.005 per unit of Delta and GO at 0.01, both shrinking by 0.01 in
                // scale.
                if (CountdownTimer.Running)
                {
                    textAlpha -= (float)(Math.Max(0.005f, 0) * Game1.Delta);
                    textScale -= (float)(Math.Max(0.01f, 0) * Game1.Delta);
                }
                else
                {
                    textAlpha -= (float)(Math.Max(0.01f, 0) * Game1.Delta);
                    textScale -= (float)(Math.Max(0.01f, 0) * Game1.Delta);
                }
            }
            else
            {
                // The reveal rises by 0.05 per unit of unscaled delta and stops at maxEffect, e.g.
                // 20 units of Delta per icon step, 80 for a maximum of 4.
                addEffect = Math.Min(addEffect + (float)(0.05d * (Game1.Delta/Game1.TimeScale)), maxEffect);
            }
        }

        public void Draw(SpriteBatch spriteBatch)
        {
            if (winner)
            {
                string winnerText;
                // Outlines are drawn first, beneath the banner and panels.
                if(boxes.Count > 0)
                {
                    foreach(ScanOutline outline in boxes)
                    {
                        outline.Draw(spriteBatch);
                    }
                }
                if (winnerNames.Count == 0)
                {
                    color = Color.Gray;
                    winnerText = "COMPUTER WON!";
                }
                else
                {
                    winnerText = winnerNames[0].ToUpper() + " WON!";
                    if (winnerNames.Count > 1)
                    {
                        color = Color.Gray;
                        winnerText = "ITS A DRAW!";
                    }
                }
                Sprite pixel = SpriteManager.GetSprite("Pixel");
                // The banner is 64 px tall, centred vertically, drawn at half alpha in the
                // winner's colour at depth 0.95, under the text at depth 1.
                bannerWidth = Math.Min(bannerWidth + (Game1.ScreenSize.X*0.1f), Game1.ScreenSize.X);
                spriteBatch.Draw(pixel.Texture, new Vector2(0, Game1.ScreenSize.Y / 2 - 32), null, color * 0.5f, 0, Vector2.Zero, new Vector2(bannerWidth, 64), SpriteEffects.None, 0.95f);
                // The origin is half the measured text size, rounded to whole pixels, so the text
                // is centred on the screen middle.
                spriteBatch.DrawString(Game1.SpriteFontBig, winnerText, new Vector2(Game1.ScreenSize.X / 2, Game1.ScreenSize.Y / 2), Color.White, 0, new Vector2((int)Game1.SpriteFontBig.MeasureString(winnerText).X / 2, (int)Game1.SpriteFontBig.MeasureString(winnerText).Y / 2), 1, SpriteEffects.None, 1);
                // The continue prompt appears only after the reveal finishes and blinks through
                // visible.
                if (addEffect == maxEffect)
                {
                    string start = "Press start to continue!";
                    spriteBatch.DrawString(Game1.SpriteFont, start, new Vector2(Game1.ScreenSize.X / 2, Game1.ScreenSize.Y / 2 + 16), Color.White * 0.5f * (visible ? 1 : 0), 0, new Vector2((Game1.SpriteFont.MeasureString(start).X / 2), 0), 1, SpriteEffects.None, 1);
                }
                // Containers may append outlines to boxes, which this method draws on the next
                // call.
                foreach(ScoreContainer container in scoreContainers)
                {
                    container.Draw(spriteBatch, addEffect, boxes, lastEffect, bannerWidth);
                }
                // Stored after the containers have drawn, so each integer step of addEffect adds
                // its icons once.
                lastEffect = (int)addEffect;
            }
            else
            {
                string text;
                // READY while the countdown runs, GO after it.
                if (CountdownTimer.Running)
                {
                    text = "READY";
                }
                else
                {
                    text = "GO"; 
                }
                // A change of text restarts the fade at full alpha and scale 3, drawn at half
                // (1.5x) and shrinking from there.
                if (text != lastText)
                {
                    textAlpha = 1f;
                    textScale = 3f;
                }
                spriteBatch.DrawString(Game1.SpriteFontBig, text, new Vector2(Game1.ScreenSize.X / 2, Game1.ScreenSize.Y / 2), Color.White * textAlpha, 0, new Vector2((int)Game1.SpriteFontBig.MeasureString(text).X / 2, (int)Game1.SpriteFontBig.MeasureString(text).Y / 2), textScale/2, SpriteEffects.None, 1);
                lastText = text;
                foreach(StatsContainer container in containers)
                {
                    container.Draw(spriteBatch);
                }
            }
        }

        private void StartNewRound()
        {
            // With a single random bullet, every player is reset and put back in Default, every
            // bullet is deactivated, and a new pickup is placed on a freshly shuffled spot.
            if (GameSettings.OneBullet && GameSettings.RandomSpawn)
            {
                foreach (Player player in EntityManager.GetEntitiesWithId((int)EntityID.Player))
                {
                    if (player != null)
                    {
                        player.Reset();
                        player.SwitchState(Player.State.Default);
                    }
                }
                foreach (Entity entity in EntityManager.GetEntitiesWithId((int)EntityID.Bullet))
                {
                    if (entity != null)
                    {
                        entity.IsActive = false;
                    }
                }
                Tools.Scripts.Shuffle(possiblePositions);
                // Same host-only 5% walk with wrap-around as in Initialize.
                if ((SteamLobby.InLobby && SteamLobby.IsLeader) || !SteamLobby.InLobby)
                {
                    int i = 0;
                    while (true)
                    {
                        if (rand.NextDouble() < 0.05)
                        {
                            BulletPickup bullet = new BulletPickup("Ammo", new Vector2(possiblePositions[i].X, possiblePositions[i].Y), 0.15f, new Rectangle(possiblePositions[i].X, possiblePositions[i].Y, 6, 6), Vector2.Zero, new Color(255, 0, 255), true);
                            EntityManager.AddEntity(bullet);
                            if (networker != null)
                            {
                                bullet.PickedUp += networker.client.OnBulletPicked;
                                networker.BroadcastPackage(new CreateBullet(bullet.Position.X, bullet.Position.Y, bullet.Velocity.X, bullet.Velocity.Y, bullet.NetID, true), EP2PSend.k_EP2PSendReliable);
                            }
                            break;
                        }
                        else if (i >= possiblePositions.Count - 1)
                        {
                            i = -1;
                        }
                        i++;
                    }
                }
            }
            else
            {
                // Passes the bullet to the next player in order and wraps, e.g. with 3 players
                // round 2 goes to 0.
                if (round < TotalPlayers - 1)
                {
                    round += 1;
                }
                else
                {
                    round = 0;
                }
                int j = 0;
                foreach (Player player in EntityManager.GetEntitiesWithId((int)EntityID.Player))
                {
                    if (player != null)
                    {
                        player.Reset();
                        // j advances only in one-bullet mode, where it is compared with round.
                        if (GameSettings.OneBullet)
                        {
                            if ((SteamLobby.InLobby && SteamLobby.IsLeader) || !SteamLobby.InLobby)
                            {
                                if (j == round)
                                {
                                    player.HasBullet = true;
                                }
                                else
                                {
                                    player.HasBullet = false;
                                }
                                if (networker != null && player.GetType() == typeof(NetworkPeer))
                                {
                                    networker.BroadcastPackage(new AmmoState(player.HasBullet, ((NetworkPeer)player).userID.m_SteamID), EP2PSend.k_EP2PSendReliable);
                                }
                            }
                            j++;
                        }
                        // The state switch follows Reset for every player, whatever the mode.
                        player.SwitchState(Player.State.Default);
                    }
                }
                // Bullets from the last round are deactivated in both branches.
                foreach (BulletPickup entity in EntityManager.GetEntitiesWithId((int)EntityID.Bullet))
                {
                    if (entity != null)
                    {
                        entity.IsActive = false;
                    }
                }
            }
            // Normal speed comes back and a 2-second countdown starts before play resumes.
            SlowMotion = false;
            Game1.TimeScale = 1;
            StartCountdown(2);
        }
    }

    /// <summary>
    /// Score panel for one player on the win screen; it slides open once the banner reaches its
    /// side and reveals kill and death icons up to the controller's reveal counter.
    /// </summary>
    class ScoreContainer
    {
        #region Fields and Properties

        private readonly Player player;
        private readonly Vector2 position;
        private float expIncr;
        /// <summary>
        /// Eight slots of 160-px-wide panels in two rows around the screen centre, the inner pair
        /// first, then the outer pair. They are computed once, from ScreenSize, when the class is
        /// first used.
        /// </summary>
        private static readonly Point[] Presets = new Point[]
        {
            new Point(Game1.ScreenSize.X / 2 - 161, Game1.ScreenSize.Y / 2 - 1),
            new Point(Game1.ScreenSize.X / 2 + 1, Game1.ScreenSize.Y / 2 - 1),
            new Point(Game1.ScreenSize.X / 2 - 161, Game1.ScreenSize.Y / 2 + 33),
            new Point(Game1.ScreenSize.X / 2 + 1, Game1.ScreenSize.Y / 2 + 33),
            new Point(Game1.ScreenSize.X / 2 - 322, Game1.ScreenSize.Y / 2 - 1),
            new Point(Game1.ScreenSize.X / 2 + 162, Game1.ScreenSize.Y / 2 - 1),
            new Point(Game1.ScreenSize.X / 2 - 322, Game1.ScreenSize.Y / 2 + 33),
            new Point(Game1.ScreenSize.X / 2 + 162, Game1.ScreenSize.Y / 2 + 33)
        };

        #endregion

        #region Initialization

        public ScoreContainer(int index, Player player)
        {
            this.player = player;
            // The index is the player's order from Initialize.
            position = Presets[index].ToVector2();
        }

        #endregion

        public void Draw(SpriteBatch spriteBatch, float addEffect, List<ScanOutline> boxes, float lastEffect, float bannerWidth)
        {
            // Left-side panels start opening 164 px before the banner reaches mid-screen,
            // right-side ones at mid-screen, e.g. at 476 and 640 on a 1280-wide screen.
            if(bannerWidth >= Game1.ScreenSize.X / 2f - ((position.X <= Game1.ScreenSize.X / 2f) ? 164 : 0))
            {
                // Eases toward 130 px by a tenth of the remaining gap per call: 0, 13, 24.7, and
                // so on.
                expIncr = Math.Min(expIncr + (130 - expIncr) * 0.1f, 130);
            }
            Texture2D pixel = SpriteManager.GetSprite("Pixel").Texture;
            // Text alpha follows the panel height and reaches 1 at 98 px.
            float alphaInc = expIncr / 98;
            // Upper-row panels move up by 32 + height so they grow upward from just above the
            // 64-px banner; lower-row panels grow downward.
            spriteBatch.Draw(pixel, position - new Vector2(0, position.Y < Game1.ScreenSize.Y/2 ? 32 + expIncr : 0), null, player.PlayerColor * 0.5f, 0, Vector2.Zero, new Vector2(160, expIncr), SpriteEffects.None, 0.95f);

            //Kills
            spriteBatch.DrawString(Game1.SpriteFont, "Kills " + (((int)addEffect >= player.Kills) ? player.Kills.ToString() : ""), new Vector2((int)position.X + 4, (int)position.Y + 4 - ((position.Y < Game1.ScreenSize.Y/2 ? 32 + expIncr : 0))), Color.White * alphaInc, 0, Vector2.Zero, 1, SpriteEffects.None, 1);
            // Keeps this player's outlines lined up vertically with the moving panel, matched by
            // PlayerIndex.
            if (boxes.Count > 0)
            {
                foreach(ScanOutline outline in boxes)
                {
                    if(outline.index == player.PlayerIndex)
                    {
                        outline.Pos = new Vector2(outline.Pos.X, position.Y - ((position.Y < Game1.ScreenSize.Y / 2 ? 32 + expIncr : 0)));
                    }
                }
            }
            for (int i = 0; i < player.kills; i++)
            {
                int overflow = 0;
                if (i > 28) { overflow = i - 29; }
                int line = (i-overflow) / 10;
                // Only the icon at addEffect - 1 gets an outline, and only on the Draw where the
                // integer part changed, so each reveal step adds at most one kill outline per
                // player.
                if (i == (int)addEffect - 1 && lastEffect != (int)addEffect) { boxes.Add(new ScanOutline("KillsIcon", "KillsIconOutline", 3, new Vector2(position.X + 4 + ((i - overflow) * 16) - (line * 160), position.Y - ((position.Y < Game1.ScreenSize.Y / 2 ? 32 + expIncr : 0))), player.PlayerColor, Color.White, player.PlayerIndex, 18 + (line * 16), 1f, true)); }
            }
            //Deaths
            spriteBatch.DrawString(Game1.SpriteFont, "Deaths " + (((int)addEffect >= player.Deaths) ? player.Deaths.ToString() : ""), new Vector2((int)position.X + 4, (int)position.Y + 68 - (int)(position.Y < Game1.ScreenSize.Y / 2 ? 32 + expIncr : 0)), Color.Black * alphaInc, 0, Vector2.Zero, 1, SpriteEffects.None, 1);
            // Deaths use the same layout 68 px lower, with black outlines and text.
            for (int i = 0; i < player.Deaths; i++)
            {
                int overflow = 0;
                if (i > 28) { overflow = i - 29; }
                int line = (i - overflow) / 10;
                if (i == (int)addEffect - 1 && lastEffect != (int)addEffect) { boxes.Add(new ScanOutline("DeathIcon", "DeathIconOutline", 3, new Vector2(position.X + 4 + ((i - overflow) * 16) - (line * 160), position.Y - ((position.Y < Game1.ScreenSize.Y / 2 ? 32 + expIncr : 0))), player.PlayerColor, Color.Black, player.PlayerIndex, 84 + (line * 16), 1f, true)); }
            }
        }

    }
}
