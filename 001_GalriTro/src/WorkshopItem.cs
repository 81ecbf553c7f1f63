/*
 * Loads a level package from a zip archive at folder/fileName into text fields and GPU textures.
 * UpdateItem walks the archive entries: "data" and "tileData" are read as text, and the tile set,
 * extra set, background and every entry whose name contains "smash" are decoded into textures.
 * Each texture is redrawn into a render target in two passes that leave its colour multiplied by
 * its alpha. Finally the first lines of the level data are peeled off as the texture name and
 * optional Lava and Snow markers.
 */
using ICSharpCode.SharpZipLib;
using ICSharpCode.SharpZipLib.Zip;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using System;
using System.IO;
using System.Collections.Generic;

namespace GalriTro
{
    public class WorkshopItem
    {
        public string name;

        private string fileName;
        public uint fileSize;
        public string levelData, tileData, texture;
        public bool lava;
        public bool snow;
        public string folder;
        public ulong publishID;

        public Texture2D tiles;
        public Texture2D background;
        public Texture2D extraTiles;
        public List<SmashTexture> smashTextures;

        /// <summary>
        /// The constructor only stores the location, and nothing is read until UpdateItem is
        /// called.
        /// </summary>
        public WorkshopItem(string folder, string fileName, ulong publishID = 0)
        {
            this.publishID = publishID;
            this.folder = folder;
            this.fileName = fileName;
        }

        /// <summary>
        /// smashTextures is recreated on every call, while the other fields are overwritten only by
        /// the entries the archive contains. If an entry name appears twice, the later one wins.
        /// </summary>
        public void UpdateItem()
        {
            smashTextures = new List<SmashTexture>();
            // Entries are handled in archive order, and names are matched exactly except for smash
            // images.
            using (ZipFile zipFile = new ZipFile(File.OpenRead(Path.Combine(folder, fileName))))
            {
                foreach (ZipEntry zipEntry in zipFile)
                {
                    if (zipEntry.Name.Equals("data"))
                    {
                        StreamReader dataReader = new StreamReader(zipFile.GetInputStream(zipEntry));
                        levelData = dataReader.ReadToEnd();
                    }
                    else if (zipEntry.Name.Equals("tileData"))
                    {
                        StreamReader tileDataReader = new StreamReader(zipFile.GetInputStream(zipEntry));
                        tileData = tileDataReader.ReadToEnd();
                    }
                    else if (zipEntry.Name.Equals("tileSet.png"))
                    {
                        // The decoded image is only a source. The kept texture is the render
                        // target below, which is a Texture2D with the same size.
                        Texture2D tileSet = Texture2D.FromStream(Game1.Graphics.GraphicsDevice, zipFile.GetInputStream(zipEntry));

                        RenderTarget2D nTiles = new RenderTarget2D(Game1.Graphics.GraphicsDevice, tileSet.Width, tileSet.Height);
                        Game1.Graphics.GraphicsDevice.SetRenderTarget(nTiles);
                        // Clearing to black gives every pixel a starting alpha before the
                        // colour-only pass, which cannot write alpha.
                        Game1.Graphics.GraphicsDevice.Clear(Color.Black);
                        // With source factor SourceAlpha and destination factor Zero, each written
                        // RGB value becomes the source colour times the source alpha, and alpha is
                        // masked out.
                        var colorBlend = new BlendState
                        {
                            ColorWriteChannels = ColorWriteChannels.Blue | ColorWriteChannels.Green | ColorWriteChannels.Red,
                            AlphaDestinationBlend = Blend.Zero,
                            ColorDestinationBlend = Blend.Zero,
                            AlphaSourceBlend = Blend.SourceAlpha,
                            ColorSourceBlend = Blend.SourceAlpha
                        };

                        using (var spriteBatch = new SpriteBatch(Game1.Graphics.GraphicsDevice))
                        {
                            spriteBatch.Begin(SpriteSortMode.Immediate, colorBlend);
                            spriteBatch.Draw(tileSet, tileSet.Bounds, Color.White);
                            spriteBatch.End();
                        }

                        // The second pass writes only alpha, copying the source alpha unchanged
                        // (One times source, Zero times destination). A pixel (200, 100, 50, alpha
                        // 128) ends up as about (100, 50, 25, alpha 128).
                        var alphaBlend = new BlendState
                        {
                            ColorWriteChannels = ColorWriteChannels.Alpha,
                            AlphaDestinationBlend = Blend.Zero,
                            ColorDestinationBlend = Blend.Zero,
                            AlphaSourceBlend = Blend.One,
                            ColorSourceBlend = Blend.One
                        };

                        using (var spriteBatch = new SpriteBatch(Game1.Graphics.GraphicsDevice))
                        {
                            spriteBatch.Begin(SpriteSortMode.Immediate, alphaBlend);
                            spriteBatch.Draw(tileSet, tileSet.Bounds, Color.White);
                            spriteBatch.End();
                        }


                        // The device must be switched back to the back buffer before the render
                        // target can be used as a texture or another target is set.
                        Game1.Graphics.GraphicsDevice.SetRenderTarget(null);
                        // The decoded source is disposed and the render target replaces it, so
                        // tiles refers to the premultiplied copy.
                        tileSet.Dispose();
                        tileSet = nTiles;

                        tiles = tileSet;
                    }
                    else if (zipEntry.Name.Equals("extraSet.png"))
                    {
                        // The extra tile set goes through the same two-pass conversion as the tile
                        // set and ends up in extraTiles.
                        Texture2D eSet = Texture2D.FromStream(Game1.Graphics.GraphicsDevice, zipFile.GetInputStream(zipEntry));

                        RenderTarget2D nSet = new RenderTarget2D(Game1.Graphics.GraphicsDevice, eSet.Width, eSet.Height);
                        Game1.Graphics.GraphicsDevice.SetRenderTarget(nSet);
                        Game1.Graphics.GraphicsDevice.Clear(Color.Black);
                        var colorBlend = new BlendState
                        {
                            ColorWriteChannels = ColorWriteChannels.Blue | ColorWriteChannels.Green | ColorWriteChannels.Red,
                            AlphaDestinationBlend = Blend.Zero,
                            ColorDestinationBlend = Blend.Zero,
                            AlphaSourceBlend = Blend.SourceAlpha,
                            ColorSourceBlend = Blend.SourceAlpha
                        };

                        using (var spriteBatch = new SpriteBatch(Game1.Graphics.GraphicsDevice))
                        {
                            spriteBatch.Begin(SpriteSortMode.Immediate, colorBlend);
                            spriteBatch.Draw(eSet, eSet.Bounds, Color.White);
                            spriteBatch.End();
                        }

                        var alphaBlend = new BlendState
                        {
                            ColorWriteChannels = ColorWriteChannels.Alpha,
                            AlphaDestinationBlend = Blend.Zero,
                            ColorDestinationBlend = Blend.Zero,
                            AlphaSourceBlend = Blend.One,
                            ColorSourceBlend = Blend.One
                        };

                        using (var spriteBatch = new SpriteBatch(Game1.Graphics.GraphicsDevice))
                        {
                            spriteBatch.Begin(SpriteSortMode.Immediate, alphaBlend);
                            spriteBatch.Draw(eSet, eSet.Bounds, Color.White);
                            spriteBatch.End();
                        }

                        Game1.Graphics.GraphicsDevice.SetRenderTarget(null);
                        eSet.Dispose();
                        eSet = nSet;

                        extraTiles = eSet;
                    }
                    else if (zipEntry.Name.Equals("background.png"))
                    {
                        // The background gets the same conversion, and its render target becomes
                        // background.
                        Texture2D bg = Texture2D.FromStream(Game1.Graphics.GraphicsDevice, zipFile.GetInputStream(zipEntry));

                        RenderTarget2D nbg = new RenderTarget2D(Game1.Graphics.GraphicsDevice, bg.Width, bg.Height);
                        Game1.Graphics.GraphicsDevice.SetRenderTarget(nbg);
                        Game1.Graphics.GraphicsDevice.Clear(Color.Black);
                        var colorBlend = new BlendState
                        {
                            ColorWriteChannels = ColorWriteChannels.Blue | ColorWriteChannels.Green | ColorWriteChannels.Red,
                            AlphaDestinationBlend = Blend.Zero,
                            ColorDestinationBlend = Blend.Zero,
                            AlphaSourceBlend = Blend.SourceAlpha,
                            ColorSourceBlend = Blend.SourceAlpha
                        };

                        using (var spriteBatch = new SpriteBatch(Game1.Graphics.GraphicsDevice))
                        {
                            spriteBatch.Begin(SpriteSortMode.Immediate, colorBlend);
                            spriteBatch.Draw(bg, bg.Bounds, Color.White);
                            spriteBatch.End();
                        }

                        var alphaBlend = new BlendState
                        {
                            ColorWriteChannels = ColorWriteChannels.Alpha,
                            AlphaDestinationBlend = Blend.Zero,
                            ColorDestinationBlend = Blend.Zero,
                            AlphaSourceBlend = Blend.One,
                            ColorSourceBlend = Blend.One
                        };

                        using (var spriteBatch = new SpriteBatch(Game1.Graphics.GraphicsDevice))
                        {
                            spriteBatch.Begin(SpriteSortMode.Immediate, alphaBlend);
                            spriteBatch.Draw(bg, bg.Bounds, Color.White);
                            spriteBatch.End();
                        }

                        Game1.Graphics.GraphicsDevice.SetRenderTarget(null);
                        bg.Dispose();
                        bg = nbg;

                        background = bg;
                    }
                    else if (zipEntry.Name.Contains("smash"))
                    {
                        Texture2D smash = Texture2D.FromStream(Game1.Graphics.GraphicsDevice, zipFile.GetInputStream(zipEntry));

                        RenderTarget2D nsmash = new RenderTarget2D(Game1.Graphics.GraphicsDevice, smash.Width, smash.Height);
                        Game1.Graphics.GraphicsDevice.SetRenderTarget(nsmash);
                        Game1.Graphics.GraphicsDevice.Clear(Color.Black);
                        var colorBlend = new BlendState
                        {
                            ColorWriteChannels = ColorWriteChannels.Blue | ColorWriteChannels.Green | ColorWriteChannels.Red,
                            AlphaDestinationBlend = Blend.Zero,
                            ColorDestinationBlend = Blend.Zero,
                            AlphaSourceBlend = Blend.SourceAlpha,
                            ColorSourceBlend = Blend.SourceAlpha
                        };

                        using (var spriteBatch = new SpriteBatch(Game1.Graphics.GraphicsDevice))
                        {
                            spriteBatch.Begin(SpriteSortMode.Immediate, colorBlend);
                            spriteBatch.Draw(smash, smash.Bounds, Color.White);
                            spriteBatch.End();
                        }

                        var alphaBlend = new BlendState
                        {
                            ColorWriteChannels = ColorWriteChannels.Alpha,
                            AlphaDestinationBlend = Blend.Zero,
                            ColorDestinationBlend = Blend.Zero,
                            AlphaSourceBlend = Blend.One,
                            ColorSourceBlend = Blend.One
                        };

                        using (var spriteBatch = new SpriteBatch(Game1.Graphics.GraphicsDevice))
                        {
                            spriteBatch.Begin(SpriteSortMode.Immediate, alphaBlend);
                            spriteBatch.Draw(smash, smash.Bounds, Color.White);
                            spriteBatch.End();
                        }

                        Game1.Graphics.GraphicsDevice.SetRenderTarget(null);
                        smash.Dispose();
                        smash = nsmash;

                        // The id drops the first five characters and everything from the first
                        // dot. For example, "smashRock.png" gives the id "Rock".
                        smashTextures.Add(new SmashTexture(smash, zipEntry.Name.Remove(0, 5).Split('.')[0]));
                    }
                }
            }

            // The first line of data is the texture name, and it is removed together with its
            // newline. If the archive has no data entry, levelData is null here and Split throws.
            texture = levelData.Split('\n')[0];
            levelData = levelData.Remove(0, texture.Length + 1);

            // Optional marker lines are checked in a fixed order: a Lava line first, then a Snow
            // line. For example, "grass\nLava\nSnow\n..." sets texture to "grass" and both flags
            // to true. A Snow line before a Lava line would set only snow.
            if (levelData.Split('\n')[0] == "Lava")
            {
                lava = true;
                levelData = levelData.Remove(0, "Lava".Length + 1);
            }
            // The flags here are only ever set to true and are not cleared.
            if (levelData.Split('\n')[0] == "Snow")
            {
                snow = true;
                levelData = levelData.Remove(0, "Snow".Length + 1);
            }
        }
    }

    /// <summary>
    /// Pairs a converted smash image with the id taken from its archive entry name.
    /// </summary>
    public class SmashTexture
    {
        public Texture2D texture;
        public string id;

        public SmashTexture(Texture2D texture, string id)
        {
            this.texture = texture;
            this.id = id;
        }
    }
}
