/*
 * Holds the game screens in GameScreens, with the last element as the active screen. Update and
 * HandleInput reach only that screen, while Draw goes through the whole list in order. PushScreen
 * pauses the current top before adding the new screen, and PopScreen and QuitCurrentScreen resume
 * whichever screen ends up on top afterwards. Each screen is initialized with the ContentManager
 * given to the constructor as it is added. ChangeScreen and Dispose empty the stack top first,
 * disposing each screen.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using System;
using System.Collections.Generic;

namespace GalriTro.Manager
{
    /// <summary>
    /// Keeps the game screens as a stack: the top one is updated and handles input, all are drawn.
    /// </summary>
    class GameScreenManager : IGameScreenManager
    {
        private readonly ContentManager contentManager;

        public List<IGameScreen> GameScreens { get; } = new List<IGameScreen>();

        public event Action OnGameExit;

        public GameScreenManager(SpriteBatch spriteBatch, ContentManager contentManager)
        {
            this.contentManager = contentManager;
        }

        public void ChangeScreen(IGameScreen screen)
        {
            RemoveAllScreens();
            AddScreen(screen);
        }

        public void PushScreen(IGameScreen screen)
        {
            PauseCurrentScreen();
            AddScreen(screen);
        }

        public void PauseCurrentScreen()
        {
            GetCurrentScreen()?.Pause();
        }

        public void PopScreen()
        {
            // On an empty stack nothing is removed and the resume below finds no screen, so the
            // call does nothing. The removed screen is not disposed here, unlike in
            // QuitCurrentScreen.
            if (GameScreens.Count > 0)
                GameScreens.RemoveAt(GameScreens.Count - 1);

            GetCurrentScreen()?.Resume();
        }

        public IGameScreen GetCurrentScreen()
        {
            return GameScreens.Count > 0 ? GameScreens[GameScreens.Count - 1] : null;
        }

        public void QuitCurrentScreen()
        {
            IGameScreen screen = GetCurrentScreen();
            if (screen == null)
                return;

            GameScreens.Remove(screen);
            screen.Dispose();
            // The screen that was below the quit one is now the top and is resumed.
            GetCurrentScreen()?.Resume();
        }

        public void Update(GameTime gameTime)
        {
            GetCurrentScreen()?.Update(gameTime);
        }

        public void Draw(SpriteBatch spriteBatch)
        {
            // Iterates a copy, so a Draw that adds or removes screens cannot break the loop. List
            // order means the bottom screen is drawn first and the top one last, over the others.
            foreach (IGameScreen screen in GameScreens.ToArray())
                screen.Draw(spriteBatch);
        }

        public void HandleInput(GameTime gameTime)
        {
            GetCurrentScreen()?.HandleInput(gameTime);
        }

        public void Exit()
        {
            // Only raises the event; with no subscriber nothing happens.
            OnGameExit?.Invoke();
        }

        public void Dispose()
        {
            RemoveAllScreens();
        }

        private void AddScreen(IGameScreen screen)
        {
            GameScreens.Add(screen);
            // The screen is in the list before Initialize runs, so GetCurrentScreen already
            // returns it during its own initialization.
            screen.Initialize(contentManager);
        }

        private void RemoveAllScreens()
        {
            // Takes the top screen out of the list before disposing it. Screens are therefore
            // disposed in reverse order of adding.
            while (GameScreens.Count > 0)
            {
                IGameScreen screen = GameScreens[GameScreens.Count - 1];
                GameScreens.RemoveAt(GameScreens.Count - 1);
                screen.Dispose();
            }
        }
    }
}
