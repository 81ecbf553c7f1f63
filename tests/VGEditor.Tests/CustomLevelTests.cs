/*
 * Tests the level editor against the game's own readers. Options set in the editor's CustomOptions
 * are saved with a level and read back through GalriTro's WorkshopItem and Map, and the editor's
 * option panel and texture loading are driven directly. Private fields of the editor's Game1,
 * CustomOptions and Map are read and set through reflection. The "Editor" collection fixture
 * provides the editor instance, a working folder, and the Place and Run helpers.
 */
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using GalriTro.Manager;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Xunit;

namespace VGEditor.Tests
{
    [Collection("Editor")]
    public class CustomLevelTests
    {
        private readonly EditorFixture fixture;

        public CustomLevelTests(EditorFixture fixture) => this.fixture = fixture;

        /// <summary>
        /// Reads a private static field of the game's Map; used for its parsed tile and extra
        /// option lists.
        /// </summary>
        private static T MapField<T>(string name) => (T)typeof(Map).GetField(name, BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);

        [Fact]
        public void OptionsOfASavedCustomLevelAreReadByTheGame()
        {
            string file = Path.Combine(fixture.Folder, "custom");
            Game1.CurrentBiome = Game1.Biome.Custom;
            // Options are set for tile 1 and extras 4 and 6 in the editor. The Place calls then
            // put tiles into the level before Run invokes Save.
            CustomOptions.TileOptions.Find(tile => tile.tileID == 1).solid = true;
            ExtraInfo water = CustomOptions.ExtraOptions.Find(extra => extra.tileID == 4);
            water.water = true;
            water.alpha = 0.5f;
            ExtraInfo smash = CustomOptions.ExtraOptions.Find(extra => extra.tileID == 6);
            smash.smash = true;
            smash.index = 2;
            CustomOptions.lava.check = true;
            fixture.Place(0, 22, 1, 4);
            fixture.Place(1, 22, 1, 6);
            fixture.Run("Save", file, false);
            // Lava is cleared right after saving, so a true lava in the item read back can only
            // come from the file.
            CustomOptions.lava.check = false;

            // The game's reader draws the item's PNGs with the game's graphics device: here the editor's.
            typeof(GalriTro.Game1).GetField("graphics", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, Game1.Graphics);
            var item = new GalriTro.WorkshopItem(fixture.Folder, "custom");
            item.UpdateItem();
            // Loading the item's tile data fills the Map option lists checked below.
            Map.LoadTileData(item.tileData, item.smashTextures);

            Assert.Equal("Custom", item.texture);
            Assert.True(item.lava);
            Assert.False(item.snow);
            Assert.NotNull(item.tiles);
            Assert.NotNull(item.extraTiles);
            Assert.True(MapField<List<GalriTro.Manager.TileInfo>>("tileOptions").Find(tile => tile.tileID == 1).solid);
            List<GalriTro.Manager.ExtraInfo> extras = MapField<List<GalriTro.Manager.ExtraInfo>>("extraOptions");
            GalriTro.Manager.ExtraInfo readWater = extras.Find(extra => extra.tileID == 4);
            Assert.True(readWater.water);
            Assert.Equal(0.5f, readWater.alpha);
            GalriTro.Manager.ExtraInfo readSmash = extras.Find(extra => extra.tileID == 6);
            Assert.True(readSmash.smash);
            Assert.Equal(2, readSmash.index);
            // The smash picture read by the game must have the same size as the one the editor
            // holds.
            Assert.Equal(smash.smashTexture.Bounds, readSmash.smashTexture.Bounds);
        }

        /// <summary>
        /// Reads a private instance field of the editor's Game1 from the fixture's editor.
        /// </summary>
        private T Editor<T>(string name) => (T)typeof(Game1).GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(fixture.Editor);

        private static T Option<T>(CustomOptions options, string name) => (T)typeof(CustomOptions).GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(options);

        /// <summary>
        /// Sets the editor's selected tile id and whether that tile is an extra, then shows the
        /// panel. With again false, lastID is 0 and differs from the id. With again true, lastID
        /// equals the id.
        /// </summary>
        private static void Select(CustomOptions options, int id, bool extra, bool again)
        {
            typeof(Game1).GetField("tileID", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, id);
            typeof(Game1).GetField("extraTilesSelected", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, extra);
            typeof(CustomOptions).GetField("lastID", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(options, again ? id : 0);
            options.isActive = true;
        }

        [Fact]
        public void TileOptionsShowAndKeepWhatWasSetForTheSelectedTile()
        {
            Game1.CurrentBiome = Game1.Biome.Custom;
            var options = Editor<CustomOptions>("customOptions");
            ExtraInfo vertical = CustomOptions.ExtraOptions.Find(extra => extra.tileID == 7);
            vertical.smash = true;
            vertical.index = 1;
            try
            {
                // Extra 7 has smash set with index 1. The panel must then show the vertical box
                // checked and the horizontal box unchecked.
                Select(options, 7, true, false);
                options.Update();
                Assert.True(Option<Button>(options, "smashVertical").check);
                Assert.False(Option<Button>(options, "smashHorizontal").check);

                // the splash box of a tile, pressed with the pointer over it
                Button splashable = Option<Button>(options, "splashable");
                // Mouse positions are in window pixels, so the box centre is multiplied by the
                // editor scale to put the pointer over it.
                Mouse.SetPosition(splashable.collisionRect.Center.X * Game1.Scale, splashable.collisionRect.Center.Y * Game1.Scale);
                // Tile 3 is selected as a plain tile with lastID equal to its id, and the box is
                // marked both pressed and checked.
                Select(options, 3, false, true);
                splashable.Pressed = splashable.check = true;
                options.Update();
                // Only the plain tile 3 takes the setting. Extra 3, which has the same id, is left
                // unchanged.
                Assert.True(CustomOptions.TileOptions.Find(tile => tile.tileID == 3).splashable);
                Assert.False(CustomOptions.ExtraOptions.Find(extra => extra.tileID == 3).splashable);
            }
            finally
            {
                // The panel and extra 7's smash flag are shared with other tests, so they are
                // reset even when an assert fails.
                options.isActive = false;
                vertical.smash = false;
            }
        }

        [Fact]
        public void CustomTexturesThatAreNoImagesAreRefusedAndPicturesAreLeftFree()
        {
            // Text saved under a .png name, so only reading its content can show it is not an
            // image.
            string notAnImage = Path.Combine(fixture.Folder, "notes.png");
            File.WriteAllText(notAnImage, "not an image");

            Assert.False(Editor<CustomsLoad>("customLoad").UpdateTexture("Custom", notAnImage));

            // a smash picture is read when its options are made, and is not held open after
            string smash = Path.Combine("Custom", "Smash", "smash6.png");
            Assert.NotNull(new ExtraInfo(6).smashTexture);
            // Opening with FileShare.None throws if anything still holds the file open. Reaching
            // the end of this using therefore shows the picture was released.
            using (new FileStream(smash, FileMode.Open, FileAccess.ReadWrite, FileShare.None)) { }
        }

        [Fact]
        public void ASpriteNameIsKeptOnce()
        {
            // The first add of a name returns true, and a repeat of the same name returns false.
            Assert.True(SpriteManager.AddSprite("Twice", Game1.Rectangle, Vector2.Zero));
            Assert.False(SpriteManager.AddSprite("Twice", Game1.Rectangle, Vector2.Zero));
        }
    }
}
