// Stand-in for WinForms' file dialogs (WinForms cannot load in the .NET process MonoGame needs on Linux):
// the common part of OpenFileDialog and SaveFileDialog. ShowDialog asks for a path on the terminal the
// editor was started from, showing the folder (InitialDirectory) and the name (FileName) as hints.
// An empty answer (or no terminal input at all) cancels.
using System.IO;

namespace System.Windows.Forms
{
	public abstract class FileDialog
	{
		public string InitialDirectory { get; set; } = "";

		public string FileName { get; set; } = "";

		// Shown in the prompt only: a typed path is taken as it is.
		public string Filter { get; set; } = "";

		// Nothing here changes the working directory, so there is nothing to restore.
		public bool RestoreDirectory { get; set; }

		protected abstract string Title { get; }

		public DialogResult ShowDialog()
		{
			string folder = string.IsNullOrEmpty(InitialDirectory) ? Directory.GetCurrentDirectory() : InitialDirectory;

			Console.WriteLine();
			Console.WriteLine(Title + " (" + Filter + ")");
			Console.WriteLine("  folder: " + folder + (Directory.Exists(folder) ? "" : " (missing: a relative path is taken from " + Directory.GetCurrentDirectory() + ")"));
			if (!string.IsNullOrEmpty(FileName))
				Console.WriteLine("  name:   " + FileName);
			Console.Write("Path (empty answer cancels): ");
			Console.Out.Flush();

			string answer = Console.ReadLine();

			if (string.IsNullOrWhiteSpace(answer))
			{
				Console.WriteLine("Cancelled.");
				return DialogResult.Cancel;
			}

			answer = answer.Trim();
			if (!Path.IsPathRooted(answer) && Directory.Exists(folder))
				answer = Path.Combine(folder, answer);

			FileName = Path.GetFullPath(answer);
			Console.WriteLine("-> " + FileName);
			return DialogResult.OK;
		}
	}
}
