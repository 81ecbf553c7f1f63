/*
 * Lists the workshop items held in the shared itemContent list, with a live preview of the
 * highlighted level drawn behind the list. HandleInput moves a wrapping selection index from every
 * input, and the last input slot also takes the keyboard arrows, Enter and Escape. Update detects
 * index changes by comparing against lastIndex, then rebuilds the preview map and swaps the
 * textures of the shared custom sprites and tile data. Selecting an item opens MenuScreen with
 * that item's data, and cancelling returns to LevelSelect. Dispose clears the entities, particles
 * and map that the preview created.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using System;
using GalriTro.Manager;
using GalriTro.Time;
using GalriTro.Tools;

using static GalriTro.Workshop;

namespace GalriTro
{
    class CustomLevelScreen : IGameScreen, IDisposable
    {
        public bool IsPaused { get; private set; }

        private readonly IGameScreenManager screenManager;

        /// <summary>
        /// Map name handed back to LevelSelect as prevMap on cancel.
        /// </summary>
        private readonly string mapName;

        /// <summary>
        /// Width in pixels of the highlight bar behind the selected name; Update eases it toward
        /// its target and each move resets it to 0.
        /// </summary>
        private float lineWidth;

        private int index;
        /// <summary>
        /// Index seen by the previous Update, used to detect a selection change made in
        /// HandleInput.
        /// </summary>
        private int lastIndex;

        /// <summary>
        /// Item previewed on the previous Update, compared against the current item for changes in
        /// snow, lava or texture.
        /// </summary>
        private WorkshopItem lastItem;

        /// <summary>
        /// One re-arm flag per input: a step in the list is taken only while that input's flag is
        /// set, and the flag returns only once YAxis reads 0.
        /// </summary>
        private bool[] released;

        private readonly Map map;
        /// <summary>
        /// False until the first item is loaded, which keeps map updating and map drawing from
        /// running before a map exists.
        /// </summary>
        private bool mapInitialized;

        public CustomLevelScreen(IGameScreenManager screenManager, string mapName)
        {
            this.screenManager = screenManager;
            
            this.mapName = mapName;

            released = new bool[Game1.Input.Length];

            map = new Map();
        }

        public void Initialize(ContentManager contentManager)
        {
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
            EntityManager.Update(gameTime);

            if (mapInitialized)
            {
                map.Update(gameTime);
            }

            if (itemContent.Count > 0)
            {
                // Eases 10% per frame toward twice the name width plus 10, capped at the standard
                // screen width minus 96. A 40-pixel name targets 100, so after a move the bar goes
                // 0, 10, 19 and so on.
                lineWidth += (MathHelper.Min((Game1.SpriteFont.MeasureString(itemContent[index].name).X + 10) * 2, Game1.StandardScreenSize.X - 96) - lineWidth) * 0.1f;

                if (!mapInitialized)
                {
                    // First load: the shared Custom, CustomExtra and CustomBG sprites take this
                    // item's textures before the tile data and map are built from it.
                    SpriteManager.GetSprite("Custom").Texture = itemContent[index].tiles;
                    SpriteManager.GetSprite("CustomExtra").Texture = itemContent[index].extraTiles;
                    SpriteManager.GetSprite("CustomBG").Texture = itemContent[index].background;

                    Map.LoadTileData(itemContent[index].tileData, itemContent[index].smashTextures);

                    map.InitilizeMap(itemContent[index].name, itemContent[index].texture, itemContent[index].levelData);

                    Map.Snow = itemContent[index].snow;
                    Map.Lava = itemContent[index].lava;

                    mapInitialized = true;
                }
                else if (lastIndex != index)
                {
                    SpriteManager.GetSprite("Custom").Texture = itemContent[index].tiles;
                    SpriteManager.GetSprite("CustomExtra").Texture = itemContent[index].extraTiles;
                    SpriteManager.GetSprite("CustomBG").Texture = itemContent[index].background;

                    Map.LoadTileData(itemContent[index].tileData, itemContent[index].smashTextures);

                    map.InitilizeMap(itemContent[index].name, itemContent[index].texture, itemContent[index].levelData);

                    Map.Snow = itemContent[index].snow;
                    Map.Lava = itemContent[index].lava;
                }

                // The particle system is cleared when the new item differs from the previous one
                // in lava, snow or texture.
                if (lastItem != null)
                {
                    if (lastItem.lava != itemContent[index].lava || lastItem.snow != itemContent[index].snow || lastItem.texture != itemContent[index].texture)
                    {
                        ParticleSystem.Dispose();
                    }
                }

                lastItem = itemContent[index];
            }

            // Recorded after the comparison on every frame, so each change of index triggers
            // exactly one reload.
            lastIndex = index;

            ParticleSystem.Update(gameTime);
        }

        public void Draw(SpriteBatch spriteBatch)
        {
            // Each offset adds a 48-pixel margin to half the extra screen size beyond the standard
            // size, so a screen 80 pixels wider than standard gives an x offset of 88.
            int xOffset = (48 + (Game1.ScreenSize.X - Game1.StandardScreenSize.X) / 2);
            int yOffset = (48 + (Game1.ScreenSize.Y - Game1.StandardScreenSize.Y) / 2);

            // With the front-to-back sort, higher depths are drawn later: the list text at 1 and
            // the highlight at 0.99 land above the overlays at 0.95 and 0.5.
            spriteBatch.Begin(SpriteSortMode.FrontToBack, BlendState.AlphaBlend, SamplerState.PointClamp, null, null, null, Matrix.CreateScale(Settings.Scale, Settings.Scale, 1) * Matrix.CreateTranslation(Game1.ScreenSize.X - Game1.StandardScreenSize.X, Game1.ScreenSize.Y - Game1.StandardScreenSize.Y, 0));

            spriteBatch.Draw(SpriteManager.GetSprite("Pixel").Texture, new Rectangle(0, 0, Game1.StandardScreenSize.X, Game1.StandardScreenSize.Y), null, Color.Black * 0.5f, 0, Vector2.Zero, SpriteEffects.None, 0.94f);

            if (mapInitialized)
            {
                map.DrawBackground(spriteBatch);
                map.Draw(spriteBatch, true);
            }

            EntityManager.Draw(spriteBatch);
            ParticleSystem.Draw(spriteBatch, false);

            if (Game1.StandardScreenSize.X < Game1.ScreenSize.X || Game1.StandardScreenSize.Y < Game1.ScreenSize.Y)
            {
                Sprite overlaySprite = SpriteManager.GetSprite("LevelOverlay");
                spriteBatch.Draw(overlaySprite.Texture, Vector2.Zero, null, Color.White, 0, overlaySprite.Origin, 1, SpriteEffects.None, 0.5f);
            }

            Sprite overlay2Sprite = SpriteManager.GetSprite("LevelSelectOverlay");
            spriteBatch.Draw(overlay2Sprite.Texture, Vector2.Zero, null, Color.White * 0.9f, 0, overlay2Sprite.Origin, 1, SpriteEffects.None, 0.95f);

            if (itemContent.Count > 0)
            {
                // At most 17 rows are listed. Once index passes 16 the window scrolls by index -
                // 16 so the selection stays on the last row; index 20 shows items 4 to 20.
                for (int i = 0; i < MathHelper.Min(17, itemContent.Count); i++)
                {
                    int scrollOffset = 0;
                    if (index > 16)
                    {
                        scrollOffset = index - 16;
                    }

                    spriteBatch.DrawString(Game1.SpriteFont, itemContent[i + scrollOffset].name, new Vector2(xOffset + 2, yOffset + (i * 16)), Color.White, 0, Vector2.Zero, 1, SpriteEffects.None, 1f);
                }

                Sprite triangleSprite = SpriteManager.GetSprite("Triangle");
                // The highlight row is min(index, 16), which matches the scrolled list.
                spriteBatch.Draw(triangleSprite.Texture, new Vector2(xOffset - triangleSprite.Width, yOffset - 1 + (MathHelper.Min(index, 16) * 16) + 1), null, new Color(234, 61, 93) * 0.6f, 0, Vector2.Zero, 1, SpriteEffects.FlipHorizontally, 0.99f);
                spriteBatch.Draw(triangleSprite.Texture, new Vector2(xOffset + (int)(lineWidth), yOffset - 1 + (MathHelper.Min(index, 16) * 16) + (triangleSprite.Height)), null, new Color(234, 61, 93) * 0.6f, 0, Vector2.Zero, 1, SpriteEffects.FlipVertically, 0.99f);

                spriteBatch.Draw(SpriteManager.GetSprite("Pixel").Texture, new Rectangle(xOffset, yOffset - 1 + (MathHelper.Min(index, 16) * 16), (int)lineWidth, (int)Game1.SpriteFont.MeasureString(itemContent[index].name).Y + 1), null, new Color(234, 61, 93) * 0.6f, 0, Vector2.Zero, SpriteEffects.None, 0.99f);

                // Up and down arrows are drawn when there are more than 16 items.
                if (itemContent.Count > 16)
                {
                    Sprite arrowSprite = SpriteManager.GetSprite("ColorArrow");
                    spriteBatch.Draw(arrowSprite.Texture, new Vector2(xOffset + 48, yOffset - 6), null, Color.White, MathHelper.ToRadians(270), Vector2.Zero, 1, SpriteEffects.None, 1f);
                    spriteBatch.Draw(arrowSprite.Texture, new Vector2(xOffset + 48, yOffset + 263), null, Color.White, MathHelper.ToRadians(90), Vector2.Zero, 1, SpriteEffects.None, 1f);
                }
            }

            spriteBatch.End();
        }

        public void HandleInput(GameTime gameTime)
        {
            for (int i = 0; i < Game1.Input.Length; i++)
            {
                // The last input slot also reads the keyboard's BaseInput flags. Each flag is set
                // to false once used, so it counts as a single press.
                if (Game1.Input[i].ButtonStates["menu_cancel"] == Input.InputState.Pressed || (Game1.BaseInput.BackButtonPressed && i == Game1.Input.Length - 1))
                {
                    Game1.BaseInput.BackButtonPressed = false;

                    screenManager.ChangeScreen(new LevelSelect(screenManager) { prevMap = mapName });
                }

                // A step needs this input's released flag; after a step the flag comes back only
                // when YAxis returns to 0.
                if (released[i])
                {
                    if (Game1.Input[i].YAxis > 0 || Game1.Input[i].ButtonStates["menu_down"] == Input.InputState.Pressed || (Game1.BaseInput.DPadDownPressed && i == Game1.Input.Length - 1))
                    {
                        // Down wraps from the last item to 0, and up wraps from 0 to the last. On
                        // an empty list, up leaves index at -1, which the range check on select
                        // below covers.
                        if (index < itemContent.Count - 1)
                        {
                            index++;
                        }
                        else
                        {
                            index = 0;
                        }

                        Game1.BaseInput.DPadDownPressed = false;

                        // Restarting the bar at 0 makes it grow out to the new name's width.
                        lineWidth = 0;

                        SoundEffectManager.PlaySound("Click");

                        released[i] = false;
                    }
                    else if (Game1.Input[i].YAxis < 0 || Game1.Input[i].ButtonStates["menu_up"] == Input.InputState.Pressed || (Game1.BaseInput.DPadUpPressed && i == Game1.Input.Length - 1))
                    {
                        if (index > 0)
                        {
                            index--;
                        }
                        else
                        {
                            index = itemContent.Count - 1;
                        }

                        Game1.BaseInput.DPadUpPressed = false;

                        lineWidth = 0;

                        SoundEffectManager.PlaySound("Click");

                        released[i] = false;
                    }
                }
                else if (Game1.Input[i].YAxis == 0)
                {
                    released[i] = true;
                }

                if (Game1.Input[i].ButtonStates["menu_select"] == Input.InputState.Pressed || (Game1.BaseInput.ActionButtonPressed && i == Game1.Input.Length - 1))
                {
                    Game1.BaseInput.ActionButtonPressed = false;

                    // Guards against an empty list or an index of -1 before indexing itemContent.
                    if (index >= 0 && index < itemContent.Count)
                    {
                        SoundEffectManager.PlaySound("MenuBlip");

                        // Passes the item's name, texture and level data, and sets workshopID from
                        // the item's publish ID.
                        screenManager.ChangeScreen(new MenuScreen(screenManager, itemContent[index].name, itemContent[index].texture, itemContent[index].levelData) { workshopID = itemContent[index].publishID });
                    }
                }
            }
        }
        
        /// <summary>
        /// Releases what the preview set up: all entities, the particle system and the map.
        /// </summary>
        public void Dispose()
        {
            EntityManager.RemoveAll();
            ParticleSystem.Dispose();

            map.Dispose();
        }
    }
}
