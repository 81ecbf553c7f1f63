// Stand-in for WinForms' OpenFileDialog (WinForms cannot load in the .NET process MonoGame needs on Linux):
// asks for the file to open on the terminal, see FileDialog. The file need not exist: the editor checks.
using System.IO;

namespace System.Windows.Forms
{
	public class OpenFileDialog : FileDialog
	{
		/// <summary>
		/// Fixed here; WinForms lets callers set Title.
		/// </summary>
		protected override string Title { get { return "Open file"; } }

		// The file's name without its folder.
		public string SafeFileName { get { return Path.GetFileName(FileName); } }
	}
}
