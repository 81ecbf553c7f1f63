/*
 * A scene entity that draws nothing itself. On each update it asks ParticleSystem to emit glowing
 * particles from a 2×2 area 7 right and 5 down from its position, shading between red and pale
 * yellow.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using GalriTro.Manager;

namespace GalriTro.Tools
{
    class Candle : Entity
    {
        public Candle(Vector2 position)
        : base("Pixel", position, 0.1f, Rectangle.Empty)
        {
            ID = 21;
        }
        public override void Update(GameTime gameTime)
        {
            ParticleSystem.Emitter(new Rectangle((int)Position.X + 7, (int)Position.Y + 5, 2, 2), new Color(234, 47, 47), new Color(255, 254, 179), 0.5f, 2000, 270f, 2, 0, 0.075f, 0.1f, 1.0005f, 0, 1, 0, Layer, "ParticleGlow", Particle.ParticleEffect.FadeInOut, ParticleSystem.Positioning.Random, false, 1);
        }
        public override void Draw(SpriteBatch spriteBatch) { }
    }
}
