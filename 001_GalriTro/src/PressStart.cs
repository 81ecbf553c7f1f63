/*
 * Runs an intro sequence: a glitching title fades in, holds, and fades out, then a controller
 * image fades in and out, and after that Start becomes true. Update works as a small state machine
 * over alpha, fade, stop and showTitle, and waitTimer times the pauses between phases. Draw picks
 * the sprite and effect from the same flags, with alpha clamped to 0–1. A menu_select press on any
 * input slot jumps straight to the controller image, or sets Start if that image is already shown.
 * Background particles are emitted and updated on every Update call.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using System;
using GalriTro.Input;
using GalriTro.Manager;
using GalriTro.Time;
using GalriTro.Tools;

namespace GalriTro
{
    internal class PressStart
    {
        public bool Start
        { get { return start; } }
        private bool start;
        private float alpha = 0;
        private bool fade;
        private bool showTitle = false;
        private Random rand;
        private bool stop = false;
        private Timer waitTimer;

        public PressStart()
        {
            // Seeded from the object's hash code; it is used only for the horizontal jitter of
            // title rows.
            rand = new Random(this.GetHashCode());
            waitTimer = new Timer(0);
        }

        public void Update(GameTime gameTime)
        {
            // Fade the start screen content
            if (fade)
            {
                // The step scales with Game1.Delta; at a Delta of 1, fading from 1 to below 0
                // takes about 100 calls.
                alpha -= (float)(0.01f * Game1.Delta);
                if (alpha < 0)
                {
                    if (!showTitle)
                    {
                        // The guard starts the 100 ms gap once; after it elapses, the block below
                        // switches to the controller image.
                        if (!waitTimer.Running && !waitTimer.Elapsed)
                        {
                            waitTimer.Interval = 100;
                            waitTimer.Start();
                        }
                    }
                    else
                        start = true;
                }
            }
            else
            {
                // Alpha overshoots to 1.2, but Draw clamps it to 1, so this gives a short hold at
                // full brightness.
                if (alpha > 1.2f)
                {
                    if (showTitle)
                        fade = true;
                    else
                        stop = true;
                }

                if (!stop)
                {
                    // The title rises at 1.5 times the controller's rate, 0.015 against 0.01 per
                    // unit of Delta.
                    if (alpha <= 1.2f)
                        alpha += (float)(0.01f * Game1.Delta) * (showTitle ? 1 : 1.5f);
                }
                else
                {
                    // Brings alpha back down from the overshoot to 1, then holds the title for
                    // 1800 ms before fading out.
                    if (alpha > 1.0f)
                        alpha -= (float)(0.01f * Game1.Delta);
                    else
                    if (!waitTimer.Running && !waitTimer.Elapsed)
                    {
                        alpha = 1;
                        waitTimer.Interval = 1800;
                        waitTimer.Start();
                    }
                }
            }

            // When the timer elapses during a fade, the controller phase begins; otherwise the
            // title hold ends and the fade-out begins.
            if (waitTimer.Elapsed)
                if (!showTitle)
                    if (fade)
                    {
                        showTitle = true;
                        fade = false;
                        waitTimer.Stop();
                    }
                    else
                    {
                        stop = false;
                        fade = true;
                        waitTimer.Stop();
                    }

            // Do we want to skip the whole process?
            for (int i = 0; i < Game1.Input.Length; i++)
            {
                // The first press resets every flag so the controller image fades in from zero; a
                // later press ends the intro.
                if (Game1.Input[i].ButtonStates["menu_select"] == InputState.Pressed)
                {
                    if (!showTitle)
                    {
                        showTitle = true;
                        fade = false;
                        alpha = 0;
                        stop = false;
                        waitTimer.Stop();
                    }
                    else
                        start = true;
                }
            }

            // Particle system for arcade "feeling"
            ParticleSystem.Emitter(new Rectangle(0, 0, Game1.ScreenSize.X, Game1.ScreenSize.Y), 
                new Color((byte)(Game1.MainColor.R * 0.25f), (byte)(Game1.MainColor.G * 0.25f), Game1.MainColor.B), Game1.MainColor, 0.05f, 2500,
                0, 5, 360, 0.05f, 0.25f, 1, 2500, 1, 0, 0.05f, "Particle", Particle.ParticleEffect.FadeInOut, ParticleSystem.Positioning.Random, false, 1f);
            ParticleSystem.Update(gameTime);
        }

        public void Draw(SpriteBatch spriteBatch)
        {
            ParticleSystem.Draw(spriteBatch, false);
            
            if (showTitle)
            {
                Sprite controllerSprite = SpriteManager.GetSprite("ControllerRec");
                spriteBatch.Draw(controllerSprite.Texture, new Vector2(Game1.ScreenSize.X / 2f, Game1.ScreenSize.Y / 2f), null, Color.White * Math.Max(Math.Min(alpha, 1), 0), 
                    0, new Vector2(controllerSprite.Texture.Width, controllerSprite.Texture.Height) / 2, 1, SpriteEffects.None, 1);
            }
            else if (!fade)
            {
                Sprite titleSprite = SpriteManager.GetSprite("Title");
                // Each row is offset by a random −3..3 scaled by (1 − alpha), so at alpha 0.5 a
                // row moves at most 1.5 units, and at alpha 1 there is no jitter.
                for (int y = 0; y < titleSprite.Height; y++) // Draw the title line by line, thus we can do the "glitch" effect
                {
                    spriteBatch.Draw(titleSprite.Texture, new Vector2(Game1.ScreenSize.X / 2f + rand.Next(-3, 4) * (1 - alpha), Game1.ScreenSize.Y / 2f + y),
                        new Rectangle(0, y, titleSprite.Width, 1), Color.White * Math.Max(Math.Min(alpha, 1), 0), 0, titleSprite.Origin, 1, SpriteEffects.None,
                        1);
                }
            }
            else
            {
                Sprite titleSprite = SpriteManager.GetSprite("Title");
                // During the fade-out the title is drawn whole, without jitter.
                spriteBatch.Draw(titleSprite.Texture, new Vector2(Game1.ScreenSize.X / 2f, Game1.ScreenSize.Y / 2f), null, Color.White * Math.Max(Math.Min(alpha, 1), 0), 0, titleSprite.Origin, 1, SpriteEffects.None,
                    1);
            }
        }

        public void Dispose()
        {
            // The timer is the only disposable this class owns.
            waitTimer.Dispose();
        }
    }
}
