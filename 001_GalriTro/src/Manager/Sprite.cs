/*
 * Sprite describes a sprite sheet: a texture cut into a grid of equal frames, a drawing origin, a
 * name, and a NextSprite link for chaining sprites into a list. Width and Height give one frame's
 * size using integer division. A 100-pixel-wide texture with 3 columns gives frames 33 pixels
 * wide, and the leftover pixel is never sampled. Zero columns or rows makes these getters throw
 * DivideByZeroException.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace GalriTro.Manager
{
    class Sprite
    {
        private string spriteName;

        private Texture2D texture;
        private Vector2 origin;

        private Sprite nextSprite;

        private int columns;
        private int rows;

        public Vector2 Origin
        {
            get
            {
                return origin;
            }

            set
            {
                origin = value;
            }
        }

        public Sprite NextSprite
        {
            get { return nextSprite; }
            set { nextSprite = value; }
        }

        public string SpriteName
        {
            get { return spriteName; }
            set { spriteName = value; }
        }

        public Texture2D Texture
        {
            get { return texture; }
            set { texture = value; }
        }

        public int Columns { get => columns; set => columns = value; }
        public int Rows { get => rows; set => rows = value; }
        public int Height { get => texture.Height / rows; }
        public int Width { get => texture.Width / columns; }

        public Sprite(string name, Texture2D texture, Vector2 origin, int columns, int rows)
        {
            nextSprite = null;
            spriteName = name;
            this.texture = texture;
            this.origin = origin;

            this.columns = columns;
            this.rows = rows;
        }
    }
}
