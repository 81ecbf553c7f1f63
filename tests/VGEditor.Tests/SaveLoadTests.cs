/*
 * Checks that levels saved by the editor are read back correctly by the game's loader, and that
 * cancelled file dialogs change nothing. Every test starts from a cleared grid in the Cave biome,
 * because all tests share one editor instance.
 */
using System.IO;
using GalriTro;
using GalriTro.Manager;
using Xunit;

namespace VGEditor.Tests
{
    [Collection("Editor")]
    public class SaveLoadTests
    {
        private readonly EditorFixture fixture;

        /// <summary>
        /// xUnit builds a new instance for each test, so this runs before every test. Clearing both
        /// layers keeps tiles from earlier tests out of the saved file.
        /// </summary>
        public SaveLoadTests(EditorFixture fixture)
        {
            this.fixture = fixture;
            Game1.CurrentBiome = Game1.Biome.Cave;
            Tile[,] tiles = EditorFixture.Field<Tile[,]>("tiles");
            for (int x = 0; x < tiles.GetLength(0); x++)
                for (int y = 0; y < tiles.GetLength(1); y++)
                    fixture.Place(x, y, 0, 0);
        }

        [Fact]
        public void SavedLevelIsReadByTheGameAfterASmallerOneOverwritesIt()
        {
            string file = Path.Combine(fixture.Folder, "level");
            for (int x = 0; x < 40; x++)
                for (int y = 0; y < 23; y++)
                    fixture.Place(x, y, (x * y) % 23 + 1, (x + y) % 7 + 1);
            Assert.Equal(file, fixture.Run("Save", file, false));

            for (int x = 0; x < 40; x++)
                for (int y = 0; y < 23; y++)
                    fixture.Place(x, y, x == 0 && y == 5 ? 7 : 0, x == 0 && y == 5 ? 1 : 0);
            fixture.Place(3, 22, 12, 0);
            fixture.Place(39, 0, 0, 59);
            fixture.Run("Save", file, false);

            var item = new WorkshopItem(fixture.Folder, "level");
            item.UpdateItem();
            new Map().LoadMapViaData(item.levelData);

            Assert.Equal("Cave", item.texture);
            // Map is indexed [y, x], so editor cell (0, 5) reads back as [5, 0].
            Assert.Equal(7, Map.Tiles[5, 0]);
            // The first save put (1*5)%23+1 = 6 here. Reading 0 shows that the shorter second file
            // kept nothing of the first.
            Assert.Equal(0, Map.Tiles[5, 1]);
            Assert.Equal(12, Map.Tiles[22, 3]);
            Assert.Equal(1, Map.Entities[5, 0]);
            Assert.Equal(59, Map.Entities[0, 39]);
            Assert.Equal(0, Map.Entities[5, 1]);
        }

        [Fact]
        public void CancelledDialogsLeaveTheLevelAndWriteNothing()
        {
            fixture.Place(2, 2, 5, 0);
            int files = Directory.GetFiles(fixture.Folder).Length;

            // An empty answer cancels the dialog, and Save then returns null instead of the path.
            Assert.Null(fixture.Run("Save", "", false));
            fixture.Run("Load", "");

            Assert.Equal(files, Directory.GetFiles(fixture.Folder).Length);
            Assert.Equal(5, EditorFixture.Field<Tile[,]>("tiles")[2, 2].id);
        }
    }
}
