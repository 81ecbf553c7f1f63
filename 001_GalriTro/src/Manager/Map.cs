/*
 * Builds a level from a 23-row by 40-column grid of tile IDs followed by a grid of entity IDs. The
 * grids are read either from a file under the Levels folder or from a string, and each nonzero
 * cell becomes a 16-pixel CollisionTiles or ExtraTiles that this class then draws, updates and
 * disposes. Custom levels also depend on LoadTileData, which parses per-ID property lines into
 * TileInfo and ExtraInfo records; GenerateTiles and GenerateEntities look these up by ID. The
 * grids, tile lists, lookup tables and Lava/Snow flags are static, so every Map instance shares
 * them until a later load replaces them. InitilizeMap drives the sequence: it clears entities,
 * fills the grids, then generates tiles before entities.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using Microsoft.Xna.Framework;

namespace GalriTro.Manager
{
    class Map
    {
        /// <summary>
        /// Rebuilt as empty lists by each InitilizeMap call and filled by GenerateTiles and
        /// GenerateEntities. Both are null before the first call, so Draw, Update and Dispose need
        /// InitilizeMap to have run.
        /// </summary>
        private static List<CollisionTiles> collisionTiles;
        private static List<ExtraTiles> extras;
        /// <summary>
        /// Lookup tables filled by LoadTileData and searched by tileID for Custom levels. They are
        /// null until LoadTileData has run, so generating a Custom map before that would fail in
        /// the lookup loops.
        /// </summary>
        static List<TileInfo> tileOptions;
        static List<ExtraInfo> extraOptions;
        public static List<CollisionTiles> CollisionTiles { get { return collisionTiles; } }
        public static List<ExtraTiles> ExtraTiles { get { return extras; } }
        /// <summary>
        /// Indexed [row, column] and sized 23 by 40 by the loaders; a 0 cell means nothing is
        /// placed there.
        /// </summary>
        public static int[,] Tiles { get; set; }
        public static int[,] Entities { get; set; }

        /// <summary>
        /// Tileset name recorded by GenerateTiles; while it is the empty string, DrawBackground
        /// skips the background sprite.
        /// </summary>
        string backgroundTexture;
        /// <summary>
        /// Set from the tileset name on file loads. Lava makes GenerateTiles add a Lava entity, and
        /// Snow makes Update emit snow particles.
        /// </summary>
        public static bool Lava = false;
        public static bool Snow = false;

        /// <summary>
        /// Public static reference to the Lava entity added by GenerateTiles; Dispose sets it back
        /// to null.
        /// </summary>
        public static GalriTro.Lava LavaEntity;

        public Map()
        {

        }

        public void InitilizeMap(string mapName, string textureName, string mapData = "")
        {
            // Removes entities left from the previous level before generation adds this level's
            // Candle and Lava entities.
            EntityManager.RemoveAll();
            collisionTiles = new List<CollisionTiles>();
            extras = new List<ExtraTiles>();
            backgroundTexture = "";

            // A non-empty mapData string takes priority over the file. Snow and Lava are
            // reassigned only in the file branch, so with mapData they keep their previous values.
            if (!string.IsNullOrEmpty(mapData))
            {
                LoadMapViaData(mapData);
            }
            else
            {
                Snow = textureName == "Tundra";
                Lava = textureName == "Molten";
                // The path is the program's base directory, then the Levels folder, then mapName.
                LoadMap(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Levels" + Path.DirectorySeparatorChar, mapName));
            }

            // Tiles and Entities are static, and LoadMap replaces them only when the file exists.
            // A missing file therefore leaves the previous level's grids, or null before any load,
            // to be generated here.
            if (Tiles != null)
                GenerateTiles(Tiles, 16, textureName);

            // The custom ExtraInfo lookup is chosen only when the tileset is named Custom, the
            // same name GenerateTiles and CollisionTiles test for.
            if (Entities != null)
                GenerateEntities(Entities, 16, textureName == "Custom");
        }

        /// <summary>
        /// Parses lines of the form id|prop|prop, one ID per line. Lines before a line whose first
        /// field is @ become TileInfo records; every line after it becomes an ExtraInfo record,
        /// because the flag never resets. Both tables are replaced on each call, and a null
        /// tileData leaves them empty.
        /// </summary>
        public static void LoadTileData(string tileData, List<SmashTexture> smashTextures)
        {
            extraOptions = new List<ExtraInfo>();
            tileOptions = new List<TileInfo>();

            if (tileData != null)
            {
                bool extra = false;
                using (StringReader reader = new StringReader(tileData))
                {
                    string text = "";
                    string[] textRead = null;
                    int counter = 0;

                    while ((text = reader.ReadLine()) != null)
                    {
                        // Empty fields are dropped, so id||solid reads as two fields.
                        textRead = text.Split(new char[] { '|' }, StringSplitOptions.RemoveEmptyEntries);

                        // A lone @ line has one field, so the length check below skips it; it only
                        // switches the mode.
                        if(textRead.Length > 0 && textRead[0] == "@")
                        {
                            extra = true;
                        }

                        // Blank lines and lines holding only an ID add no record.
                        if (textRead.Length > 1)
                        {
                            if (extra)
                            {
                                // A non-numeric ID parses to 0.
                                int.TryParse(textRead[0], out int tileID);

                                ExtraInfo extraInfo = new ExtraInfo(tileID);

                                // Each field is tested against every keyword: exact matches in the
                                // switch, and prefixed tokens by substring. A field whose text
                                // contains several keywords can therefore set several properties.
                                for (int i = 1; i < textRead.Length; i++)
                                {
                                    switch (textRead[i])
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
                                        default: break;
                                    }

                                    // smashN takes N from after the five-letter prefix, so smash3
                                    // gives index 3. The texture comes from the SmashTexture whose
                                    // id equals this tile's ID as text; the last match wins, and
                                    // smashTexture stays null if none matches.
                                    if (textRead[i].Contains("smash"))
                                    {
                                        foreach (SmashTexture smashTexture in smashTextures)
                                        {
                                            if (smashTexture.id == extraInfo.tileID.ToString())
                                            {
                                                extraInfo.smashTexture = smashTexture.texture;
                                            }
                                        }

                                        string indexString = textRead[i].Remove(0, 5);
                                        int.TryParse(indexString, out int index);

                                        extraInfo.smash = true;
                                        extraInfo.index = index;
                                    }

                                    if (textRead[i].Contains("layer"))
                                    {
                                        // Removes every occurrence of "layer" and parses the rest
                                        // with the sv-SE culture, which uses a comma as decimal
                                        // separator: layer0,2 gives 0.2. A failed parse sets the
                                        // layer to 0, not to the 0.15 default.
                                        string layerString = textRead[i].Replace("layer", string.Empty);
                                        float.TryParse(layerString, NumberStyles.Any, CultureInfo.GetCultureInfo("sv-SE"), out float layerFloat);

                                        extraInfo.layer = layerFloat;
                                    }

                                    if (textRead[i].Contains("alpha"))
                                    {
                                        // alpha0,5 gives 0.5 with the same culture; a failed parse
                                        // leaves alpha at 0 rather than 1.
                                        string alphaString = textRead[i].Remove(0, 5);
                                        float.TryParse(alphaString, NumberStyles.Any, CultureInfo.GetCultureInfo("sv-SE"), out float alphaFloat);

                                        extraInfo.alpha = alphaFloat;
                                    }

                                    if (textRead[i].Contains("collision"))
                                    {
                                        // collisionX,Y,W,H after the nine-letter prefix gives a
                                        // rectangle relative to the tile's top-left corner. For
                                        // example, collision0,8,16,8 is the lower half of a
                                        // 16-pixel tile. Missing or unparsable values stay 0.
                                        string collisionString = textRead[i].Remove(0, 9);

                                        string[] tileCollisionText = collisionString.Split(new char[] { ',' });

                                        int[] collisions = new int[4];

                                        for (int j = 0; j < tileCollisionText.Length; j++)
                                        {
                                            int.TryParse(tileCollisionText[j], out collisions[j]);
                                        }

                                        extraInfo.collisionRect = new Rectangle(collisions[0], collisions[1], collisions[2], collisions[3]);
                                    }

                                    if (textRead[i].Contains("sticky"))
                                    {
                                        // stickyN marks the tile sticky and stores N as offsetX;
                                        // sticky4 gives offsetX 4.
                                        string stickyString = textRead[i].Remove(0, 6);
                                        int.TryParse(stickyString, out int sticky);

                                        extraInfo.sticky = true;
                                        extraInfo.offsetX = sticky;
                                    }

                                    if (textRead[i].Contains("spike"))
                                    {
                                        // spikeN marks a spike and stores N as spikeDir; spike2
                                        // gives spikeDir 2.
                                        string spikeString = textRead[i].Remove(0, 5);
                                        int.TryParse(spikeString, out int spike);

                                        extraInfo.spike = true;
                                        extraInfo.spikeDir = spike;
                                    }
                                }

                                extraOptions.Add(extraInfo);
                            }
                            else
                            {
                                // Tile lines recognise only solid, splashable and layerN, so
                                // collisionRect keeps its 16-by-16 default.
                                int.TryParse(textRead[0], out int tileID);

                                TileInfo tileInfo = new TileInfo(tileID);

                                for (int i = 1; i < textRead.Length; i++)
                                {
                                    switch (textRead[i])
                                    {
                                        case "solid":
                                            tileInfo.solid = true;
                                            break;
                                        case "splashable":
                                            tileInfo.splashable = true;
                                            break;
                                        default: break;
                                    }

                                    if (textRead[i].Contains("layer"))
                                    {
                                        // Uses the same comma-decimal parse as for extras, but
                                        // strips only the first five characters.
                                        string layerString = textRead[i].Remove(0, 5);
                                        float.TryParse(layerString, NumberStyles.Any, CultureInfo.GetCultureInfo("sv-SE"), out float layerFloat);
                                        tileInfo.layer = layerFloat;
                                    }
                                }

                                tileOptions.Add(tileInfo);
                            }
                        }

                        counter++;
                    }
                }
            }
        }

        /// <summary>
        /// Reads a comma-separated level file. The first 23 lines are tile rows, and the line whose
        /// fields include an e marker, plus every line after it, are entity rows. When the file
        /// does not exist nothing happens, not even a grid reset.
        /// </summary>
        public void LoadMap(string inputFilePath)
        {
            bool entity = false;

            if (File.Exists(inputFilePath))
            {
                Tiles = new int[23, 40];
                Entities = new int[23, 40];

                using (StreamReader reader = File.OpenText(inputFilePath))
                {
                    string text = "";
                    string[] textRead = null;
                    int counter = 0;

                    while ((text = reader.ReadLine()) != null)
                    {
                        // Each line needs at least 40 non-empty fields, because fields 0 to 39 are
                        // indexed and passed to int.Parse.
                        textRead = text.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);

                        for (int i = 0; i < 40; i++)
                        {
                            // The e marker switches to entity mode for this and all later lines.
                            // The inner loop shifts the fields one place left to drop the marker,
                            // and the resize trims the line back to 40 values, so e,0,5,... yields
                            // entity values 0,5,...
                            if (textRead[i] == "e")
                            {
                                entity = true;
                                for (int j = 0; j < textRead.Length; j++)
                                {
                                    if (j < textRead.Length - 1)
                                    {
                                        textRead[j] = textRead[j + 1];
                                    }
                                    else
                                    {
                                        Array.Resize(ref textRead, 40);
                                    }
                                }
                            }

                            if (entity)
                            {
                                // Entity rows are written at counter - 23, so the e line must be
                                // the 24th line (counter 23) to land in row 0. For example,
                                // counter 25 with 5 in column 7 sets Entities[2, 7] = 5. Zero or
                                // negative values leave the cell at 0.
                                int entityTile = int.Parse(textRead[i]);
                                if (entityTile > 0)
                                    Entities[counter - 23, i] = entityTile;
                            }
                            else
                            {
                                // Tile rows go straight to row counter, so only the first 23 lines
                                // can hold tiles.
                                int tile = int.Parse(textRead[i]);
                                if (tile > 0)
                                    Tiles[counter, i] = tile;
                            }
                        }

                        counter++;
                    }
                }
            }
        }

        /// <summary>
        /// Uses the same format and parsing as LoadMap, read from a string instead of a file.
        /// Unlike LoadMap, it always resets both grids first.
        /// </summary>
        public void LoadMapViaData(string data)
        {
            bool entity = false;

            Tiles = new int[23, 40];
            Entities = new int[23, 40];

            using (StringReader reader = new StringReader(data))
            {
                string text = "";
                string[] textRead = null;
                int counter = 0;

                while ((text = reader.ReadLine()) != null)
                {
                    textRead = text.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);

                    for (int i = 0; i < 40; i++)
                    {
                        if (textRead[i] == "e")
                        {
                            entity = true;
                            for (int j = 0; j < textRead.Length; j++)
                            {
                                if (j < textRead.Length - 1)
                                {
                                    textRead[j] = textRead[j + 1];
                                }
                                else
                                {
                                    Array.Resize(ref textRead, 40);
                                }
                            }
                        }

                        if (entity)
                        {
                            int entityTile = int.Parse(textRead[i]);
                            if (entityTile > 0)
                                Entities[counter - 23, i] = entityTile;
                        }
                        else
                        {
                            int tile = int.Parse(textRead[i]);
                            if (tile > 0)
                                Tiles[counter, i] = tile;
                        }
                    }

                    counter++;
                }
            }
        }

        /// <summary>
        /// Walks columns, then rows, placing each nonzero cell at pixel (x * size, y * size); with
        /// size 16, Tiles[2, 3] lands at (48, 32).
        /// </summary>
        public void GenerateTiles(int[,] map, int size, string texture)
        {
            for (int x = 0; x < map.GetLength(1); x++)
            {
                for (int y = 0; y < map.GetLength(0); y++)
                {
                    int tileID = map[y, x];

                    // Built-in tilesets pass default arguments and let the CollisionTiles
                    // constructor decide collision from the tileset name. Custom uses the first
                    // TileInfo with the same ID.
                    if (texture != "Custom")
                    {
                        if (tileID > 0)
                            collisionTiles.Add(new CollisionTiles(new Microsoft.Xna.Framework.Vector2(x * size, y * size), tileID, texture, false, default, 0.5f, false));
                    }
                    else
                    {
                        if (tileID > 0)
                        {
                            TileInfo info = null;
                            foreach (var tile in tileOptions)
                            {
                                if (tile.tileID == tileID)
                                {
                                    info = tile;
                                    break;
                                }
                            }

                            if (info != null)
                            {
                                collisionTiles.Add(new CollisionTiles(new Microsoft.Xna.Framework.Vector2(x * size, y * size), tileID, texture, info.solid, info.collisionRect, info.layer, info.splashable));
                            }
                            else
                            {
                                // An ID with no TileInfo line still produces a tile, using the
                                // non-solid defaults.
                                collisionTiles.Add(new CollisionTiles(new Microsoft.Xna.Framework.Vector2(x * size, y * size), tileID, texture, false, default, 0.5f, false));
                            }
                        }
                    }

                    // Assigned for every cell, so any non-empty grid records the tileset name for
                    // DrawBackground.
                    backgroundTexture = texture;
                }
            }

            // The Lava entity is added after all tiles, whenever the static Lava flag is set.
            if (Lava)
            {
                LavaEntity = new GalriTro.Lava();
                EntityManager.AddEntity(LavaEntity);
            }
        }

        /// <summary>
        /// Uses the same column-then-row walk as GenerateTiles, turning each nonzero entity ID into
        /// an ExtraTiles at (x * size, y * size).
        /// </summary>
        public void GenerateEntities(int[,] map, int size, bool custom)
        {

            for (int x = 0; x < map.GetLength(1); x++)
            {
                for (int y = 0; y < map.GetLength(0); y++)
                {
                    int tileID = map[y, x];

                    if (!custom)
                    {
                        // In built-in levels, ID 5 also spawns a Candle entity and still falls
                        // through to add an ExtraTiles for the same cell.
                        if (tileID == 5)
                        {
                            EntityManager.AddEntity(new Tools.Candle(new Microsoft.Xna.Framework.Vector2(x * size, y * size)));
                        }

                        if (tileID > 0)
                        {
                            // uniqueID is the row-major cell index x + y * columns: column 3, row
                            // 2 of a 40-column grid gives 83, and the largest value, 919, fits in
                            // a short. The default arguments give a non-solid tile at layer 0.1
                            // with alpha 1.
                            extras.Add(new ExtraTiles(new Microsoft.Xna.Framework.Vector2(x * size, y * size), tileID, "ExtraTiles", false,
                                false, false, 0.1f, default, false, 0, false, false,
                                false, false, false, false, 0, 1f, false, null,
                                0)
                            { uniqueID = (short)(x + (y * map.GetLength(1))) });
                        }
                    }
                    else
                    {
                        // Custom levels add no Candle. The first ExtraInfo with a matching ID
                        // supplies every property, in the same argument order as the default call,
                        // and the texture name becomes CustomExtra.
                        if (tileID > 0)
                        {
                            ExtraInfo info = null;
                            foreach (var tile in extraOptions)
                            {
                                if (tile.tileID == tileID)
                                {
                                    info = tile;
                                    break;
                                }
                            }

                            if (info != null)
                            {
                                extras.Add(new ExtraTiles(new Microsoft.Xna.Framework.Vector2(x * size, y * size), tileID, "CustomExtra", info.solid, 
                                    info.slippery, info.jumpThru, info.layer, info.collisionRect, info.splashable, info.offsetX, info.ricochet, info.water, 
                                    info.jumpBoost, info.sticky, info.fragile, info.spike, info.spikeDir, info.alpha, info.smash, info.smashTexture, 
                                    info.index)
                                { uniqueID = (short)(x + (y * map.GetLength(1))) });
                            }
                            else
                            {
                                // IDs without an ExtraInfo line fall back to the built-in defaults
                                // and the ExtraTiles texture name.
                                extras.Add(new ExtraTiles(new Microsoft.Xna.Framework.Vector2(x * size, y * size), tileID, "ExtraTiles", false,
                                    false, false, 0.1f, default, false, 0, false, false,
                                    false, false, false, false, 0, 1f, false, null,
                                    0)
                                { uniqueID = (short)(x + (y * map.GetLength(1))) });
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Splashable collision tiles are skipped unless drawEverything is set, because
        /// DrawSplatter draws those. Extras are always drawn.
        /// </summary>
        public void Draw(Microsoft.Xna.Framework.Graphics.SpriteBatch spriteBatch, bool drawEverything = false)
        {
            foreach (CollisionTiles collisionTile in collisionTiles)
            {
                if (!collisionTile.splashable || drawEverything)
                    collisionTile.Draw(spriteBatch);
            }

            foreach (ExtraTiles extra in extras)
            {
                extra.Draw(spriteBatch);
            }
        }

        /// <summary>
        /// Extras with a render target first draw that target, then draw normally; the others only
        /// draw. The background sprite, named after the tileset plus BG, is queued last at the
        /// origin, with scale 1 and depth 0.
        /// </summary>
        public void DrawBackground(Microsoft.Xna.Framework.Graphics.SpriteBatch spriteBatch)
        {
            foreach (ExtraTiles extra in ExtraTiles)
            {
                if (extra.RenderTarget != null)
                {
                    extra.DrawTarget(spriteBatch);

                    extra.Draw(spriteBatch);
                }
                else
                {
                    extra.Draw(spriteBatch);
                }
            }

            if (backgroundTexture != "")
                spriteBatch.Draw(SpriteManager.GetSprite(backgroundTexture + "BG").Texture, Microsoft.Xna.Framework.Vector2.Zero, null, Microsoft.Xna.Framework.Color.White, 0f, Microsoft.Xna.Framework.Vector2.Zero, 1f, Microsoft.Xna.Framework.Graphics.SpriteEffects.None, 0f);
        }

        /// <summary>
        /// Draws the splashable collision tiles and the extras without a render target as a stencil
        /// mask. Every pixel that passes the alpha test writes 1 to the stencil buffer, with depth
        /// testing off. The method runs its own Begin/End pair in Immediate mode, so no other batch
        /// may be open, and it creates and disposes the effect and stencil state on each call.
        /// </summary>
        public void DrawSplatter(Microsoft.Xna.Framework.Graphics.SpriteBatch spriteBatch)
        {
            // The orthographic projection covers the screen size with the origin at the top-left
            // and y growing downward, the same layout that SpriteBatch positions use.
            Microsoft.Xna.Framework.Graphics.AlphaTestEffect effect = new Microsoft.Xna.Framework.Graphics.AlphaTestEffect(Game1.Graphics.GraphicsDevice)
            { Projection = Microsoft.Xna.Framework.Matrix.CreateOrthographicOffCenter(0, Game1.ScreenSize.X, Game1.ScreenSize.Y, 0.0f, 0, 1) };

            Microsoft.Xna.Framework.Graphics.DepthStencilState stencilState = new Microsoft.Xna.Framework.Graphics.DepthStencilState()
            {
                StencilEnable = true,
                StencilFunction = Microsoft.Xna.Framework.Graphics.CompareFunction.Always,
                StencilPass = Microsoft.Xna.Framework.Graphics.StencilOperation.Replace,
                ReferenceStencil = 1,
                DepthBufferEnable = false,
            };

            spriteBatch.Begin(Microsoft.Xna.Framework.Graphics.SpriteSortMode.Immediate, null, Microsoft.Xna.Framework.Graphics.SamplerState.PointClamp, stencilState, null, effect);

            foreach (var tile in collisionTiles)
            {
                if (tile.splashable)
                    tile.DrawToTarget(spriteBatch);
            }

            foreach (var extra in extras)
            {
                if (extra.RenderTarget == null) 
                    extra.DrawToTarget(spriteBatch);
            }

            spriteBatch.End();
            effect.Dispose();
            stencilState.Dispose();
        }

        /// <summary>
        /// Calls DrawToTarget only on extras that own a render target; the batch and target state
        /// are left to the caller.
        /// </summary>
        public void DrawTarget(Microsoft.Xna.Framework.Graphics.SpriteBatch spriteBatch)
        {
            foreach (var extra in extras)
            {
                if (extra.RenderTarget != null)
                    extra.DrawToTarget(spriteBatch);
            }
        }

        /// <summary>
        /// While the Snow flag is set, every Update call emits snow particles.
        /// </summary>
        public void Update(Microsoft.Xna.Framework.GameTime gameTime)
        {
            foreach (var extra in ExtraTiles)
            {
                extra.Update(gameTime);
            }

            if (Snow)
                Tools.ParticleSystem.SnowEmitter(100f, 1, 2.5f, 1);
        }

        /// <summary>
        /// Disposes each extra and drops the Lava reference. The tile lists and grids stay
        /// populated until the next InitilizeMap.
        /// </summary>
        public void Dispose()
        {
            foreach (var extra in ExtraTiles)
            {
                extra.Dispose();
            }

            LavaEntity = null;
        }
    }

    /// <summary>
    /// Properties for one tile ID of a custom tileset, filled by LoadTileData. Unset fields keep a
    /// 0.5 layer and a full 16-by-16 collision rectangle, which GenerateTiles passes to
    /// CollisionTiles.
    /// </summary>
    class TileInfo
    {
        public int tileID;
        public float layer = 0.5f;
        public Rectangle collisionRect = new Rectangle(0, 0, 16, 16);
        public bool solid;
        public bool splashable;

        public TileInfo(int tileID)
        {
            this.tileID = tileID;
        }
    }

    /// <summary>
    /// Properties for one custom entity-tile ID, parsed from lines after the @ marker. Unset fields
    /// keep layer 0.15, alpha 1 and a 16-by-16 collision rectangle, and GenerateEntities passes
    /// each field to ExtraTiles.
    /// </summary>
    class ExtraInfo
    {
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
        public Microsoft.Xna.Framework.Graphics.Texture2D smashTexture;
        public int tileID;
        public float layer = 0.15f;
        public float alpha = 1f;
        public Rectangle collisionRect = new Rectangle(0, 0, 16, 16);

        public ExtraInfo(int tileID)
        {
            this.tileID = tileID;
        }
    }
}
