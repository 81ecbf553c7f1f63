/*
 * Runs a sideways carousel of ability icons for one player. Update reads that player's horizontal
 * input, steps a wrapping index and starts a slide offset that eases back to zero. Draw renders
 * three icons around the current one (four while sliding), fading toward the sides. The icon count
 * comes from the width of the shared icon strip, at one 20-pixel cell per ability. Input is acted
 * on only while Selected is true, and each step needs the stick to return to zero before another
 * is taken.
 */
using System;
using System.Linq;
using GalriTro.Manager;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework;
using GalriTro.Input;

namespace GalriTro
{
    class AbilitySelect
    {
        private bool selected;
        private readonly int playerIndex;
        private int index;
        private Vector2 position;
        /// <summary>
        /// Slide offset in cell widths, set to -1 or 1 on a move and eased back toward 0 in Update.
        /// </summary>
        private float glide;
        /// <summary>
        /// Number of 20-pixel cells in the icon strip, so a 100-pixel-wide strip gives 5.
        /// </summary>
        private readonly int abilityCount;
        /// <summary>
        /// Re-arms movement: it is cleared after each step and set again only once XAxis reads 0,
        /// so a held stick moves just one step.
        /// </summary>
        private bool released;

        public AbilitySelect(int playerIndex, Vector2 position)
        {
            this.playerIndex = playerIndex;
            this.position = position;

            abilityCount = SpriteManager.GetSprite("Abilities").Width / 20;
            released = false;
        }

        public bool Selected { get => selected; set => selected = value; }
        public float Y { set => position.Y = value; }
        public int Index { get => index; set => index = value; }

        public void Update()
        {
            if (selected)
            {
                if (released)
                {
                    if (Game1.Input[playerIndex].XAxis < 0 || Game1.Input[playerIndex].ButtonStates["menu_left"] == Input.InputState.Pressed)
                    {
                        if (index > 0)
                        {
                            index--;
                        }
                        else
                        {
                            index = abilityCount - 1;
                        }

                        glide = -1;

                        SoundEffectManager.PlaySound("Click");

                        released = false;
                    }

                    if (Game1.Input[playerIndex].XAxis > 0 || Game1.Input[playerIndex].ButtonStates["menu_right"] == Input.InputState.Pressed)
                    {
                        if (index < abilityCount - 1)
                        {
                            index++;
                        }
                        else
                        {
                            index = 0;
                        }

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
                // Shrinks by 10% per unit of Delta, so with Delta at 1 a glide of 1 becomes 0.9,
                // then 0.81.
                glide -= (float)(glide * 0.1f * Game1.Delta);
            }
        }

        public void Draw(SpriteBatch spriteBatch)
        {
            if (selected)
            {
                Sprite arrowSprite = SpriteManager.GetSprite("ColorArrow");
                // The arrows sit 50 pixels either side, and only the arrow on the side of the last
                // move is pushed outward, by up to 4 pixels.
                spriteBatch.Draw(arrowSprite.Texture, new Vector2(position.X - 50 + Math.Min(glide * 4, 0), position.Y), null, Color.White, 0, arrowSprite.Origin, 1, SpriteEffects.FlipHorizontally, 0.94f);
                spriteBatch.Draw(arrowSprite.Texture, new Vector2(position.X + 50 + Math.Max(glide * 4, 0) - 1, position.Y), null, Color.White, 0, arrowSprite.Origin, 1, SpriteEffects.None, 0.94f);
            }

            Sprite abilitySprite = SpriteManager.GetSprite("Abilities");
            // Draws offsets -1 to 1, adding -2 after a right move or 2 after a left move while the
            // slide is past half a cell, so the edge being uncovered is filled.
            for (int i = -1 - (glide > 0.5f ? 1 : 0); i < 2 + (glide < -0.5f ? 1 : 0); i++)
            {
                int newIndex = index + i;
                // Wraps once around the strip: with 5 abilities and index 0, offset -1 gives -1,
                // which becomes 4.
                if (newIndex > abilityCount - 1)
                {
                    newIndex = index + i - abilityCount;
                }
                else if (newIndex < 0)
                {
                    newIndex = abilityCount + (index + i);
                }

                // Opacity is (2 - (|i| + glide*sign(i)))/2, so the center icon is 1 and its
                // neighbours 0.5 at rest, and the icon at i=1 reaches 0 when glide is 1.
                spriteBatch.Draw(abilitySprite.Texture, new Vector2(position.X + (i * 20) + (glide * 20), position.Y), new Rectangle(newIndex * 20, 0, 20, 20), Color.White * ((2 - (Math.Abs(i) + glide * Math.Sign(i))) / 2f), 0, abilitySprite.Origin, 1, SpriteEffects.None, 0.94f);
            }
        }
    }
}
