using System.Collections.Generic;
using System.IO;
using System.Reflection;
using GalriTro.Manager;
using Xunit;

namespace VGEditor.Tests
{
    [Collection("Editor")]
    public class CustomLevelTests
    {
        private readonly EditorFixture fixture;

        public CustomLevelTests(EditorFixture fixture) => this.fixture = fixture;

        private static T MapField<T>(string name) => (T)typeof(Map).GetField(name, BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);

        [Fact]
        public void OptionsOfASavedCustomLevelAreReadByTheGame()
        {
            string file = Path.Combine(fixture.Folder, "custom");
            Game1.CurrentBiome = Game1.Biome.Custom;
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
            CustomOptions.lava.check = false;

            // The game's reader draws the item's PNGs with the game's graphics device: here the editor's.
            typeof(GalriTro.Game1).GetField("graphics", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, Game1.Graphics);
            var item = new GalriTro.WorkshopItem(fixture.Folder, "custom");
            item.UpdateItem();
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
            Assert.Equal(smash.smashTexture.Bounds, readSmash.smashTexture.Bounds);
        }
    }
}
