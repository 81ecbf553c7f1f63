/*
 * Runs a MonoGame tile-map editor with two 40 by 23 grids, a base tile layer and an extra-tile
 * layer, painted with the mouse using an id picked from tilesheets shown in a 96-pixel panel on
 * the left. Update reads input once per frame, but only while the window has focus and no loading
 * icon is shown. Every edit first pushes copies onto two parallel undo lists so Ctrl+Z can restore
 * them. Draw renders the map into a fixed-size render target, then draws that target and the UI
 * through a scale matrix, so layout works in a 640 by 360 space at the default window size. Save
 * writes the grids, optional per-tile settings and images into a zip, and Load reads one back
 * through WorkshopItem, LoadMap and LoadTileData. Editor state lives in static fields with static
 * accessors, shared by every user of this class.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using ICSharpCode.SharpZipLib.Core;
using ICSharpCode.SharpZipLib.Zip;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Steamworks;
using VGEditor;
using System.Windows.Forms;
using Keys = Microsoft.Xna.Framework.Input.Keys;
using ButtonState = Microsoft.Xna.Framework.Input.ButtonState;

namespace VGEditor
{
    /// <summary>
    /// This is the main type for your game.
    /// </summary>
    public class Game1 : Game
    {
        /// <summary>
        /// The order of these values matters: the biome arrows and arrow keys step through them by
        /// integer value and wrap between Tundra and Custom, so Custom must stay last. Each name is
        /// also a sprite key through ToString, with BG appended for the background, and LoadMap
        /// maps saved names back to these values.
        /// </summary>
        public enum Biome
        {
            Tundra,
            Cave,
            Cabin,
            Molten,
            Custom
        }

        /// <summary>
        /// File name, without folder, of the last map opened through Load; Save offers it as the
        /// default name in the save dialog. It is empty until a file is loaded.
        /// </summary>
        public static string loadedName = string.Empty;

        static GraphicsDeviceManager graphics;
        SpriteBatch spriteBatch;

        SpriteManager spriteManager;

        /// <summary>
        /// Map layers indexed [column, row], where a null slot is an empty cell. Clearing, loading
        /// and undo replace the whole arrays rather than editing them in place, so a reference held
        /// to an old array sees stale data.
        /// </summary>
        static Tile[,] tiles;
        static ExtraTile[,] extraTiles;

        /// <summary>
        /// Map offset in virtual pixels. It is added when the render target is drawn and subtracted
        /// when a mouse position is turned into a cell; middle-button dragging changes it.
        /// </summary>
        Point cameraPosition;
        /// <summary>
        /// Mouse position at the end of the previous Update, in window pixels; the pan step is the
        /// difference between this and the current position.
        /// </summary>
        Point lastMousePosition;

        /// <summary>
        /// Keyboard state from the end of the previous Update. Shortcuts compare it with the
        /// current state so they fire once, on the frame a key goes down, rather than on every
        /// frame it is held.
        /// </summary>
        KeyboardState lastKeyboardState;

        /// <summary>
        /// While true, left-click painting and tile picking are ignored. It is set after a load and
        /// when leaving workshop editing, and cleared on the first frame the left button is up, so
        /// the click that closed a dialog or pressed a button does not also paint a tile.
        /// </summary>
        static bool disableMouse;

        /// <summary>
        /// Selects the tilesheet and background used for drawing and picking; Save writes its name
        /// and LoadMap sets it back.
        /// </summary>
        public static Biome CurrentBiome { get; set; }

        public static bool IsSteamRunning { get; set; } = false;

        SaveDialog saveDialog;
        LoadDialog loadDialog;

        /// <summary>
        /// Workshop item currently being edited, or null. Stopping editing moves it into
        /// undoWorkshopItem, and undoing the clear that followed puts it back.
        /// </summary>
        static WorkshopItem workshopItem;
        static WorkshopItem undoWorkshopItem;
        /// <summary>
        /// Length of undoList right after a clear requested through clearMap. If Ctrl+Z is pressed
        /// with the list at exactly this length, the entry about to be removed is that clear, so
        /// the workshop item is restored along with it.
        /// </summary>
        int workshopIndex;

        bool showGrid;
        bool showTiles;
        bool showExtra;

        string levelName;

        /// <summary>
        /// Integer factor between window pixels and the virtual layout space: the floor of the
        /// preferred back-buffer width over 640. Mouse positions are divided by it, and the second
        /// draw pass is scaled by it.
        /// </summary>
        static int scale;

        /// <summary>
        /// Cleared at the start of each active Update before the buttons update. If anything sets
        /// it during the frame, the hand cursor is shown and left-click painting and picking are
        /// skipped for that frame.
        /// </summary>
        static bool hovering;

        int lastScrollValue;

        /// <summary>
        /// Map magnification, kept between 0.25 and 1 by the scroll wheel. It scales the map and
        /// grid when drawn and divides mouse positions when a cell is found.
        /// </summary>
        float zoom;

        /// <summary>
        /// Request flag: when true, the next active Update copies both layers onto the undo lists,
        /// empties them, records workshopIndex and resets the flag.
        /// </summary>
        static bool clearMap;

        /// <summary>
        /// Queue of warning boxes. Only the first one is updated and drawn, and it is removed once
        /// it reports itself inactive, which lets the next one show.
        /// </summary>
        static List<WarningBox> warningBox;

        public static int Scale
        {
            get { return scale; }
            set { scale = value; }
        }
        static Texture2D rectangle;

        public static Texture2D Rectangle
        {
            get { return rectangle; }
            set { rectangle = value; }
        }
        static SpriteFont font;

        public static SpriteFont Font
        {
            get { return font; }
            set { font = value; }
        }
        public static GraphicsDeviceManager Graphics
        {
            get { return graphics; }
            set { graphics = value; }
        }
        public static bool Hovering
        {
            get
            {
                return hovering;
            }

            set
            {
                hovering = value;
            }
        }

        CustomsLoad customLoad;
        CustomOptions customOptions;

        /// <summary>
        /// Non-null while the upload window is open; Save creates it, and while it exists map
        /// editing and a second upload are blocked.
        /// </summary>
        public static UploadWindow uploadWindow;
        LoadWorkshopItem loadWorkshopItem;
        EditDetails editDetailsWindow;

        Button toggleGrid;
        Button clear;
        Button toggleTiles;
        Button toggleExtra;
        Button toggleBackground;
        Button openTileOptions;

        /// <summary>
        /// Bounds of the custom tile and extra textures seen on the previous Update. A change in
        /// size triggers a resize of the matching custom option list.
        /// </summary>
        Rectangle lastCustomTextureBounds;
        Rectangle lastCustomExtraBounds;

        /// <summary>
        /// Off-screen target the map is drawn into at virtual resolution. Draw then puts it on
        /// screen with the camera offset and zoom, and Save copies its pixels into the preview
        /// image.
        /// </summary>
        static RenderTarget2D tilesTarget;

        public static RenderTarget2D TilesTarget
        {
            get { return tilesTarget; }
            set { tilesTarget = value; }
        }

        /// <summary>
        /// Parallel undo stacks. Every undoable action adds one entry to each list: a copy of the
        /// layer it changes, and null for the other layer. The two lists therefore stay the same
        /// length, and Ctrl+Z removes the last entry of both together. Array.Clone copies only
        /// references, which is enough here because edits put new objects into slots.
        /// </summary>
        List<Tile[,]> undoList;
        List<ExtraTile[,]> extraUndoList;

        Button saveButton;
        Button loadButton;
        Button uploadButton;
        Button editButton;
        Button stopEditingButton;
        Button editDetailsButton;
        Button leftBiome;
        Button rightBiome;

        Workshop workshop;

        /// <summary>
        /// Index of the selected tile in the active sheet, counted left to right and then top to
        /// bottom. Whether it refers to the base sheet or the extras sheet depends on
        /// extraTilesSelected.
        /// </summary>
        static int tileID;

        public static int TileID
        {
            get { return tileID; }
            set { tileID = value; }
        }
        public static bool ExtraTilesSelected
        {
            get { return extraTilesSelected; }
            set { extraTilesSelected = value; }
        }

        static bool extraTilesSelected;

        /// <summary>
        /// True between strokes. The first frame of a left or right button press pushes one undo
        /// snapshot and clears this flag, and it is set again only when both buttons are up, so a
        /// whole drag becomes one undo step.
        /// </summary>
        bool addTiles;

        /// <summary>
        /// When non-null, Update only advances this icon and skips all input handling, and Draw
        /// shows it over the UI.
        /// </summary>
        static Loading loadingIcon;

        bool showBackground;

        /// <summary>
        /// Fixes a 1280 by 720 back buffer and derives scale from it before any graphics exist, so
        /// Initialize can size the render target. It also creates empty layers and undo lists,
        /// starts on Tundra at zoom 1 and hooks window resizing.
        /// </summary>
        public Game1()
        {
            graphics = new GraphicsDeviceManager(this)
            {
                PreferredBackBufferWidth = 1280,
                PreferredBackBufferHeight = 720,
                SynchronizeWithVerticalRetrace = true
            };

            Content.RootDirectory = "Content";
            spriteManager = new SpriteManager();
            // With the width of 1280 set above, 1280 / 640 = 2; a width of 1000 would floor to 1.
            scale = (int)Math.Floor(graphics.PreferredBackBufferWidth / 640d);
            
            undoList = new List<Tile[,]>();
            extraUndoList = new List<ExtraTile[,]>();

            showTiles = true;
            showExtra = true;
            showBackground = true;

            // With a variable time step, MonoGame runs one Update per Draw instead of catching up
            // at a fixed rate, so input is read once per rendered frame.
            IsFixedTimeStep = false;

            addTiles = true;

            // Seeded here so the first Update does not treat keys already held as new presses.
            lastKeyboardState = Keyboard.GetState();

            // Centres the window on the current display mode of the default adapter.
            Window.Position = new Point(
                          GraphicsAdapter.DefaultAdapter.CurrentDisplayMode.Width / 2 - graphics.PreferredBackBufferWidth / 2,
                          GraphicsAdapter.DefaultAdapter.CurrentDisplayMode.Height / 2 - graphics.PreferredBackBufferHeight / 2);

            Window.AllowUserResizing = true;

            Window.ClientSizeChanged += new EventHandler<EventArgs>(OnReseize);

            IsMouseVisible = true;

            // 40 columns of 16 pixels give 640 pixels, the width of the render target at scale 2;
            // 23 rows give 368.
            tiles = new Tile[40, 23];
            extraTiles = new ExtraTile[40, 23];

            cameraPosition = new Point(0, 0);

            CurrentBiome = Biome.Tundra;

            zoom = 1f;

            warningBox = new List<WarningBox>();
        }

        public static bool DisableMouse
        {
            get { return disableMouse; }
            set { disableMouse = value; }
        }

        internal static Tile[,] Tiles
        {
            get
            {
                return tiles;
            }

            set
            {
                tiles = value;
            }
        }

        internal static ExtraTile[,] ExtraTiles
        {
            get
            {
                return extraTiles;
            }

            set
            {
                extraTiles = value;
            }
        }

        internal static WorkshopItem WorkshopItem
        {
            get
            {
                return workshopItem;
            }

            set
            {
                workshopItem = value;
            }
        }

        internal static Loading LoadingIcon
        {
            get
            {
                return loadingIcon;
            }

            set
            {
                loadingIcon = value;
            }
        }

        public static bool ClearMap
        {
            get
            {
                return clearMap;
            }

            set
            {
                clearMap = value;
            }
        }

        internal static List<WarningBox> WarningBox
        {
            get
            {
                return warningBox;
            }

            set
            {
                warningBox = value;
            }
        }

        internal static WorkshopItem UndoWorkshopItem
        {
            get
            {
                return undoWorkshopItem;
            }

            set
            {
                undoWorkshopItem = value;
            }
        }

        /// <summary>
        /// Allows the game to perform any initialization it needs to before starting to run.
        /// This is where it can query for any required services and load any non-graphic
        /// related content.  Calling base.Initialize will enumerate through any components
        /// and initialize them as well.
        /// </summary>
        protected override void Initialize()
        {
            // Steam is optional. A failed Init only logs, and a missing native library shows up as
            // DllNotFoundException, which is caught and logged. In both cases IsSteamRunning stays
            // false, and it gates RunCallbacks in Update.
            try
            {
                if (!SteamAPI.Init())
                {
                    Console.WriteLine("SteamAPI.Init() failed!");
                }
                else
                {
                    IsSteamRunning = true;
                }
            }
            catch (DllNotFoundException e)
            {
                Console.WriteLine(e);
            }

            // Sized to the back buffer divided by scale, which is 640 by 360 at defaults. This is
            // the virtual space the map is drawn in and the size of the saved preview.
            tilesTarget = new RenderTarget2D(GraphicsDevice, graphics.PreferredBackBufferWidth / scale, graphics.PreferredBackBufferHeight / scale);

            workshop = new Workshop();

            // Runs whether or not Steam started.
            workshop.GetPublishedFiles();

            base.Initialize();
        }

        /// <summary>
        /// LoadContent will be called once per game and is the place to load
        /// all of your content.
        /// </summary>
        protected override void LoadContent()
        {
            // Create a new SpriteBatch, which can be used to draw textures.
            spriteBatch = new SpriteBatch(GraphicsDevice);

            // Each biome registers its sheet under its enum name and its background under that
            // name plus BG. Update and Draw build these keys from CurrentBiome.ToString(), so a
            // new Biome value needs both sprites.
            SpriteManager.AddSprite("Tundra", Content.Load<Texture2D>("Textures\\Tilesets\\spr_tundra"), Vector2.Zero);
            SpriteManager.AddSprite("TundraBG", Content.Load<Texture2D>("Textures\\Tilesets\\spr_tundra_BG"), Vector2.Zero);

            SpriteManager.AddSprite("Custom", Content.Load<Texture2D>("Textures\\Tilesets\\spr_custom"), Vector2.Zero);
            SpriteManager.AddSprite("CustomBG", Content.Load<Texture2D>("Textures\\Tilesets\\spr_custom_BG"), Vector2.Zero);

            SpriteManager.AddSprite("Molten", Content.Load<Texture2D>("Textures\\Tilesets\\spr_molten"), Vector2.Zero);
            SpriteManager.AddSprite("MoltenBG", Content.Load<Texture2D>("Textures\\Tilesets\\spr_molten_BG"), Vector2.Zero);
            
            SpriteManager.AddSprite("Cabin", Content.Load<Texture2D>("Textures\\Tilesets\\spr_cabin"), Vector2.Zero);
            SpriteManager.AddSprite("CabinBG", Content.Load<Texture2D>("Textures\\Tilesets\\spr_cabin_BG"), Vector2.Zero);

            SpriteManager.AddSprite("Cave", Content.Load<Texture2D>("Textures\\Tilesets\\spr_cave"), Vector2.Zero);
            SpriteManager.AddSprite("CaveBG", Content.Load<Texture2D>("Textures\\Tilesets\\spr_cave_BG"), Vector2.Zero);

            SpriteManager.AddSprite("SelectBox", Content.Load<Texture2D>("Textures\\spr_select_box"), new Vector2(1, 1));

            SpriteManager.AddSprite("ExtraTiles", Content.Load<Texture2D>("Textures\\Tilesets\\spr_tile_extras"), Vector2.Zero);
            // Starts as the same image as the custom tilesheet. It is replaced below if
            // Custom/ExtraTiles holds a PNG, and by Load when a map carries its own extras sheet.
            SpriteManager.AddSprite("CustomExtra", Content.Load<Texture2D>("Textures\\Tilesets\\spr_custom"), Vector2.Zero);

            SpriteManager.AddSprite("Origin", Content.Load<Texture2D>("Textures\\spr_origin"), Vector2.Zero);
            SpriteManager.AddSprite("CheckBox", Content.Load<Texture2D>("Textures\\spr_check_box"), new Vector2(8, 8), 3, 1);
            SpriteManager.AddSprite("FloppyDisk", Content.Load<Texture2D>("Textures\\spr_floppydisk"), new Vector2(11.5f, 11.5f));
            SpriteManager.AddSprite("Folder", Content.Load<Texture2D>("Textures\\spr_folder"), new Vector2(11.5f, 11.5f));
            SpriteManager.AddSprite("Upload", Content.Load<Texture2D>("Textures\\spr_upload"), new Vector2(11.5f, 11.5f));
            SpriteManager.AddSprite("Edit", Content.Load<Texture2D>("Textures\\spr_edit"), new Vector2(11.5f, 11.5f));
            SpriteManager.AddSprite("StopEditing", Content.Load<Texture2D>("Textures\\spr_stop_editing"), new Vector2(11.5f, 11.5f));
            SpriteManager.AddSprite("EditDetails", Content.Load<Texture2D>("Textures\\spr_edit_details"), new Vector2(11.5f, 11.5f));
            SpriteManager.AddSprite("Platform", Content.Load<Texture2D>("Textures\\Tilesets\\spr_platform"), Vector2.Zero, 2, 1);

            SpriteManager.AddSprite("Grid", Content.Load<Texture2D>("Textures\\spr_grid"), Vector2.Zero);

            SpriteManager.AddSprite("TileIcon", Content.Load<Texture2D>("Textures\\spr_tile_icon"), new Vector2(8, 8));
            SpriteManager.AddSprite("BackgroundIcon", Content.Load<Texture2D>("Textures\\spr_background_icon"), new Vector2(8, 8));
            SpriteManager.AddSprite("ExtraTilesIcon", Content.Load<Texture2D>("Textures\\spr_extra_icon"), new Vector2(8, 8));
            SpriteManager.AddSprite("MusicIcon", Content.Load<Texture2D>("Textures\\spr_music_icon"), new Vector2(8, 8));
            SpriteManager.AddSprite("GridIcon", Content.Load<Texture2D>("Textures\\spr_grid_icon"), new Vector2(8, 8));
            SpriteManager.AddSprite("ClearIcon", Content.Load<Texture2D>("Textures\\spr_clear_icon"), new Vector2(8, 8));
            SpriteManager.AddSprite("EditOptions", Content.Load<Texture2D>("Textures\\spr_tile_options"), new Vector2(11, 11));
            SpriteManager.AddSprite("Arrow", Content.Load<Texture2D>("Textures\\spr_arrow"), new Vector2(5, 2.5f), 3, 1);

            font = Content.Load<SpriteFont>("Textures\\spr_pixel_font");

            // A single white pixel, tinted and stretched to draw filled shapes such as the side
            // panel and the label underline.
            rectangle = new Texture2D(graphics.GraphicsDevice, 1, 1);
            rectangle.SetData(new[] { Color.White });

            // Its x is the virtual width minus 12, which is 628 at defaults.
            customLoad = new CustomsLoad(new Rectangle(graphics.PreferredBackBufferWidth / scale - 12, 112, 38, graphics.PreferredBackBufferHeight / scale));

            // Takes the first file in Custom/Tileset whose path contains .png, records its path
            // and last write time in customLoad, and uses it as the Custom sheet. If there is no
            // PNG, the built-in texture stays. Directory.GetFiles throws if the folder is missing,
            // so all three Custom subfolders must exist at start-up.
            foreach (string file in Directory.GetFiles("Custom" + Path.DirectorySeparatorChar + "Tileset"))
            {
                if (file.Contains(".png"))
                {
                    customLoad.tilePath = file;
                    customLoad.lastTileTime = File.GetLastWriteTime(file);

                    // The stream is closed as soon as the texture is created, so the file is not
                    // held open while the editor runs.
                    using (var stream = new FileStream(file, FileMode.Open))
                        SpriteManager.SetTexture("Custom", Texture2D.FromStream(GraphicsDevice, stream));
                    break;
                }
            }

            // Same scan for the extras sheet, which goes into CustomExtra.
            foreach (string file in Directory.GetFiles("Custom" + Path.DirectorySeparatorChar + "ExtraTiles"))
            {
                if (file.Contains(".png"))
                {
                    customLoad.extraPath = file;
                    customLoad.lastExtraTime = File.GetLastWriteTime(file);

                    using (var stream = new FileStream(file, FileMode.Open))
                        SpriteManager.SetTexture("CustomExtra", Texture2D.FromStream(GraphicsDevice, stream));
                    break;
                }
            }

            // Same scan for the background, which goes into CustomBG.
            foreach (string file in Directory.GetFiles("Custom" + Path.DirectorySeparatorChar + "Background"))
            {
                if (file.Contains(".png"))
                {
                    customLoad.backgroundPath = file;
                    customLoad.lastBackgroundTime = File.GetLastWriteTime(file);

                    using (var stream = new FileStream(file, FileMode.Open))
                        SpriteManager.SetTexture("CustomBG", Texture2D.FromStream(GraphicsDevice, stream));
                    break;
                }
            }

            // A 276-pixel square centred in virtual space: 640 / 2 - 138 = 182 and 360 / 2 - 138 =
            // 42 at defaults.
            customOptions = new CustomOptions(new Rectangle(graphics.PreferredBackBufferWidth / scale / 2 - 138, graphics.PreferredBackBufferHeight / scale / 2 - 138, 276, 276));

            // Bottom toolbar in virtual coordinates: 27-pixel buttons at y 324, stepping 32 pixels
            // left from x 604. The two workshop-only buttons at the left end are updated and drawn
            // only while a workshop item is open.
            saveButton = new Button(new Rectangle(604, 324, 27, 27), Color.Black, "FloppyDisk", "Save", true, -19);
            loadButton = new Button(new Rectangle(572, 324, 27, 27), Color.Black, "Folder", "Load", true, -19);
            uploadButton = new Button(new Rectangle(540, 324, 27, 27), Color.Black, "Upload", "Upload", true, -19);
            editButton = new Button(new Rectangle(508, 324, 27, 27), Color.Black, "Edit", "Edit workshop item", true, -19);
            stopEditingButton = new Button(new Rectangle(476, 324, 27, 27), Color.Black, "StopEditing", "Stop editing workshop item", true, -19);
            editDetailsButton = new Button(new Rectangle(444, 324, 27, 27), Color.Black, "EditDetails", "Edit titel", true, -19);

            // Top toolbar of 24-pixel toggles at y 12, also 32 pixels apart. The tile-settings
            // button sits on the left and is drawn only for the Custom biome.
            toggleGrid = new Button(new Rectangle(604, 12, 24, 24), Color.Black, "GridIcon", "Grid", true, 18);
            toggleTiles = new Button(new Rectangle(572, 12, 24, 24), Color.Black, "TileIcon", "Toggle tiles", true, 18);
            toggleExtra = new Button(new Rectangle(540, 12, 24, 24), Color.Black, "ExtraTilesIcon", "Toggle extras", true, 18);
            toggleBackground = new Button(new Rectangle(508, 12, 24, 24), Color.Black, "BackgroundIcon", "Toggle background", true, 18);
            openTileOptions = new Button(new Rectangle(104, 12, 24, 24), Color.Black, "EditOptions", "Tile settings", true, 18);

            // Both biome arrows use one sprite rotated 90 degrees, with the left one flipped. They
            // sit either side of the biome name, which is drawn at x 320.
            rightBiome = new Button(new Rectangle(349, 12, 24, 24), Color.Black, "Arrow", "", false, 0, false, true, SpriteEffects.None, MathHelper.ToRadians(90));
            leftBiome = new Button(new Rectangle(269, 12, 24, 24), Color.Black, "Arrow", "", false, 0, false, true, SpriteEffects.FlipVertically, MathHelper.ToRadians(90));

            clear = new Button(new Rectangle(476, 12, 24, 24), Color.Black, "ClearIcon", "Clear", true, 18);
        }

        /// <summary>
        /// UnloadContent will be called once per game and is the place to unload
        /// game-specific content.
        /// </summary>
        protected override void UnloadContent()
        {
            SpriteManager.Dispose();
        }

        /// <summary>
        /// Recomputes scale from the preferred back-buffer width when the client size changes, with
        /// the same formula as the constructor.
        /// </summary>
        public void OnReseize(Object sender, EventArgs e)
        {
            scale = (int)Math.Floor(graphics.PreferredBackBufferWidth / 640d);
        }

        /// <summary>
        /// Allows the game to run logic such as updating the world,
        /// checking for collisions, gathering input, and playing audio.
        /// </summary>
        /// <param name="gameTime">Provides a snapshot of timing values.</param>
        protected override void Update(GameTime gameTime)
        {
            // Steam callbacks are pumped once per frame, and only when Init succeeded.
            if(IsSteamRunning)
            {
                SteamAPI.RunCallbacks();
            }

            // The loading icon keeps animating even though input is blocked while it exists.
            if (loadingIcon != null)
            {
                loadingIcon.Update(gameTime);
            }

            // Input is handled only while the window has focus and nothing is loading. Otherwise
            // the frame only records keyboard and mouse state at the end.
            if (IsActive && loadingIcon == null)
            {
                hovering = false;

                if(CurrentBiome == Biome.Custom)
                {
                    customLoad.Update(gameTime);

                    customOptions.Update();

                    // When a custom texture changes size, its option list is resized to rows times
                    // six: a 128-pixel-tall sheet gives 128 / 16 * 6 = 48 entries. Comparing with
                    // the previous frame's bounds keeps this from running every frame.
                    if (SpriteManager.GetSprite("Custom").Texture.Bounds != lastCustomTextureBounds)
                        customOptions.ResizeTileList(SpriteManager.GetSprite("Custom").Texture.Height / 16 * 6);

                    if (SpriteManager.GetSprite("CustomExtra").Texture.Bounds != lastCustomExtraBounds)
                        customOptions.ResizeExtraList(SpriteManager.GetSprite("CustomExtra").Texture.Height / 16 * 6);

                    lastCustomExtraBounds = SpriteManager.GetSprite("CustomExtra").Texture.Bounds;
                    lastCustomTextureBounds = SpriteManager.GetSprite("Custom").Texture.Bounds;

                    if (openTileOptions.Pressed)
                        customOptions.isActive = !customOptions.isActive;
                }

                saveButton.Update();
                loadButton.Update();
                uploadButton.Update();
                editButton.Update();
                openTileOptions.Update();

                leftBiome.Update();
                rightBiome.Update();

                // The stop-editing and edit-details controls exist only while a workshop item is
                // open.
                if(workshopItem != null)
                {
                    stopEditingButton.Update();
                    editDetailsButton.Update();

                    // Leaving a workshop item keeps it in undoWorkshopItem and sets clearMap,
                    // which the clear step further down acts on in this same Update. disableMouse
                    // stops the same click from painting.
                    if(stopEditingButton.Pressed)
                    {
                        undoWorkshopItem = workshopItem;

                        workshopItem = null;
                        clearMap = true;

                        disableMouse = true;
                    }
                    if(editDetailsButton.Pressed)
                    {
                        // Each press replaces any open details window with a new one, centred in
                        // virtual space.
                        editDetailsWindow = new EditDetails(new Point(graphics.PreferredBackBufferWidth / 2 / scale, graphics.PreferredBackBufferHeight / 2 / scale));
                    }

                    // The details window is dropped once it reports inactive. It is only updated
                    // while a workshop item is open.
                    if(editDetailsWindow != null)
                    {
                        editDetailsWindow.Update(gameTime);
                        if (!editDetailsWindow.isActive)
                            editDetailsWindow = null;
                    }
                }

                toggleGrid.Update();
                toggleExtra.Update();
                toggleTiles.Update();
                clear.Update();
                toggleBackground.Update();

                // Button toggles; the O, T, E and B keys further down flip the same flags.
                if (toggleGrid.Pressed)
                {
                    showGrid = !showGrid;
                }
                if (toggleTiles.Pressed)
                {
                    showTiles = !showTiles;
                }
                if (toggleExtra.Pressed)
                {
                    showExtra = !showExtra;
                }
                if(toggleBackground.Pressed)
                {
                    showBackground = !showBackground;
                }

                // A clear pushes full copies of both layers before replacing them, so one Ctrl+Z
                // brings both back.
                if (clear.Pressed || clearMap)
                {
                    undoList.Add((Tile[,])tiles.Clone());

                    extraUndoList.Add((ExtraTile[,])extraTiles.Clone());

                    tiles = new Tile[40, 23];
                    extraTiles = new ExtraTile[40, 23];

                    // Only a clear requested through clearMap records workshopIndex, set to the
                    // new undo length: 4 if three entries existed before. The Clear button leaves
                    // workshopIndex unchanged.
                    if(clearMap)
                    {
                        workshopIndex = undoList.Count;
                        clearMap = false;
                    }
                }

                if(warningBox.Count > 0)
                {
                    warningBox[0].Update();

                    if (!warningBox[0].isActive)
                        warningBox.RemoveAt(0);
                }

                // Child windows are updated while open and released as soon as they report
                // inactive.
                if(uploadWindow != null)
                {
                    uploadWindow.Update(gameTime);
                    if (!uploadWindow.isActive)
                    {
                        uploadWindow = null;
                    }
                }

                if (loadWorkshopItem != null)
                {
                    loadWorkshopItem.Update(gameTime);
                    if (!loadWorkshopItem.isActive)
                    {
                        loadWorkshopItem = null;
                    }
                }

                if (saveDialog != null)
                {
                    saveDialog.Update(gameTime);
                    if (!saveDialog.isActive)
                    {
                        saveDialog = null;
                    }
                }
                if (loadDialog != null)
                {
                    loadDialog.Update(gameTime);
                    if (!loadDialog.isActive)
                    {
                        loadDialog = null;
                    }
                }

                // Save and Load show modal file dialogs, so this Update does not return until the
                // dialog closes.
                if (saveButton.Pressed)
                    Save();
                
                if (loadButton.Pressed)
                    Load();

                // Before the workshop picker opens, the custom option lists are resized to the
                // current custom textures. Only one picker is created at a time.
                if(editButton.Pressed)
                {
                    customOptions.ResizeTileList(SpriteManager.GetSprite("Custom").Texture.Height / 16 * 6);
                    customOptions.ResizeExtraList(SpriteManager.GetSprite("CustomExtra").Texture.Height / 16 * 6);

                    if (loadWorkshopItem == null)
                        loadWorkshopItem = new LoadWorkshopItem(new Point(graphics.PreferredBackBufferWidth / 2 / scale, graphics.PreferredBackBufferHeight / 2 / scale));
                }

                // Uploading first saves to a local file. Save(true) then opens the upload window
                // on that path, and a cancelled dialog opens nothing.
                if (uploadButton.Pressed && uploadWindow == null)
                    Save(true);

                if (!hovering)
                    Mouse.SetCursor(MouseCursor.Arrow);
                else
                    Mouse.SetCursor(MouseCursor.Hand);

                MouseState mouseState = Mouse.GetState();

                // All map editing, zoom, panning and keyboard shortcuts below are skipped while
                // the upload, save, load or edit-details window is open.
                if (uploadWindow == null && saveDialog == null && loadDialog == null && editDetailsWindow == null)
                {
                    if (lastScrollValue != mouseState.ScrollWheelValue)
                    {
                        // Zoom moves 0.001 per unit of wheel change and is clamped to 0.25..1. A
                        // change of 120 at zoom 1 stays at 1, and a change of -120 gives 0.88.
                        zoom = Math.Max(Math.Min(zoom + (mouseState.ScrollWheelValue - lastScrollValue) * 0.001f, 1f), 0.25f);
                    }

                    if (Keyboard.GetState().IsKeyDown(Keys.LeftControl))
                    {
                        // Ctrl+R empties both layers as one undo step, like the Clear button,
                        // without touching workshopIndex.
                        if (Keyboard.GetState().IsKeyDown(Keys.R) && lastKeyboardState.IsKeyUp(Keys.R))
                        {
                            undoList.Add((Tile[,])tiles.Clone());

                            extraUndoList.Add((ExtraTile[,])extraTiles.Clone());

                            tiles = new Tile[40, 23];
                            extraTiles = new ExtraTile[40, 23];
                        }
                    }                   

                    // Panning adds the mouse movement since the last frame, divided by scale with
                    // integer division. At scale 2, a 1-pixel move adds 0 and a 5-pixel move adds
                    // 2.
                    if (mouseState.MiddleButton == ButtonState.Pressed)
                    {
                        cameraPosition.X += (Mouse.GetState().X - lastMousePosition.X) / scale;
                        cameraPosition.Y += (Mouse.GetState().Y - lastMousePosition.Y) / scale;
                    }

                    // F fills every base cell with the selected tile and empties the extra layer.
                    // One snapshot of each layer is taken first, so a single Ctrl+Z reverses it.
                    // It does nothing while an extra tile is selected.
                    if (Keyboard.GetState().IsKeyDown(Keys.F) && lastKeyboardState.IsKeyUp(Keys.F))
                        if (!extraTilesSelected)
                        {
                            undoList.Add((Tile[,])tiles.Clone());

                            extraUndoList.Add((ExtraTile[,])extraTiles.Clone());

                            extraTiles = new ExtraTile[40, 23];

                            for (int x = 0; x < tiles.GetLength(0); x++)
                            {
                                for (int y = 0; y < tiles.GetLength(1); y++)
                                {
                                    if (tiles[x, y] != null)
                                        tiles[x, y] = new Tile(new Vector2(x * 16, y * 16), tileID);
                                    else
                                        tiles[x, y] = new Tile(new Vector2(x * 16, y * 16), tileID);
                                }
                            }
                        }

                    // Left click paints the selected tile into the matching layer when over the
                    // map area, and selects a tile when over the left panel.
                    if (!disableMouse)
                    {
                        if (!hovering)
                        {
                            if (mouseState.LeftButton == ButtonState.Pressed)
                            {
                                // 96 virtual pixels is the width of the side panel drawn in Draw;
                                // at scale 2 that is 192 window pixels.
                                if (mouseState.X > 24 * 4 * scale)
                                {
                                    // Nothing is painted while the custom options window is open.
                                    if (!customOptions.isActive)
                                    {
                                        if (extraTilesSelected)
                                        {
                                            // Only the first frame of a stroke takes a snapshot of
                                            // the extra layer. Its partner entry is null, so undo
                                            // leaves the base tiles as they are.
                                            if (addTiles)
                                            {
                                                extraUndoList.Add((ExtraTile[,])extraTiles.Clone());

                                                undoList.Add(null);

                                                addTiles = false;
                                            }

                                            // Converts window pixels to a cell: divide by scale,
                                            // remove the camera offset, undo the zoom, then divide
                                            // by 16. At scale 2, camera (0, 0) and zoom 0.5, mouse
                                            // (400, 100) gives 200 / 0.5 / 16 = 25 and 50 / 0.5 /
                                            // 16 = 6, so cell (25, 6).
                                            int x = (int)((mouseState.X / scale - cameraPosition.X) / zoom) / 16;
                                            int y = (int)((mouseState.Y / scale - cameraPosition.Y) / zoom) / 16;

                                            // Cells outside the grid are ignored. Integer division
                                            // truncates toward zero, so positions up to 15 pixels
                                            // left of or above the grid still land in column or
                                            // row 0. The bounds come from tiles, which is the same
                                            // size as extraTiles.
                                            if (x >= 0 && y >= 0 && x < tiles.GetLength(0) && y < tiles.GetLength(1))
                                            {
                                                extraTiles[x, y] = new ExtraTile(new Vector2(x * 16, y * 16), tileID);
                                            }
                                        }
                                        else
                                        {
                                            if (addTiles)
                                            {
                                                // Base-layer stroke snapshot, paired with null for
                                                // the extra layer.
                                                undoList.Add((Tile[,])tiles.Clone());

                                                extraUndoList.Add(null);
                                                
                                                addTiles = false;
                                            }

                                            int x = (int)((mouseState.X / scale - cameraPosition.X) / zoom) / 16;
                                            int y = (int)((mouseState.Y / scale - cameraPosition.Y) / zoom) / 16;

                                            if (x >= 0 && y >= 0 && x < tiles.GetLength(0) && y < tiles.GetLength(1))
                                            {
                                                tiles[x, y] = new Tile(new Vector2(x * 16, y * 16), tileID);
                                            }
                                        }
                                    }
                                }
                                else
                                {
                                    // Picking: the base sheet is drawn from the top of the panel
                                    // and the extras sheet starts 24 pixels below it, as in Draw.
                                    // Clicks in the gap or below the extras sheet change nothing.
                                    Sprite tileSprite = SpriteManager.GetSprite(CurrentBiome.ToString());
                                    Sprite extraTileSprite = SpriteManager.GetSprite(CurrentBiome == Biome.Custom? "CustomExtra" : "ExtraTiles");

                                    if (mouseState.Y < tileSprite.Height * scale)
                                    {
                                        extraTilesSelected = false;
                                        // The id is the column plus the row times the sheet's
                                        // column count. With scale 2 and a 96-pixel-wide sheet of
                                        // 6 columns, a click at (70, 40) gives 70 / 32 = 2 and 40
                                        // / 32 = 1, so id 2 + 1 * 6 = 8.
                                        tileID = (mouseState.X / (16 * scale)) + (mouseState.Y / (16 * scale)) * (tileSprite.Width / 16);
                                    }
                                    else if (mouseState.Y > (tileSprite.Height + 24) * scale && mouseState.Y < (tileSprite.Height + 24) * scale + extraTileSprite.Height * scale)
                                    {
                                        extraTilesSelected = true;
                                        // Same formula after subtracting the top of the extras
                                        // sheet, using the extras sheet's own column count.
                                        tileID = (mouseState.X / (16 * scale)) + ((mouseState.Y - (tileSprite.Height + 24) * scale) / (16 * scale)) * (extraTileSprite.Width / 16);
                                    }
                                }
                            }
                        }
                    }

                    // disableMouse lasts until the first frame the left button is up.
                    if (mouseState.LeftButton == ButtonState.Released)
                    {
                        disableMouse = false;
                    }

                    if (Keyboard.GetState().IsKeyDown(Keys.LeftControl))
                    {
                        // Ctrl+Z removes one step from both undo lists together. It needs a
                        // non-empty list and a fresh Z press.
                        if (Keyboard.GetState().IsKeyDown(Keys.Z) && lastKeyboardState.IsKeyUp(Keys.Z) && undoList.Count > 0)
                        {
                            // Reaching the length recorded by a clearMap clear means the step
                            // being undone is that clear, so the workshop item that was being
                            // edited becomes current again.
                            if (undoList.Count == workshopIndex)
                            {
                                workshopItem = undoWorkshopItem;
                                undoWorkshopItem = null;
                            }                                

                            // A null entry belongs to an action that did not change this layer, so
                            // that layer is left as it is. The stored array itself becomes the
                            // live layer, without copying.
                            if (undoList[undoList.Count - 1] != null)
                                tiles = undoList[undoList.Count - 1];

                            if (extraUndoList[extraUndoList.Count - 1] != null)
                                extraTiles = extraUndoList[extraUndoList.Count - 1];

                            undoList.RemoveAt(undoList.Count - 1);
                            extraUndoList.RemoveAt(extraUndoList.Count - 1);
                        }
                    }

                    // Right-drag erases from the selected layer and follows the same
                    // one-snapshot-per-stroke rule as painting. This branch does not check
                    // disableMouse or hovering.
                    if (mouseState.RightButton == ButtonState.Pressed)
                    {
                        if (mouseState.X > 24 * 4 * scale && !customOptions.isActive)
                        {
                            if (extraTilesSelected)
                            {
                                if (addTiles)
                                {
                                    extraUndoList.Add((ExtraTile[,])extraTiles.Clone());

                                    undoList.Add(null);

                                    addTiles = false;
                                }

                                // Unlike painting, the cell is clamped into the grid, so a right
                                // click past an edge erases the nearest edge cell: a position that
                                // computes to column 45 erases column 39.
                                int x = Math.Max(Math.Min((int)((mouseState.X / scale - cameraPosition.X) / zoom) / 16, extraTiles.GetLength(0) - 1), 0);
                                int y = Math.Max(Math.Min((int)((mouseState.Y / scale - cameraPosition.Y) / zoom) / 16, extraTiles.GetLength(1) - 1), 0);

                                extraTiles[x, y] = null;
                            }
                            else
                            {
                                if (addTiles)
                                {
                                    undoList.Add((Tile[,])tiles.Clone());

                                    extraUndoList.Add(null);

                                    addTiles = false;
                                }

                                int x = Math.Max(Math.Min((int)((mouseState.X / scale - cameraPosition.X) / zoom) / 16, tiles.GetLength(0) - 1), 0);
                                int y = Math.Max(Math.Min((int)((mouseState.Y / scale - cameraPosition.Y) / zoom) / 16, tiles.GetLength(1) - 1), 0);

                                tiles[x, y] = null;
                            }
                        }
                    }
                    
                    // Both buttons must be up before the next stroke takes a new snapshot.
                    // Pressing one button while the other is still held does not start a new undo
                    // step.
                    if (mouseState.RightButton == ButtonState.Released && mouseState.LeftButton == ButtonState.Released)
                    {
                        addTiles = true;
                    }

                    // The left arrow key or button steps back one biome and wraps from Tundra to
                    // Custom.
                    if ((Keyboard.GetState().IsKeyDown(Keys.Left) && lastKeyboardState.IsKeyUp(Keys.Left)) || leftBiome.Pressed)
                    {
                        if ((int)CurrentBiome > 0)
                        {
                            CurrentBiome = (Biome)((int)CurrentBiome - 1);
                        }
                        else
                        {
                            CurrentBiome = Biome.Custom;
                        }
                    }
                    // The right arrow key or button steps forward and wraps from Custom to Tundra.
                    if ((Keyboard.GetState().IsKeyDown(Keys.Right) && lastKeyboardState.IsKeyUp(Keys.Right)) || rightBiome.Pressed)
                    {
                        if ((int)CurrentBiome < (int)Biome.Custom)
                        {
                            CurrentBiome = (Biome)((int)CurrentBiome +1);
                        }
                        else
                        {
                            CurrentBiome = Biome.Tundra;
                        }
                    }

                    // Ctrl+S and Ctrl+L below do the same as the Save and Load buttons.
                    if (Keyboard.GetState().IsKeyDown(Keys.LeftControl))
                    {
                        if (Keyboard.GetState().IsKeyDown(Keys.S) && lastKeyboardState.IsKeyUp(Keys.S))
                        {
                            Save();
                        }
                    }

                    // The single-key toggles do not check for modifiers, so O, T, E and B flip
                    // their flags even while Ctrl is held.
                    if (Keyboard.GetState().IsKeyDown(Keys.O) && lastKeyboardState.IsKeyUp(Keys.O))
                    {
                        showGrid = !showGrid;
                    }
                    if (Keyboard.GetState().IsKeyDown(Keys.T) && lastKeyboardState.IsKeyUp(Keys.T))
                    {
                        showTiles = !showTiles;
                    }
                    if (Keyboard.GetState().IsKeyDown(Keys.E) && lastKeyboardState.IsKeyUp(Keys.E))
                    {
                        showExtra = !showExtra;
                    }
                    if(Keyboard.GetState().IsKeyDown(Keys.B) && lastKeyboardState.IsKeyUp(Keys.B))
                    {
                        showBackground = !showBackground;
                    }

                    if (Keyboard.GetState().IsKeyDown(Keys.LeftControl))
                    {
                        if (Keyboard.GetState().IsKeyDown(Keys.L) && lastKeyboardState.IsKeyUp(Keys.L))
                        {
                            Load();
                        }
                    }
                }
            }
            // These run on every frame, including inactive and loading ones, so key-press
            // detection and pan deltas always compare against the frame just before.
            lastKeyboardState = Keyboard.GetState();
            lastMousePosition = new Point(Mouse.GetState().X, Mouse.GetState().Y);
            lastScrollValue = Mouse.GetState().ScrollWheelValue;

            base.Update(gameTime);
        }

        /// <summary>
        /// Builds the level text and, for the Custom biome, a settings text, then asks for a path.
        /// It writes a zip with the entries data, tileData when settings exist and preview.png, and
        /// for Custom also three sheets and one smash image per extra that has one. It returns the
        /// chosen path, or null if the dialog is cancelled; with workshop set to true it also opens
        /// the upload window on that file.
        /// </summary>
        string Save(bool workshop = false)
        {
            // Header lines: the biome name, then Lava and Snow only when those CustomOptions are
            // checked, whatever the biome.
            string levelData = CurrentBiome.ToString() +"\n"+ (CustomOptions.lava.check? "Lava\n" : "") + (CustomOptions.snow.check? "Snow\n" : "");

            for (int y = 0; y < tiles.GetLength(1); y++)
            {
                if (y > 0)
                    levelData += "\n";
                for (int x = 0; x < tiles.GetLength(0); x++)
                {
                    if (tiles[x, y] != null)
                        levelData += tiles[x, y].id;
                    else
                        levelData += "-1";

                    if (y != tiles.GetLength(1) - 1 || x != tiles.GetLength(0) - 1)
                        levelData += ",";
                }
            }

            // The extra grid starts on a new line with the marker token e, which LoadMap looks for
            // to switch layers. Its first row shares that line, as e followed by 40 ids.
            levelData += "\ne,";

            for (int y = 0; y < extraTiles.GetLength(1); y++)
            {
                if (y > 0)
                    levelData += "\n";
                for (int x = 0; x < extraTiles.GetLength(0); x++)
                {
                    if (extraTiles[x, y] != null)
                        levelData += extraTiles[x, y].id;
                    else
                        levelData += "-1";

                    if (y != extraTiles.GetLength(1) - 1 || x != extraTiles.GetLength(0) - 1)
                        levelData += ",";
                }
            }

            // Stays empty for every biome except Custom, and then the tileData entry is left out
            // of the zip.
            string settingsData = string.Empty;

            Dictionary<int, Texture2D> smashTextures = new Dictionary<int, Texture2D>();

            if (CurrentBiome == Biome.Custom)
            {
                foreach (TileInfo tileInfo in CustomOptions.TileOptions)
                {
                    settingsData += tileInfo.tileID;
                    if (tileInfo.solid)
                        settingsData += "|solid";
                    // Non-default values are written with the sv-SE culture, whose decimal
                    // separator is a comma, so 0.3 becomes layer0,3. LoadTileData reads them back
                    // with the same culture. Fields are separated by '|', so the comma does not
                    // clash with them.
                    if (tileInfo.layer != 0.5f)
                        settingsData += "|layer" + tileInfo.layer.ToString(CultureInfo.GetCultureInfo("sv-SE"));
                    if (tileInfo.splashable)
                        settingsData += "|splashable";
                    settingsData += "\n";
                }
                // An @ line separates the base tile settings from the extra tile settings;
                // LoadTileData switches to ExtraInfo after it.
                settingsData += "@" + "\n";

                foreach (ExtraInfo extraInfo in CustomOptions.ExtraOptions)
                {
                    settingsData += extraInfo.tileID;
                    if (extraInfo.solid)
                        settingsData += "|solid";
                    if (extraInfo.sticky)
                        settingsData += "|sticky" + extraInfo.offsetX;
                    if (extraInfo.spike)
                        settingsData += "|spike" + extraInfo.spikeDir;
                    if (extraInfo.jumpBoost)
                        settingsData += "|jumpBoost";
                    if (extraInfo.ricochet)
                        settingsData += "|ricochet";
                    if (extraInfo.fragile)
                        settingsData += "|fragile";
                    if (extraInfo.slippery)
                        settingsData += "|slippery";
                    if (extraInfo.water)
                        settingsData += "|water";
                    // Values equal to the ones compared here (layer 0.1, alpha 1 and a 0,0,16,16
                    // collision box) are left out. On reading, whatever ExtraInfo's constructor
                    // sets is kept instead.
                    if (extraInfo.layer != 0.1f)
                        settingsData += "|layer" + extraInfo.layer.ToString(CultureInfo.GetCultureInfo("sv-SE"));
                    if (extraInfo.alpha != 1f)
                        settingsData += "|alpha" + extraInfo.alpha.ToString(CultureInfo.GetCultureInfo("sv-SE"));
                    if (extraInfo.splashable)
                        settingsData += "|splashable";
                    if (extraInfo.jumpThru)
                        settingsData += "|jumpThru";
                    // Collision is written as four comma-separated integers, X, Y, width and
                    // height, for example collision2,4,12,12.
                    if (extraInfo.collisionRect != new Rectangle(0, 0, 16, 16))
                        settingsData += "|collision" + extraInfo.collisionRect.X + "," + extraInfo.collisionRect.Y + "," + extraInfo.collisionRect.Width + "," + extraInfo.collisionRect.Height;
                    if (extraInfo.smash)
                        settingsData += "|smash" + extraInfo.index;

                    settingsData += "\n";

                    // Dictionary.Add throws ArgumentException on a repeated key, so two extras
                    // with the same tileID that both have a smash texture stop the save here.
                    if(extraInfo.smashTexture != null)
                    {
                        smashTextures.Add(extraInfo.tileID, extraInfo.smashTexture);
                    }
                }
            }
            
            // The Windows Forms dialog runs synchronously, so the game loop waits until it closes.
            // Any name can be chosen, and no extension is added.
            SaveFileDialog saveFileDialog = new SaveFileDialog();

            saveFileDialog.InitialDirectory = "";
            saveFileDialog.FileName = loadedName;
            saveFileDialog.Filter = "All files (*.*)|*.*";
            saveFileDialog.RestoreDirectory = true;


            if (saveFileDialog.ShowDialog() == DialogResult.OK)
            {
                using (FileStream stream = new FileStream(saveFileDialog.FileName, FileMode.Create))
                {
                    using (ZipOutputStream outZip = new ZipOutputStream(stream))
                    {
                        // Sets the deflate level to 3 on the 0 to 9 scale.
                        outZip.SetLevel(3);

                        // Each entry is written the same way: start the entry, copy a memory
                        // stream into the zip, close the entry. The copy buffer is sized to the
                        // stream's capacity.
                        ZipEntry dataZip = new ZipEntry("data");
                        dataZip.DateTime = DateTime.Now;

                        outZip.PutNextEntry(dataZip);
                        byte[] bytes = System.Text.Encoding.UTF8.GetBytes(levelData);
                        MemoryStream entryStream = new MemoryStream(bytes);
                        StreamUtils.Copy(entryStream, outZip, new byte[entryStream.Capacity]);
                        outZip.CloseEntry();

                        if(settingsData != string.Empty)
                        {
                            dataZip = new ZipEntry("tileData");
                            dataZip.DateTime = DateTime.Now;

                            outZip.PutNextEntry(dataZip);
                            bytes = System.Text.Encoding.UTF8.GetBytes(settingsData);
                            entryStream = new MemoryStream(bytes);
                            StreamUtils.Copy(entryStream, outZip, new byte[entryStream.Capacity]);
                            outZip.CloseEntry();
                        }

                        // The preview is whatever the render target holds from the last Draw,
                        // copied pixel by pixel into a plain texture so it can be saved as PNG.
                        // That texture is disposed once it has been written.
                        Texture2D texture = new Texture2D(Graphics.GraphicsDevice, TilesTarget.Width, TilesTarget.Height);

                        Color[] data = new Color[TilesTarget.Width * TilesTarget.Height];
                        TilesTarget.GetData(data);
                        texture.SetData(data);

                        dataZip = new ZipEntry("preview.png");
                        dataZip.DateTime = DateTime.Now;

                        outZip.PutNextEntry(dataZip);

                        entryStream = new MemoryStream();

                        texture.SaveAsPng(entryStream, texture.Width, texture.Height);

                        // SaveAsPng leaves the stream at its end, so it is rewound before being
                        // copied into the zip.
                        entryStream.Position = 0;
                        StreamUtils.Copy(entryStream, outZip, new byte[entryStream.Capacity]);

                        outZip.CloseEntry();

                        texture.Dispose();

                        // Custom maps also store the tile sheet, extras sheet and background, each
                        // saved at its sprite size. Load puts an item's textures back into the
                        // Custom, CustomExtra and CustomBG sprites when they are present.
                        if(CurrentBiome == Biome.Custom)
                        {
                            dataZip = new ZipEntry("tileSet.png");
                            dataZip.DateTime = DateTime.Now;

                            outZip.PutNextEntry(dataZip);

                            entryStream = new MemoryStream();

                            var tileSet = SpriteManager.GetSprite("Custom");

                            tileSet.Texture.SaveAsPng(entryStream, tileSet.Width, tileSet.Height);

                            entryStream.Position = 0;
                            StreamUtils.Copy(entryStream, outZip, new byte[entryStream.Capacity]);

                            outZip.CloseEntry();

                            dataZip = new ZipEntry("extraSet.png");
                            dataZip.DateTime = DateTime.Now;

                            outZip.PutNextEntry(dataZip);

                            entryStream = new MemoryStream();

                            var extraSet = SpriteManager.GetSprite("CustomExtra");

                            extraSet.Texture.SaveAsPng(entryStream, extraSet.Width, extraSet.Height);

                            entryStream.Position = 0;
                            StreamUtils.Copy(entryStream, outZip, new byte[entryStream.Capacity]);

                            outZip.CloseEntry();


                            dataZip = new ZipEntry("background.png");
                            dataZip.DateTime = DateTime.Now;

                            outZip.PutNextEntry(dataZip);

                            entryStream = new MemoryStream();

                            var bgSet = SpriteManager.GetSprite("CustomBG");

                            bgSet.Texture.SaveAsPng(entryStream, bgSet.Width, bgSet.Height);

                            entryStream.Position = 0;
                            StreamUtils.Copy(entryStream, outZip, new byte[entryStream.Capacity]);

                            outZip.CloseEntry();

                            // Writes one PNG per extra with a smash texture, named by its tile id,
                            // for example smash12.png. LoadTileData matches smash textures to
                            // extras by that id.
                            foreach (KeyValuePair<int, Texture2D> smash in smashTextures)
                            {
                                dataZip = new ZipEntry("smash" + smash.Key + ".png");
                                dataZip.DateTime = DateTime.Now;

                                outZip.PutNextEntry(dataZip);

                                entryStream = new MemoryStream();

                                smash.Value.SaveAsPng(entryStream, smash.Value.Width, smash.Value.Height);

                                entryStream.Position = 0;
                                StreamUtils.Copy(entryStream, outZip, new byte[entryStream.Capacity]);

                                outZip.CloseEntry();
                            }
                        }
                        

                        // Closing here finishes the archive and releases the file before the
                        // upload window is given its path.
                        outZip.Close();

                        stream.Close();

                        if (workshop)
                        {
                            uploadWindow = new UploadWindow(new Point(Graphics.PreferredBackBufferWidth / 2 / Scale, Graphics.PreferredBackBufferHeight / 2 / Scale), saveFileDialog.FileName);
                        }

                        return saveFileDialog.FileName;
                    }
                }
            }

            return null;
        }

        void LoadMap(WorkshopItem item)
        {
            // A name not listed here leaves CurrentBiome unchanged.
            switch (item.texture)
            {
                case "Cabin":
                    CurrentBiome = Biome.Cabin;
                    break;
                case "Cave":
                    CurrentBiome = Biome.Cave;
                    break;
                case "Molten":
                    CurrentBiome = Biome.Molten;
                    break;
                case "Tundra":
                    CurrentBiome = Biome.Tundra;
                    break;
                case "Custom":
                    CurrentBiome = Biome.Custom;
                    break;
            }

            // check, index and lastIndex are kept in step: index is 1 when checked and 0
            // otherwise.
            CustomOptions.lava.check = item.lava;
            CustomOptions.lava.index = CustomOptions.lava.check ? 1 : 0;
            CustomOptions.lava.lastIndex = CustomOptions.lava.index;

            CustomOptions.snow.check = item.snow;
            CustomOptions.snow.index = CustomOptions.snow.check ? 1 : 0;
            CustomOptions.snow.lastIndex = CustomOptions.snow.index;

            // Fresh grids, so any cell that is missing or empty in the data stays null.
            tiles = new Tile[40, 23];
            extraTiles = new ExtraTile[40, 23];


            bool readingExtraTiles = false;

            using (StringReader reader = new StringReader(item.levelData))
            {
                string line = "";
                string[] numbers = null;
                int lineNumber = 0;

                while ((line = reader.ReadLine()) != null)
                {
                    // The trailing commas written by Save become empty tokens, which
                    // RemoveEmptyEntries drops, so a base row yields exactly 40 tokens. A line
                    // with fewer than 40 tokens throws when it is indexed.
                    numbers = line.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries);

                    for (int x = 0; x < 40; x++)
                    {
                        // Save writes the marker only as the first token of the first extras line.
                        // Once it is seen, every later line is read into the extra layer.
                        if (numbers[x] == "e")
                        {
                            readingExtraTiles = true;

                            // Removes the marker by shifting the tokens one place left. On the
                            // last pass the array is resized to 40, which drops the duplicated
                            // final token, so the 41 tokens e, a0 … a39 become a0 … a39.
                            for (int i = 0; i < numbers.Length; i++)
                            {
                                if (i < numbers.Length - 1)
                                    numbers[i] = numbers[i + 1];
                                else
                                    Array.Resize(ref numbers, 40);
                            }
                        }

                        if (readingExtraTiles)
                        {
                            // int.Parse throws on a non-number, which stops the load partway
                            // through, after tiles and extraTiles have already been replaced.
                            int id = int.Parse(numbers[x]);

                            // Only positive ids create a cell; -1 and 0 leave it empty.
                            if (id > 0)
                            {
                                extraTiles[x, lineNumber - tiles.GetLength(1)] = new ExtraTile(new Vector2(x * 16, (lineNumber - tiles.GetLength(1)) * 16), id);
                            }
                        }
                        else
                        {
                            int id = int.Parse(numbers[x]);

                            if (id > 0)
                            {
                                tiles[x, lineNumber] = new Tile(new Vector2(x * 16, lineNumber * 16), id);
                            }
                        }
                    }
                    lineNumber++;
                }
            }
        }

        /// <summary>
        /// Replaces both option lists and fills them from tileData. Each line is an id followed by
        /// '|'-separated flags, with base tiles first and extras after the @ line. A null tileData
        /// leaves both lists empty. Smash flags take their image from the item's smash textures
        /// that have the same id.
        /// </summary>
        void LoadTileData(string tileData, WorkshopItem item)
        {
            CustomOptions.ExtraOptions = new List<ExtraInfo>();
            CustomOptions.TileOptions = new List<TileInfo>();

            if (tileData != null)
            {
                bool extra = false;

                using (StringReader reader = new StringReader(tileData))
                {
                    string line = "";
                    string[] settings = null;
                    int lineNumber = 0;

                    while ((line = reader.ReadLine()) != null)
                    {
                        settings = line.Split(new char[] { '|' }, StringSplitOptions.RemoveEmptyEntries);

                        // Save writes @ on a line of its own, so it is always the first token of
                        // that line.
                        if (settings[0] == "@")
                        {
                            extra = true;
                            continue;
                        }

                        if (extra)
                        {
                            // A non-numeric id parses to 0 instead of failing.
                            int.TryParse(settings[0], out int id);
                            ExtraInfo info = new ExtraInfo(id);

                            for (int a = 1; a < settings.Length; a++)
                            {
                                // Flags without a value must match exactly here. Flags that carry
                                // a value are found below with Contains, and their keyword is cut
                                // off by length: 5 characters for smash, layer, alpha and spike, 6
                                // for sticky and 9 for collision.
                                switch (settings[a])
                                {
                                    case "solid":
                                        info.solid = true;
                                        break;
                                    case "slippery":
                                        info.slippery = true;
                                        break;
                                    case "jumpThru":
                                        info.jumpThru = true;
                                        break;
                                    case "jumpBoost":
                                        info.jumpBoost = true;
                                        break;
                                    case "ricochet":
                                        info.ricochet = true;
                                        break;
                                    case "fragile":
                                        info.fragile = true;
                                        break;
                                    case "water":
                                        info.water = true;
                                        break;
                                    case "splashable":
                                        info.splashable = true;
                                        break;
                                }
                                if(settings[a].Contains("smash"))
                                {
                                    foreach(SmashTexture smashTex in item.smashTextures)
                                    {
                                        // If several textures share the id, the last match wins.
                                        if(smashTex.id == info.tileID.ToString())
                                        {
                                            info.smashTexture = smashTex.texture;
                                        }
                                    }

                                    string number = settings[a].Remove(0, 5);
                                    int.TryParse(number, out int result);

                                    info.smash = true;
                                    info.index = result;
                                }
                                // For example, layer0,3 becomes 0,3 and parses as 0.3 under sv-SE;
                                // a failed parse sets 0.
                                if (settings[a].Contains("layer"))
                                {
                                    string number = settings[a].Remove(0, 5);
                                    float.TryParse(number, NumberStyles.Any, CultureInfo.GetCultureInfo("sv-SE"), out float result);

                                    info.layer = result;
                                }
                                if (settings[a].Contains("alpha"))
                                {
                                    string number = settings[a].Remove(0, 5);
                                    float.TryParse(number, NumberStyles.Any, CultureInfo.GetCultureInfo("sv-SE"), out float result);

                                    info.alpha = result;
                                }
                                // Up to four comma-separated numbers fill X, Y, width and height;
                                // any that are missing stay 0.
                                if (settings[a].Contains("collision"))
                                {
                                    string splitString = settings[a].Remove(0, 9);

                                    string[] stringNumbers = splitString.Split(new char[] { ',' });

                                    int[] numbers = new int[4];

                                    for(int i = 0; i < stringNumbers.Length; i++)
                                    {
                                        int.TryParse(stringNumbers[i], out numbers[i]);
                                    }

                                    info.collisionRect = new Rectangle(numbers[0], numbers[1], numbers[2], numbers[3]);
                                }
                                if (settings[a].Contains("sticky"))
                                {
                                    string number = settings[a].Remove(0, 6);
                                    int.TryParse(number, out int result);

                                    info.sticky = true;
                                    info.offsetX = result;
                                }
                                if (settings[a].Contains("spike"))
                                {
                                    string number = settings[a].Remove(0, 5);
                                    int.TryParse(number, out int result);

                                    info.spike = true;
                                    info.spikeDir = result;
                                }
                            }
                            CustomOptions.ExtraOptions.Add(info);
                        }
                        else
                        {
                            // Base tile lines know only solid, splashable and layer; any other
                            // flag is ignored.
                            int.TryParse(settings[0], out int id);
                            TileInfo info = new TileInfo(id);

                            for (int a = 1; a < settings.Length; a++)
                            {
                                switch (settings[a])
                                {
                                    case "solid":
                                        info.solid = true;
                                        break;
                                    case "splashable":
                                        info.splashable = true;
                                        break;
                                }
                                if (settings[a].Contains("layer"))
                                {
                                    string number = settings[a].Remove(0, 5);
                                    float.TryParse(number, NumberStyles.Any, CultureInfo.GetCultureInfo("sv-SE"), out float result);

                                    info.layer = result;
                                }
                            }
                            CustomOptions.TileOptions.Add(info);
                        }
                        lineNumber++;
                    }
                }
            }
        }

        /// <summary>
        /// Asks for a file and builds a WorkshopItem from it. After item.UpdateItem, it applies the
        /// item's images, then its map, then its tile settings.
        /// </summary>
        void Load()
        {
            OpenFileDialog openFileDialog = new OpenFileDialog();

            openFileDialog.InitialDirectory = "";
            openFileDialog.Filter = "All files (*.*)|*.*";
            openFileDialog.RestoreDirectory = true;

            string path = "";

            if (openFileDialog.ShowDialog() == DialogResult.OK)
            {
                path = openFileDialog.FileName;
            }

            // A cancelled dialog leaves path empty, and File.Exists returns false for an empty
            // path, so nothing is loaded.
            if(File.Exists(path))
            {
                WorkshopItem item = new WorkshopItem(path, string.Empty, 0);

                item.UpdateItem();

                // Only images present on the item replace the Custom sprites; missing ones keep
                // whatever was loaded before.
                if (item.tiles != null)
                {
                    SpriteManager.SetTexture("Custom", item.tiles);
                }
                if (item.background != null)
                {
                    SpriteManager.SetTexture("CustomBG", item.background);
                }
                if(item.extraTiles != null)
                {
                    SpriteManager.SetTexture("CustomExtra", item.extraTiles);
                }
                

                // LoadTileData also takes the item, because smash flags look up their textures in
                // it.
                LoadMap(item);
                LoadTileData(item.tileData, item);

                // Remembered as the default name for the next save dialog.
                loadedName = openFileDialog.SafeFileName;
            }

            // Set whether or not a file was loaded, so the click that closed the dialog does not
            // paint.
            disableMouse = true;
        }

        /// <summary>
        /// This is called when the game should draw itself.
        /// </summary>
        /// <param name="gameTime">Provides a snapshot of timing values.</param>
        protected override void Draw(GameTime gameTime)
        {
            // First pass: the map is drawn into the render target at virtual size, without camera
            // or zoom, so the same image serves both the screen and the saved preview.
            GraphicsDevice.SetRenderTarget(tilesTarget);
            GraphicsDevice.Clear(Color.CornflowerBlue);

            // FrontToBack draws lower layer depths first, so the depth passed with each sprite
            // decides the stacking. PointClamp keeps 16-pixel tiles sharp when scaled.
            spriteBatch.Begin(SpriteSortMode.FrontToBack, BlendState.AlphaBlend, samplerState: SamplerState.PointClamp);

            for (int x = 0; x < tiles.GetLength(0); x++)
            {
                for (int y = 0; y < tiles.GetLength(1); y++)
                {
                    if (tiles[x, y] != null)
                    {
                        // Hidden layers are drawn at 20 percent opacity rather than skipped, and
                        // at full opacity while the upload window is open.
                        tiles[x, y].Draw(spriteBatch, showTiles || uploadWindow != null? 1 : 0.2f);
                    }

                    if (extraTiles[x, y] != null)
                    {
                        extraTiles[x, y].Draw(spriteBatch, showExtra || uploadWindow != null ?  1 : 0.2f);
                    }
                }
            }

            // The background goes in at depth 0, the lowest value, so it sorts before anything
            // drawn at a greater depth. When hidden it is dimmed to 75 percent.
            spriteBatch.Draw(SpriteManager.GetSprite(CurrentBiome.ToString()+"BG").Texture, Vector2.Zero, null, Color.White * (showBackground ? 1 : 0.75f), 0F, Vector2.Zero, Vector2.One, SpriteEffects.None, 0);

            spriteBatch.End();

            // Second pass: drawing to the back buffer, with everything scaled by scale, so the UI
            // positions below are in virtual pixels and mouse positions are divided by scale
            // before use.
            GraphicsDevice.SetRenderTarget(null);
            GraphicsDevice.Clear(Color.CornflowerBlue);

            spriteBatch.Begin(SpriteSortMode.FrontToBack, BlendState.AlphaBlend, samplerState: SamplerState.PointClamp, transformMatrix: Matrix.CreateScale(scale,scale,1));

            // The map is not drawn while the workshop picker is open and the workshop has content
            // to list.
            if(loadWorkshopItem == null || Workshop.getContent().Count <= 0)
                spriteBatch.Draw(tilesTarget, new Vector2(cameraPosition.X, cameraPosition.Y), null, Color.White, 0F, Vector2.Zero, zoom, SpriteEffects.None, 0);

            if (showGrid)
            {
                // The grid overlay is drawn at half opacity, with the same offset and zoom as the
                // map.
                spriteBatch.Draw(SpriteManager.GetSprite("Grid").Texture, new Vector2(cameraPosition.X, cameraPosition.Y), null, Color.White * 0.5f, 0F, Vector2.Zero, zoom, SpriteEffects.None, 0.05f);
            }

            // Draws a ghost of the selected tile, centred on the cursor by subtracting half a
            // zoomed tile. Its source cell is id modulo the column count and id divided by it, so
            // with 6 columns id 8 is column 2, row 1, at source (32, 16). It is hidden while the
            // custom options window is open.
            if (!customOptions.isActive)
            {
                if (extraTilesSelected)
                {
                    spriteBatch.Draw(SpriteManager.GetSprite(CurrentBiome == Biome.Custom ? "CustomExtra" : "ExtraTiles").Texture, 
                        new Vector2(Mouse.GetState().X / scale - (int)(8f * zoom), Mouse.GetState().Y / scale - (int)(8f * zoom)), 
                        new Rectangle(tileID % (SpriteManager.GetSprite(CurrentBiome == Biome.Custom ? "CustomExtra" : "ExtraTiles").Texture.Width / 16) * 16, tileID / (SpriteManager.GetSprite(CurrentBiome == Biome.Custom ? "CustomExtra" : "ExtraTiles").Texture.Width / 16) * 16, 16, 16), Color.White * 0.5f, 0F, Vector2.Zero, zoom, SpriteEffects.None, 0.8f);
                }
                else
                {
                    spriteBatch.Draw(SpriteManager.GetSprite(CurrentBiome.ToString()).Texture, 
                        new Vector2(Mouse.GetState().X / scale - (int)(8f * zoom), Mouse.GetState().Y / scale - (int)(8f * zoom)), 
                        new Rectangle(tileID % (SpriteManager.GetSprite(CurrentBiome.ToString()).Texture.Width / 16) * 16, tileID / (SpriteManager.GetSprite(CurrentBiome.ToString()).Texture.Width / 16) * 16, 16, 16), Color.White * 0.5f, 0F, Vector2.Zero, zoom, SpriteEffects.None, 0.8f);
                }

                // A half-transparent white square the size of one zoomed tile, at depth 0.75, so
                // it sorts under the ghost at 0.8.
                spriteBatch.Draw(rectangle, new Rectangle(Mouse.GetState().X / scale - (int)(8f * zoom), Mouse.GetState().Y / scale - (int)(8f * zoom), (int)(16 * zoom), (int)(16 * zoom)), new Rectangle(tileID % 6 * 16, (int)(tileID / 6f) * 16, 16, 16), Color.White * 0.5f, 0F, Vector2.Zero, SpriteEffects.None, 0.75f);
            }

            // The custom-biome panels and the tile-settings button appear only for Custom,
            // matching where Update handles them.
            if(CurrentBiome == Biome.Custom)
            {
                customLoad.Draw(spriteBatch);
                customOptions.Draw(spriteBatch);
                openTileOptions.Draw(spriteBatch);
            }

            saveButton.Draw(spriteBatch);
            loadButton.Draw(spriteBatch);
            uploadButton.Draw(spriteBatch);
            editButton.Draw(spriteBatch);

            rightBiome.Draw(spriteBatch);
            leftBiome.Draw(spriteBatch);

            // The biome name is centred on x = virtual width / 2, y 24, using its measured size as
            // the origin.
            spriteBatch.DrawString(font, CurrentBiome.ToString(), new Vector2(graphics.PreferredBackBufferWidth / 2f / scale, 24), Color.White, 0F, font.MeasureString(CurrentBiome.ToString()) / 2, 1, SpriteEffects.None, 1);

            if (workshopItem != null)
            {
                stopEditingButton.Draw(spriteBatch);
                editDetailsButton.Draw(spriteBatch);

                if (editDetailsWindow != null)
                {
                    editDetailsWindow.Draw(spriteBatch);
                }
            }

            toggleGrid.Draw(spriteBatch);
            toggleExtra.Draw(spriteBatch);
            toggleTiles.Draw(spriteBatch);
            clear.Draw(spriteBatch);
            toggleBackground.Draw(spriteBatch);

            // Only the front warning is drawn, matching Update.
            if (warningBox.Count > 0)
                warningBox[0].Draw(spriteBatch);

            if (loadingIcon != null)
            {
                loadingIcon.Draw(spriteBatch);
            }

            if (uploadWindow != null)
            {
                uploadWindow.Draw(spriteBatch);
            }

            if (loadWorkshopItem != null)
            {
                loadWorkshopItem.Draw(spriteBatch);
            }

            if (saveDialog != null)
            {
                saveDialog.Draw(spriteBatch);
            }

            if (loadDialog != null)
            {
                loadDialog.Draw(spriteBatch);
            }

            // The side panel is a half-black area of 96 by 360 virtual pixels, the same width
            // Update uses to tell picking from painting.
            spriteBatch.Draw(rectangle, new Rectangle(0, 0, 96, 360), null, Color.Black * 0.5f, 0F, Vector2.Zero, SpriteEffects.None, 0.1f);

            var tilesheet = SpriteManager.GetSprite(CurrentBiome.ToString());

            // The base sheet is drawn at the origin at its own size, so a panel click maps to
            // sheet pixels by dividing by scale.
            spriteBatch.Draw(tilesheet.Texture, Vector2.Zero, null, Color.White, 0F, Vector2.Zero, Vector2.One, SpriteEffects.None, 0.95f);
            
            var extraTileSheet = SpriteManager.GetSprite(CurrentBiome == Biome.Custom ? "CustomExtra" : "ExtraTiles");

            // The extras sheet is drawn 24 pixels below the base sheet, the same offset Update
            // uses for picking.
            spriteBatch.Draw(extraTileSheet.Texture, new Vector2(0f, tilesheet.Height + 24), null, Color.White, 0F, Vector2.Zero, Vector2.One, SpriteEffects.None, 0.95f);

            var selectBox = SpriteManager.GetSprite("SelectBox");

            // Draws the selection box over the chosen cell, shifted down into the extras sheet
            // when extras are selected. The column count is clamped to at least 1, so a sheet
            // narrower than 16 pixels does not cause a division by zero.
            spriteBatch.Draw(selectBox.Texture, new Vector2(tileID % Math.Max(tilesheet.Width / 16, 1) * 16, (tileID / Math.Max(tilesheet.Width / 16, 1) * 16) + (extraTilesSelected? tilesheet.Height + 24 : 0)), null, Color.White, 0F, selectBox.Origin, Vector2.One, SpriteEffects.None, 1);
            
            string name = "Extras";

            // The Extras label and a one-pixel line as wide as the text sit in the 24-pixel gap
            // above the extras sheet.
            spriteBatch.DrawString(font, name, new Vector2(0, tilesheet.Height + 21), Color.White, 0F, new Vector2(0, font.MeasureString(name).Y), 1, SpriteEffects.None, 1);
            spriteBatch.Draw(rectangle, new Rectangle(0, tilesheet.Height + 20, (int)font.MeasureString(name).X, 1), null, Color.White, 0F, Vector2.Zero, SpriteEffects.None, 1);

            // While a workshop item is open, its name is shown centred at the top edge.
            if (workshopItem != null)
            {
                name = "Now editing " + workshopItem.name;

                spriteBatch.DrawString(font, name, new Vector2(graphics.PreferredBackBufferWidth / 2f / scale, 0), Color.White, 0F, new Vector2(font.MeasureString(name).X / 2, 0), 1, SpriteEffects.None, 1);
            }

            spriteBatch.End();

            base.Draw(gameTime);
        }
    }
}
