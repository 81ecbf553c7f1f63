/*
 * A save prompt: the user types a file name, and the bytes passed in are written to that name in
 * the Saves folder beside the executable. A name not yet in use is always written. An existing
 * name is overwritten only when it equals Game1.loadedName; otherwise a warning is shown. In
 * workshop mode a successful write opens an UploadWindow for the file instead of showing a
 * confirmation.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using System;
using System.Collections.Generic;
using System.IO;

namespace VGEditor
{
	class SaveDialog
	{
		TextBox box;
		Rectangle rectangle;

		Button saveButton;
		Button cancelButton;

		public bool isActive;

		MouseState mouse;
		MouseState lastState;

		KeyboardState ks;
		KeyboardState lastKs;

		MemoryStream data;
		bool workshop;
		/// <summary>
		/// ToArray copies the caller's bytes into a new stream at position 0, so this dialog owns
		/// and closes its own copy. The title box starts filled with Game1.loadedName.
		/// </summary>
		public SaveDialog(Rectangle rectangle, MemoryStream data, bool workshop = false)
		{
			this.rectangle = rectangle;
			this.data = new MemoryStream(data.ToArray());
			this.workshop = workshop;
			box = new TextBox(new Rectangle(rectangle.X + 4, rectangle.Y + 16, rectangle.Width - 8, 20), "Title", 24);
			box.isActive = true;
			saveButton = new Button(new Rectangle(rectangle.X + rectangle.Width - 36, rectangle.Y + rectangle.Height - 29, 32, 24), Color.Black, "", "Save");
			cancelButton = new Button(new Rectangle(rectangle.X + 4, rectangle.Y + rectangle.Height - 29, 48, 24), Color.Black, "", "Cancel");
			box.input = Game1.loadedName;
			isActive = true;
			lastState = Mouse.GetState();
			lastKs = Keyboard.GetState();
		}

		public void Update(GameTime gameTime)
		{
			box.Update(gameTime);
			saveButton.Update(Vector2.Zero);
			cancelButton.Update(Vector2.Zero);

			ks = Keyboard.GetState();
			mouse = Mouse.GetState();
			// A fresh click outside the rectangle, scaled by Game1.Scale, closes the dialog.
			if (mouse.LeftButton == ButtonState.Pressed && lastState.LeftButton != ButtonState.Pressed)
			{
				if (mouse.X > (rectangle.X + rectangle.Width) * Game1.Scale || mouse.Y > (rectangle.Y + rectangle.Height) * Game1.Scale || mouse.X < rectangle.X * Game1.Scale || mouse.Y < rectangle.Y * Game1.Scale)
				{
					isActive = false;
					Game1.DisableMouse = true;
				}
			}

			lastState = Mouse.GetState();

			if (cancelButton.Pressed)
			{
				Game1.DisableMouse = true;
				isActive = false;
				data.Close();
			}

			if (ks.IsKeyDown(Keys.Escape))
			{
				isActive = false;
				data.Close();
			}

			// Enter counts only on the frame it goes down.
			if (saveButton.Pressed || (ks.IsKeyDown(Keys.Enter) && lastKs.IsKeyUp(Keys.Enter)))
			{
				if (box.input.Length == 0)
				{
					// Warnings are centred in unscaled coordinates: the back-buffer size divided
					// by Game1.Scale, with a width of the text plus 8 pixels.
					Game1.WarningBox.Add(new WarningBox(new Rectangle(Game1.Graphics.PreferredBackBufferWidth / 2 / Game1.Scale - ((int)Game1.Font.MeasureString("File must have a name!").X + 8) / 2, Game1.Graphics.PreferredBackBufferHeight / 2 / Game1.Scale - 32, (int)Game1.Font.MeasureString("File must have a name!").X + 8, 64), "File must have a name!"));
				}
				else
				{
					// Newlines are stripped from the typed name before it becomes the file name.
					String filePath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Saves" + Path.DirectorySeparatorChar, box.input.Replace("\n", string.Empty));
					
					if (!File.Exists(filePath))
					{
						using (var fileStream = new FileStream(filePath, FileMode.Create))
						{
							data.CopyTo(fileStream);
						}

						if (!workshop)
						{
							Game1.WarningBox.Add(new WarningBox(new Rectangle(Game1.Graphics.PreferredBackBufferWidth / 2 / Game1.Scale - ((int)Game1.Font.MeasureString("File has been saved!").X + 8) / 2, Game1.Graphics.PreferredBackBufferHeight / 2 / Game1.Scale - 32, (int)Game1.Font.MeasureString("File has been saved!").X + 8, 64), "File has been saved!"));
						} else
						{
							Game1.uploadWindow = new UploadWindow(new Point(Game1.Graphics.PreferredBackBufferWidth / 2 / Game1.Scale, Game1.Graphics.PreferredBackBufferHeight / 2 / Game1.Scale), filePath);
						}
					}
					else if (box.input == Game1.loadedName)
					{
						// Rewinds to the start so all bytes are written; FileMode.Create empties
						// the existing file first.
						data.Position = 0;
						using (FileStream fileStream = new FileStream(filePath, FileMode.Create))
						{
							data.CopyTo(fileStream);
						}

						if (!workshop)
						{
							Game1.WarningBox.Add(new WarningBox(new Rectangle(Game1.Graphics.PreferredBackBufferWidth / 2 / Game1.Scale - ((int)Game1.Font.MeasureString("File has been updated!").X + 8) / 2, Game1.Graphics.PreferredBackBufferHeight / 2 / Game1.Scale - 32, (int)Game1.Font.MeasureString("File has been updated!").X + 8, 64), "File has been updated!"));
						}
						else
						{
							Game1.uploadWindow = new UploadWindow(new Point(Game1.Graphics.PreferredBackBufferWidth / 2 / Game1.Scale, Game1.Graphics.PreferredBackBufferHeight / 2 / Game1.Scale), filePath);
						}
					}
					else
					{
						Game1.WarningBox.Add(new WarningBox(new Rectangle(Game1.Graphics.PreferredBackBufferWidth / 2 / Game1.Scale - ((int)Game1.Font.MeasureString("A file that name already exists!").X + 8) / 2, Game1.Graphics.PreferredBackBufferHeight / 2 / Game1.Scale - 32, (int)Game1.Font.MeasureString("A file that name already exists!").X + 8, 64), "A file that name already exists!"));
					}
				}
				// The dialog closes and the stream is closed after any save attempt, including one
				// that only raised a warning.
				Game1.DisableMouse = true;
				isActive = false;
				data.Close();
			}
			lastKs = Keyboard.GetState();
		}

		public void Draw(SpriteBatch spriteBatch)
		{
			box.Draw(spriteBatch);
			saveButton.Draw(spriteBatch);
			cancelButton.Draw(spriteBatch);
			spriteBatch.Draw(Game1.Rectangle, rectangle, null, Color.Black * 0.5f, 0, Vector2.Zero, 0, 0.9f);
		}
	}
}
