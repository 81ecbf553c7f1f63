/*
 * Shows a 256-pixel-square picker over the list returned by Workshop.getContent(), with the
 * highlighted item's level previewed behind it. When a new item is picked, its custom tile,
 * background and extra-tile textures go into SpriteManager under fixed names. LoadMap then
 * rebuilds two 40 by 23 preview grids from the item's level text and switches Game1.CurrentBiome.
 * Confirming hands those grids and the item to Game1 and parses the item's tile data into
 * CustomOptions through LoadTileData. Cancel puts back the biome saved at construction.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;

namespace VGEditor
{
	class LoadWorkshopItem
	{
		/// <summary>
		/// Set false by each closing path: a click outside the panel, Escape, OK or Enter, and
		/// Cancel.
		/// </summary>
		public bool isActive;

		Button loadButton;
		Button cancelButton;

		/// <summary>
		/// Preview grids indexed [column, row] with 16-pixel cells; LoadMap replaces them for each
		/// item, and OK hands these same array objects to Game1.
		/// </summary>
		Tile[,] tiles;
		ExtraTile[,] extraTiles;

		/// <summary>
		/// Shared by all instances; it is updated and drawn only when something has assigned it.
		/// </summary>
		public static Loading loadingIcon;

		/// <summary>
		/// Position of the highlighted entry in Workshop.getContent(); it wraps at both ends.
		/// </summary>
		int index;
		/// <summary>
		/// Index as of the end of the previous Update, compared against to detect a new selection.
		/// </summary>
		int lastIndex;
		/// <summary>
		/// Current width of the highlight bar, eased towards the name width in Update.
		/// </summary>
		float lineWidth;

		Point position;

		KeyboardState ks;
		KeyboardState lastKs;

		/// <summary>
		/// Biome active before the picker opened; Cancel restores it because LoadMap overwrites
		/// Game1.CurrentBiome while previewing.
		/// </summary>
		Game1.Biome lastBiome;

		MouseState mouse;
		MouseState lastMouse;

		WorkshopItem item;

		/// <summary>
		/// Buttons sit 100 pixels below the centre point, OK to the right and Cancel to the left.
		/// Storing the current mouse and keyboard states means a button already held when the
		/// dialog opens is not read as a new press. If the list already has entries, the first one
		/// is previewed at once.
		/// </summary>
		public LoadWorkshopItem(Point position)
		{
			this.position = position;
			isActive = true;
			loadButton = new Button(new Rectangle(position.X + 78, position.Y + 100, 49, 27), Color.White, "", "OK");
			cancelButton = new Button(new Rectangle(position.X - 127, position.Y + 100, 49, 27), Color.White, "", "Cancel");
			lastMouse = Mouse.GetState();
			lastKs = Keyboard.GetState();
			tiles = new Tile[40, 23];
			extraTiles = new ExtraTile[40, 23];
			lastBiome = Game1.CurrentBiome;

			if (Workshop.getContent().Count > 0)
			{
				item = Workshop.getContent()[0];
				if (item.tiles != null)
				{
					SpriteManager.SetTexture("Custom", item.tiles);
				}
				if (item.background != null)
				{
					SpriteManager.SetTexture("CustomBG", item.background);
				}
				if (item.extraTiles != null)
				{
					SpriteManager.SetTexture("CustomExtra", item.extraTiles);
				}
				LoadMap();
			}
		}

		public void Update(GameTime gameTime)
		{
			if (loadingIcon != null)
			{
				loadingIcon.Update(gameTime);
			}

			ks = Keyboard.GetState();
			mouse = Mouse.GetState();

			// A fresh left click outside the 256-pixel square centred on position, converted to
			// screen pixels with Game1.Scale, closes the dialog.
			if (mouse.LeftButton == ButtonState.Pressed && lastMouse.LeftButton != ButtonState.Pressed)
			{
				if (mouse.X > (position.X + 128) * Game1.Scale || mouse.Y > (position.Y + 128) * Game1.Scale || mouse.X < (position.X - 128) * Game1.Scale || mouse.Y < (position.Y - 128) * Game1.Scale)
				{
					isActive = false;
					Game1.DisableMouse = true;
				}
			}

			if (ks.IsKeyDown(Keys.Escape))
			{
				isActive = false;
			}

			// Handles the list filling in after the dialog opened: the first entry is previewed
			// once it appears.
			if (item == null)
			{
				if (Workshop.getContent().Count > 0)
				{
					item = Workshop.getContent()[0];
					if (item.tiles != null)
					{
						SpriteManager.SetTexture("Custom", item.tiles);
					}
					if (item.background != null)
					{
						SpriteManager.SetTexture("CustomBG", item.background);
					}
					if (item.extraTiles != null)
					{
						SpriteManager.SetTexture("CustomExtra", item.extraTiles);
					}
					LoadMap();
					index = 0;
				}
			}

			if (Workshop.getContent().Count > 0)
			{
				// Moves the bar 10% of the remaining distance each frame towards twice the name's
				// measured width, capped at 112; starting from 0 with a target of 112 it becomes
				// 11.2, then 21.28.
				lineWidth += (MathHelper.Min(Game1.Font.MeasureString(Workshop.getContent()[index].name).X * 2, 112) - lineWidth) * 0.1f;
			}
			if (lastIndex != index)
			{
				lineWidth = 0;
			}

			// Down on the last entry wraps to 0; Up on entry 0 wraps to the last entry.
			if (ks.IsKeyDown(Keys.Down) && lastKs.IsKeyUp(Keys.Down))
			{
				if (index < Workshop.getContent().Count - 1)
				{
					index += 1;
				}
				else
				{
					index = 0;
				}
			}

			if (ks.IsKeyDown(Keys.Up) && lastKs.IsKeyUp(Keys.Up))
			{
				if (index > 0)
				{
					index -= 1;
				}
				else
				{
					index = Workshop.getContent().Count - 1;
				}
			}
			// A texture is replaced only when the item has one, so a missing texture leaves the
			// previous item's texture under that name.
			if (index != lastIndex && Workshop.getContent().Count > 0)
			{
				item = Workshop.getContent()[index];
				if (item.tiles != null)
				{
					SpriteManager.SetTexture("Custom", item.tiles);
				}
				if (item.background != null)
				{
					SpriteManager.SetTexture("CustomBG", item.background);
				}
				if (item.extraTiles != null)
				{
					SpriteManager.SetTexture("CustomExtra", item.extraTiles);
				}
				LoadMap();
			}

			loadButton.Update(Vector2.Zero);
			cancelButton.Update(Vector2.Zero);
			// Enter counts as OK only on the frame it goes down, and nothing happens while the
			// list is empty.
			if ((loadButton.Pressed || (ks.IsKeyDown(Keys.Enter) && lastKs.IsKeyUp(Keys.Enter))) && Workshop.getContent().Count > 0)
			{
				// The preview grids become the editor's level as they are, without copying.
				Game1.Tiles = tiles;
				Game1.ExtraTiles = extraTiles;
				Game1.WorkshopItem = item;
				Game1.DisableMouse = true;
				LoadTileData(Workshop.getContent()[index].tileData);
				isActive = false;
			}
			if (cancelButton.Pressed)
			{
				Game1.DisableMouse = true;
				isActive = false;
				Game1.CurrentBiome = lastBiome;
			}
			lastIndex = index;
			lastKs = Keyboard.GetState();
			lastMouse = Mouse.GetState();
		}

		/// <summary>
		/// Rebuilds CustomOptions.TileOptions and ExtraOptions from scratch, so a null tileData
		/// leaves both lists empty. Each line is a tile ID followed by '|'-separated flags. Lines
		/// before a line reading "@" produce TileInfo entries and lines after it produce ExtraInfo
		/// entries. For example "12|solid|layer0,5" before the marker gives tile 12, solid, on
		/// layer 0.5.
		/// </summary>
		public void LoadTileData(string tileData)
		{
			CustomOptions.ExtraOptions = new List<ExtraInfo>();
			CustomOptions.TileOptions = new List<TileInfo>();

			if (tileData != null)
			{
				bool extra = false;
				using (StringReader stringReader = new StringReader(tileData))
				{
					string line = "";
					string[] settings = null;
					int lineNumber = 0;
					while ((line = stringReader.ReadLine()) != null)
					{
						// RemoveEmptyEntries drops blanks, so "3||solid" reads as ID 3 with one
						// flag.
						settings = line.Split(new char[] { '|' }, StringSplitOptions.RemoveEmptyEntries);
						if (settings[0] == "@")
						{
							extra = true;
						}
						else if (extra)
						{
							int tileID;
							// An ID that fails to parse becomes 0.
							int.TryParse(settings[0], out tileID);

							ExtraInfo extraInfo = new ExtraInfo(tileID);

							for (int j = 1; j < settings.Length; j++)
							{
								// Exact flag names set booleans; the Contains checks below read
								// valued flags whose number follows a fixed-length prefix.
								switch (settings[j])
								{
									case "solid":
										extraInfo.solid = true;
										break;
									case "slippery":
										extraInfo.slippery = true;
										break;
									case "jumpBoost":
										extraInfo.jumpBoost = true;
										break;
									case "ricochet":
										extraInfo.ricochet = true;
										break;
									case "fragile":
										extraInfo.fragile = true;
										break;
									case "water":
										extraInfo.water = true;
										break;
									case "splashable":
										extraInfo.splashable = true;
										break;
									case "jumpThru":
										extraInfo.jumpThru = true;
										break;
								}
								// "smash2" sets smash with index 2. It also takes the texture of
								// any smashTextures entry of the selected item whose id equals
								// this tile ID, and the last match wins.
								if (settings[j].Contains("smash"))
								{
									foreach (SmashTexture texture in Workshop.getContent()[index].smashTextures)
									{
										if (texture.id == extraInfo.tileID.ToString())
										{
											extraInfo.smashTexture = texture.texture;
										}
									}
									string number = settings[j].Remove(0, 5);
									int smashIndex;
									int.TryParse(number, out smashIndex);
									extraInfo.smash = true;
									extraInfo.index = smashIndex;
								}
								if (settings[j].Contains("layer"))
								{
									string number = settings[j].Remove(0, 5);
									float layer;
									// Decimals are parsed with the sv-SE culture, where the
									// separator is a comma, so "layer0,5" gives 0.5; a failed
									// parse stores 0.
									float.TryParse(number, NumberStyles.Any, CultureInfo.GetCultureInfo("sv-SE"), out layer);
									extraInfo.layer = layer;
								}
								if (settings[j].Contains("alpha"))
								{
									string number = settings[j].Remove(0, 5);
									float alpha;
									float.TryParse(number, NumberStyles.Any, CultureInfo.GetCultureInfo("sv-SE"), out alpha);
									extraInfo.alpha = alpha;
								}
								if (settings[j].Contains("collision"))
								{
									// "collision2,4,12,8" becomes Rectangle(2, 4, 12, 8), read as
									// X, Y, width, height; missing numbers stay 0.
									string collision = settings[j].Remove(0, 9);
									string[] colNums = collision.Split(',');
									int[] col = new int[4];
									for (int i = 0; i < colNums.Length; i++)
									{
										int.TryParse(colNums[i], out col[i]);
									}
									extraInfo.collisionRect = new Rectangle(col[0], col[1], col[2], col[3]);
								}
								if (settings[j].Contains("sticky"))
								{
									// The prefix is six letters, so "sticky3" gives offsetX 3.
									string number = settings[j].Remove(0, 6);
									int offsetX;
									int.TryParse(number, out offsetX);
									extraInfo.sticky = true;
									extraInfo.offsetX = offsetX;
								}
								if (settings[j].Contains("spike"))
								{
									// "spike1" sets spike with direction 1.
									string number = settings[j].Remove(0, 5);
									int spikeDir;
									int.TryParse(number, out spikeDir);
									extraInfo.spike = true;
									extraInfo.spikeDir = spikeDir;
								}
							}
							CustomOptions.ExtraOptions.Add(extraInfo);
						}
						else
						{
							// Regular tiles accept only solid, splashable and a layer value.
							int tileID;
							int.TryParse(settings[0], out tileID);
							TileInfo tileInfo = new TileInfo(tileID);
							for (int j = 1; j < settings.Length; j++)
							{
								switch (settings[j])
								{
									case "solid":
										tileInfo.solid = true;
										break;
									case "splashable":
										tileInfo.splashable = true;
										break;
								}
								if (settings[j].Contains("layer"))
								{
									string number = settings[j].Remove(0, 5);
									float layer;
									float.TryParse(number, NumberStyles.Any, CultureInfo.GetCultureInfo("sv-SE"), out layer);
									tileInfo.layer = layer;
								}
							}
							CustomOptions.TileOptions.Add(tileInfo);
						}
						lineNumber++;
					}
				}
			}
		}

		/// <summary>
		/// Maps the item's texture name to a biome, and any other name keeps the current biome. It
		/// copies the item's lava and snow flags into the CustomOptions toggles, then fills fresh
		/// grids from levelData. Each text line is one row of 40 comma-separated tile IDs. A 0
		/// leaves the cell empty, and a positive ID places a tile at 16 pixels per cell.
		/// </summary>
		void LoadMap()
		{
			Game1.Biome biome = Game1.CurrentBiome;
			switch (item.texture)
			{
				case "Cabin":
					biome = Game1.Biome.Cabin;
					break;
				case "Cave":
					biome = Game1.Biome.Cave;
					break;
				case "Molten":
					biome = Game1.Biome.Molten;
					break;
				case "Tundra":
					biome = Game1.Biome.Tundra;
					break;
				case "Custom":
					biome = Game1.Biome.Custom;
					break;
			}
			Game1.CurrentBiome = biome;

			CustomOptions.lava.check = item.lava;
			// Each toggle's index and lastIndex become 1 when the flag is on and 0 when it is off.
			CustomOptions.lava.index = CustomOptions.lava.check ? 1 : 0;
			CustomOptions.lava.lastIndex = CustomOptions.lava.index;
			CustomOptions.snow.check = item.snow;
			CustomOptions.snow.index = CustomOptions.snow.check ? 1 : 0;
			CustomOptions.snow.lastIndex = CustomOptions.snow.index;

			tiles = new Tile[40, 23];
			extraTiles = new ExtraTile[40, 23];
			bool foreground = false;
			using (StringReader stringReader = new StringReader(item.levelData))
			{
				string line = "";
				string[] layerLine = null;
				int j = 0;
				while ((line = stringReader.ReadLine()) != null)
				{
					layerLine = line.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
					for (int i = 0; i < 40; i++)
					{
						// An "e" entry marks where foreground rows begin. It is removed by
						// shifting the later entries left one place and trimming the row to 40,
						// and from then on rows fill extraTiles.
						if (layerLine[i] == "e")
						{
							foreground = true;
							for (int k = 0; k < layerLine.Length; k++)
							{
								if (k < layerLine.Length - 1)
								{
									layerLine[k] = layerLine[k + 1];
								}
								else
								{
									Array.Resize(ref layerLine, 40);
								}
							}
						}
						if (foreground)
						{
							int id = int.Parse(layerLine[i]);
							if (id > 0)
							{
								// Foreground rows keep counting on from the background rows, so
								// text row 25 lands in extraTiles row 2 at y = 32.
								extraTiles[i, j - 23] = new ExtraTile(new Vector2(i * 16, (j - 23) * 16), id);
							}
						}
						else
						{
							int id = int.Parse(layerLine[i]);
							if (id > 0)
							{
								tiles[i, j] = new Tile(new Vector2(i * 16, j * 16), id);
							}
						}
					}
					j++;
				}
			}
		}

		/// <summary>
		/// Draws the preview tiles, then the item's background sprite (texture name plus "BG") at
		/// half alpha, then a window of at most 13 names. The window scrolls so the highlighted
		/// entry stays visible: with index 15, start is 3, rows 3 to 15 show, and the highlight
		/// sits in the last slot. The translucent black panel is drawn last.
		/// </summary>
		public void Draw(SpriteBatch spriteBatch)
		{
			if (loadingIcon != null)
			{
				loadingIcon.Draw(spriteBatch);
			}

			if (item != null)
			{
				for (int i = 0; i < tiles.GetLength(0); i++)
				{
					for (int j = 0; j < tiles.GetLength(1); j++)
					{
						if (tiles[i, j] != null)
						{
							tiles[i, j].Draw(spriteBatch, 0.5f);
						}
						if (extraTiles[i, j] != null)
						{
							extraTiles[i, j].Draw(spriteBatch, 0.5f);
						}
					}
				}
				spriteBatch.Draw(SpriteManager.GetSprite(item.texture + "BG").Texture, Vector2.Zero, null, Color.White * 0.5f, 0, Vector2.Zero, 1, 0, 0);

				for (int i = 0; i < Math.Min(13, Workshop.getContent().Count); i++)
				{
					int start = 0;
					if (index > 12)
					{
						start = index - 12;
					}
					spriteBatch.DrawString(Game1.Font, Workshop.getContent()[i + start].name, new Vector2(position.X - 112, position.Y - 112 + i * 16), Color.White * ((i + start) == index ? 1 : 0.5f), 0, Vector2.Zero, 1, 0, 1);
				}
				// The bar's width is the eased lineWidth, and its height is the name's height plus
				// one pixel.
				spriteBatch.Draw(Game1.Rectangle, new Rectangle(position.X - 112, position.Y - 112 - 1 + MathHelper.Min(index, 12) * 16, (int)lineWidth, (int)Game1.Font.MeasureString(Workshop.getContent()[index].name).Y + 1), null, Color.CornflowerBlue * 0.6f, 0, Vector2.Zero, 0, 0.99f);
			}
			loadButton.Draw(spriteBatch);
			cancelButton.Draw(spriteBatch);
			spriteBatch.Draw(Game1.Rectangle, new Rectangle(position.X - 128, position.Y - 128, 256, 256), null, Color.Black * 0.5f, 0, Vector2.Zero, 0, 0.9f);
		}
	}
}
