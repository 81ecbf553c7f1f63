/*
 * Draws one 16×16 decoration tile from a sprite sheet, picking its draw depth, sideways nudge and
 * opacity either from fixed id ranges (built-in biomes) or from CustomOptions.ExtraOptions (custom
 * biome). The constructor fixes the sheet row and, for built-in biomes, the layer, offset and
 * alpha. Each frame, Draw reloads those values from the custom options, may draw a platform or
 * smash texture at a slightly different depth, and then draws the tile itself.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using System;

namespace VGEditor
{
    class ExtraTile
    {
        public int id;
        int row;
        const int height = 16, width = 16;
        float layer;

        int offsetX;

        /// <summary>
        /// How transparent the tile is
        /// </summary>
        float realAlpha;

        Vector2 position;

        public ExtraTile(Vector2 position, int id)
        {
            this.id = id;
            // The row is the id divided by the number of 16-pixel columns in the sheet; e.g. a
            // 128-pixel-wide sheet has 8 columns, so id 19 is in row 2.
            row = (int)Math.Floor((float)(id / (SpriteManager.GetSprite(Game1.CurrentBiome == Game1.Biome.Custom ? "CustomExtra" : "ExtraTiles").Texture.Width / width)));
            this.position = position;

            realAlpha = 1.0f;

            if (Game1.CurrentBiome != Game1.Biome.Custom)
            {
                if (id > 54 && id < 58)
                {
                    layer = 0.1f;
                }
                else if (id == 32 || id == 36 || id == 37 || id == 42 || id == 43 || id == 48 || id == 49 || id == 54)
                {
                    layer = 0.1f;
                }
                else if (id == 24 || id == 30)
                {
                    layer = 0.1f;
                }
                else if ((id > 37 && id < 42) || (id > 43 && id < 48) || (id > 49 && id < 54))
                {
                    layer = 0.55f;
                }
                else if ((id > 26 && id < 30) || id == 33 || id == 34 || (id > 18 && id < 24))
                {
                    layer = 0.7f;
                }
                else if (id > 13 && id < 19)
                {
                    layer = 0.4f;
                }
                else if (id == 4)
                {
                    layer = 0.7f;
                }
                else if (id > 7 && id < 14)
                {
                    // Ids 8–10 shift two pixels right and 11–13 two pixels left, and the whole
                    // 8–13 group is drawn at 70% opacity.
                    if (id > 7 && id < 11)
                    {
                        offsetX = 2;
                    }
                    else
                    {
                        offsetX = -2;
                    }
                    layer = 0.7f;
                    realAlpha = 0.7f;
                }
                else if (id < 4 || id == 31 || id == 25 || id == 26)
                {
                    layer = 0.7f;
                }
                else
                {
                    // Any id not matched above, such as 5, 6, 7, 35 or anything from 58 up, falls
                    // back to depth 0.1.
                    layer = 0.1f;
                }
            }
        }

        public void Draw(SpriteBatch spriteBatch, float alpha)
        {
            if (Game1.CurrentBiome == Game1.Biome.Custom)
            {
                // Every matching option is applied in list order, so if several entries share this
                // tileID the last one wins.
                foreach (var tile in CustomOptions.ExtraOptions)
                {
                    if (tile.tileID == id)
                    {
                        layer = tile.layer;
                        offsetX = tile.offsetX;
                        realAlpha = tile.alpha;
                    }
                }
            }

            //Draw the platform behind the tile
            if ((id == 6 || id == 7) && Game1.CurrentBiome != Game1.Biome.Custom)
            {
                Sprite sprite = SpriteManager.GetSprite("Platform");
                // The platform sheet is indexed by 7 - id, so id 7 takes the first platform frame
                // and id 6 the second; it uses the tile's layer plus 0.05.
                spriteBatch.Draw(sprite.Texture, position, new Rectangle((7 - id) * (sprite.Width), 0, sprite.Width, sprite.Height), Color.White * alpha * realAlpha, 0, Vector2.Zero, 1f, SpriteEffects.None, layer + 0.05f);
            }
            else if (id > 0 && id <= CustomOptions.ExtraOptions.Count && CustomOptions.ExtraOptions[id-1].smashTexture != null && CustomOptions.ExtraOptions[id-1].smash)
            {
                Texture2D texture = CustomOptions.ExtraOptions[id - 1].smashTexture;
                spriteBatch.Draw(texture, position, null, Color.White * alpha * realAlpha, 0, Vector2.Zero, 1f, SpriteEffects.None, layer + 0.05f);
            }

            // The source column is id minus row times columns per row; continuing the 8-column
            // example, id 19 gives column 3 and the source rectangle (48, 32, 16, 16). offsetX
            // moves only the destination.
            spriteBatch.Draw(SpriteManager.GetSprite(Game1.CurrentBiome == Game1.Biome.Custom ? "CustomExtra" : "ExtraTiles").Texture, position + new Vector2(offsetX, 0), new Rectangle(width * (id - row * (SpriteManager.GetSprite(Game1.CurrentBiome == Game1.Biome.Custom ? "CustomExtra" : "ExtraTiles").Texture.Width / width)), row * height, width, height), Color.White * alpha * realAlpha, 0, Vector2.Zero, 1f, SpriteEffects.None, layer);
        }
    }
}
