/*
 * Turns the current keyboard state into three flags per key, kept as public fields: a level flag
 * for whether the key is held, plus edge flags for the press and the release that are each true
 * for one frame. GetInput must be called once per frame, because edges are found by comparing
 * against the level flag left by the previous call. Other code, such as CustomLevelScreen, sets a
 * Pressed flag to false after acting on it so the press is consumed.
 */
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework;
using GalriTro.Manager;
using GalriTro.Tools;
using GalriTro.Time;

namespace GalriTro
{
    /// <summary>
    /// Tracks the keyboard's arrow, Enter and Escape keys as D-Pad style button states
    /// </summary>
    public class BaseInput
    {
        /// <summary>
        /// Pressed is true only on the frame the key goes down, Released only on the frame it comes
        /// up, and IsPressed for as long as it is held.
        /// </summary>
        public bool DPadUpPressed;
        public bool DPadUpReleased;
        public bool DPadUpIsPressed;

        public bool DPadDownPressed;
        public bool DPadDownReleased;
        public bool DPadDownIsPressed;

        public bool DPadRightPressed;
        public bool DPadRightReleased;
        public bool DPadRightIsPressed;

        public bool DPadLeftPressed;
        public bool DPadLeftReleased;
        public bool DPadLeftIsPressed;

        public bool ActionButtonPressed;
        public bool ActionButtonReleased;
        public bool ActionButtonIsPressed;

        public bool BackButtonPressed;
        public bool BackButtonReleased;
        public bool BackButtonIsPressed;

        private KeyboardState ks;

        /// <summary>
        /// Initializes a new instance of the <see cref="BaseInput"/> class.
        /// </summary>
        public BaseInput()
        {
            // Only the keyboard snapshot is taken here and the IsPressed flags start false, so a
            // key already held at the first GetInput reports a press.
            ks = Keyboard.GetState();
        }

        public void GetInput()
        {
            ks = Keyboard.GetState();

            // The edge flags are computed from the previous IsPressed before it is overwritten
            // below; doing it in the other order would leave Pressed and Released false. The same
            // pattern repeats for each key.
            if (!DPadUpIsPressed)
            {
                DPadUpPressed = ks.IsKeyDown(Keys.Up);
                DPadUpReleased = false;
            }
            else
            {
                DPadUpPressed = false;
                DPadUpReleased = ks.IsKeyUp(Keys.Up);
            }
            DPadUpIsPressed = ks.IsKeyDown(Keys.Up);

            if (!DPadDownIsPressed)
            {
                DPadDownPressed = ks.IsKeyDown(Keys.Down);
                DPadDownReleased = false;
            }
            else
            {
                DPadDownPressed = false;
                DPadDownReleased = ks.IsKeyUp(Keys.Down);
            }
            DPadDownIsPressed = ks.IsKeyDown(Keys.Down);

            if (!DPadLeftIsPressed)
            {
                DPadLeftPressed = ks.IsKeyDown(Keys.Left);
                DPadLeftReleased = false;
            }
            else
            {
                DPadLeftPressed = false;
                DPadLeftReleased = ks.IsKeyUp(Keys.Left);
            }
            DPadLeftIsPressed = ks.IsKeyDown(Keys.Left);

            if (!DPadRightIsPressed)
            {
                DPadRightPressed = ks.IsKeyDown(Keys.Right);
                DPadRightReleased = false;
            }
            else
            {
                DPadRightPressed = false;
                DPadRightReleased = ks.IsKeyUp(Keys.Right);
            }
            DPadRightIsPressed = ks.IsKeyDown(Keys.Right);

            if (!ActionButtonIsPressed)
            {
                ActionButtonPressed = ks.IsKeyDown(Keys.Enter);
                ActionButtonReleased = false;
            }
            else
            {
                ActionButtonPressed = false;
                ActionButtonReleased = ks.IsKeyUp(Keys.Enter);
            }
            ActionButtonIsPressed = ks.IsKeyDown(Keys.Enter);

            if (!BackButtonIsPressed)
            {
                BackButtonPressed = ks.IsKeyDown(Keys.Escape);
                BackButtonReleased = false;
            }
            else
            {
                BackButtonPressed = false;
                BackButtonReleased = ks.IsKeyUp(Keys.Escape);
            }
            BackButtonIsPressed = ks.IsKeyDown(Keys.Escape);
        }
    }
}
