/*
 * Draws a pause overlay for one input slot and turns that slot's menu input into screen-manager
 * actions. The constructor takes its tint from the first non-null player entity whose index
 * matches, or from any ClientPeer entity, and plays a sound. Initialize must run before Draw or
 * HandleInput, because it creates the menu item list they both use. Draw paints the glow, dimming
 * layer and overlay on every call, but it draws the title and items only while this screen is the
 * manager's current screen. HandleInput moves the selection with wraparound and runs the chosen
 * item: resume, push the options or input screen, or go to the main menu.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using GalriTro.Input;
using GalriTro.Manager;
using GalriTro.Tools;

namespace GalriTro
{
    /// <summary>
    /// Pause menu overlay shown on top of the running game.
    /// </summary>
    class PauseScreen : IGameScreen
    {
        private readonly IGameScreenManager screenManager;

        /// <summary>
        /// Only Pause and Resume set this; nothing in this class reads it.
        /// </summary>
        public bool IsPaused { get; private set; }

        private readonly int playerIndex;

        /// <summary>
        /// Becomes true once the vertical axis is back at zero, so a held stick moves the selection
        /// only one step until it is released.
        /// </summary>
        private bool released;

        /// <summary>
        /// Index into menuItems; the switch in HandleInput treats 0 as Resume, 1 as Options, 2 as
        /// Input and 3 as Exit.
        /// </summary>
        private int selectedItem = 0;

        private Color playerColor;

        private string[] menuItems;

        public PauseScreen(IGameScreenManager screenManager, int playerIndex)
        {
            this.screenManager = screenManager;
            this.playerIndex = playerIndex;
            playerColor = Color.White;
            // If no entity matches, the tint stays white; the break keeps the first match.
            foreach(Player player in EntityManager.GetEntitiesWithId((int)EntityID.Player))
                if (player != null)
                    if (player.PlayerIndex == playerIndex || player.GetType() == typeof(ClientPeer))
                    {
                        playerColor = player.PlayerColor;
                        break;
                    }
            SoundEffectManager.PlaySound("Pause");
        }

        public void Initialize(ContentManager contentManager)
        {
            // The order of these items must match the case numbers in HandleInput.
            menuItems = new string[]{"Resume", "Options", "Input", "Exit"};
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

        }

        public void Draw(SpriteBatch spriteBatch)
        {
            // The scale matrix lets every position below use unscaled screen units; additive
            // blending makes the glow brighten the game beneath it.
            spriteBatch.Begin(SpriteSortMode.BackToFront, BlendState.Additive, SamplerState.PointClamp, null, null, null, Matrix.CreateScale(Settings.Scale, Settings.Scale, 1));

            // Regular player glow
            Sprite glow = SpriteManager.GetSprite("MenuGlow2");
            spriteBatch.Draw(glow.Texture, Vector2.Zero, null, playerColor, 0, Vector2.Zero, 1, SpriteEffects.None, 1f);
            // The same glow, rotated 180 degrees about its top-left origin and placed at the
            // bottom-right corner, so it reaches back into the screen from the opposite corner.
            spriteBatch.Draw(glow.Texture, new Vector2(Game1.ScreenSize.X, Game1.ScreenSize.Y), null, playerColor, MathHelper.ToRadians(180), Vector2.Zero, 1, SpriteEffects.None, 0.925f);
            spriteBatch.End();

            // Pause screen
            spriteBatch.Begin(SpriteSortMode.FrontToBack, null, SamplerState.PointClamp, null, null, null, Matrix.CreateScale(Settings.Scale, Settings.Scale, 1));
            var pixel = SpriteManager.GetSprite("Pixel").Texture;

            // A one-pixel texture stretched to full screen size gives a half-transparent black
            // dimming layer.
            spriteBatch.Draw(pixel, new Vector2(0, 0), null, Color.Black * 0.5f, 0, Vector2.Zero, new Vector2(Game1.ScreenSize.X, Game1.ScreenSize.Y), SpriteEffects.None, 0.9f);

            Sprite overlay = SpriteManager.GetSprite("MenuOverlay");
            spriteBatch.Draw(overlay.Texture, Vector2.Zero, null, Color.White * 0.2f, 0, overlay.Origin, 1, SpriteEffects.None, 0.95f);

            // When options or input screens are pushed on top, only the backdrop above is drawn
            // here.
            if (screenManager.GetCurrentScreen() == this)
            {
                // The title sits 28 units above the vertical centre.
                Vector2 position = new Vector2(Game1.ScreenSize.X / 2, Game1.ScreenSize.Y / 2 - 28);

                spriteBatch.DrawString(Game1.SpriteFont, "PAUSED", position, Color.White, 0, Game1.SpriteFont.MeasureString("PAUSED") / 2, 1, SpriteEffects.None, 1);

                Sprite line = SpriteManager.GetSprite("MenuLine");

                spriteBatch.Draw(line.Texture, new Vector2(position.X - 39, position.Y), null, Color.White, 0, line.Origin, 1, SpriteEffects.None, 1);
                // The second line is mirrored and placed the same 39 units away on the other side
                // of the title.
                spriteBatch.Draw(line.Texture, new Vector2(position.X + line.Origin.X + 39, position.Y), null, Color.White, 0, line.Origin, 1, SpriteEffects.FlipHorizontally, 1);

                for (int i = 0; i < menuItems.Length; i++) 
                {
                    var textColor = Color.White * 0.6f;
                    if(selectedItem == i) textColor = playerColor;
                    // Items start 24 units below the title and are spaced 16 apart, so Exit (i =
                    // 3) lands at Y + 72. The origin is half the measured size cut to whole units,
                    // and every colour is scaled by 0.9, so unselected items end up at 0.54 white.
                    spriteBatch.DrawString(Game1.SpriteFont, menuItems[i], new Vector2(position.X, position.Y + 24 + i * 16), textColor * 0.9f, 0, new Vector2((int)Game1.SpriteFont.MeasureString(menuItems[i]).X / 2, (int)Game1.SpriteFont.MeasureString(menuItems[i]).Y / 2), 1, SpriteEffects.None, 1);
                }
            }

            spriteBatch.End();
        }

        public void HandleInput(GameTime gameTime)
        {
            // The quit does not return, so the checks below still run in the same call.
            if (Game1.Input[playerIndex].ButtonStates["menu_cancel"] == InputState.Pressed || Game1.Input[playerIndex].ButtonStates["action_pause"] == InputState.Pressed || Game1.BaseInput.BackButtonPressed)
            {
                SoundEffectManager.PlaySound("MenuBlip");
                screenManager.QuitCurrentScreen();
            }
            if (released) // in order to slow down the whole thing
            {
                if (Game1.Input[playerIndex].YAxis > 0 || Game1.Input[playerIndex].ButtonStates["menu_down"] == InputState.Pressed || Game1.BaseInput.DPadDownPressed)
                {
                    // Moving down from the last item (3) wraps to 0; moving up from 0 wraps to 3.
                    if (selectedItem < menuItems.Length - 1) selectedItem++;
                    else selectedItem = 0;
                    SoundEffectManager.PlaySound("Click");

                    released = false;
                }
                else if (Game1.Input[playerIndex].YAxis < 0 || Game1.Input[playerIndex].ButtonStates["menu_up"] == InputState.Pressed || Game1.BaseInput.DPadUpPressed)
                {
                    if (selectedItem > 0) selectedItem--;
                    else selectedItem = menuItems.Length - 1;
                    SoundEffectManager.PlaySound("Click");

                    released = false;
                }
            }
            else if (Game1.Input[playerIndex].YAxis == 0)
                released = true;

            if (Game1.Input[playerIndex].ButtonStates["menu_select"] == InputState.Pressed || Game1.BaseInput.ActionButtonPressed)
                switch (selectedItem)
                {
                    // Resume behaves like the cancel buttons above.
                    case 0:
                        SoundEffectManager.PlaySound("MenuBlip");
                        screenManager.QuitCurrentScreen();
                        break;
                    case 1:
                        SoundEffectManager.PlaySound("MenuBlip");
                        screenManager.PushScreen(new OptionsScreen(screenManager, playerIndex));
                        break;
                    case 2:
                        SoundEffectManager.PlaySound("MenuBlip");
                        screenManager.PushScreen(new InputScreen(screenManager){ SelectedPlayer = playerIndex });
                        break;
                    case 3:
                        SoundEffectManager.PlaySound("MenuBlip");
                        // Exit replaces the screen rather than pushing one, then leaves the Steam
                        // lobby.
                        screenManager.ChangeScreen(new MainMenuScreen(screenManager, false));
                        Steamworks.SteamLobby.Leave();
                        break;
                }

            // If the controller disconnects, the pause screen closes.
            if (Game1.Input[playerIndex].Disconnected)
                screenManager.QuitCurrentScreen();
        }

        /// <summary>
        /// Holds nothing that needs releasing.
        /// </summary>
        public void Dispose()
        {

        }
    }
}
