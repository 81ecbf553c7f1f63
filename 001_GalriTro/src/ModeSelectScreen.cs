/*
 * Runs the game-mode menu: three modes shown as a sliding sprite carousel, then rule toggles and a
 * DONE entry. Initialize sets how many options each row has and seeds each row's chosen index from
 * GameSettings. HandleInput moves the cursor row (selectedItemY) and changes the index stored in
 * selectedItemX for that row, and Draw renders every row from those two values alone. The glide
 * array links input to animation: a horizontal change sets the row's entry to plus or minus one,
 * Update shrinks it toward zero each frame, and Draw shifts sprites and arrows by it. Picking on
 * the mode row or on DONE writes the choices back to GameSettings and switches to LevelSelect.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Steamworks;
using System;
using GalriTro.Tools;
using GalriTro.Manager;
using static GalriTro.Tools.Particle;
using GalriTro.Input;

namespace GalriTro
{
    internal class ModeSelectScreen : IGameScreen
    {
        /// <summary>
        /// Used to read the current screen while drawing and to switch to the lobby, main menu or
        /// level select.
        /// </summary>
        private readonly IGameScreenManager screenManager;

        public bool IsPaused { get; private set; }

        /// <summary>
        /// Only the per-device released array is sized here; all other arrays are built in
        /// Initialize, so Initialize has to run before Update, Draw or HandleInput touch glide or
        /// selectedItemX.
        /// </summary>
        public ModeSelectScreen(IGameScreenManager screenManager)
        {
            this.screenManager = screenManager;

            // One entry per input device, so each controller's stick gate is tracked on its own.
            released = new bool[Game1.Input.Length];
        }

        public void Initialize(Microsoft.Xna.Framework.Content.ContentManager contentManager)
        {
            // The order here must match the mode indices used by itemXLength[0], the sprite choice
            // in Draw and the switch in HandleInput: 0 Last Man Standing, 1 Deathmatch, 2 No
            // Chill.
            menuItems = new string[] { "LAST MAN STANDING", "DEATHMATCH", "NO CHILL" };
            // Entries 0 to 2 describe the modes, and entries 3 to 7 describe rule rows 2 to 6.
            // Draw reaches a rule's text as row + 1.
            modeInfo = new string[]
            {
                "Score a point by being the last one standing","First one to get X kills wins the game","  First one to get X kills wins the game. Respawn after death and get speed when you get a kill  ",
                "  You can jump on other players who has a bullet to steal theirs, only works if you don't have a bullet  ", 
                "Only one bullet in the game, the bullet cycles through players as each round begins",
                "Spawns the bullet randomly on the map","Limits the bullets to the amount of players","Abilities are now pickups as no player can choose what ability they want"
            };
            // Option counts per row: mode (3), rounds (4), five on/off toggles (2 each) and DONE
            // (1). A row with length 1 cannot change value.
            itemXLength = new int[] { 3, 4, 2, 2, 2, 2, 2, 1 };
            selectedItemX = new int[itemXLength.Length];

            // The enum is cast straight to a row index, so it only works while Mode's numeric
            // values follow the menuItems order.
            selectedItemX[0] = (int)GameSettings.Gamemode;
            // Each toggle row stores 1 for on and 0 for off, and HandleInput compares against 1
            // when writing back.
            selectedItemX[2] = GameSettings.CanSteal ? 1 : 0;
            selectedItemX[3] = GameSettings.OneBullet ? 1 : 0;
            selectedItemX[4] = GameSettings.RandomSpawn ? 1 : 0;
            selectedItemX[5] = GameSettings.LimitedBullets ? 1 : 0;
            selectedItemX[6] = GameSettings.LimitedAbilities ? 1 : 0;

            glide = new float[itemXLength.Length];

            // Indexed by mode, so the rounds row reads as points for Last Man Standing and as
            // kills for the other two.
            roundsLabels = new string[] { "Points: ", "Kills: ", "Kills: " };
            // Rows are modes and columns are the four choices for the rounds row; for example,
            // mode 1 with option 2 gives 16 kills.
            roundsOptions = new int[3, 4] { { 1, 4, 8, 16 }, { 4, 8, 16, 24 }, { 4, 8, 16, 24 } };
            // Looks for the saved round count among the current mode's choices. If none matches,
            // selectedItemX[1] stays at its default 0, the first choice. For example, Deathmatch
            // with Rounds 16 picks index 2.
            for (int i = 0; i < roundsOptions.GetLength(1); i++)
            {
                if (roundsOptions[selectedItemX[0], i] == GameSettings.Rounds)
                {
                    selectedItemX[1] = i;
                }
            }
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
            // Each glide value decays geometrically toward zero. With Game1.Delta at 1, a value of
            // 1 becomes 0.9, then 0.81, and so on, which eases the slide and arrow-nudge
            // animations out.
            for (int i = 0; i < glide.Length; i++)
            {
                if (glide[i] != 0)
                {
                    glide[i] -= (float)((glide[i]) * 0.1f * (Game1.Delta));
                }
            }

            // Spawns background particles over the whole screen each update, tinted from
            // Game1.MainColor with red and green cut to a quarter and blue kept.
            ParticleSystem.Emitter(new Microsoft.Xna.Framework.Rectangle(0, 0, Game1.ScreenSize.X, Game1.ScreenSize.Y),
                   new Color((byte)(Game1.MainColor.R * 0.25f), (byte)(Game1.MainColor.G * 0.25f), Game1.MainColor.B),
                   Game1.MainColor, 0.05f, 2500, 0, 5, 360, 0.05f, 0.25f, 1, 2500, 1, 0, 0.05f, "Particle", ParticleEffect.FadeInOut, ParticleSystem.Positioning.Random, false, 1);

            ParticleSystem.Update(gameTime);
        }

        public void Draw(SpriteBatch spriteBatch)
        {
            // The glow is drawn in its own batch without the scale matrix, so it covers the screen
            // at native size. The second batch draws everything else in unscaled layout units
            // enlarged by Settings.Scale.
            spriteBatch.Begin(SpriteSortMode.BackToFront, null, null, null, null);

            Sprite menuGlow = SpriteManager.GetSprite("MenuGlow");
            spriteBatch.Draw(menuGlow.Texture, Vector2.Zero, null, Color.White, 0, Vector2.Zero, 1, SpriteEffects.None, 0.9f);

            spriteBatch.End();

            spriteBatch.Begin(SpriteSortMode.BackToFront, BlendState.AlphaBlend, SamplerState.PointClamp, null, null, null, Matrix.CreateScale(Settings.Scale, Settings.Scale, 1));
            // The title, particles and mode carousel are only drawn while this screen is the
            // current one. The rule lines and arrows below are drawn regardless.
            if (screenManager.GetCurrentScreen() == this)
            {
                ParticleSystem.Draw(spriteBatch);

                spriteBatch.DrawString(Game1.SpriteFont, "GAMEMODE", new Vector2(Game1.ScreenSize.X / 2, (Game1.ScreenSize.Y / 2) - 128), Color.White * 0.9f,
                    0, new Vector2((int)(Game1.SpriteFont.MeasureString("GAMEMODE").X / 2), (int)(Game1.SpriteFont.MeasureString("GAMEMODE").Y / 2)), 1, SpriteEffects.None, 1);

                Sprite menuLine = SpriteManager.GetSprite("MenuLine");
                spriteBatch.Draw(menuLine.Texture, new Vector2((Game1.ScreenSize.X / 2) - 47, (Game1.ScreenSize.Y / 2) - 128), null, Color.White * 0.9f, 0, menuLine.Origin, 1, SpriteEffects.None, 1);

                spriteBatch.Draw(menuLine.Texture, new Vector2((Game1.ScreenSize.X / 2) + menuLine.Origin.X + 47, (Game1.ScreenSize.Y / 2) - 128), null, Color.White * 0.9f, 0, menuLine.Origin, 1, SpriteEffects.FlipHorizontally, 1);

                // Normally draws slots -1, 0 and 1 around the selection. While a rightward slide
                // is still above 0.5, an extra slot -2 is drawn, and for a leftward slide an extra
                // slot 2, so the side the carousel is sliding from is not left empty.
                for (int x = -1 - ((glide[0] > 0.5f) ? 1 : 0); x < 2 + ((glide[0] < -0.5f) ? 1 : 0); x++)
                {
                    int modeIndex = selectedItemX[0];
                    modeIndex += x;
                    // A single wrap is enough because x stays within -2..2 and the selection
                    // within 0..2. For example, selection 0 with x = -1 gives -1, which wraps to 3
                    // + (-1) = 2, the No Chill sprite.
                    if (modeIndex > itemXLength[0] - 1)
                    {
                        modeIndex = (selectedItemX[0] + x) - itemXLength[0];
                    }
                    else if (modeIndex < 0)
                    {
                        modeIndex = (itemXLength[0] + (selectedItemX[0] + x));
                    }

                    Sprite modeSprite = null;
                    if (modeIndex == 0)
                    {
                        modeSprite = SpriteManager.GetSprite("LastManStanding");
                    }
                    else if (modeIndex == 1)
                    {
                        modeSprite = SpriteManager.GetSprite("Deathmatch");
                    }
                    else if (modeIndex == 2)
                    {
                        modeSprite = SpriteManager.GetSprite("NoChill");
                    }

                    // Falls from 1 at the centre toward 0 as the slot's pixel distance (80 per
                    // slot, shifted by glide) nears half the screen width. For example, if the
                    // half width were 160, a neighbouring slot would get 0.5. The same factor is
                    // used as tint, scale and layer depth.
                    float glideX = (Game1.ScreenSize.X / 2f - Math.Abs(x * 80f + glide[0] * 80f)) / (Game1.ScreenSize.X / 2f);

                    // Each slot sits one sprite width plus 16 pixels from the next, and the whole
                    // row is shifted by glide in the same units. Right after a right press (glide
                    // 1), the previous selection is still drawn at the centre and slides in from
                    // there.
                    spriteBatch.Draw(modeSprite.Texture, new Vector2((Game1.ScreenSize.X / 2) + (x * (modeSprite.Texture.Width + 16) + (glide[0] * (modeSprite.Texture.Width + 16))), (Game1.ScreenSize.Y / 2) - modeSprite.Texture.Height), null, Color.White * glideX, 0, modeSprite.Origin, glideX, SpriteEffects.None, glideX);
                }

                // Every row uses the same highlight rule: full white when the cursor is on it,
                // half brightness otherwise.
                spriteBatch.DrawString(Game1.SpriteFont, menuItems[selectedItemX[0]], new Vector2(Game1.ScreenSize.X / 2, (Game1.ScreenSize.Y / 2) - 32), Color.White * ((selectedItemY == 0) ? 1f : 0.5f), 
                    0, new Vector2((int)(Game1.SpriteFont.MeasureString(menuItems[selectedItemX[0]]).X / 2), (int)(Game1.SpriteFont.MeasureString(menuItems[selectedItemX[0]]).Y / 2)), 1, SpriteEffects.None, 1);
            }

            if (selectedItemY == 0)
            {
                Sprite colorArrow = SpriteManager.GetSprite("ColorArrow");
                // Min and Max move only the arrow on the side that was pressed. A left press
                // (glide -1) pushes the left arrow 4 pixels outward, and it eases back as glide
                // decays.
                spriteBatch.Draw(colorArrow.Texture, new Vector2(Game1.ScreenSize.X / 2 - 128 + (Math.Min(glide[selectedItemY] * 4, 0)), (Game1.ScreenSize.Y / 2) - colorArrow.Texture.Height), null, Color.White, 0, colorArrow.Origin, 1, SpriteEffects.FlipHorizontally, 0.95f);
                spriteBatch.Draw(colorArrow.Texture, new Vector2(Game1.ScreenSize.X / 2 + 128 + (Math.Max(glide[selectedItemY] * 4, 0)) - 1, (Game1.ScreenSize.Y / 2) - colorArrow.Texture.Height), null, Color.White, 0, colorArrow.Origin, 1, SpriteEffects.None, 0.95f);
            }
            // Covers rows 1 to 6; DONE (row 7) gets no arrows.
            if (selectedItemY > 0 && selectedItemY < selectedItemX.Length - 1)
            {
                Sprite colorArrow = SpriteManager.GetSprite("ColorArrow");
                // The arrow's y must follow the rule lines' shared and collapsing slots. Base is
                // 32 + (row-1)*16. For row 6 that is 112, minus 16 for row > 5 gives 96. It drops
                // another 16 to 80 when one bullet is off, then gains 16 back in No Chill, where
                // the limited-bullets line occupies 80.
                spriteBatch.Draw(colorArrow.Texture, new Vector2(Game1.ScreenSize.X / 2 - 128 + (Math.Min(glide[selectedItemY] * 4, 0)), (Game1.ScreenSize.Y / 2) + 32 + ((selectedItemY - 1) * 16) - (((selectedItemX[3] == 0) && selectedItemY >= 5) ? 16 : 0) - ((selectedItemY > 5) ? 16 : 0) + ((selectedItemX[0] == 2 && selectedItemX[3] == 0 && selectedItemY == 6) ? 16 : 0)), null, Color.White, 0, colorArrow.Origin, 1, SpriteEffects.FlipHorizontally, 0.95f);
                spriteBatch.Draw(colorArrow.Texture, new Vector2(Game1.ScreenSize.X / 2 + 128 + (Math.Max(glide[selectedItemY] * 4, 0)) - 1, (Game1.ScreenSize.Y / 2) + 32 + ((selectedItemY - 1) * 16) - (((selectedItemX[3] == 0) && selectedItemY >= 5) ? 16 : 0) - ((selectedItemY > 5) ? 16 : 0) + ((selectedItemX[0] == 2 && selectedItemX[3] == 0 && selectedItemY == 6) ? 16 : 0)), null, Color.White, 0, colorArrow.Origin, 1, SpriteEffects.None, 0.95f);
            }

            Sprite lobbyIcons = SpriteManager.GetSprite("LobbyIcons");
            Sprite menuLineSmall = SpriteManager.GetSprite("MenuLineSmall");
            spriteBatch.Draw(menuLineSmall.Texture, new Vector2((Game1.ScreenSize.X / 2) - 32, (Game1.ScreenSize.Y / 2)), null, Color.White * 0.6f, 0, menuLineSmall.Origin, 1, SpriteEffects.None, 1);
            spriteBatch.Draw(menuLineSmall.Texture, new Vector2((Game1.ScreenSize.X / 2) + menuLineSmall.Origin.X + 32, (Game1.ScreenSize.Y / 2)), null, Color.White * 0.6f, 0, menuLineSmall.Origin, 1, SpriteEffects.FlipHorizontally, 1);
            spriteBatch.DrawString(Game1.SpriteFont, "Rules", new Vector2(Game1.ScreenSize.X / 2, (Game1.ScreenSize.Y / 2)), Color.White, 
                0, new Vector2((int)(Game1.SpriteFont.MeasureString("Rules").X / 2), (int)(Game1.SpriteFont.MeasureString("Rules").Y / 2)), 1, SpriteEffects.None, 1);
            // Builds text such as "Kills: 16" from the mode's label and the chosen column of
            // roundsOptions.
            spriteBatch.DrawString(Game1.SpriteFont, roundsLabels[selectedItemX[0]] + roundsOptions[selectedItemX[0], selectedItemX[1]], new Vector2(Game1.ScreenSize.X / 2, (Game1.ScreenSize.Y / 2) + 32), Color.White * ((selectedItemY == 1) ? 1f : 0.5f),
                0, new Vector2((int)(Game1.SpriteFont.MeasureString(roundsLabels[selectedItemX[0]] + roundsOptions[selectedItemX[0], selectedItemX[1]]).X / 2), (int)(Game1.SpriteFont.MeasureString(roundsLabels[selectedItemX[0]] + roundsOptions[selectedItemX[0], selectedItemX[1]]).Y / 2)), 1, SpriteEffects.None, 1);
            string canStealText = "Bullet theft: " + ((selectedItemX[2] == 1) ? "On" : "Off");
            spriteBatch.DrawString(Game1.SpriteFont, canStealText, new Vector2((Game1.ScreenSize.X / 2) + 6, (Game1.ScreenSize.Y / 2) + 48), Color.White * ((selectedItemY == 2) ? 1f : 0.5f),
                0, new Vector2((int)(Game1.SpriteFont.MeasureString(canStealText).X / 2), (int)(Game1.SpriteFont.MeasureString(canStealText).Y / 2)), 1, SpriteEffects.None, 1);
            // The second argument of Rectangle picks a frame from the LobbyIcons strip by
            // multiplying its width. The same pattern is used with other column numbers for the
            // lines below.
            spriteBatch.Draw(lobbyIcons.Texture, new Vector2((Game1.ScreenSize.X / 2) - Game1.SpriteFont.MeasureString(canStealText).X / 2 - 7, (Game1.ScreenSize.Y / 2) + 47), new Rectangle(lobbyIcons.Width * 2, 0, lobbyIcons.Width, lobbyIcons.Height), Color.White * ((selectedItemY == 2) ? 1f : 0.5f), 0, new Vector2(0, lobbyIcons.Height / 2), 1, SpriteEffects.None, 1);
            string oneBulletText = "One bullet: " + ((selectedItemX[3] == 1) ? "On" : "Off");
            spriteBatch.DrawString(Game1.SpriteFont, oneBulletText, new Vector2((Game1.ScreenSize.X / 2) + 9, (Game1.ScreenSize.Y / 2) + 64), Color.White * ((selectedItemY == 3) ? 1f : 0.5f),
                0, new Vector2((int)(Game1.SpriteFont.MeasureString(oneBulletText).X / 2), (int)(Game1.SpriteFont.MeasureString(oneBulletText).Y / 2)), 1, SpriteEffects.None, 1);
            spriteBatch.Draw(lobbyIcons.Texture, new Vector2((Game1.ScreenSize.X / 2) - Game1.SpriteFont.MeasureString(oneBulletText).X / 2 - 10, (Game1.ScreenSize.Y / 2) + 63), new Rectangle(0, 0, lobbyIcons.Width, lobbyIcons.Height), Color.White * ((selectedItemY == 3) ? 1f : 0.5f), 0, new Vector2(0, lobbyIcons.Height / 2), 1, SpriteEffects.None, 1);
            string randomBullet = "Random Bullet: " + ((selectedItemX[4] == 1) ? "On" : "Off");
            // Random Bullet and Limited Bullets share the +80 slot. Random is multiplied to full
            // transparency unless one bullet is on.
            spriteBatch.DrawString(Game1.SpriteFont, randomBullet, new Vector2((Game1.ScreenSize.X / 2) + 8, (Game1.ScreenSize.Y / 2) + 80), Color.White * ((selectedItemY == 4) ? 1f : 0.5f) * ((selectedItemX[3] == 1) ? 1 : 0),
                0, new Vector2((int)(Game1.SpriteFont.MeasureString(randomBullet).X / 2), (int)(Game1.SpriteFont.MeasureString(randomBullet).Y / 2)), 1, SpriteEffects.None, 1);
            spriteBatch.Draw(lobbyIcons.Texture, new Vector2((Game1.ScreenSize.X / 2) - Game1.SpriteFont.MeasureString(randomBullet).X / 2 - 8, (Game1.ScreenSize.Y / 2) + 79), new Rectangle(lobbyIcons.Width, 0, lobbyIcons.Width, lobbyIcons.Height), Color.White * ((selectedItemY == 4) ? 1f : 0.5f) * ((selectedItemX[3] == 1) ? 1 : 0), 0, new Vector2(0, lobbyIcons.Height / 2), 1, SpriteEffects.None, 1);
            string limitedBulletsText = "Limited Bullets: " + ((selectedItemX[5] == 1) ? "On" : "Off");
            // Visible only in No Chill with one bullet off. This is exactly the case where
            // HandleInput lets the cursor land on row 5.
            spriteBatch.DrawString(Game1.SpriteFont, limitedBulletsText, new Vector2((Game1.ScreenSize.X / 2) + 11, (Game1.ScreenSize.Y / 2) + 80), Color.White * ((selectedItemY == 5) ? 1f : 0.5f) * ((selectedItemX[0] == 2 && selectedItemX[3] == 0) ? 1 : 0),
                0, new Vector2((int)(Game1.SpriteFont.MeasureString(limitedBulletsText).X / 2), (int)(Game1.SpriteFont.MeasureString(limitedBulletsText).Y / 2)), 1, SpriteEffects.None, 1);
            spriteBatch.Draw(lobbyIcons.Texture, new Vector2((Game1.ScreenSize.X / 2) - Game1.SpriteFont.MeasureString(limitedBulletsText).X / 2 - 12, (Game1.ScreenSize.Y / 2) + 79), new Rectangle(lobbyIcons.Width * 6, 0, lobbyIcons.Width, lobbyIcons.Height), Color.White * ((selectedItemY == 5) ? 1f : 0.5f) * ((selectedItemX[0] == 2 && selectedItemX[3] == 0) ? 1 : 0), 0, new Vector2(0, lobbyIcons.Height / 2), 1, SpriteEffects.None, 1);
            string limitedPowerups = "Poverty: " + ((selectedItemX[6] == 1) ? "On" : "Off");
            // Moves up into the shared +80 slot when neither the random nor the limited line is
            // visible, meaning one bullet is off and the mode is not No Chill.
            spriteBatch.DrawString(Game1.SpriteFont, limitedPowerups, new Vector2((Game1.ScreenSize.X / 2) + 8, (Game1.ScreenSize.Y / 2) + 96 - (((selectedItemX[3] != 1) && selectedItemX[0] != 2) ? 16 : 0)), Color.White * ((selectedItemY == 6) ? 1f : 0.5f),
                0, new Vector2((int)(Game1.SpriteFont.MeasureString(limitedPowerups).X / 2), (int)(Game1.SpriteFont.MeasureString(limitedPowerups).Y / 2)), 1, SpriteEffects.None, 1);
            spriteBatch.Draw(lobbyIcons.Texture, new Vector2((Game1.ScreenSize.X / 2) - Game1.SpriteFont.MeasureString(limitedPowerups).X / 2 - 8, (Game1.ScreenSize.Y / 2) + 95 - (((selectedItemX[3] != 1) && selectedItemX[0] != 2) ? 16 : 0)), new Rectangle(lobbyIcons.Width * 7, 0, lobbyIcons.Width, lobbyIcons.Height), Color.White * ((selectedItemY == 6) ? 1f : 0.5f), 0, new Vector2(0, lobbyIcons.Height / 2), 1, SpriteEffects.None, 1);
            spriteBatch.DrawString(Game1.SpriteFontBig, $"DONE", new Vector2(Game1.ScreenSize.X / 2, (Game1.ScreenSize.Y / 2) + 128), Color.White * ((selectedItemY == 7) ? 1f : 0.5f),
                    0, new Vector2((int)(Game1.SpriteFontBig.MeasureString($"DONE").X / 2), (int)(Game1.SpriteFontBig.MeasureString($"DONE").Y / 2)), 1, SpriteEffects.None, 1);

            // The description footer shows for the mode row and rule rows 2 to 6; the rounds row
            // and DONE have none.
            if (selectedItemY == 0 || (selectedItemY == 2 || selectedItemY == 3 || selectedItemY == 4 || selectedItemY == 5 || selectedItemY == 6))
            {
                // The mode row shows the chosen mode's text (indices 0 to 2), and a rule row r
                // shows modeInfo[r + 1]. For example, row 2 shows entry 3, the theft text.
                int selectedMod = ((selectedItemY == 0) ? selectedItemX[0] : selectedItemY + 1);
                int centerFactor = 1;
                // Text wider than the screen becomes a ticker instead of being centred. infoScroll
                // is advanced here in Draw, so the scroll speed follows draw calls.
                if (Game1.SpriteFont.MeasureString(modeInfo[selectedMod]).X > Game1.ScreenSize.X)
                {
                    infoScroll += (float)(1.5f * (Game1.Delta));
                    // Wrapping by one text width keeps the three copies drawn below lined up with
                    // no visible jump.
                    if (infoScroll > Game1.SpriteFont.MeasureString(modeInfo[selectedMod]).X)
                    {
                        infoScroll -= Game1.SpriteFont.MeasureString(modeInfo[selectedMod]).X;
                    }
                    centerFactor = 0;
                    // An origin of the full width puts this copy's right edge at the scroll point.
                    // The next copy's negative origin starts it one width to the right, and the
                    // final draw (centerFactor 0) starts at the scroll point, giving three
                    // back-to-back copies.
                    spriteBatch.DrawString(Game1.SpriteFont, modeInfo[selectedMod], new Vector2(Game1.ScreenSize.X / 2 - (int)infoScroll, Game1.ScreenSize.Y), Color.White * 0.65f,
                        0, new Vector2((int)Game1.SpriteFont.MeasureString(modeInfo[selectedMod]).X, (int)Game1.SpriteFont.MeasureString(modeInfo[selectedMod]).Y), 1, SpriteEffects.None, 1);
                    spriteBatch.DrawString(Game1.SpriteFont, modeInfo[selectedMod], new Vector2(Game1.ScreenSize.X / 2 - (int)infoScroll, Game1.ScreenSize.Y), Color.White * 0.65f,
                        0, new Vector2((int)-Game1.SpriteFont.MeasureString(modeInfo[selectedMod]).X, (int)Game1.SpriteFont.MeasureString(modeInfo[selectedMod]).Y), 1, SpriteEffects.None, 1);
                }
                else
                {
                    // Short text resets the scroll, so the next long text starts from its
                    // beginning.
                    infoScroll = 0;
                }
                // The origin's y is the full text height, so the footer sits on the bottom edge of
                // the screen.
                spriteBatch.DrawString(Game1.SpriteFont, modeInfo[selectedMod], new Vector2(Game1.ScreenSize.X / 2 - (int)infoScroll, Game1.ScreenSize.Y), Color.White * 0.65f,
                    0, new Vector2((int)(Game1.SpriteFont.MeasureString(modeInfo[selectedMod]).X / 2 * centerFactor), (int)Game1.SpriteFont.MeasureString(modeInfo[selectedMod]).Y), 1, SpriteEffects.None, 1);
            }

            spriteBatch.End();
        }

        /// <summary>
        /// Stick gate per device. It starts false, so a device has to report both axes at zero once
        /// before its first move counts.
        /// </summary>
        private bool[] released;
        public void HandleInput(GameTime gameTime)
        {
            for (int i = 0; i < Game1.Input.Length; i++)
            {
                // While in a Steam lobby only input 0 drives the menu; offline every device can.
                if (((Steamworks.SteamLobby.InLobby && i == 0) || Steamworks.SteamLobby.InLobby == false))
                {
                    // The last input index also accepts the Game1.BaseInput flags. Each flag is
                    // cleared once acted on, so a single press is not handled again.
                    if (Game1.Input[i].ButtonStates["menu_cancel"] == InputState.Pressed || (Game1.BaseInput.BackButtonPressed && i == Game1.Input.Length - 1))
                    {
                        if (Steamworks.SteamLobby.InLobby)
                        {
                            SoundEffectManager.PlaySound("MenuBlip");

                            screenManager.ChangeScreen(new OnlineLobby(screenManager, true));
                        }
                        else
                        {
                            SoundEffectManager.PlaySound("MenuBlip");

                            screenManager.ChangeScreen(new MainMenuScreen(screenManager, false) { alpha = 1 });
                        }

                        Game1.BaseInput.BackButtonPressed = false;
                    }

                    // Vertical and horizontal moves are checked in separate blocks behind the same
                    // gate. After a vertical move clears it, the horizontal check is skipped for
                    // that frame.
                    if (released[i])
                    {
                        if (Game1.Input[i].YAxis > 0 || Game1.Input[i].ButtonStates["menu_down"] == InputState.Pressed || (Game1.BaseInput.DPadDownPressed && i == Game1.Input.Length - 1))
                        {
                            // Moves down with wrap from DONE (7) back to the mode row (0).
                            selectedItemY = (selectedItemY < selectedItemX.Length - 1) ? selectedItemY + 1 : 0;

                            // Hidden rows are skipped in the order 4 then 5. For example, in
                            // Deathmatch with one bullet off, moving down from row 3 goes to 4,
                            // then 5, then lands on 6, matching the lines Draw hides.
                            if (selectedItemY == 4 && selectedItemX[3] == 0)
                            {
                                selectedItemY++;
                            }
                            if (selectedItemY == 5)
                            {
                                if (!(selectedItemX[0] == 2 && selectedItemX[3] == 0))
                                {
                                    selectedItemY++;
                                }
                            }
                            Game1.BaseInput.DPadDownPressed = false;
                            
                                SoundEffectManager.PlaySound("Click");
                            released[i] = false;
                        }
                        else if (Game1.Input[i].YAxis < 0 || Game1.Input[i].ButtonStates["menu_up"] == InputState.Pressed || (Game1.BaseInput.DPadUpPressed && i == Game1.Input.Length - 1))
                        {
                            // Moves up with wrap from row 0 to DONE.
                            selectedItemY = (selectedItemY > 0) ? selectedItemY - 1 : selectedItemX.Length - 1;

                            // Going up, row 5 is checked before row 4, so skipping 5 can still
                            // land on a hidden 4 and skip again. In No Chill with one bullet on,
                            // moving up from 6 passes over 5 and stops on 4.
                            if (selectedItemY == 5)
                            {
                                if (!(selectedItemX[0] == 2 && selectedItemX[3] == 0))
                                {
                                    selectedItemY--;
                                }
                            }
                            if (selectedItemY == 4 && selectedItemX[3] == 0)
                            {
                                selectedItemY--;
                            }
                            Game1.BaseInput.DPadUpPressed = false;
                            
                                SoundEffectManager.PlaySound("Click");
                            released[i] = false;
                        }
                    }
                    if (released[i])
                    {
                        if (Game1.Input[i].XAxis > 0 || Game1.Input[i].ButtonStates["menu_right"] == InputState.Pressed || (Game1.BaseInput.DPadRightPressed && i == Game1.Input.Length - 1))
                        {
                            // Cycles the current row's option and wraps at its length. DONE
                            // (length 1) always stays 0. On the mode row the rounds column index
                            // is kept, so its value changes with the mode; for example, index 1
                            // reads 4 points in Last Man Standing and 8 kills in Deathmatch.
                            selectedItemX[selectedItemY] = (selectedItemX[selectedItemY] < itemXLength[selectedItemY] - 1) ? selectedItemX[selectedItemY] + 1 : 0;
                            Game1.BaseInput.DPadRightPressed = false;

                            // Starts the slide and arrow-nudge animation that Update decays.
                            glide[selectedItemY] = 1;

                            SoundEffectManager.PlaySound("Click");
                            released[i] = false;
                        }
                        else if (Game1.Input[i].XAxis < 0 || Game1.Input[i].ButtonStates["menu_left"] == InputState.Pressed || (Game1.BaseInput.DPadLeftPressed && i == Game1.Input.Length - 1))
                        {
                            selectedItemX[selectedItemY] = (selectedItemX[selectedItemY] > 0) ? selectedItemX[selectedItemY] - 1 : itemXLength[selectedItemY] - 1;
                            Game1.BaseInput.DPadLeftPressed = false;

                            glide[selectedItemY] = -1;

                            SoundEffectManager.PlaySound("Click");
                            released[i] = false;
                        }
                    }
                    // Button and flag presses leave the axes at zero, so the gate reopens in this
                    // same call. It therefore only stops a held stick from repeating every frame.
                    if (Game1.Input[i].XAxis == 0 && Game1.Input[i].YAxis == 0)
                    {
                        released[i] = true;
                    }

                    // Confirm only works on the mode row or DONE; on rule rows it is ignored.
                    if (selectedItemY == 7 || selectedItemY == 0)
                    {
                        if (Game1.Input[i].ButtonStates["menu_select"] == InputState.Pressed || (Game1.BaseInput.ActionButtonPressed && i == Game1.Input.Length - 1))
                        {
                            GameSettings.CanSteal = selectedItemX[2] == 1;
                            GameSettings.RandomSpawn = selectedItemX[4] == 1;
                            // OneBullet must be written before the limited-bullets line below
                            // reads it back from GameSettings.
                            GameSettings.OneBullet = selectedItemX[3] == 1;
                            Game1.BaseInput.ActionButtonPressed = false;

                            // Maps the row-0 index to the Mode enum and takes the round count from
                            // that mode's row of roundsOptions.
                            switch (selectedItemX[0])
                            {
                                case 0:
                                    SoundEffectManager.PlaySound("MenuBlip");

                                    GameSettings.Gamemode = Mode.LastManStanding;
                                    GameSettings.Rounds = roundsOptions[0, selectedItemX[1]];
                                    break;
                                case 1:
                                    SoundEffectManager.PlaySound("MenuBlip");

                                    GameSettings.Gamemode = Mode.Deathmatch;
                                    GameSettings.Rounds = roundsOptions[1, selectedItemX[1]];
                                    break;
                                case 2:
                                    SoundEffectManager.PlaySound("MenuBlip");

                                    GameSettings.Gamemode = Mode.NoChill;
                                    GameSettings.Rounds = roundsOptions[2, selectedItemX[1]];
                                    break;
                            }
                            GameSettings.LimitedAbilities = selectedItemX[6] == 1;
                            // Uses the same condition that makes the row visible, so a hidden
                            // limited-bullets choice is saved as off. It relies on Gamemode having
                            // been set in the switch above.
                            GameSettings.LimitedBullets = (selectedItemX[5] == 1 && !GameSettings.OneBullet && GameSettings.Gamemode == Mode.NoChill);
                            screenManager.ChangeScreen(new LevelSelect(screenManager));
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Chosen option index for each row, indexed by row number 0 to 7.
        /// </summary>
        private int[] selectedItemX;
        /// <summary>
        /// Current cursor row: 0 mode, 1 rounds, 2 to 6 rule toggles, 7 DONE.
        /// </summary>
        private int selectedItemY;
        private int[] itemXLength;
        private string[] roundsLabels;
        private int[,] roundsOptions;
        private string[] menuItems;
        private string[] modeInfo;

        /// <summary>
        /// Per-row slide offset in slot units, set to plus or minus one on a change and decayed in
        /// Update.
        /// </summary>
        private float[] glide;
        /// <summary>
        /// Pixels the wide description ticker has scrolled, wrapped by the text's width.
        /// </summary>
        private float infoScroll = 0;

        public void Dispose()
        {
        }
    }
}
