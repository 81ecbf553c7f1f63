/*
 * Runs the game's title menu: an optional press-start prompt first, then a pulsing prism, a trail
 * of orbs, background particles and six selectable entries. Update first drives the prompt alone;
 * once it reports Start it is disposed and the menu animation begins, fading in and advancing a
 * shared sine angle. Draw shows only the glow backdrop unless this screen is on top of the
 * manager's stack. HandleInput moves the selection with per-device debouncing and, on select,
 * changes or pushes screens through the screen manager.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Media;
using System;
using System.Collections.Generic;
using GalriTro.Manager;
using GalriTro.Tools;
using GalriTro.Time;

namespace GalriTro
{
    class MainMenuScreen : IGameScreen, IDisposable
    {
        readonly IGameScreenManager screenManager;

        public bool PlaySong { private get; set; }

        /// <summary>
        /// While non-null, the press-start prompt owns the screen: Update, Draw and HandleInput all
        /// skip the menu itself.
        /// </summary>
        PressStart pressStart;

        /// <summary>
        /// Index into menuItems; it wraps at both ends, so it stays in 0..5.
        /// </summary>
        public int selectedItem;

        private readonly string[] menuItems;

        /// <summary>
        /// One flag per input device: true means that device may move the selection again.
        /// </summary>
        private bool[] released;

        /// <summary>
        /// The scale of the prism.
        /// </summary>
        private float scale;

        /// <summary>
        /// The sine X offset.
        /// </summary>
        private float sineX;

        /// <summary>
        /// The angle of the sine function.
        /// </summary>
        private float sineAngle;

        /// <summary>
        /// The alpha value of the menu items and title.
        /// </summary>
        public float alpha;

        /// <summary>
        /// For fixing the prism position.
        /// </summary>
        private float offset;

        /// <summary>
        /// Each Update adds one orb at the prism's swaying position, and Draw removes the orbs that
        /// report they are no longer alive.
        /// </summary>
        private List<MenuOrb> orbs;

        public MainMenuScreen(IGameScreenManager screenManager, bool showStart)
        {
            this.screenManager = screenManager;
            // Sized from Game1.Input at construction, so HandleInput assumes the device count
            // stays the same while this screen lives.
            released = new bool[Game1.Input.Length];

            // Passing false skips the prompt, and the menu animates from the first update.
            if (showStart)
                pressStart = new PressStart();
            // HandleInput's switch maps these by position, so reordering this array changes which
            // screen each entry opens.
            menuItems = new[] { "Play Local", "Create Lobby", "Lobby List", "Options", "Input", "Quit" };
            orbs = new List<MenuOrb>();
        }

        public bool IsPaused { get; private set; }

        public void Initialize(ContentManager contentManager)
        {
            // Start the menu song.
            if (MediaPlayer.State != MediaState.Playing)
            {
                SongManager.PlaySong("MenuSong");
            }

            // The orb spawn point is raised by the title height plus two thirds of the prism
            // height above the quarter-height line.
            offset = (SpriteManager.GetSprite("TitleSmall").Texture.Height) + ((SpriteManager.GetSprite("Prism").Texture.Height) / 1.5f);
        }

        public void Pause()
        {
            IsPaused = true;
        }

        public void Resume()
        {
            IsPaused = false;
        }

        public void Update(GameTime gameTime)
        {
            TimeManager.UpdateTimers(gameTime);

            if (pressStart != null)
            {
                pressStart.Update(gameTime);
                if (pressStart.Start)
                {
                    pressStart.Dispose();
                    pressStart = null;
                }

                // Returning here freezes the fade, sway, orbs and particles until the prompt is
                // gone.
                return;
            }

            // Fades in at 0.10 per Delta unit, capped at 1; with Delta at 1 it is fully opaque
            // after 10 updates.
            alpha = Math.Min((float)(alpha + (0.10f * Game1.Delta)), 1.0f);

            // Advances π/100 per Delta unit, so with Delta at 1 one full sway cycle takes 200
            // updates.
            sineAngle += (float)(((float)Math.PI / 100) * Game1.Delta);
            sineX = ((float)Math.Sin(sineAngle) * 16);
            // sineX swings within ±16 pixels and scale within 0.5 to 1.0, a quarter cycle out of
            // phase with each other.
            scale = ((float)Math.Cos(sineAngle) * 0.25f) + 0.75f;

            // The orb's third argument comes from the same cosine, ranging from 0.35 to 0.55.
            orbs.Add(new MenuOrb(new Vector2((Game1.ScreenSize.X / 2f) + sineX, (Game1.ScreenSize.Y / 4f) - offset), scale, ((float)Math.Cos(sineAngle) * 0.1f) + 0.45f));

            EntityManager.Update(gameTime);
            ParticleSystem.Emitter
        (new Rectangle(0, 0, Game1.ScreenSize.X, Game1.ScreenSize.Y),
                new Color((byte)(Game1.MainColor.R * 0.25f), (byte)(Game1.MainColor.G * 0.25f), Game1.MainColor.B),
                Game1.MainColor,
                0.05f,
                2500,
                0f,
                5,
                360,
                0.05f,
                0.25f,
                1f,
                2500,
                1,
                0,
                0.05f,
                "Particle",
                Particle.ParticleEffect.FadeInOut,
                ParticleSystem.Positioning.Random,
                false,
                1);
        ParticleSystem.Update(gameTime);
        }

        public void Draw(SpriteBatch spriteBatch)
        {
            // This first batch has no scale matrix, so the glow is drawn at the backbuffer's own
            // size at depth 0.9.
            spriteBatch.Begin(SpriteSortMode.FrontToBack);
            Sprite sprite = SpriteManager.GetSprite("MenuGlow");
            spriteBatch.Draw(sprite.Texture, Vector2.Zero, null, Color.White, 0.0f, Vector2.Zero, 1, SpriteEffects.None, 0.9f);
            spriteBatch.End();

            // When another screen, such as Options, is pushed on top, only the glow above is drawn
            // from this screen.
            if (screenManager.GetCurrentScreen() == this)
            {
                // FrontToBack draws lower depths first, so the title and text at 1.0 land on top
                // of the prism at 0.5 and the highlight bar at 0.95.
                spriteBatch.Begin(SpriteSortMode.FrontToBack, BlendState.AlphaBlend, SamplerState.PointClamp, null, null, null, Matrix.CreateScale(Settings.Scale, Settings.Scale, 1.0f));
                EntityManager.Draw(spriteBatch);

                if (pressStart != null)
                {
                    pressStart.Draw(spriteBatch);
                }
                else
                {
                    ParticleSystem.Draw(spriteBatch, false);
                    Sprite prism = SpriteManager.GetSprite("Prism");
                    Sprite title = SpriteManager.GetSprite("TitleSmall");

                    // The loop runs backwards so RemoveAt does not shift entries that have not
                    // been visited yet.
                    for (int i = orbs.Count - 1; i >= 0; i--)
                    {
                        if (orbs[i].IsAlive)
                        {
                            orbs[i].Draw(spriteBatch);
                        }
                        else
                        {
                            orbs.RemoveAt(i);
                        }
                    }

                    // The prism sits half its own height above the title's top edge, measured from
                    // the quarter-height line.
                    spriteBatch.Draw(prism.Texture, new Vector2((Game1.ScreenSize.X / 2f), (Game1.ScreenSize.Y / 4f) - title.Texture.Height - (prism.Texture.Height / 2f)), null, (Game1.MainColor * alpha), 0.0f, prism.Origin, 1, SpriteEffects.None, 0.5f);
                    spriteBatch.Draw(title.Texture, new Vector2((Game1.ScreenSize.X / 2f), (Game1.ScreenSize.Y / 4f)), null, Color.White * alpha, 0.0f, title.Origin, 1, SpriteEffects.None, 1.0f);

                    for (int i = 0; i < menuItems.Length; i++)
                    {
                        Color color = Color.White;

                        if (selectedItem == i)
                        {
                            color = Game1.MainColor;

                            // With 6 items, menuItems.Length / 2 is 3, so rows start at Y/2 − 48
                            // and are 16 apart; this 16-pixel full-width bar begins 8 above the
                            // selected row's centre.
                            spriteBatch.Draw(SpriteManager.GetSprite("Pixel").Texture, new Vector2(0, (Game1.ScreenSize.Y / 2) - (16 * (menuItems.Length / 2)) + (i * 16) - 8), null, color * 0.25f * alpha, 0.0f, Vector2.Zero, new Vector2(Game1.ScreenSize.X, 16), SpriteEffects.None, 0.95f);
                        }

                        // The origin is half the measured text size, truncated to whole pixels,
                        // which centres each entry on its row.
                        spriteBatch.DrawString(Game1.SpriteFont, menuItems[i], new Vector2(Game1.ScreenSize.X / 2, (Game1.ScreenSize.Y / 2) - (16 * (menuItems.Length / 2)) + (i * 16)), color * alpha, 0.0f, new Vector2((int)Game1.SpriteFont.MeasureString(menuItems[i]).X / 2, (int)Game1.SpriteFont.MeasureString(menuItems[i]).Y / 2), 1, SpriteEffects.None, 1.0f);
                    }
                }

                spriteBatch.End();
            }
        }

        public void HandleInput(GameTime gameTime)
        {
            for (int i = 0; i < Game1.Input.Length; i++)
            {
                if (pressStart == null)
                {

                    // A device moves the selection once per tilt; it can move again only after its
                    // Y axis returns to exactly 0.
                    if (released[i])
                    {
                        // The BaseInput D-pad flags are checked only for the last device index and
                        // cleared afterwards, so each press is used once.
                        if (Game1.Input[i].ButtonStates["menu_down"] == GalriTro.Input.InputState.Pressed || Game1.Input[i].YAxis > 0.0f || (Game1.BaseInput.DPadDownPressed && i == Game1.Input.Length - 1))
                        {
                            // Moving down from the last entry, 5, wraps to 0.
                            if (selectedItem < menuItems.Length - 1)
                            {
                                selectedItem++;
                            }
                            else
                            {
                                selectedItem = 0;
                            }

                            Game1.BaseInput.DPadDownPressed = false;
                            SoundEffectManager.PlaySound("Click");
                            released[i] = false;
                        }
                        else if (Game1.Input[i].ButtonStates["menu_up"] == GalriTro.Input.InputState.Pressed || Game1.Input[i].YAxis < 0.0f || (Game1.BaseInput.DPadUpPressed && i == Game1.Input.Length - 1))
                        {
                            // Moving up from 0 wraps to the last entry, 5.
                            if (selectedItem > 0)
                            {
                                selectedItem--;
                            }
                            else
                            {
                                selectedItem = menuItems.Length - 1;
                            }

                            Game1.BaseInput.DPadUpPressed = false;
                            SoundEffectManager.PlaySound("Click");
                            released[i] = false;
                        }
                    }
                    else if (Game1.Input[i].YAxis == 0.0f)
                    {
                        released[i] = true;
                    }


                    // Select is not debounced by released, so it fires on any update in which the
                    // button reports Pressed.
                    if (Game1.Input[i].ButtonStates["menu_select"] == GalriTro.Input.InputState.Pressed || (Game1.BaseInput.ActionButtonPressed && i == Game1.Input.Length - 1))
                    {
                        Game1.BaseInput.ActionButtonPressed = false;

                        switch (selectedItem)
                        {
                            case 0: // play local
                                SoundEffectManager.PlaySound("MenuBlip");
                                // ChangeScreen is used for the first three entries, while Options
                                // and Input use PushScreen and keep this menu below them.
                                screenManager.ChangeScreen(new ModeSelectScreen(screenManager));
                                break;

                            case 1: // create lobby
                                SoundEffectManager.PlaySound("MenuBlip");
                                screenManager.ChangeScreen(new OnlineLobby(screenManager, true));
                                break;

                            case 2: // lobby list
                                SoundEffectManager.PlaySound("MenuBlip");
                                screenManager.ChangeScreen(new LobbyList(screenManager));
                                break;

                            case 3: // options
                                SoundEffectManager.PlaySound("MenuBlip");
                                // The index of the device that pressed select is passed to the
                                // options screen.
                                screenManager.PushScreen(new OptionsScreen(screenManager, i));

                                // Particles whose sprite is named Pixel are marked dead before the
                                // pushed screen appears.
                                foreach (Particle particle in ParticleSystem.particles)
                                {
                                    if (particle.SpriteName == "Pixel")
                                        particle.IsAlive = false;
                                }

                                break;

                            case 4: // input
                                SoundEffectManager.PlaySound("MenuBlip");
                                screenManager.PushScreen(new InputScreen(screenManager) { Particles = true });

                                foreach (Particle particle in ParticleSystem.particles)
                                {
                                    if (particle.SpriteName == "Pixel")
                                        particle.IsAlive = false;
                                }

                                break;

                            case 5: // exit
                                screenManager.Exit();
                                break;
                        }
                    }
                }
            }
        }

        public void Dispose()
        {
            // Clears every entity held by the shared EntityManager, not only ones this screen
            // added.
            EntityManager.RemoveAll();
        }
    }
}
