using System;
using System.IO;
using System.Reflection;
using Microsoft.Xna.Framework;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace VGEditor.Tests
{
    /// <summary>
    /// One running editor, started where its content and Custom/ folders are, with a private Steam folder.
    /// It is left to the end of the process: closing its window from another test thread can hang in Mesa's software renderer.
    /// </summary>
    public class EditorFixture
    {
        public Game1 Editor { get; }
        public string Folder { get; } = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());

        public EditorFixture()
        {
            Directory.CreateDirectory(Folder);
            // This must be set before Game1 is constructed so Steam uses a folder inside this
            // fixture's temp folder.
            Environment.SetEnvironmentVariable("STEAM_STANDIN_DIR", Path.Combine(Folder, "steam"));
            Directory.SetCurrentDirectory(AppContext.BaseDirectory);
            Editor = new Game1();
            // A few frames let the editor finish starting before any test touches it.
            for (int i = 0; i < 3; i++)
                Editor.RunOneFrame();
        }

        public static T Field<T>(string name) => (T)typeof(Game1).GetField(name, BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);

        /// <summary>Runs a private editor action whose file dialog reads the given answer from the terminal.</summary>
        public object Run(string action, string answer, params object[] arguments)
        {
            // The newline ends the answer as Enter would, and an empty answer cancels the dialog.
            Console.SetIn(new StringReader(answer + "\n"));
            return typeof(Game1).GetMethod(action, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(Editor, arguments);
        }

        public void Place(int x, int y, int tile, int extra)
        {
            // A value of 0 or less clears the cell to null. Cells are 16 px apart, so (3, 22) sits
            // at (48, 352).
            Field<Tile[,]>("tiles")[x, y] = tile > 0 ? new Tile(new Vector2(x * 16, y * 16), tile) : null;
            Field<ExtraTile[,]>("extraTiles")[x, y] = extra > 0 ? new ExtraTile(new Vector2(x * 16, y * 16), extra) : null;
        }
    }

    [CollectionDefinition("Editor")]
    public class EditorCollection : ICollectionFixture<EditorFixture> { }
}
