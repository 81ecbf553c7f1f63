/*
 * Draws one 16×16 terrain tile from the sprite sheet named after the current biome, at depth 0.5
 * unless the custom biome's TileOptions give a nonzero layer for its id. The sheet row is fixed
 * when the tile is built, and Draw works out the column from it.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using System;

namespace VGEditor
{
    class Tile
    {
        public int id;
        int row;
        const int height = 16, width = 16;

        float layer;

        Vector2 position;

        public Tile(Vector2 position, int id)
        {
            this.id = id;
            row = (int)Math.Floor((float)(id / (SpriteManager.GetSprite(Game1.CurrentBiome.ToString()).Texture.Width / width)));
            this.position = position;
            layer = 0.5f;
        }

        public void Draw(SpriteBatch spriteBatch, float alpha)
        {
            if (Game1.CurrentBiome == Game1.Biome.Custom)
            {
                foreach (var tile in CustomOptions.TileOptions)
                {
                    // A layer of 0 in the options leaves the current layer in place; with several
                    // matches the last nonzero one wins.
                    if (tile.tileID == id && tile.layer != 0f)
                    {
                        layer = tile.layer;
                    }
                }
            }

            spriteBatch.Draw(SpriteManager.GetSprite(Game1.CurrentBiome.ToString()).Texture, position, new Rectangle(width * (id - row * (SpriteManager.GetSprite(Game1.CurrentBiome.ToString()).Texture.Width / width)), row * height, width, height), Color.White * alpha, 0, Vector2.Zero, 1f, SpriteEffects.None, layer);
        }
    }
}
