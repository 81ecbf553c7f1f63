/*
 * Checks the order of screen lifecycle calls in GameScreenManager. A recording screen appends a
 * line to a log that all screens in a test share, so each test compares one list. The first test
 * pushes an overlay onto a running screen and then quits it. The second replaces a two-screen
 * stack and then exits. The manager is built from two nulls and drawn with a null batch, which the
 * recording screen never touches.
 */
using System.Collections.Generic;
using GalriTro.Manager;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Xunit;

namespace GalriTro.Tests
{
    public class GameScreenManagerTests
    {
        /// <summary>
        /// Each call is written as "&lt;name&gt; &lt;verb&gt;" to the log it shares with the other
        /// screens of the same test. This lets the order across screens be asserted as a single
        /// list.
        /// </summary>
        private class Screen : IGameScreen
        {
            private readonly string name;
            private readonly List<string> log;

            public Screen(string name, List<string> log)
            {
                this.name = name;
                this.log = log;
            }

            /// <summary>
            /// Set only by Pause and Resume, so a test can check the flag after reading the log.
            /// </summary>
            public bool IsPaused { get; private set; }
            public void Pause() { IsPaused = true; log.Add(name + " paused"); }
            public void Resume() { IsPaused = false; log.Add(name + " resumed"); }
            public void Initialize(ContentManager contentManager) => log.Add(name + " initialized");
            public void Update(GameTime gameTime) => log.Add(name + " updated");
            public void Draw(SpriteBatch spriteBatch) => log.Add(name + " drawn");
            public void HandleInput(GameTime gameTime) => log.Add(name + " input");
            public void Dispose() => log.Add(name + " disposed");
        }

        [Fact]
        public void PushAndQuitPauseAndResumeTheScreenBelow()
        {
            var log = new List<string>();
            var manager = new GameScreenManager(null, null);
            var game = new Screen("game", log);
            var pause = new Screen("pause", log);

            manager.ChangeScreen(game);
            manager.PushScreen(pause);
            manager.Update(new GameTime());
            manager.HandleInput(new GameTime());
            manager.Draw(null);
            manager.QuitCurrentScreen();

            // The push pauses the screen below before the new screen is initialized. Update and
            // HandleInput reach only the top screen. Draw reaches both screens, bottom to top.
            // Quitting disposes the top screen and then resumes the one below.
            Assert.Equal(new[] { "game initialized", "game paused", "pause initialized", "pause updated", "pause input",
                                 "game drawn", "pause drawn", "pause disposed", "game resumed" }, log);
            Assert.Same(game, manager.GetCurrentScreen());
            Assert.False(game.IsPaused);
        }

        [Fact]
        public void ChangeScreenDisposesEveryScreenBeforeTheNewOneStarts()
        {
            var log = new List<string>();
            var manager = new GameScreenManager(null, null);
            bool exited = false;
            manager.OnGameExit += () => exited = true;

            manager.ChangeScreen(new Screen("menu", log));
            manager.PushScreen(new Screen("options", log));
            manager.ChangeScreen(new Screen("level", log));
            manager.Exit();

            // ChangeScreen disposes the stack from the top down, options then menu, before level
            // is initialized. The paused menu is never resumed on the way out.
            Assert.Equal(new[] { "menu initialized", "menu paused", "options initialized", "options disposed", "menu disposed", "level initialized" }, log);
            // Exit raises OnGameExit but leaves the single level screen on the stack.
            Assert.Single(manager.GameScreens);
            Assert.True(exited);
        }
    }
}
