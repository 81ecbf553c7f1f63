/*
 * Provides a slide-out side panel whose three icon buttons let the user pick PNG files for a
 * custom tileset, extra tiles and a background. Each pick is loaded into a texture under the fixed
 * names "Custom", "CustomExtra" or "CustomBG", and the biome switches to Custom. Each Update runs
 * three steps in order: reload any chosen file whose last-write time on disk has changed, so
 * outside edits show up live; handle button presses through a file dialog; then ease the panel in
 * or out along the right screen edge depending on the pointer. UpdateTexture is the shared loader
 * behind both the reload and the dialog paths.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using System.IO;
using System.Windows.Forms;
namespace VGEditor
{
    class CustomsLoad
    {
        MouseState mouseState;
        /// <summary>
        /// Panel bounds in unscaled units. Update copies only X from position each frame, while Y,
        /// Width and Height keep their constructed values.
        /// </summary>
        Rectangle collisionRect;
        bool isActive;
        /// <summary>
        /// Float copy of the panel origin, so the 10% easing keeps the fractional steps that the
        /// integer rectangle would drop.
        /// </summary>
        Vector2 position;

        /// <summary>
        /// These paths stay null until a file is chosen, and a null path skips its reload check.
        /// </summary>
        public string tilePath;
        public string backgroundPath;
        public string extraPath;
        public string musicPath;

        /// <summary>
        /// Write times of the files last loaded. When the time on disk differs, Update reloads that
        /// file.
        /// </summary>
        public DateTime lastTileTime;
        public DateTime lastExtraTime;
        public DateTime lastBackgroundTime;

        public Button loadTileSet;
        Button loadBackground;
        public Button loadExtraTiles;

        public CustomsLoad(Rectangle collisionRect)
        {
            mouseState = Mouse.GetState();
            this.collisionRect = collisionRect;
            position = new Vector2(collisionRect.X, collisionRect.Y);
            // The icons sit 8 units in from the panel edge and stack top to bottom: tileset at y
            // 16, extra tiles at y 48, background at y 80.
            loadTileSet = new Button(new Rectangle(8, 16, 24, 24), Color.White, "TileIcon", "", false, 0, false, false, SpriteEffects.None, 0f);
            loadBackground = new Button(new Rectangle(8, 80, 24, 24), Color.White, "BackgroundIcon", "", false, 0, false, false, SpriteEffects.None, 0f);
            loadExtraTiles = new Button(new Rectangle(8, 48, 24, 24), Color.White, "ExtraTilesIcon", "", false, 0, false, false, SpriteEffects.None, 0f);
        }

        public void Update(GameTime gameTime)
        {
            // Each button is given the current panel position, so the icons follow the slide.
            loadTileSet.Update(position);
            loadBackground.Update(position);
            loadExtraTiles.Update(position);

            // Hot reload runs only for a path that is set and present and whose write time differs
            // from the stored one.
            if (tilePath != null && File.Exists(tilePath) && File.GetLastWriteTime(tilePath) != lastTileTime)
            {
                UpdateTexture("Custom", tilePath);
                // The time is stored even if UpdateTexture returned false, so a failed load is not
                // retried until the file is written again.
                lastTileTime = File.GetLastWriteTime(tilePath);
            }
            if (extraPath != null && File.Exists(extraPath) && File.GetLastWriteTime(extraPath) != lastExtraTime)
            {
                UpdateTexture("CustomExtra", extraPath);
                lastExtraTime = File.GetLastWriteTime(extraPath);
            }
            if (backgroundPath != null && File.Exists(backgroundPath) && File.GetLastWriteTime(backgroundPath) != lastBackgroundTime)
            {
                UpdateTexture("CustomBG", backgroundPath);
                lastBackgroundTime = File.GetLastWriteTime(backgroundPath);
            }

            if (loadTileSet.Pressed)
            {
                OpenFileDialog open = new OpenFileDialog();
                open.InitialDirectory = "Custom" + System.IO.Path.DirectorySeparatorChar + "Tilesets";
                open.Filter = "png files|*.png*";
                open.RestoreDirectory = true;
                // If the dialog is cancelled, path stays empty and File.Exists fails, so
                // UpdateTexture returns false and neither the biome nor the stored time changes.
                // tilePath keeps any earlier choice.
                string path = "";
                if (open.ShowDialog() == DialogResult.OK)
                {
                    path = open.FileName;
                    tilePath = open.FileName;
                }

                if (UpdateTexture("Custom", path))
                {
                    Game1.CurrentBiome = Game1.Biome.Custom;
                    // Storing the time now keeps the hot-reload check above from loading the same
                    // file again on the next frame.
                    lastTileTime = File.GetLastWriteTime(tilePath);
                }
            }
            if (loadBackground.Pressed)
            {
                OpenFileDialog open = new OpenFileDialog();
                open.InitialDirectory = "Custom" + System.IO.Path.DirectorySeparatorChar + "Backgrounds";
                open.Filter = "png files|*.png*";
                open.RestoreDirectory = true;
                string path = "";
                if (open.ShowDialog() == DialogResult.OK)
                {
                    path = open.FileName;
                    backgroundPath = open.FileName;
                }
                if (UpdateTexture("CustomBG", path))
                {
                    Game1.CurrentBiome = Game1.Biome.Custom;
                    lastBackgroundTime = File.GetLastWriteTime(backgroundPath);
                }
            }
            if (loadExtraTiles.Pressed)
            {
                OpenFileDialog open = new OpenFileDialog();
                open.InitialDirectory = "Custom" + System.IO.Path.DirectorySeparatorChar + "Tilesets";
                open.Filter = "png files|*.png*";
                open.RestoreDirectory = true;
                string path = "";
                if (open.ShowDialog() == DialogResult.OK)
                {
                    path = open.FileName;
                    extraPath = open.FileName;
                }
                if (UpdateTexture("CustomExtra", path))
                {
                    Game1.CurrentBiome = Game1.Biome.Custom;
                    lastExtraTime = File.GetLastWriteTime(extraPath);
                }
            }


            mouseState = Mouse.GetState();
            // The mouse is in screen pixels while collisionRect is in unscaled units, hence the
            // multiply. Only the left and top edges are tested.
            if (mouseState.X >= collisionRect.X * Game1.Scale &&
                mouseState.Y >= collisionRect.Y * Game1.Scale)
            {
                isActive = true;
                Game1.DisableMouse = true;
            }
            else
            {
                isActive = false;
            }
            if (isActive)
            {
                // Moves 10% of the remaining gap each frame toward fully shown. Example: back
                // buffer 1280, Scale 2, Width 40 give a target of 600; from 624, X moves by -2.4
                // to 621.6.
                position.X += ((Game1.Graphics.PreferredBackBufferWidth / Game1.Scale - collisionRect.Width) - position.X) * 0.1f;
            }
            else
            {
                // When hidden, the panel settles with a 16-unit strip left on screen.
                position.X += ((Game1.Graphics.PreferredBackBufferWidth / Game1.Scale - 16) - position.X) * 0.1f;
            }

            collisionRect.X = (int)position.X;
        }

        /// <summary>
        /// Returns false for a missing file or a failed decode, which shows a warning. On success
        /// it bakes the image into a render target and registers it under textureName in
        /// SpriteManager.
        /// </summary>
        public bool UpdateTexture(string textureName, string path)
        {
            if (File.Exists(path))
            {
                var stream = new FileStream(path, FileMode.Open);
                Texture2D texture;
                try
                {
                    texture = Texture2D.FromStream(Game1.Graphics.GraphicsDevice, stream);
                }
                catch
                {
                    stream.Dispose();
                    Game1.WarningBox.Add(new WarningBox(new Rectangle(Game1.Graphics.PreferredBackBufferWidth / 2 / Game1.Scale - ((int)Game1.Font.MeasureString("Failed to load texture!").X + 8) / 2, Game1.Graphics.PreferredBackBufferHeight / 2 / Game1.Scale - 32, (int)Game1.Font.MeasureString("Failed to load texture!").X + 8, 64), "Failed to load texture!"));
                    return false;
                }

                BlendState blendState = new BlendState();

                // The target matches the image size, so drawing over texture.Bounds maps pixels
                // one to one.
                RenderTarget2D renderTarget = new RenderTarget2D(Game1.Graphics.GraphicsDevice, texture.Width, texture.Height);
                Game1.Graphics.GraphicsDevice.SetRenderTarget(renderTarget);
                Game1.Graphics.GraphicsDevice.Clear(Color.Black);

                // First pass writes only RGB: source times its alpha plus the cleared black
                // destination, which leaves color multiplied by alpha.
                blendState.ColorWriteChannels = ColorWriteChannels.Red | ColorWriteChannels.Green | ColorWriteChannels.Blue;
                blendState.AlphaDestinationBlend = Blend.One;
                blendState.ColorDestinationBlend = Blend.One;
                blendState.AlphaSourceBlend = Blend.SourceAlpha;
                blendState.ColorSourceBlend = Blend.SourceAlpha;

                SpriteBatch spriteBatch = new SpriteBatch(Game1.Graphics.GraphicsDevice);
                spriteBatch.Begin(SpriteSortMode.Immediate, blendState);
                spriteBatch.Draw(texture, texture.Bounds, Color.White);
                spriteBatch.End();

                blendState = new BlendState();

                // Second pass writes only the alpha channel, blending with source factor Zero and
                // destination factor One.
                blendState.ColorWriteChannels = ColorWriteChannels.Alpha;
                blendState.AlphaDestinationBlend = Blend.One;
                blendState.ColorDestinationBlend = Blend.One;
                blendState.AlphaSourceBlend = Blend.Zero;
                blendState.ColorSourceBlend = Blend.Zero;

                spriteBatch.Begin(SpriteSortMode.Immediate, blendState);
                spriteBatch.Draw(texture, texture.Bounds, Color.White);
                spriteBatch.End();

                Game1.Graphics.GraphicsDevice.SetRenderTarget(null);
                texture.Dispose();
                spriteBatch.Dispose();
                // A RenderTarget2D is itself a Texture2D, so the baked target is what gets
                // registered once the decoded image is disposed.
                texture = renderTarget;

                SpriteManager.SetTexture(textureName, texture);

                stream.Dispose();
                return true;
            }
            return false;
        }

        public void Draw(SpriteBatch spriteBatch)
        {
            loadTileSet.Draw(spriteBatch);
            loadBackground.Draw(spriteBatch);
            loadExtraTiles.Draw(spriteBatch);

            // Translucent black backing drawn over the panel's current bounds behind the icons.
            spriteBatch.Draw(Game1.Rectangle, collisionRect, null, Color.Black * 0.5f, 0f, Vector2.Zero, SpriteEffects.None, 0.8f);
        }
    }
}
