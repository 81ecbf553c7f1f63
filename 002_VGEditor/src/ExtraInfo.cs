/*
 * Holds per-tile properties for an extra tile: a 16×16 collision box, behaviour flags, draw layer
 * 0.15 and alpha. The constructor scans Custom/Smash for a PNG matching the tileID and loads it as
 * smashTexture. If none matches or loading fails, the texture stays null.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace VGEditor
{
	internal class ExtraInfo
	{
		public Rectangle collisionRect = new Rectangle(0, 0, 16, 16);
		public bool solid;
		public bool spike;
		public int spikeDir;
		public bool sticky;
		public int offsetX;

		public bool jumpBoost;
		public bool fragile;
		public bool ricochet;
		public bool slippery;
		public bool water;
		public bool splashable;
		public bool jumpThru;
		public bool smash;

		public int index;

		public Texture2D smashTexture;

		public float layer = 0.15f;
		public int tileID;

		public float alpha = 1;

		public ExtraInfo(int tileID)
		{
			this.tileID = tileID;
			string[] files = System.IO.Directory.GetFiles("Custom" + Path.DirectorySeparatorChar + "Smash");
			for (int i = 0; i < files.Length; i++)
			{
				string[] split = files[i].Split('\\', '/');
				// split[2] is the file name after "Custom" and "Smash". Dropping its first five
				// characters and cutting at the dot leaves the ID, so "smash12.png" matches tileID
				// 12.
				if (files[i].Contains(".png") && files[i].ToLower().Contains("smash") && split[2].Remove(0, 5).Split('.')[0] == tileID.ToString())
				{
					try
					{
						using (var stream = new System.IO.FileStream(files[i], System.IO.FileMode.Open))
							smashTexture = Texture2D.FromStream(Game1.Graphics.GraphicsDevice, stream);
					}
					catch
					{
						Game1.WarningBox.Add(new WarningBox(new Rectangle(Game1.Graphics.PreferredBackBufferWidth / 2 / Game1.Scale - ((int)Game1.Font.MeasureString("Failed to load texture!").X + 8) / 2, Game1.Graphics.PreferredBackBufferHeight / 2 / Game1.Scale - 32, (int)Game1.Font.MeasureString("Failed to load texture!").X + 8, 64), "Failed to load texture!"));
					}
					// Stops at the first matching file, whether or not it loaded.
					break;
				}
			}
		}
	}
}
