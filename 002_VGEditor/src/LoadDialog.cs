/*
 * Shows a modal list of the files in the Saves folder beside the executable and turns the one the
 * user picks into the editor's tile grids and tile options. The constructor reads the file list
 * and records the starting input states. Update runs each frame: it handles arrow keys, Enter, the
 * two buttons and clicks outside the dialog, and it loads the map when asked. A load builds a
 * WorkshopItem from the path; LoadMap fills two 40x23 grids and the biome, lava and snow settings
 * from its level data, and LoadTileData rebuilds the per-tile option lists from its tile data. The
 * results then go into Game1's static fields, and the dialog shows it has finished by clearing
 * isActive.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using ICSharpCode.SharpZipLib.GZip;
using Microsoft.Xna.Framework.Graphics;

namespace VGEditor
{
    class LoadDialog
    {
        /// <summary>
        /// Set false when the dialog closes by Cancel, Load, Escape or a click outside it; nothing
        /// here sets it back to true after construction.
        /// </summary>
        public bool isActive;

        Rectangle rectangle;
        Button loadButton;
        Button cancelButton;
        /// <summary>
        /// Current and previous-frame input states; comparing the two turns a held button or key
        /// into a press that counts on one frame only.
        /// </summary>
        MouseState mouse, lastState;
        KeyboardState ks, lastKs;
        /// <summary>
        /// Width of the highlight bar behind the selected name, eased toward a target width each
        /// frame in Update.
        /// </summary>
        float lineWidth;
        /// <summary>
        /// Filled by LoadMap and passed to Game1 only after both loading steps have run.
        /// </summary>
        Tile[,] tiles;
        ExtraTile[,] extraTiles;
        /// <summary>
        /// Selected row in maps; lastIndex is set to it at the end of each Update.
        /// </summary>
        int index, lastIndex;

        /// <summary>
        /// Full file paths; for display and for Game1.loadedName, the Saves folder path plus one
        /// separator character is removed from the front.
        /// </summary>
        string[] maps;

        public LoadDialog(Rectangle rectangle)
        {
            this.rectangle = rectangle;

            // Both buttons sit 1 px inside the dialog's bottom edge, with Load in the right corner
            // and Cancel in the left.
            loadButton = new Button(new Rectangle(rectangle.X + rectangle.Width - 37, rectangle.Y + rectangle.Height - 25, 36, 24), Color.Black, "", "Load", false);
            cancelButton = new Button(new Rectangle(rectangle.X + 1, rectangle.Y + rectangle.Height - 25, 48, 24), Color.Black, "", "Cancel", false);

            isActive = true;

            // Seeding the previous states with the current input means the click or Enter press
            // that opened the dialog is not treated as a new press on the first Update.
            lastState = Mouse.GetState();
            lastKs = Keyboard.GetState();
            // With a single argument the inner Path.Combine returns that argument, so this is just
            // BaseDirectory joined with "Saves". If the folder is missing, maps stays empty, Draw
            // shows a message and loading is skipped.
            string savesPath = Path.Combine(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Saves"));
            if (Directory.Exists(savesPath))
            {
                maps = Directory.GetFiles(savesPath);
            }
            else
            {
                maps = new string[0];
            }
        }
        public void Update(GameTime gameTime)
        {
            loadButton.Update(Vector2.Zero);
            cancelButton.Update(Vector2.Zero);

            // Moves lineWidth 10% of the remaining distance toward twice the displayed name's
            // width, capped at the dialog width minus 24. For example, a name 50 px wide sets a
            // target of 100, and the bar grows 0, 10, 19, 27.1 and so on.
            if (maps.Length > 0)
                lineWidth += ((MathHelper.Min(Game1.Font.MeasureString(maps[index].Remove(0, Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Saves").Length + 1)).X * 2, rectangle.Width - 24)) - lineWidth) * 0.1f;
            if (lastIndex != index) { lineWidth = 0; }

            ks = Keyboard.GetState();
            mouse = Mouse.GetState();

            // Reacts only on the frame the left button goes down. The dialog rectangle is in
            // unscaled coordinates, so its edges are multiplied by Game1.Scale before they are
            // compared with the mouse position; a click outside closes the dialog without loading.
            if (mouse.LeftButton == ButtonState.Pressed && lastState.LeftButton != ButtonState.Pressed)
            {
                if(mouse.X > (rectangle.X + rectangle.Width) * Game1.Scale || mouse.Y > (rectangle.Y + rectangle.Height) * Game1.Scale ||
                    mouse.X < rectangle.X * Game1.Scale || mouse.Y < rectangle.Y * Game1.Scale)
                {
                    isActive = false;
                    Game1.DisableMouse = true;
                }
            }
            // Stored after the check so the next frame can tell a new press from a held button.
            lastState = Mouse.GetState();

            if (cancelButton.Pressed)
            {
                Game1.DisableMouse = true;
                isActive = false;
            }

            // Loading needs at least one file and is triggered by the Load button or by a fresh
            // Enter press.
            if (maps.Length > 0 && (loadButton.Pressed || (ks.IsKeyDown(Keys.Enter) && lastKs.IsKeyUp(Keys.Enter))))
            {
                // The item's texture, lava, snow, levelData, tileData and smashTextures are read
                // only after UpdateItem has been called on it.
                WorkshopItem item = new WorkshopItem(maps[index], string.Empty, 0);
                item.UpdateItem();

                // LoadMap fills the tiles and extraTiles fields, which are handed to Game1 below
                // only after LoadTileData has also run.
                LoadMap(item);
                LoadTileData(item.tileData, item);

                // Stores the name without the folder prefix, so a path ending in Saves followed by
                // a separator and "level1" gives "level1".
                Game1.loadedName = maps[index].Remove(0, Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Saves").Length + 1);
                Game1.Tiles = tiles;
                Game1.ExtraTiles = extraTiles;
                Game1.DisableMouse = true;
                isActive = false;
            }
            // Escape is checked while held rather than on a fresh press, and unlike the other ways
            // of closing it leaves Game1.DisableMouse unchanged.
            if(ks.IsKeyDown(Keys.Escape))
            {
                isActive = false;
            }

            // Down wraps from the last entry to the first, and Up wraps from the first entry to
            // the last.
            if (ks.IsKeyDown(Keys.Down) && lastKs.IsKeyUp(Keys.Down))
            {
                if (index < maps.Length - 1)
                    index++;
                else
                    index = 0;
            }
            if (ks.IsKeyDown(Keys.Up) && lastKs.IsKeyUp(Keys.Up))
            {
                if (index > 0)
                    index--;
                else
                    index = maps.Length - 1;
            }

            // Reads the keyboard again instead of reusing ks, and keeps the state for the next
            // frame's press checks.
            lastKs = Keyboard.GetState();
            lastIndex = index;
        }
        /// <summary>
        /// Maps the item's texture name onto Game1.CurrentBiome; any other name leaves the current
        /// biome as it is. The lava and snow options then take the item's flags, with index set to
        /// 1 for on and 0 for off.
        /// </summary>
        private void LoadMap(WorkshopItem item)
        {
            switch (item.texture)
            {
                case "Cabin":
                    Game1.CurrentBiome = Game1.Biome.Cabin;
                    break;
                case "Cave":
                    Game1.CurrentBiome = Game1.Biome.Cave;
                    break;
                case "Molten":
                    Game1.CurrentBiome = Game1.Biome.Molten;
                    break;
                case "Tundra":
                    Game1.CurrentBiome = Game1.Biome.Tundra;
                    break;
                case "Custom":
                    Game1.CurrentBiome = Game1.Biome.Custom;
                    break;
            }

            CustomOptions.lava.check = item.lava;
            CustomOptions.lava.index = CustomOptions.lava.check ? 1 : 0;
            CustomOptions.lava.lastIndex = CustomOptions.lava.index;
            CustomOptions.snow.check = item.snow;
            CustomOptions.snow.index = CustomOptions.snow.check ? 1 : 0;
            CustomOptions.snow.lastIndex = CustomOptions.snow.index;

            // New grids are created so that no tile from a previously loaded map remains.
            tiles = new Tile[40, 23];
            extraTiles = new ExtraTile[40, 23];

            bool extra = false;

            // Level data has one comma-separated row of 40 tile numbers per line. Rows go into
            // tiles until an "e" entry appears, after which rows go into extraTiles at row y - 23.
            // Each tile sits at pixel (x*16, y*16), and a value of 0 or less leaves its cell null.
            using (StringReader sr = new StringReader(item.levelData))
            {
                string line = "";
                string[] split = null;
                int y = 0;

                while ((line = sr.ReadLine()) != null)
                {
                    split = line.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
                    for (int x = 0; x < 40; x++)
                    {
                        // When the "e" marker is found, every later entry moves one slot to the
                        // left and the array is resized to 40, so index x now reads the value
                        // after the marker; for example "e,3,..." leaves "3" at that position. The
                        // extra flag stays set for the rest of the data.
                        if (split[x] == "e")
                        {
                            extra = true;
                            for (int i = 0; i < split.Length; i++)
                            {
                                if (i < split.Length - 1)
                                {
                                    split[i] = split[i + 1];
                                }
                                else
                                {
                                    Array.Resize(ref split, 40);
                                }
                            }
                        }

                        if (extra)
                        {
                            int tileNum = Int32.Parse(split[x]);

                            if (tileNum > 0)
                            {
                                extraTiles[x, y - 23] = new ExtraTile(new Vector2(x * 16, (y - 23) * 16), tileNum);
                            }
                        }
                        else
                        {
                            int tileNum = Int32.Parse(split[x]);

                            if (tileNum > 0)
                            {
                                tiles[x, y] = new Tile(new Vector2(x * 16, y * 16), tileNum);
                            }
                        }
                    }

                    y++;
                }
            }
        }
        /// <summary>
        /// Each tileData line is split on '|'; the first field is a tile ID and the rest are flags
        /// or prefixed values. A line starting with "@" switches from TileInfo entries to ExtraInfo
        /// entries. Both lists are replaced first, so null tileData leaves them empty, and a failed
        /// TryParse leaves the value at 0.
        /// </summary>
        private void LoadTileData(string tileData, WorkshopItem item)
        {
            CustomOptions.ExtraOptions = new List<ExtraInfo>();
            CustomOptions.TileOptions = new List<TileInfo>();

            if (tileData != null)
            {
                bool extra = false;
                using (StringReader sr = new StringReader(tileData))
                {
                    string line = "";
                    string[] split = null;
                    int y = 0;

                    while ((line = sr.ReadLine()) != null)
                    {
                        split = line.Split(new char[] { '|' }, StringSplitOptions.RemoveEmptyEntries);

                        if (split[0] == "@")
                        {
                            extra = true;
                        }
                        else
                        {
                            if (extra)
                            {
                                int tileID;
                                Int32.TryParse(split[0], out tileID);
                                ExtraInfo info = new ExtraInfo(tileID);

                                for (int i = 1; i < split.Length; i++)
                                {
                                    // Exact names set boolean flags. The substring checks that
                                    // follow parse values written after a prefix, such as
                                    // "layer0.5" giving 0.5 or "alpha1" giving 1, by removing the
                                    // prefix's length from the front.
                                    switch (split[i])
                                    {
                                        case "solid":
                                            info.solid = true;
                                            break;
                                        case "slippery":
                                            info.slippery = true;
                                            break;
                                        case "jumpThru":
                                            info.jumpThru = true;
                                            break;
                                        case "jumpBoost":
                                            info.jumpBoost = true;
                                            break;
                                        case "ricochet":
                                            info.ricochet = true;
                                            break;
                                        case "fragile":
                                            info.fragile = true;
                                            break;
                                        case "water":
                                            info.water = true;
                                            break;
                                        case "splashable":
                                            info.splashable = true;
                                            break;
                                    }

                                    // "smash2" sets smash and index 2. The smash texture is taken
                                    // from the item's entry whose id equals this tile ID as a
                                    // string, and the last match wins.
                                    if (split[i].Contains("smash"))
                                    {
                                        foreach (SmashTexture t in item.smashTextures)
                                        {
                                            if (t.id == info.tileID.ToString())
                                            {
                                                info.smashTexture = t.texture;
                                            }
                                        }
                                        string numStr = split[i].Remove(0, 5);
                                        int index;
                                        Int32.TryParse(numStr, out index);
                                        info.smash = true;
                                        info.index = index;
                                    }
                                    if (split[i].Contains("layer"))
                                    {
                                        string layerStr = split[i].Remove(0, 5);
                                        float layer;
                                        Single.TryParse(layerStr, out layer);
                                        info.layer = layer;
                                    }
                                    if (split[i].Contains("alpha"))
                                    {
                                        string alphaStr = split[i].Remove(0, 5);
                                        float alpha;
                                        Single.TryParse(alphaStr, out alpha);
                                        info.alpha = alpha;
                                    }
                                    // "collision1,2,14,16" gives Rectangle(1, 2, 14, 16); the
                                    // commas survive because lines are split only on '|', and
                                    // missing values stay 0.
                                    if (split[i].Contains("collision"))
                                    {
                                        string collisionStr = split[i].Remove(0, 9);
                                        string[] nums = collisionStr.Split(new char[] { ',' });
                                        int[] vals = new int[4];
                                        for (int k = 0; k < nums.Length; k++)
                                        {
                                            Int32.TryParse(nums[k], out vals[k]);
                                        }
                                        info.collisionRect = new Rectangle(vals[0], vals[1], vals[2], vals[3]);
                                    }
                                    // "sticky" is followed by an X offset and "spike" by a
                                    // direction number, both parsed as integers.
                                    if (split[i].Contains("sticky"))
                                    {
                                        string stickyStr = split[i].Remove(0, 6);
                                        int offsetX;
                                        Int32.TryParse(stickyStr, out offsetX);
                                        info.sticky = true;
                                        info.offsetX = offsetX;
                                    }
                                    if (split[i].Contains("spike"))
                                    {
                                        string spikeStr = split[i].Remove(0, 5);
                                        int dir;
                                        Int32.TryParse(spikeStr, out dir);
                                        info.spike = true;
                                        info.spikeDir = dir;
                                    }
                                }

                                CustomOptions.ExtraOptions.Add(info);
                            }
                            else
                            {
                                int tileID;
                                Int32.TryParse(split[0], out tileID);
                                TileInfo info = new TileInfo(tileID);

                                for (int i = 1; i < split.Length; i++)
                                {
                                    switch (split[i])
                                    {
                                        case "solid":
                                            info.solid = true;
                                            break;
                                        case "splashable":
                                            info.splashable = true;
                                            break;
                                    }
                                    if (split[i].Contains("layer"))
                                    {
                                        string layerStr = split[i].Remove(0, 5);
                                        float layer;
                                        Single.TryParse(layerStr, out layer);
                                        info.layer = layer;
                                    }
                                }

                                CustomOptions.TileOptions.Add(info);
                            }
                        }

                        y++;
                    }
                }
            }
        }

        /// <summary>
        /// Draws the buttons and a half-transparent black backdrop at depth 0.9, then either a
        /// not-found message or the list of files.
        /// </summary>
        public void Draw(SpriteBatch spriteBatch)
        {
            loadButton.Draw(spriteBatch);
            cancelButton.Draw(spriteBatch);

            spriteBatch.Draw(Game1.Rectangle, rectangle, null, Color.Black * 0.5f, 0, Vector2.Zero, SpriteEffects.None, 0.9f);

            // The Saves path is wrapped at directory separators to 224 px so the not-found message
            // fits inside the dialog.
            string path = ParseString(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Saves").ToString(), 224);

            if (maps.Length == 0)
            {
                spriteBatch.DrawString(Game1.Font, "Could not find any files in \n\n" + path, new Vector2(rectangle.X + 16, rectangle.Y + 16), Color.White,
                    0, Vector2.Zero, 1, SpriteEffects.None, 1);
                return;
            }

            // Shows at most 13 rows. Once index passes 12 the window scrolls so the selection
            // stays on the last row; for index 15, start is 3 and the rows show entries 3 to 15.
            // The selected entry is drawn fully opaque and the others at half opacity.
            for (int i = 0; i < MathHelper.Min(13, maps.Length); i++)
            {
                int start = 0;

                if (index > 12)
                    start = index - 12;

                spriteBatch.DrawString(Game1.Font, maps[i + start].Remove(0, Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Saves").Length + 1), new Vector2(rectangle.X + 16, 
                    rectangle.Y + 16 + (i * 16)), Color.White * (i + start == index ? 1 : 0.5f), 0, Vector2.Zero, 1, SpriteEffects.None, 1);
            }

            // The highlight sits on row min(index, 12), is lineWidth wide and one pixel taller
            // than the font, and is drawn at depth 0.99, just under the text at 1.
            spriteBatch.Draw(Game1.Rectangle, new Rectangle(rectangle.X + 16, rectangle.Y + 16 - 1 + (MathHelper.Min(index, 12) * 16), (int)lineWidth, (int)Game1.Font.MeasureString(maps[index]).Y + 1),
                null, Color.CornflowerBlue * 0.6f, 0, Vector2.Zero, SpriteEffects.None, 0.99f);
        }
        /// <summary>
        /// Splits the text at directory separators and packs the pieces into lines no wider than
        /// width; a piece that would overflow starts a new line. Every piece, including the last,
        /// is followed by a separator, and a piece wider than width still goes on a line of its
        /// own.
        /// </summary>
        public static string ParseString(string text, int width)
        {
            string line = string.Empty, wrapped = string.Empty;
            string[] parts = text.Split(Path.DirectorySeparatorChar);

            foreach (string part in parts)
            {
                if (Game1.Font.MeasureString(line + part).Length() > width)
                {
                    wrapped += line + "\n";
                    line = string.Empty;
                }
                line += part + Path.DirectorySeparatorChar;
            }

            return wrapped + line;
        }
    }
}
