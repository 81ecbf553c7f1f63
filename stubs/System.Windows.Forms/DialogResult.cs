// Stand-in for WinForms' DialogResult, part of the stand-in for WinForms' file dialogs (WinForms cannot
// load in the .NET process MonoGame needs on Linux). Only the answers the editor compares with.
namespace System.Windows.Forms
{
	public enum DialogResult
	{
		None = 0,
		OK = 1,
		Cancel = 2
	}
}
