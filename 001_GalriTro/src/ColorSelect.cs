/*
 * Runs a wrapping carousel of colour swatches for one player, built from a fixed palette of nine
 * colours. Colors starts as a separate copy of the palette, so changes to it leave OriginalColors
 * intact, and UpdateColor brings the index back into range after such changes. Update steps the
 * index through MoveLeft and MoveRight from the player's horizontal input, and each step needs the
 * stick to return to zero first. Each step also starts a decaying slide offset, which Draw uses to
 * animate five swatches (six while sliding) that shrink and fade away from the center.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using GalriTro.Manager;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework;
using GalriTro.Input;

namespace GalriTro
{
    class ColorSelect
    {
        private bool selected;
        private readonly int playerIndex;
        private int index;
        private Vector2 position;
        private float glide;
        private Color color;

        private List<Color> originalColors;
        private List<Color> colors;
        private List<Color> removedColors;
        private bool released;

        public ColorSelect(int playerIndex, Vector2 position, int index)
        {
            originalColors = new List<Color>()
            {
                new Color (234, 61, 93), new Color (254, 118, 65), new Color (255, 225, 26),
                new Color (133, 219, 24), new Color (4, 117, 111), new Color (90, 244, 217),
                new Color (1, 176, 240), new Color (235, 106, 207), new Color (144, 77, 228)
            };

            colors = new List<Color>(originalColors);

            removedColors = new List<Color>();

            this.playerIndex = playerIndex;
            this.position = position;
            this.index = index;

            released = false;

            // The starting index must lie within the nine palette entries, or the list indexer
            // throws.
            color = colors[index];
        }

        public bool Selected { get => selected; set => selected = value; }
        public float Y { set => position.Y = value; }
        public Color Color { get => color; set => color = value; }
        public List<Color> Colors { get => colors; set => colors = value; }
        public List<Color> RemovedColors { get => removedColors; set => removedColors = value; }
        public int Index { get => index; set => index = value; }
        public List<Color> OriginalColors { get => originalColors; set => originalColors = value; }

        /// <summary>
        /// Re-reads the colour at index for use after Colors is replaced or shortened. An
        /// out-of-range index falls back to 0: index 8 on a list of 6 picks entry 0. An empty list
        /// still throws here.
        /// </summary>
        public void UpdateColor()
        {
            if (index >= 0 && index < colors.Count)
            {
                color = colors[index];
            }
            else
            {
                index = 0;
                color = colors[index];
            }
        }

        /// <summary>
        /// Steps left with wrap-around, so index 0 moves to the last entry, and refreshes Color to
        /// match.
        /// </summary>
        public void MoveLeft()
        {
            if (index > 0)
            {
                index--;
            }
            else
            {
                index = colors.Count - 1;
            }

            color = colors[index];
        }

        /// <summary>
        /// Steps right with wrap-around, so the last entry moves back to 0.
        /// </summary>
        public void MoveRight()
        {
            if (index < colors.Count - 1)
            {
                index++;
            }
            else
            {
                index = 0;
            }

            color = colors[index];
        }

        public void Update()
        {
            if (selected)
            {
                // A move needs released to be true, and released is restored only once XAxis reads
                // 0, so a held stick steps once.
                if (released)
                {
                    if (Game1.Input[playerIndex].XAxis < 0 || Game1.Input[playerIndex].ButtonStates["menu_left"] == Input.InputState.Pressed)
                    {
                        MoveLeft();

                        glide = -1;

                        SoundEffectManager.PlaySound("Click");

                        released = false;
                    }

                    if (Game1.Input[playerIndex].XAxis > 0 || Game1.Input[playerIndex].ButtonStates["menu_right"] == Input.InputState.Pressed)
                    {
                        MoveRight();

                        glide = 1;

                        SoundEffectManager.PlaySound("Click");


                        released = false;
                    }
                }
                else if (Game1.Input[playerIndex].XAxis == 0)
                {
                    released = true;
                }
            }

            if (glide != 0)
            {
                // The slide offset decays by 10% per unit of Delta toward zero.
                glide -= (float)(glide * 0.1f * Game1.Delta);
            }
        }

        public void Draw(SpriteBatch spriteBatch)
        {
            if (selected)
            {
                Sprite arrowSprite = SpriteManager.GetSprite("ColorArrow");
                // The arrows sit 42 pixels either side, and only the one on the side of the last
                // move is pushed outward, by up to 4 pixels.
                spriteBatch.Draw(arrowSprite.Texture, new Vector2(position.X - 42 + Math.Min(glide * 4, 0), position.Y), null, Color.White, 0, arrowSprite.Origin, 1, SpriteEffects.FlipHorizontally, 0.94f);
                spriteBatch.Draw(arrowSprite.Texture, new Vector2(position.X + 42 + Math.Max(glide * 4, 0) - 1, position.Y), null, Color.White, 0, arrowSprite.Origin, 1, SpriteEffects.None, 0.94f);
            }

            Sprite colorSelectedSprite = SpriteManager.GetSprite("ColorSelected");
            // The frame around the center swatch is drawn at depth 0.94, one step above the
            // swatches at 0.93.
            spriteBatch.Draw(colorSelectedSprite.Texture, new Vector2(position.X, position.Y), null, Color.White, 0, colorSelectedSprite.Origin, 1, SpriteEffects.FlipHorizontally, 0.94f);

            Sprite colorCircleSprite = SpriteManager.GetSprite("ColorCircle");
            // Offsets -2 to 2 are drawn, adding -3 after a right move or 3 after a left move while
            // the slide exceeds half a step, to fill the edge being uncovered.
            for (int i = -2 - (glide > 0.5f ? 1 : 0); i < 3 + (glide < -0.5f ? 1 : 0); i++)
            {
                int newIndex = index + i;
                // Wraps once: with nine colours and index 8, offset 2 gives 10, which becomes 1.
                if (newIndex > colors.Count - 1)
                {
                    newIndex = index + i - colors.Count;
                }
                else if (newIndex < 0)
                {
                    newIndex = colors.Count + (index + i);
                }

                // The factor (3 - (|i| + glide*sign(i)))/3 sets both opacity and scale. At rest it
                // is 1 at the center, 2/3 at offset 1 and 1/3 at offset 2.
                spriteBatch.Draw(colorCircleSprite.Texture, new Vector2(position.X + (i * 16) + (glide * 16), position.Y), null, colors[newIndex] * ((3 - (Math.Abs(i) + glide * Math.Sign(i))) / 3f), 0, colorCircleSprite.Origin, (3 - (Math.Abs(i) + glide * Math.Sign(i))) / 3f, SpriteEffects.None, 0.93f);
            }
        }
    }
}
