using System.IO;
using System.Reflection;
using Steamworks;
using Xunit;

namespace VGEditor.Tests
{
    [Collection("Editor")]
    public class WorkshopTests
    {
        private readonly EditorFixture fixture;

        public WorkshopTests(EditorFixture fixture)
        {
            this.fixture = fixture;
            // The game's downloads would reach the editor's download handler too, which only one process runs in use.
            object workshop = typeof(Game1).GetField("workshop", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(fixture.Editor);
            ((Callback<DownloadItemResult_t>)typeof(Workshop).GetField("DownloadResult", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(workshop)).Dispose();
        }

        private GalriTro.WorkshopItem FoundByTheGame(string title)
        {
            new GalriTro.Workshop().GetSubscribedFiles();
            for (int i = 0; i < 4; i++)
                fixture.Editor.RunOneFrame();
            return GalriTro.Workshop.itemContent.Find(item => item.name == title);
        }

        [Fact]
        public void UploadedLevelIsLoadedByTheGameAndUpdatedFromTheEditor()
        {
            string file = Path.Combine(fixture.Folder, "uploaded");
            Game1.CurrentBiome = Game1.Biome.Molten;
            fixture.Place(4, 20, 9, 0);
            fixture.Run("Save", file, false);
            Workshop.SaveToWorkshop("Uploaded", "A test level", new string[0], file, file);
            for (int i = 0; i < 4; i++)
                fixture.Editor.RunOneFrame();

            GalriTro.WorkshopItem item = FoundByTheGame("Uploaded");
            Assert.Equal("Molten", item.texture);
            Assert.Equal("9", item.levelData.Split('\n')[20].Split(',')[4]);

            fixture.Place(4, 20, 10, 0);
            fixture.Run("Save", file, false);
            Workshop.UpdatePackage(new PublishedFileId_t(item.publishID), "Uploaded", file, file);
            for (int i = 0; i < 4; i++)
                fixture.Editor.RunOneFrame();

            Assert.Equal("10", FoundByTheGame("Uploaded").levelData.Split('\n')[20].Split(',')[4]);
        }
    }
}
