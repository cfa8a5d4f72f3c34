// Stands in for the MahApps.Metro library (not served here), for the compile only: WPF does not run on
// Linux. The GUI opens its windows as MetroWindow and uses only the members MetroWindow inherits from
// System.Windows.Window, so the stand-in is a plain Window. Of MahApps.Metro.Controls.Dialogs the GUI
// has only the using lines of its message box enums (KvmMessageBoxButtons, KvmMessageBoxResult); a
// namespace exists only with a type in it, so it holds the library's dialog button choice, which nothing
// here reads.

namespace MahApps.Metro.Controls
{
	/// <summary>
	/// The program's window class: a plain WPF window.
	/// </summary>
	public class MetroWindow : System.Windows.Window
	{
	}
}

namespace MahApps.Metro.Controls.Dialogs
{
	/// <summary>
	/// The buttons a message dialog shows: OK only, or OK and Cancel.
	/// </summary>
	public enum MessageDialogStyle
	{
		Affirmative,
		AffirmativeAndNegative
	}
}
