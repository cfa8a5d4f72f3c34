/*
 * Button the user chose; None is the first value and the default.
 */
using MahApps.Metro.Controls.Dialogs;

namespace KVM.GUI.Utils {
	public enum KvmMessageBoxResult {
		None,
		Ok,
		Cancel,
		Yes,
		No,
	}
}
