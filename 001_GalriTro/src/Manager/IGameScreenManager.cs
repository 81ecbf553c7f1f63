/*
 * Contract for managing game screens: change, push and pop operations, pausing, querying or
 * quitting the current screen, a list of held screens, per-frame Update, Draw and HandleInput, an
 * Exit call and an OnGameExit event.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using System;
using System.Collections.Generic;

namespace GalriTro.Manager
{
    /// <summary>
    /// A manager for handling the various game screens.
    /// </summary>
    interface IGameScreenManager : IDisposable
    {
        void ChangeScreen(IGameScreen screen);

        void PushScreen(IGameScreen screen);

        void PauseCurrentScreen();

        void PopScreen();

        IGameScreen GetCurrentScreen();

        void QuitCurrentScreen();

        List<IGameScreen> GameScreens { get; }

        void Update(GameTime gameTime);

        void Draw(SpriteBatch spriteBatch);

        void HandleInput(GameTime gameTime);

        void Exit();

        event System.Action OnGameExit;

    }
}
