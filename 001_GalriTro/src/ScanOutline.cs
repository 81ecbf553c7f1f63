/*
 * Draws a sprite over an outline sprite and sweeps a band of the outline down it in a separate
 * scan color. Each Draw call renders and then advances ScanY, so the band only moves while the
 * object is being drawn. ScanRect gives the band's source rows, and Draw works out the outline
 * rows below the band, which are drawn in the base color. Without stop, the band wraps from the
 * bottom back above the top; with stop, it runs down once and then halts past the bottom.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using GalriTro.Manager;

namespace GalriTro
{
    internal class ScanOutline
    {

        private string spriteName, spriteNameOut;
        private Color ScanColor, color;
        private int ScanHeight, yOffset;
        public int index;
        private float ScanY, layer;
        private bool stop;

        public Vector2 Pos { get; set; }

        public ScanOutline(string spriteName, string spriteNameOut, int scanHeight, Vector2 pos, Color scanColor, Color color, int index, int yOffset, float layer, bool stop = false)
        {
            this.spriteName = spriteName;
            this.spriteNameOut = spriteNameOut;
            this.yOffset = yOffset;
            this.index = index;
            this.color = color;
            this.layer = layer;
            this.stop = stop;

            ScanHeight = scanHeight;
            Pos = pos;
            ScanColor = scanColor;
            // Starting at -ScanHeight puts the whole band above the sprite, so it slides in from
            // the top edge.
            ScanY = -ScanHeight;
        }

        public void Draw(SpriteBatch sp)
        {
            var spriteOut = SpriteManager.GetSprite(spriteNameOut);
            var sprite = SpriteManager.GetSprite(spriteName);
            var scanArea = ScanRect();
            var upArea = new Rectangle(0, 0, spriteOut.Width, Math.Max(0, (int)ScanY));
            // These are the outline rows below the band. For example, outline height 16, ScanY 5
            // and ScanHeight 4 give Y 9 and height 7. The height clamps to 0 once the band passes
            // the bottom.
            var downArea = new Rectangle(0, Math.Min((int)ScanY + ScanHeight, spriteOut.Height), spriteOut.Width, Math.Max(spriteOut.Height - ((int)ScanY + ScanHeight), 0));

            // Both outline draws sit one pixel up and left of the sprite and at slightly different
            // layer values. Each sub-rectangle is placed at its own source Y, so the pieces line
            // up with the full outline.
            sp.Draw(spriteOut.Texture, new Vector2(Pos.X - 1, Pos.Y - 1 + yOffset + scanArea.Y), scanArea, ScanColor, 0f, Vector2.Zero, 1, SpriteEffects.None, layer - 0.15f);
            sp.Draw(spriteOut.Texture, new Vector2(Pos.X - 1, Pos.Y - 1 + yOffset + downArea.Y), downArea, color, 0f, Vector2.Zero, 1, SpriteEffects.None, layer - 0.14f);
            sp.Draw(sprite.Texture, Pos + new Vector2(0, yOffset), null, color, 0, Vector2.Zero, 1, SpriteEffects.None, layer);

            if (!stop)
            {
                // The band moves Delta divided by TimeScale rows per call.
                ScanY += (float)(Game1.Delta / Game1.TimeScale);
                if (ScanY >= spriteOut.Height)
                    ScanY = -ScanHeight;
            }
            else
            {
                if (ScanY < spriteOut.Height)
                    ScanY += (float)(Game1.Delta / Game1.TimeScale);
            }

        }

        private Rectangle ScanRect()
        {
            var sprite = SpriteManager.GetSprite(spriteNameOut);
            // While ScanY is negative the band is cut at the top: ScanY -2 with height 4 covers
            // rows 0 to 1. Otherwise the height is cut to the rows left, so height 16 with ScanY
            // 14 gives 2.
            return ScanY < 0 ? new Rectangle(0, 0, sprite.Width, (int)ScanY + ScanHeight) : new Rectangle(0, (int)ScanY, sprite.Width, Math.Min(ScanHeight, sprite.Height - (int)ScanY));
        }

    }
}
