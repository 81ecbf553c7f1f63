/*
 * Holds one Workshop level and loads it from a zip archive. UpdateItem reads the text entries data
 * and tileData, turns the tileSet, extraSet, background and smash images into GPU textures, and
 * then splits header lines off the level data. Each image is drawn twice into a render target of
 * the same size: once writing only colour times alpha, and once writing only alpha. The stored
 * textures therefore hold premultiplied alpha. UpdateItem must run before the level fields or
 * textures are read, and it needs the game's graphics device.
 */
using Microsoft.Xna.Framework.Graphics;
using System.Collections.Generic;
using ICSharpCode.SharpZipLib.Zip;
using System.IO;

namespace VGEditor
{
    class WorkshopItem
    {
        public string name;
        private string fileName;
        /// <summary>
        /// Size reported by Steam; Workshop sets it on placeholders for items not yet installed.
        /// </summary>
        public uint fileSize;
        /// <summary>
        /// Whole text of the data entry. After UpdateItem it holds what remains once the texture
        /// line and any Lava or Snow lines are removed.
        /// </summary>
        public string levelData;
        public string tileData;
        /// <summary>
        /// Name taken from the first line of the data entry.
        /// </summary>
        public string texture;
        /// <summary>
        /// Set when a Lava line directly follows the texture line; snow is set for a Snow line that
        /// comes next.
        /// </summary>
        public bool lava;
        public bool snow;

        /// <summary>
        /// Combined with fileName to open the archive. It may itself be the full archive path when
        /// fileName is empty.
        /// </summary>
        public string folder;
        public ulong publishID;

        public Texture2D tiles;
        public Texture2D background;
        public Texture2D extraTiles;

        /// <summary>
        /// One entry for each archive entry whose name contains smash, rebuilt on every UpdateItem
        /// call.
        /// </summary>
        public List<SmashTexture> smashTextures;

        public WorkshopItem(string folder, string fileName, ulong publishID = 0)
        {
            this.publishID = publishID;
            this.folder = folder;
            this.fileName = fileName;
        }

        public void UpdateItem()
        {
            smashTextures = new List<SmashTexture>();
            // Path.Combine returns fileName alone when it is rooted and folder alone when fileName
            // is empty, so both ways Workshop builds items reach the archive.
            using (ZipFile zip = new ZipFile(File.OpenRead(System.IO.Path.Combine(folder, fileName))))
            {
                foreach (ZipEntry entry in zip)
                {
                    // Entries are matched by exact name in any order. Names not listed are
                    // skipped, and a later entry with the same name overwrites an earlier one.
                    if (entry.Name.Equals("data"))
                    {
                        StreamReader stream = new StreamReader(zip.GetInputStream(entry));
                        levelData = stream.ReadToEnd();
                    }
                    if (entry.Name.Equals("tileData"))
                    {
                        StreamReader stream = new StreamReader(zip.GetInputStream(entry));
                        tileData = stream.ReadToEnd();
                    }
                    if (entry.Name.Equals("tileSet.png"))
                    {
                        // The decoded texture holds straight (non-premultiplied) alpha; the two
                        // passes below convert it.
                        Texture2D t = Texture2D.FromStream(Game1.Graphics.GraphicsDevice, zip.GetInputStream(entry));
                        RenderTarget2D renderTarget = new RenderTarget2D(Game1.Graphics.GraphicsDevice, t.Width, t.Height);
                        Game1.Graphics.GraphicsDevice.SetRenderTarget(renderTarget);
                        // Both passes blend with Zero for the destination, so every written
                        // channel replaces what this clear left.
                        Game1.Graphics.GraphicsDevice.Clear(Microsoft.Xna.Framework.Color.Black);
                        // The colour pass writes only RGB as source colour times source alpha. For
                        // example, a pixel (200, 100, 50, alpha 128) becomes about (100, 50, 25).
                        BlendState blendState = new BlendState()
                        {
                            ColorWriteChannels = ColorWriteChannels.Red | ColorWriteChannels.Green | ColorWriteChannels.Blue,
                            AlphaDestinationBlend = Blend.Zero,
                            ColorDestinationBlend = Blend.Zero,
                            AlphaSourceBlend = Blend.SourceAlpha,
                            ColorSourceBlend = Blend.SourceAlpha
                        };
                        SpriteBatch sb = new SpriteBatch(Game1.Graphics.GraphicsDevice);
                        sb.Begin(SpriteSortMode.Immediate, blendState);
                        sb.Draw(t, t.Bounds, Microsoft.Xna.Framework.Color.White);
                        sb.End();
                        // The alpha pass writes only the alpha channel, copied unchanged, so the
                        // example pixel keeps alpha 128 next to its scaled colour.
                        BlendState alphaBlendState = new BlendState()
                        {
                            ColorWriteChannels = ColorWriteChannels.Alpha,
                            AlphaDestinationBlend = Blend.Zero,
                            ColorDestinationBlend = Blend.Zero,
                            AlphaSourceBlend = Blend.One,
                            ColorSourceBlend = Blend.One
                        };
                        sb.Begin(SpriteSortMode.Immediate, alphaBlendState);
                        sb.Draw(t, t.Bounds, Microsoft.Xna.Framework.Color.White);
                        sb.End();
                        // Restores the back buffer before the source texture is disposed; the
                        // render target is kept as the result.
                        Game1.Graphics.GraphicsDevice.SetRenderTarget(null);
                        t.Dispose();
                        sb.Dispose();
                        t = renderTarget;
                        tiles = t;
                    }
                    // Same premultiplying conversion as for tileSet.png, stored in extraTiles.
                    if (entry.Name.Equals("extraSet.png"))
                    {
                        Texture2D t = Texture2D.FromStream(Game1.Graphics.GraphicsDevice, zip.GetInputStream(entry));
                        RenderTarget2D renderTarget = new RenderTarget2D(Game1.Graphics.GraphicsDevice, t.Width, t.Height);
                        Game1.Graphics.GraphicsDevice.SetRenderTarget(renderTarget);
                        Game1.Graphics.GraphicsDevice.Clear(Microsoft.Xna.Framework.Color.Black);
                        BlendState blendState = new BlendState()
                        {
                            ColorWriteChannels = ColorWriteChannels.Red | ColorWriteChannels.Green | ColorWriteChannels.Blue,
                            AlphaDestinationBlend = Blend.Zero,
                            ColorDestinationBlend = Blend.Zero,
                            AlphaSourceBlend = Blend.SourceAlpha,
                            ColorSourceBlend = Blend.SourceAlpha
                        };
                        SpriteBatch sb = new SpriteBatch(Game1.Graphics.GraphicsDevice);
                        sb.Begin(SpriteSortMode.Immediate, blendState);
                        sb.Draw(t, t.Bounds, Microsoft.Xna.Framework.Color.White);
                        sb.End();
                        BlendState alphaBlendState = new BlendState()
                        {
                            ColorWriteChannels = ColorWriteChannels.Alpha,
                            AlphaDestinationBlend = Blend.Zero,
                            ColorDestinationBlend = Blend.Zero,
                            AlphaSourceBlend = Blend.One,
                            ColorSourceBlend = Blend.One
                        };
                        sb.Begin(SpriteSortMode.Immediate, alphaBlendState);
                        sb.Draw(t, t.Bounds, Microsoft.Xna.Framework.Color.White);
                        sb.End();
                        Game1.Graphics.GraphicsDevice.SetRenderTarget(null);
                        t.Dispose();
                        sb.Dispose();
                        t = renderTarget;
                        extraTiles = t;
                    }
                    // Same conversion again, stored in background.
                    if (entry.Name.Equals("background.png"))
                    {
                        Texture2D t = Texture2D.FromStream(Game1.Graphics.GraphicsDevice, zip.GetInputStream(entry));
                        RenderTarget2D renderTarget = new RenderTarget2D(Game1.Graphics.GraphicsDevice, t.Width, t.Height);
                        Game1.Graphics.GraphicsDevice.SetRenderTarget(renderTarget);
                        Game1.Graphics.GraphicsDevice.Clear(Microsoft.Xna.Framework.Color.Black);
                        BlendState blendState = new BlendState()
                        {
                            ColorWriteChannels = ColorWriteChannels.Red | ColorWriteChannels.Green | ColorWriteChannels.Blue,
                            AlphaDestinationBlend = Blend.Zero,
                            ColorDestinationBlend = Blend.Zero,
                            AlphaSourceBlend = Blend.SourceAlpha,
                            ColorSourceBlend = Blend.SourceAlpha
                        };
                        SpriteBatch sb = new SpriteBatch(Game1.Graphics.GraphicsDevice);
                        sb.Begin(SpriteSortMode.Immediate, blendState);
                        sb.Draw(t, t.Bounds, Microsoft.Xna.Framework.Color.White);
                        sb.End();
                        BlendState alphaBlendState = new BlendState()
                        {
                            ColorWriteChannels = ColorWriteChannels.Alpha,
                            AlphaDestinationBlend = Blend.Zero,
                            ColorDestinationBlend = Blend.Zero,
                            AlphaSourceBlend = Blend.One,
                            ColorSourceBlend = Blend.One
                        };
                        sb.Begin(SpriteSortMode.Immediate, alphaBlendState);
                        sb.Draw(t, t.Bounds, Microsoft.Xna.Framework.Color.White);
                        sb.End();
                        Game1.Graphics.GraphicsDevice.SetRenderTarget(null);
                        t.Dispose();
                        sb.Dispose();
                        t = renderTarget;
                        background = t;
                    }
                    // Uses Contains, not Equals, so every entry with smash anywhere in its name
                    // becomes a smash texture.
                    if (entry.Name.Contains("smash"))
                    {
                        Texture2D t = Texture2D.FromStream(Game1.Graphics.GraphicsDevice, zip.GetInputStream(entry));
                        RenderTarget2D renderTarget = new RenderTarget2D(Game1.Graphics.GraphicsDevice, t.Width, t.Height);
                        Game1.Graphics.GraphicsDevice.SetRenderTarget(renderTarget);
                        Game1.Graphics.GraphicsDevice.Clear(Microsoft.Xna.Framework.Color.Black);
                        BlendState blendState = new BlendState()
                        {
                            ColorWriteChannels = ColorWriteChannels.Red | ColorWriteChannels.Green | ColorWriteChannels.Blue,
                            AlphaDestinationBlend = Blend.Zero,
                            ColorDestinationBlend = Blend.Zero,
                            AlphaSourceBlend = Blend.SourceAlpha,
                            ColorSourceBlend = Blend.SourceAlpha
                        };
                        SpriteBatch sb = new SpriteBatch(Game1.Graphics.GraphicsDevice);
                        sb.Begin(SpriteSortMode.Immediate, blendState);
                        sb.Draw(t, t.Bounds, Microsoft.Xna.Framework.Color.White);
                        sb.End();
                        BlendState alphaBlendState = new BlendState()
                        {
                            ColorWriteChannels = ColorWriteChannels.Alpha,
                            AlphaDestinationBlend = Blend.Zero,
                            ColorDestinationBlend = Blend.Zero,
                            AlphaSourceBlend = Blend.One,
                            ColorSourceBlend = Blend.One
                        };
                        sb.Begin(SpriteSortMode.Immediate, alphaBlendState);
                        sb.Draw(t, t.Bounds, Microsoft.Xna.Framework.Color.White);
                        sb.End();
                        Game1.Graphics.GraphicsDevice.SetRenderTarget(null);
                        t.Dispose();
                        sb.Dispose();
                        t = renderTarget;
                        // The id drops the first five characters and everything from the first
                        // dot, so smashRock.png gives Rock.
                        smashTextures.Add(new SmashTexture(t, entry.Name.Remove(0, 5).Split('.')[0]));
                    }
                }
            }

            // The first line names the texture and is removed along with its newline. For example,
            // "grass\nLava\nrest" gives texture grass and levelData "Lava\nrest", and the Lava
            // check below then leaves "rest".
            texture = levelData.Split('\n')[0];
            levelData = levelData.Remove(0, texture.Length + 1);

            // Lava is recognised only directly after the texture line and Snow only after that. If
            // a Snow line comes before Lava, snow is set, lava stays false, and the Lava line
            // remains in levelData.
            if (levelData.Split('\n')[0] == "Lava")
            {
                lava = true;
                levelData = levelData.Remove(0, ("Lava".Length + 1));
            }
            if (levelData.Split('\n')[0] == "Snow")
            {
                snow = true;
                levelData = levelData.Remove(0, ("Snow".Length + 1));
            }
        }
    }

    /// <summary>
    /// Pairs a converted smash texture with the id cut from its entry name.
    /// </summary>
    class SmashTexture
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
