/*
 * A menu sprite that shrinks and fades together, since its alpha equals its scale, by Delta/100
 * per Draw call. It sets IsAlive false once the scale reaches 0. A scale of 1 lasts about 100
 * Delta units.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using GalriTro.Manager;

namespace GalriTro.Tools
{
    internal class MenuOrb
    {
        private float scale;
        private readonly float layer;
        private readonly Sprite sprite;
        private readonly Vector2 position;
        public bool IsAlive;

        public MenuOrb(Vector2 position, float scale, float layer)
        {
            this.scale = scale;
            this.layer = layer;
            this.position = position;
            IsAlive = true;
            sprite = SpriteManager.GetSprite("MenuOrb");
        }

        public void Draw(SpriteBatch spriteBatch)
        {
            // Shrinking happens inside Draw, so the orb only ages while it is drawn. A scale
            // pushed just below 0 is still drawn that call.
            if (scale > 0)
                scale -= (float)(Game1.Delta / 100);
            else
                IsAlive = false;

            spriteBatch.Draw(sprite.Texture, position, null, Color.White * scale, 0, sprite.Origin, scale, SpriteEffects.None, layer);
        }
    }
}
