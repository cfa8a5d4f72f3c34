/*
 * Button sets a message box can show; OkCancel is used by the discard prompt.
 */
using MahApps.Metro.Controls.Dialogs;

namespace KVM.GUI.Utils {
	public enum KvmMessageBoxButtons {
		Ok,
		OkCancel,
		YesNo,
		YesNoCancel
	}
}
