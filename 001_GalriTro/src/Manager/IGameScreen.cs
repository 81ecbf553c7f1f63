/*
 * Contract every game screen implements: content loading through Initialize, per-frame Update,
 * HandleInput and Draw, pause and resume with an IsPaused query, and disposal through IDisposable.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using System;

namespace GalriTro.Manager
{
    /// <summary>
    /// The base interface for all game screens.
    /// </summary>
    interface IGameScreen : IDisposable
    {
        bool IsPaused { get; }

        void Pause();

        void Resume();

        void Initialize(ContentManager contentManager);

        void Update(GameTime gameTime);

        void Draw(SpriteBatch spriteBatch);

        void HandleInput(GameTime gameTime);
    }
}
