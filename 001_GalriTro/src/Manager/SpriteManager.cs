/*
 * Keeps sprites in a singly linked chain from firstSprite, each found by a linear walk from the
 * head. AddSprite refuses a name that is already present, so names stay unique, and appends the
 * new sprite at the tail. RemoveSprite unlinks the matching node. SetTexture changes the texture
 * on the shared Sprite object, so every holder of that Sprite sees the new one.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace GalriTro.Manager
{
    /// <summary>
    /// Holds the sprites by name, as a list over Sprite.NextSprite.
    /// </summary>
    static class SpriteManager
    {
        private static Sprite firstSprite;

        public static bool AddSprite(string nameOfSprite, Texture2D texture, Vector2 origin, int columns, int rows)
        {
            // A repeated name returns false and leaves the chain unchanged.
            if (GetSprite(nameOfSprite) != null)
                return false;

            Sprite newSprite = new Sprite(nameOfSprite, texture, origin, columns, rows);

            if (firstSprite == null)
            {
                firstSprite = newSprite;
                return true;
            }

            Sprite tempSprite = firstSprite;
            while (tempSprite.NextSprite != null)
                tempSprite = tempSprite.NextSprite;

            tempSprite.NextSprite = newSprite;
            return true;
        }

        public static bool RemoveSprite(string spriteToRemove)
        {
            if (firstSprite == null)
                return false;

            // The head has no predecessor to relink, so removing it moves firstSprite forward;
            // with a single sprite this leaves the chain empty.
            if (firstSprite.SpriteName == spriteToRemove)
            {
                firstSprite = firstSprite.NextSprite;
                return true;
            }

            Sprite tempSprite = firstSprite;
            // Looks one node ahead so the walk stops just before the match. For A→B→C and "C", it
            // stops at B and sets B.NextSprite to C's successor, which is null.
            while (tempSprite.NextSprite != null && tempSprite.NextSprite.SpriteName != spriteToRemove)
                tempSprite = tempSprite.NextSprite;

            // The walk reached the tail with no match.
            if (tempSprite.NextSprite == null)
                return false;

            tempSprite.NextSprite = tempSprite.NextSprite.NextSprite;
            return true;
        }

        public static Sprite GetSprite(string nameOfSprite)
        {
            Sprite tempSprite = firstSprite;
            while (tempSprite != null && tempSprite.SpriteName != nameOfSprite)
                tempSprite = tempSprite.NextSprite;

            return tempSprite;
        }

        public static bool SetTexture(string nameOfSprite, Texture2D texture)
        {
            Sprite sprite = GetSprite(nameOfSprite);
            if (sprite == null)
                return false;

            sprite.Texture = texture;
            return true;
        }
    }
}
