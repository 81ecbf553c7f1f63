/*
 * A clickable, focusable text field. Update tests hover and clicks against the box scaled by
 * Game1.Scale and, while its owner has set isActive, reads the keyboard, turns presses into text
 * through HandleKey with a delay-then-faster auto-repeat, and blinks a caret. Draw word-wraps the
 * input with ParseString and draws the title, the text, a translucent background and the caret.
 * The box only reports pressed; focus is given and taken by whoever sets isActive.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using System.Linq;

namespace VGEditor
{
    class TextBox
    {
        private Rectangle collisionRect;
        private MouseState mouse;

        /// <summary>
        /// Edge latch so that holding the left button yields one pressed event per click; it clears
        /// when the button is released over the box.
        /// </summary>
        private bool trigger;
        /// <summary>
        /// Set on the first frame of a click inside the box and stays true until the pointer leaves
        /// the box.
        /// </summary>
        public bool pressed;

        public string titel;
        public bool isActive;
        float alpha;
        public string input;
        float lineAlpha;
        bool speedUp;

        int maxLength;

        Keys[] lastKeys = new Keys[0];
        KeyboardState lastKeyboardState;

        /// <summary>
        /// Milliseconds a held key has been down since its last emitted character; one counter is
        /// shared by all keys.
        /// </summary>
        public double timer;
        double lineTimer;

        public TextBox(Rectangle collisionRect, string titel, int maxLength)
        {
            this.collisionRect = collisionRect;
            this.titel = titel;
            this.maxLength = maxLength;
            input = "";
            alpha = 0.2f;
        }

        public void Update(GameTime gameTime)
        {
            // Alpha is reset every frame, then raised to 0.25 on hover and 0.4 while active; the
            // later assignment wins.
            alpha = 0.2f;

            mouse = Mouse.GetState();

            // The box is in unscaled screen units, so its edges are multiplied by Game1.Scale
            // before comparing with raw mouse pixels.
            if (mouse.X >= collisionRect.X * Game1.Scale && mouse.Y >= collisionRect.Y * Game1.Scale && mouse.X <= (collisionRect.X + collisionRect.Width) * Game1.Scale && mouse.Y <= (collisionRect.Y + collisionRect.Height) * Game1.Scale)
            {
                Game1.Hovering = true;
                if (mouse.LeftButton == ButtonState.Pressed)
                {
                    if (!trigger)
                    {
                        pressed = true;
                        trigger = true;
                    }
                }
                else
                {
                    trigger = false;
                }

                alpha = 0.25f;
            }
            else
            {
                pressed = false;
            }

            if (isActive)
            {
                alpha = 0.4f;

                KeyboardState keystate = Keyboard.GetState();
                Keys[] currentKeys = keystate.GetPressedKeys();

                foreach (Keys currentKey in currentKeys)
                {
                    if (currentKey == Keys.None || currentKey == Keys.Tab)
                    {
                        continue;
                    }

                    if (lastKeys.Contains(currentKey))
                    {
                        // A held key repeats once timer exceeds 360 ms, and after that every 72 ms
                        // (360 × 0.2); at a steady 16.7 ms per frame the timer passes 360 after 22
                        // held frames, so the first repeat fires on the frame after.
                        if (timer > 360 * (speedUp ? 0.2f : 1.0f))
                        {
                            HandleKey(gameTime, currentKey);
                            timer = 0;
                            speedUp = true;
                        }

                        timer += gameTime.ElapsedGameTime.TotalMilliseconds;
                    }
                    else if (!lastKeys.Contains(currentKey))
                    {
                        // A key that was not down last frame is handled at once and restarts the
                        // repeat delay at the slow 360 ms rate.
                        HandleKey(gameTime, currentKey);
                        timer = 0;
                        speedUp = false;
                    }
                }

                lastKeyboardState = keystate;
                lastKeys = currentKeys;

                lineTimer += gameTime.ElapsedGameTime.TotalMilliseconds;
                // The caret toggles between hidden and 0.75 opacity every 500 ms; subtracting 500
                // instead of zeroing keeps the leftover time so the rhythm does not drift with
                // frame length.
                if (lineTimer > 500)
                {
                    if (lineAlpha == 0)
                    {
                        lineAlpha = 0.75f;
                    }
                    else
                    {
                        lineAlpha = 0;
                    }

                    lineTimer -= 500;
                }
            }
        }

        /// <summary>
        /// Turns one Keys value into text through its enum name, then edits input: Space,
        /// Back/Delete and Enter are handled separately, and any name that reduces to a single
        /// character is appended; all additions respect maxLength, deletion does not.
        /// </summary>
        private void HandleKey(GameTime gameTime, Keys currentKey)
        {
            string key = currentKey.ToString();

            // With Shift held, the digit keys listed below become symbols; D4 has no entry and
            // stays a digit.
            if (Keyboard.GetState().IsKeyDown(Keys.LeftShift) || Keyboard.GetState().IsKeyDown(Keys.RightShift))
            {
                switch (key)
                {
                    case "D1":
                        key = "!";
                        break;
                    case "D2":
                        key = "\"";
                        break;
                    case "D3":
                        key = "#";
                        break;
                    case "D5":
                        key = "%";
                        break;
                    case "D6":
                        key = "&";
                        break;
                    case "D7":
                        key = "/";
                        break;
                    case "D8":
                        key = "(";
                        break;
                    case "D9":
                        key = ")";
                        break;
                    case "D0":
                        key = "=";
                        break;
                }
            }
            else if ((Keyboard.GetState().IsKeyDown(Keys.LeftAlt) && Keyboard.GetState().IsKeyDown(Keys.LeftControl) || Keyboard.GetState().IsKeyDown(Keys.RightAlt)))
            {
                switch (key)
                {
                    case "D2":
                        key = "@";
                        break;
                    case "D4":
                        key = "$";
                        break;
                    case "D7":
                        key = "{";
                        break;
                    case "D8":
                        key = "[";
                        break;
                    case "D9":
                        key = "]";
                        break;
                    case "D0":
                        key = "}";
                        break;
                }
            }

            // Enum names are cut down to their character, so "NumPad7" and "D7" both become "7";
            // names still longer than one character, like "LeftShift", are ignored further down.
            if (key.Contains("NumPad"))
            {
                key = key.Remove(0, 6);
            }
            else if (key.Contains('D') && key.Length > 1)
            {
                key = key.Remove(0, 1);
            }

            if (currentKey == Keys.Space)
            {
                if (input.Length < maxLength)
                {
                    input += " ";
                }
            }
            else if (currentKey == Keys.Back || currentKey == Keys.Delete)
            {
                if (input.Length > 0)
                {
                    input = input.Remove(input.Length - 1);
                }
            }
            else if (currentKey == Keys.Enter && input.Length < maxLength)
            {
                input += "\n";
            }
            else if (key.Length == 1 && input.Length < maxLength)
            {
                // Letters stay uppercase when Shift or Caps Lock is down, and pressing both still
                // gives uppercase; digits and symbols are unchanged by ToLower.
                if (!Keyboard.GetState().IsKeyDown(Keys.LeftShift) && !Keyboard.GetState().IsKeyDown(Keys.RightShift) && !Keyboard.GetState().CapsLock)
                {
                    input += key.ToLower();
                }
                else
                {
                    input += key;
                }
            }

            timer = gameTime.TotalGameTime.TotalMilliseconds;
        }

        /// <summary>
        /// Greedy word wrap: words split on spaces are added to the current line until the measured
        /// line plus the next word exceeds width pixels, and then the line is closed with a
        /// newline. Every word keeps a trailing space, and a first word wider than width produces a
        /// leading empty line.
        /// </summary>
        public static string ParseString(string text, int width)
        {
            string line = string.Empty;
            string returnString = string.Empty;
            string[] wordArray = text.Split(' ');

            foreach (string word in wordArray)
            {
                if (Game1.Font.MeasureString(line + word).Length() > width)
                {
                    returnString = returnString + line + '\n';
                    line = string.Empty;
                }

                line = line + word + ' ';
            }

            return returnString + line;
        }

        public void Draw(SpriteBatch spriteBatch)
        {
            string actualInput = ParseString(input, collisionRect.Width);

            spriteBatch.DrawString(Game1.Font, titel, new Vector2(collisionRect.X, collisionRect.Y - 12), Color.White, 0, Vector2.Zero, 1f, SpriteEffects.None, 0.95f);

            spriteBatch.DrawString(Game1.Font, actualInput, new Vector2(collisionRect.X, collisionRect.Y + 4), Color.White, 0, Vector2.Zero, 1f, SpriteEffects.None, 0.95f);

            spriteBatch.Draw(Game1.Rectangle, collisionRect, null, Color.White * alpha, 0, Vector2.Zero, SpriteEffects.None, 0.95f);

            if (isActive)
            {
                string[] inputToLines = actualInput.Split('\n');
                // The caret goes after the last wrapped line. Its x is that line's measured width,
                // which includes its trailing space, plus the box x minus 4; its y moves down by
                // the font's line height minus one pixel for each earlier line.
                spriteBatch.Draw(Game1.Rectangle, new Rectangle((int)Game1.Font.MeasureString(inputToLines[inputToLines.Length - 1]).X + collisionRect.X - 4, collisionRect.Y + 4 + (int)(MathHelper.Max(inputToLines.Length - 1, 0) * (Game1.Font.MeasureString("i").Y - 1)), 1, (int)Game1.Font.MeasureString("i").Y), null, Color.White * lineAlpha, 0, Vector2.Zero, SpriteEffects.None, 1f);
            }
        }
    }
}
