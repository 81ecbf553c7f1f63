/*
 * A clickable editor control: each Update polls the mouse, tests it against collisionRect scaled
 * by Game1.Scale, sets hovering and Game1.Hovering, and raises Pressed for one frame on a fresh
 * left click. Draw renders a translucent background for plain buttons, an optional sprite frame
 * chosen by index, and optional text. Update must run before Draw each frame, because Draw reads
 * hovering, index, check and showText, which Update sets. The rectangle follows the parent
 * position passed to Update, plus the offset captured at construction.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace VGEditor
{
    class Button
    {
        public Rectangle collisionRect;

        /// <summary>
        /// Starting X and Y of collisionRect; Update adds the parent position to these, so the
        /// rectangle is placed relative to that position.
        /// </summary>
        Point offset;

        /// <summary>
        /// lastMouse holds the previous frame's state, so a click is detected only on the frame the
        /// left button goes down.
        /// </summary>
        private MouseState mouse, lastMouse;

        public string spriteName;

        string text;

        bool pressed;
        public bool Pressed
        {
            get { return pressed; }
            set { pressed = value; }
        }

        public bool hovering;

        /// <summary>
        /// Set on the click frame; while it is set, the next Update clears pressed first, so
        /// Pressed stays true for a single frame.
        /// </summary>
        bool trigger;

        Color color;

        bool hoverText, showText;

        int textY, textX;

        SpriteEffects effect;

        public bool check;

        float rotation;

        float textRotation;

        public Button(Rectangle collisionRect, Color color, string spriteName = "",
            string text = "", bool hoverText = false, int textY = 0, bool animation = false,
            bool arrow = false, SpriteEffects effect = SpriteEffects.None, float rotation = 0,
            int textX = 0, float textRotation = 0)
        {
            this.collisionRect = collisionRect;

            this.color = color;

            this.rotation = rotation;

            mouse = Mouse.GetState();

            offset.X = collisionRect.X;
            offset.Y = collisionRect.Y;

            this.spriteName = spriteName;

            this.text = text;

            this.textX = textX;

            lastMouse = Mouse.GetState();

            this.hoverText = hoverText;

            this.textY = textY;

            this.animation = animation;
            this.arrow = arrow;

            this.effect = effect;

            this.textRotation = textRotation;
            
        }

        /// <summary>
        /// Column of the sprite strip to draw: animated toggles use 0 or 1 for their check state
        /// and 2 while hovered, and arrows use 0 normally and 1 while hovered.
        /// </summary>
        public int index;

        bool animation, arrow;

        /// <summary>
        /// Frame restored when the mouse leaves an animated button.
        /// </summary>
        public int lastIndex;

        public virtual void Update(Vector2 position = default)
        {
            if (trigger)
            {
                pressed = false;
            }

            mouse = Mouse.GetState();

            // Edges are inclusive and in scaled screen pixels; for example, with Scale 2 and a
            // rectangle at X 10 of width 20, mouse X from 20 to 60 counts as inside.
            if (mouse.X >= collisionRect.X * Game1.Scale && mouse.Y >= collisionRect.Y * Game1.Scale
                && mouse.X <= (collisionRect.X + collisionRect.Width) * Game1.Scale && mouse.Y <= (collisionRect.Y + collisionRect.Height) * Game1.Scale)
            {
                Game1.Hovering = true;
                hovering = true;

                if (animation)
                {
                    // Without this guard, a second hovered frame would overwrite lastIndex with
                    // the hover frame 2, and the button could never leave it.
                    if(index != 2)
                    {
                        lastIndex = index;
                    }
                    
                    index = 2;
                }
                else if (arrow)
                {
                    index = 1;
                }

                if (mouse.LeftButton == ButtonState.Pressed && lastMouse.LeftButton != ButtonState.Pressed)
                {
                    if (trigger == false)
                    {
                        pressed = true;

                        if (animation)
                        {
                            // Toggles check and stores the frame that matches the new state (1 for
                            // checked, 0 for unchecked); it is shown once hovering ends.
                            if(!check)
                            {
                                lastIndex = 1;

                                check = true;

                            }
                            else
                            {
                                lastIndex = 0;

                                check = false;
                            }
                            
                        }
                        
                        trigger = true;
                    }
                }
                else
                {
                    // Cleared on any hovered frame without a fresh click, which re-arms the button
                    // for the next click.
                    trigger = false;
                }

                if(hoverText)
                {
                    showText = true;
                }
            }
            else
            {

                pressed = false;
                hovering = false;

                if (animation)
                {
                    index = lastIndex;
                }
                else if (arrow)
                {
                    index = 0;
                }

                showText = false;
            }

            // The move happens after the hit test, so this frame's test used the previous
            // position; a default position leaves the rectangle at its offset.
            collisionRect.X = (int)position.X + offset.X;
            collisionRect.Y = (int)position.Y + offset.Y;

            lastMouse = Mouse.GetState();
        }

        public virtual void Draw(SpriteBatch spriteBatch)
        {
            if(!animation && !arrow)
            {
                // The alpha rises from 0.5 to 0.75 while hovered.
                spriteBatch.Draw(Game1.Rectangle, collisionRect, null, color * (hovering ? 0.75f : 0.5f), 0, Vector2.Zero, SpriteEffects.None, 0.99f);
            }

            if (spriteName != "")
            {
                Sprite spr = SpriteManager.GetSprite(spriteName);

                Rectangle source = new Rectangle(0, 0, spr.Width, spr.Height);

                if(animation || arrow)
                {
                    // Frames sit side by side; for example, index 2 with a sprite width of 16
                    // reads from x 32.
                    source = new Rectangle(index * spr.Width, 0, spr.Width, spr.Height);
                }
                

                spriteBatch.Draw(spr.Texture,
                    new Vector2(collisionRect.X + collisionRect.Width / 2f, collisionRect.Y + collisionRect.Height / 2f),
                    source,
                    Microsoft.Xna.Framework.Color.White * (animation == true && check == false ? 0.5f : 1),
                    rotation,
                    spr.Origin,
                    1,
                    effect,
                    1);
            }

            if (text != "")
            {
                if (hoverText)
                {
                    if (showText)
                    {
                        spriteBatch.DrawString(Game1.Font, text,
                        new Vector2(collisionRect.X + collisionRect.Width / 2f + textX, collisionRect.Y + collisionRect.Height / 2f + textY)
                        , Color.White, textRotation, Game1.Font.MeasureString(text) / 2, 1, SpriteEffects.None, 1);

                        // Dark backdrop sized to the measured text and centered on the same point
                        // as the string.
                        spriteBatch.Draw(Game1.Rectangle,
                        new Rectangle(collisionRect.X + collisionRect.Width / 2 - (int)(Game1.Font.MeasureString(text).X / 2) + textX, collisionRect.Y + collisionRect.Height / 2 - (int)(Game1.Font.MeasureString(text).Y / 2) + textY,
                            (int)Game1.Font.MeasureString(text).X, (int)Game1.Font.MeasureString(text).Y),
                        null, Color.Black * 0.5f, 0, Vector2.Zero, SpriteEffects.None, 0.95f);
                    }
                }
                else
                {
                    // Text is centered on the button through the origin at half its measured size,
                    // then shifted by textX and textY.
                    spriteBatch.DrawString(Game1.Font, text,
                        new Vector2(collisionRect.X + collisionRect.Width / 2f + textX, collisionRect.Y + collisionRect.Height / 2f + textY)
                        , Color.White, textRotation, Game1.Font.MeasureString(text) / 2, 1, SpriteEffects.None, 1);
                }
                
            }
        }

    }
}
