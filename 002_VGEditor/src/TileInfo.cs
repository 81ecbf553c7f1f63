/*
 * Data for a regular tile: a 16×16 collision box, draw layer 0.5, solid and splash flags, and its
 * tileID.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
namespace VGEditor
{
    class TileInfo
    {
        public Rectangle collisionRect = new Rectangle(0, 0, 16, 16);
        public float layer = 0.5f;
        public bool solid;
        public bool splashable;
        public int tileID;
        public TileInfo(int tileID)
        {
            this.tileID = tileID;
        }
    }
}
