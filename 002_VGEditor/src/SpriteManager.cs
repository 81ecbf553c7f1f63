/*
 * Keeps every sprite in one static singly linked list starting at firstSprite and finds entries by
 * name with a linear walk. AddSprite refuses duplicate names. SetTexture replaces an existing
 * entry's texture in place, so any code holding that Sprite sees the new texture.
 */
using System;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework;

namespace VGEditor
{
	class SpriteManager
	{
		private static Sprite firstSprite;

		/// <summary>
		/// Creating an instance empties the shared list.
		/// </summary>
		public SpriteManager()
		{
			firstSprite = null;
		}

		/// <summary>
		/// Walks to the tail, returning false if any entry already has the name, and appends the
		/// new sprite there; the first sprite added becomes the head.
		/// </summary>
		public static bool AddSprite(String nameOfSprite, Texture2D texture, Vector2 origin, int columns = 1, int rows = 1)
		{
			Sprite newSprite = new Sprite(nameOfSprite, texture, origin, columns, rows);
			Sprite tempSprite = firstSprite;

			if (firstSprite != null)
			{
				while (tempSprite.NextSprite != null)
				{
					if (tempSprite.SpriteName != nameOfSprite)
					{
						tempSprite = tempSprite.NextSprite;
					}
					else
					{
						return false;
					}
				}
				// The loop stops without checking the tail's name, so the tail is checked here.
				if (tempSprite.SpriteName == nameOfSprite)
					return false;
				tempSprite.NextSprite = newSprite;
			}
			else
			{
				firstSprite = newSprite;
			}
			return true;
		}

		public static bool RemoveSprite(String spriteToRemove)
		{
			if (firstSprite == null)
				return false;
			if (firstSprite.SpriteName == spriteToRemove)
			{
				firstSprite = firstSprite.NextSprite;
			}
			else
			{
				Sprite tempSprite = firstSprite;
				while (tempSprite.NextSprite != null && tempSprite.NextSprite.SpriteName != spriteToRemove)
				{
					tempSprite = tempSprite.NextSprite;
				}
				// A removed non-head sprite has its texture reference cleared, while a removed
				// head keeps it.
				if (tempSprite.NextSprite != null)
				{
					tempSprite.NextSprite.Texture = null;
					tempSprite.NextSprite = tempSprite.NextSprite.NextSprite;
				}
				else
					return false;
			}
			return true;
		}

		/// <summary>
		/// Disposes each texture in the list; the entries stay linked.
		/// </summary>
		public static void Dispose()
		{
			Sprite tempSprite = firstSprite;
			while (tempSprite != null)
			{
				tempSprite.Texture.Dispose();
				tempSprite = tempSprite.NextSprite;
			}
		}

		public static Sprite GetSprite(String nameOfSprite)
		{
			Sprite tempSprite = firstSprite;
			while (tempSprite != null && tempSprite.SpriteName != nameOfSprite)
			{
				tempSprite = tempSprite.NextSprite;
			}
			if (tempSprite != null)
			{
				return tempSprite;
			}

			return null;
		}

		/// <summary>
		/// Returns false and changes nothing when no sprite has the name.
		/// </summary>
		public static bool SetTexture(String nameOfSprite, Texture2D texture)
		{
			Sprite tempSprite = firstSprite;
			while (tempSprite != null && tempSprite.SpriteName != nameOfSprite)
			{
				tempSprite = tempSprite.NextSprite;
			}
			if (tempSprite != null)
			{
				tempSprite.Texture = texture;
				return true;
			}
			return false;
		}
	}
}
