// Stand-in for WinForms' SaveFileDialog (WinForms cannot load in the .NET process MonoGame needs on Linux):
// asks for the file to save to on the terminal, see FileDialog.
namespace System.Windows.Forms
{
	public class SaveFileDialog : FileDialog
	{
		protected override string Title { get { return "Save file"; } }
	}
}
