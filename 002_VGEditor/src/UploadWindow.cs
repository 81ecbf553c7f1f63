/*
 * A modal dialog that publishes a map archive to the Steam Workshop. With no Game1.WorkshopItem it
 * shows title and description text boxes and creates a new item; with one set it asks to commit
 * changes, updates that item and moves the buttons. Update handles closing (a click outside,
 * Escape, Cancel) and text-box focus, and on Upload it extracts preview.png from the zip at
 * filePath and passes it and the archive to Workshop. Closing is signalled by clearing isActive.
 */
using ICSharpCode.SharpZipLib.Zip;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Steamworks;
using System;
using System.Collections.Generic;
using System.IO;

namespace VGEditor
{
    public class UploadWindow
    {
        string titel;
        string description;

        /// <summary>
        /// Passed only to Workshop.UpdatePackage; when an item is being updated it is replaced by
        /// that item's name.
        /// </summary>
        string fileName;
        string filePath;

        public bool isActive;

        List<TextBox> boxes;
        TextBox activeBox;

        Button uploadButton, cancelButton;

        Point position;

        KeyboardState ks, lastKs;
        MouseState mouse, lastMouse;

        public UploadWindow(Point position, string filePath)
        {
            this.position = position;
            this.filePath = filePath;

            isActive = true;

            Point offset = Point.Zero;

            // In update mode the buttons move up 99 px and toward the centre: Upload goes from
            // X+100 to X+63, and Cancel, which subtracts the offset, goes from X−127 to X−90; both
            // end at Y+1.
            if (Game1.WorkshopItem != null) { offset = new Point(-37, -99); }

            boxes = new List<TextBox>()
            {
                new TextBox(new Rectangle(position.X-120, position.Y-112, 160, 16), "Title", 20),
                new TextBox(new Rectangle(position.X-120, position.Y-80, 236, 172), "Description", 512)
            };

            uploadButton = new Button(new Rectangle(position.X+100+offset.X, position.Y+100+offset.Y, 27, 27), Color.White, "Upload", "", false, 0, false, false, SpriteEffects.None, 0f, 0, 0f);
            cancelButton = new Button(new Rectangle(position.X - 127 - offset.X, position.Y + 100 + offset.Y, 49, 27), Color.White, "", "Cancel", false, 0, false, false, SpriteEffects.None, 0f, 0, 0f);

            // Seeding the previous mouse state keeps a button already held when the window opens
            // from counting as a new click on the first Update.
            lastMouse = Mouse.GetState();
            lastKs = Keyboard.GetState();
        }

        public void Update(GameTime gameTime)
        {
            ks = Keyboard.GetState();
            mouse = Mouse.GetState();

            if (mouse.LeftButton == ButtonState.Pressed && lastMouse.LeftButton != ButtonState.Pressed)
            {
                // A new click outside the 256×256 square centred on position closes the window and
                // sets Game1.DisableMouse; the same square is used in both modes.
                if (mouse.X > (position.X + 128) * Game1.Scale ||
                    mouse.Y > (position.Y + 128) * Game1.Scale ||
                    mouse.X < (position.X - 128) * Game1.Scale ||
                    mouse.Y < (position.Y - 128) * Game1.Scale)
                {
                    isActive = false;
                    Game1.DisableMouse = true;
                }
            }

            if (ks.IsKeyDown(Keys.Escape))
            {
                isActive = false;
            }

            uploadButton.Update(Vector2.Zero);
            cancelButton.Update(Vector2.Zero);

            // A pressed box becomes activeBox and every other box is turned off, so at most one
            // box receives typing.
            if (Game1.WorkshopItem == null)
            {
                foreach (TextBox box in boxes)
                {
                    box.Update(gameTime);

                    if (box.pressed)
                    {
                        box.isActive = true;
                        activeBox = box;
                    }
                    if (box != activeBox)
                    {
                        box.isActive = false;
                    }
                }
            }

            if (uploadButton.Pressed)
            {
                foreach (TextBox box in boxes)
                {
                    if (box.titel == "Title")
                    {
                        // Newlines typed with Enter are removed from the title but kept in the
                        // description.
                        titel = box.input.Replace("\n", string.Empty);
                        fileName = titel;
                    }
                    if (box.titel == "Description")
                    {
                        description = box.input;
                    }
                }

                if (Game1.WorkshopItem != null)
                {
                    fileName = Game1.WorkshopItem.name;
                }

                //extract the preview.png and upload it
                using (FileStream stream = new FileStream(filePath, FileMode.Open))
                {
                    using (ZipFile zip = new ZipFile(stream))
                    {
                        var pngEntry = zip.GetEntry("preview.png");
                        var pngBuffer = new byte[pngEntry.Size];
                        using (var newPNGfile = File.Create("preview.png"))
                        using (var pngStream = zip.GetInputStream(pngEntry))
                        {
                            ICSharpCode.SharpZipLib.Core.StreamUtils.Copy(pngStream, newPNGfile, pngBuffer);
                        }

                        string pngPath = Path.GetFullPath("preview.png");

                        if (Game1.WorkshopItem != null)
                        {
                            Workshop.UpdatePackage(new PublishedFileId_t(Game1.WorkshopItem.publishID), fileName, filePath, pngPath);
                        }
                        else
                        {
                            // New items are published with the single tag "Maps".
                            Workshop.SaveToWorkshop(titel, description, new string[] { "Maps" }, filePath, pngPath);
                        }
                    }
                }

                // Upload closes the window in the same frame, after the Workshop call returns.
                Game1.DisableMouse = true;
                isActive = false;
            }

            if (cancelButton.Pressed)
            {
                Game1.DisableMouse = true;
                isActive = false;
            }

            lastKs = Keyboard.GetState();
            lastMouse = Mouse.GetState();
        }

        public void Draw(SpriteBatch spriteBatch)
        {
            Rectangle fullRect = new Rectangle(position.X - 128, position.Y - 128, 256, 256);

            if (Game1.WorkshopItem == null)
            {
                foreach (TextBox box in boxes)
                {
                    box.Draw(spriteBatch);
                }
            }
            else
            {
                string text = "Commit changes to " + Game1.WorkshopItem.name + "?";

                // In update mode the backdrop fits the prompt: the text width plus 4 px on each
                // side and the text height plus 48 px, centred on position.
                fullRect = new Rectangle(position.X - (int)(Game1.Font.MeasureString(text).X / 2) - 4, position.Y - (int)((Game1.Font.MeasureString(text).Y + 48) / 2), (int)Game1.Font.MeasureString(text).X + 8, (int)(Game1.Font.MeasureString(text).Y + 48));

                // Using half the measured size as the origin centres the prompt on position.X, 16
                // px above position.Y.
                spriteBatch.DrawString(Game1.Font, text, new Vector2(position.X, position.Y - 16), Color.White, 0, Game1.Font.MeasureString(text) / 2f, 1f, SpriteEffects.None, 1f);
            }

            cancelButton.Draw(spriteBatch);
            uploadButton.Draw(spriteBatch);

            spriteBatch.Draw(Game1.Rectangle, fullRect, null, Color.Black * 0.5f, 0, Vector2.Zero, SpriteEffects.None, 0.9f);
        }
    }
}
