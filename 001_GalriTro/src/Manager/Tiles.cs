/*
 * Represents 16-by-16 map tiles cut from a tileset texture. The base class stores position, ID,
 * sheet row, depth layer and collision data, and draws the tile's source rectangle either at its
 * layer or at depth 0 for render targets. CollisionTiles fills these fields in its constructor:
 * built-in tilesets get collision from hard-coded ID ranges, while the Custom tileset uses the
 * passed arguments and the tile's own pixels.
 */
using System;
using Microsoft.Xna.Framework;

namespace GalriTro.Manager
{
    class Tiles
    {
        private Microsoft.Xna.Framework.Vector2 position;

        protected Microsoft.Xna.Framework.Graphics.Texture2D texture;

        public Microsoft.Xna.Framework.Vector2 Position
        {
            get { return position; }
            set { position = value; }
        }

        public int tileID;
        public int row;
        public Rectangle collisionRectangle;
        public float layer;
        public bool oneway = false;
        public bool solid;
        public bool splashable;

        /// <summary>
        /// Fixed at 16; the setters discard any value.
        /// </summary>
        public virtual int Height { get { return 16; } set { } }
        public virtual int Width { get { return 16; } set { } }

        public Tiles() { }

        /// <summary>
        /// The source column is tileID minus row times tiles per sheet row. On a 256-pixel-wide
        /// sheet (16 tiles per row), tileID 35 has row 2 and draws (48, 32, 16, 16). A null texture
        /// draws nothing.
        /// </summary>
        public virtual void Draw(Microsoft.Xna.Framework.Graphics.SpriteBatch spriteBatch)
        {
            if(texture != null)
                spriteBatch.Draw(texture, position, new Rectangle(Width * (tileID - row * (texture.Width / Width)), row * Height, Width, Height), Microsoft.Xna.Framework.Color.White, 0f, Microsoft.Xna.Framework.Vector2.Zero, 1f, Microsoft.Xna.Framework.Graphics.SpriteEffects.None, layer);
        }

        /// <summary>
        /// Uses the same source rectangle as Draw, but at depth 0.
        /// </summary>
        public virtual void DrawToTarget(Microsoft.Xna.Framework.Graphics.SpriteBatch spriteBatch)
        {
            if (texture != null) 
                spriteBatch.Draw(texture, position, new Rectangle(Width * (tileID - row * (texture.Width / Width)), row * Height, Width, Height), Microsoft.Xna.Framework.Color.White, 0f, Microsoft.Xna.Framework.Vector2.Zero, 1f, Microsoft.Xna.Framework.Graphics.SpriteEffects.None, 0f);
        }
    }

    class CollisionTiles : Tiles
    {
        public CollisionTiles(Microsoft.Xna.Framework.Vector2 newPosition, int tileID, string textureString, bool solid = false, Rectangle collisionRect = default, float layer = 0.5f, bool splashable = false)
        {
            this.tileID = tileID;

            texture = SpriteManager.GetSprite(textureString).Texture;

            // Integer division already rounds down, so row equals tileID divided by tiles per row.
            row = (int)Math.Floor((float)(tileID / (texture.Width / Width)));

            Position = newPosition;

            this.layer = 0.5f;

            // Built-in tilesets ignore the solid, collisionRect, layer and splashable arguments:
            // every tile is splashable at layer 0.5, and the ID range decides collision.
            if(textureString != "Custom")
            {
                this.solid = true;

                // Tundra IDs 26 to 30 have no collision, and Tundra IDs 31 to 36 stay solid but
                // one-way, with a 10-pixel-high rectangle along the tile's top. Molten IDs above
                // 25 have no collision, and all other tiles are full 16-by-16 solid blocks.
                if(textureString == "Tundra" && tileID > 25 && tileID < 31)
                {
                    this.solid = false;
                    collisionRectangle = Rectangle.Empty;
                }
                else if (textureString == "Tundra" && tileID > 30 && tileID < 37)
                {
                    oneway = true;
                    collisionRectangle = new Rectangle((int)newPosition.X, (int)newPosition.Y, Width, 10);
                }
                else if (textureString == "Molten" && tileID > 25)
                {
                    this.solid = false;
                    collisionRectangle = Rectangle.Empty;
                }
                else
                {
                    collisionRectangle = new Rectangle((int)newPosition.X, (int)newPosition.Y, Width, Height);
                }

                this.splashable = true;

                return;
            }

            this.solid = solid;
            this.splashable = splashable;

            //Color Collision detection
            Microsoft.Xna.Framework.Color[] extraPixelColor = new Microsoft.Xna.Framework.Color[Width * Height];

            // Reads the tile's own pixels through the same source rectangle that Draw uses and
            // counts those with nonzero alpha.
            texture.GetData<Microsoft.Xna.Framework.Color>(0, new Rectangle(Width * (tileID - (row * (texture.Width / Width))), (row * Height), Width, Height), extraPixelColor, 0, extraPixelColor.Length);

            int opaquePixels = 0;
            for (int j = 0; j < extraPixelColor.Length; j++)
            {
                if (extraPixelColor[j].A > 0)
                {
                    opaquePixels++;
                }
            }

            // A fully transparent tile loses its collision and its texture, so Draw and
            // DrawToTarget skip it even if its TileInfo said solid.
            if(opaquePixels == 0)
            {
                collisionRectangle = Rectangle.Empty;
                this.solid = false;
                texture = null;
            }

            // Solid tiles offset collisionRect by their position, so a tile at (32, 48) with
            // collisionRect (0, 8, 16, 8) collides over (32, 56, 16, 8), and they keep layer 0.5.
            // Only non-solid tiles take the passed layer, and their collision rectangle stays
            // empty.
            if (this.solid == true)
            {
                collisionRectangle = new Rectangle((int)newPosition.X + collisionRect.X, (int)newPosition.Y + collisionRect.Y, collisionRect.Width, collisionRect.Height);
            }
            else
            {
                this.layer = layer;
            }

        }

        
    }
}
