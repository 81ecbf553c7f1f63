/*
 * A modal message box with an OK button that closes when OK is clicked or when a click lands
 * outside its rectangle, and reports this by clearing isActive. Both ways of closing depend on the
 * shared Game1.DisableMouse flag: each closes only when the flag is clear, and a click outside
 * sets it in every case.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace VGEditor
{
    class WarningBox
    {
        string text;
        Rectangle collisionRect;

        MouseState mouse;
        MouseState lastState;

        Button okButton;

        public bool isActive;

        public WarningBox(Rectangle collisionRect, string text)
        {
            this.text = text;
            this.collisionRect = collisionRect;
            isActive = true;

            // Seeding lastState means a button already held when the box appears is not taken as a
            // new click.
            lastState = Mouse.GetState();
            // The 24×24 OK button is centred across the box and placed 8 px below its vertical
            // middle.
            okButton = new Button(new Rectangle(collisionRect.X + collisionRect.Width / 2 - 12, collisionRect.Y + collisionRect.Height / 2 + 8, 24, 24), Color.Black, "", "OK", false, 0, false, false, SpriteEffects.None, 0f, 0, 0f);
        }

        public void Update()
        {
            okButton.Update(Vector2.Zero);

            mouse = Mouse.GetState();

            if (mouse.LeftButton == ButtonState.Pressed && lastState.LeftButton != ButtonState.Pressed)
            {
                if (mouse.X > (collisionRect.X+collisionRect.Width) * Game1.Scale ||
                    mouse.Y > (collisionRect.Y+collisionRect.Height) * Game1.Scale ||
                    mouse.X < (collisionRect.X) * Game1.Scale ||
                    mouse.Y < (collisionRect.Y) * Game1.Scale)
                {
                    // A click outside closes the box only if DisableMouse was clear, but sets the
                    // flag either way.
                    if (!Game1.DisableMouse)
                    {
                        isActive = false;
                    }
                    Game1.DisableMouse = true;
                }
            }

            lastState = Mouse.GetState();

            if (okButton.Pressed)
            {
                if (!Game1.DisableMouse)
                {
                    Game1.DisableMouse = true;
                    isActive = false;
                }
            }
        }

        public void Draw(SpriteBatch spriteBatch)
        {
            okButton.Draw(spriteBatch);

            spriteBatch.Draw(Game1.Rectangle, collisionRect, null, Color.Black * 0.5f, 0, Vector2.Zero, SpriteEffects.None, 0.99f);

            // Using half the text's measured size as its origin centres the message on the box.
            spriteBatch.DrawString(Game1.Font, text, new Vector2((collisionRect.X + collisionRect.Width/2f), collisionRect.Y + collisionRect.Height/2), Color.White, 0, Game1.Font.MeasureString(text) / 2, 1f, SpriteEffects.None, 1f);
        }
    }
}
