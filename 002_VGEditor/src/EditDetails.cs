/*
 * A small dialog that renames Game1.WorkshopItem. It shows a title box filled with the current
 * name, plus Cancel and Save buttons placed around a center point. Update clears isActive on
 * Escape, on Cancel, on Save, or on a fresh left click outside a square reaching 128 units on each
 * side of the center. Save writes the title only when it is non-empty and otherwise shows a
 * warning, but it closes the dialog either way.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace VGEditor
{
	internal class EditDetails
	{
		public bool isActive;
		private TextBox box;
		private TextBox activeBox;
		private Button doneButton;
		private Button cancelButton;
		private Point position;

		private KeyboardState ks;
		private KeyboardState lastKs;

		private MouseState mouse;
		private MouseState lastMouse;

		public EditDetails(Point position)
		{
			this.position = position;
			isActive = true;
			// The box starts focused, so typing edits the title at once.
			box = new TextBox(new Rectangle(position.X - 88, position.Y - 24, 172, 16), "Title", 20) { isActive = true , input = Game1.WorkshopItem.name};
			doneButton = new Button(new Rectangle(position.X + 51, position.Y + 5, 33, 27), Color.White, "", "Save", false, 0, false);
			cancelButton = new Button(new Rectangle(position.X - 88, position.Y + 5, 49, 27), Color.White, "", "Cancel", false, 0, false);

			// Reading state at construction means a button already held when the dialog opens is
			// not taken as a new click.
			lastMouse = Mouse.GetState();
			lastKs = Keyboard.GetState();
		}
		public void Update(GameTime gameTime)
		{
			ks = Keyboard.GetState();
			mouse = Mouse.GetState();
			if (mouse.LeftButton == ButtonState.Pressed && lastMouse.LeftButton != ButtonState.Pressed)
			{
				// position is in unscaled units, so the ±128 bounds are multiplied by Scale before
				// being compared with pixel coordinates.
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
			// The buttons were built at absolute coordinates, so no offset is passed.
			doneButton.Update(Vector2.Zero);
			cancelButton.Update(Vector2.Zero);
			box.Update(gameTime);

			if (doneButton.Pressed)
			{
				// An empty title leaves the old name untouched.
				if (box.input.Length > 0)
				{
					Game1.WorkshopItem.name = box.input;
				}
				else
				{
					Game1.WarningBox.Add(new WarningBox(new Rectangle(Game1.Graphics.PreferredBackBufferWidth / 2 / Game1.Scale - ((int)Game1.Font.MeasureString("Title can't be empty!").X + 8) / 2, Game1.Graphics.PreferredBackBufferHeight / 2 / Game1.Scale - 32, (int)Game1.Font.MeasureString("Title can't be empty!").X + 8, 64), "Title can't be empty!"));
				}
				Game1.DisableMouse = true;
				isActive = false;
			}
			if (cancelButton.Pressed)
			{
				Game1.DisableMouse = true;
				isActive = false;
			}

			// Stored last, so the next frame can detect a fresh press by comparing against this
			// state.
			lastKs = Keyboard.GetState();
			lastMouse = Mouse.GetState();
		}
		public void Draw(SpriteBatch spriteBatch)
		{
			Rectangle screen = new Rectangle(position.X - 96, position.Y - 40, 192, 80);
			box.Draw(spriteBatch);
			cancelButton.Draw(spriteBatch);
			doneButton.Draw(spriteBatch);
			spriteBatch.Draw(Game1.Rectangle, screen, null, Color.Black * 0.5f, 0f, Vector2.Zero, SpriteEffects.None, 0.9f);
		}
	}
}
