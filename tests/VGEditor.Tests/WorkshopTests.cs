/*
 * Publishes an editor-saved level through Steam, then checks that the game's workshop code finds
 * it with the right biome texture and level data, and that it sees a later update. Frames are run
 * after each Steam call so its asynchronous results can arrive before the asserts.
 */
using System.IO;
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
        }

        /// <summary>
        /// Asks the game to list subscribed items and runs frames for the results. Returns the
        /// first item with that title, or null if none matches.
        /// </summary>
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

            // a download the editor did not ask for (its list was read at start) reaches its handler too
            SteamUGC.DownloadItem(new PublishedFileId_t(item.publishID), false);
            fixture.Editor.RunOneFrame();
            Assert.Equal("9", item.levelData.Split('\n')[20].Split(',')[4]);

            fixture.Place(4, 20, 10, 0);
            fixture.Run("Save", file, false);
            // Replaces the published item's content with the re-saved file, keeping the same id.
            Workshop.UpdatePackage(new PublishedFileId_t(item.publishID), "Uploaded", file, file);
            for (int i = 0; i < 4; i++)
                fixture.Editor.RunOneFrame();

            Assert.Equal("10", FoundByTheGame("Uploaded").levelData.Split('\n')[20].Split(',')[4]);
        }
    }
}
