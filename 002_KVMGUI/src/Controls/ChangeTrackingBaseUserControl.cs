/*
 * Hooks the hosting window's Closing event once the control has loaded. If the view model reports
 * changes and the control has not saved them, it asks whether to discard them and cancels the
 * close when the user picks Cancel. The Save and Cancel handlers set the window's dialog result,
 * and Save marks the control as saved so the prompt is skipped.
 */
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using KVM.GUI.Localization;
using KVM.GUI.Utils;
using KVM.GUI.ViewModel;

namespace KVM.GUI.Controls {
	/// <summary>
	/// Base user control for user controls that track changes and ask for discarding
	/// unsaved changes when the window gets closed.
	/// </summary>
	public abstract class ChangeTrackingBaseUserControl : UserControl {
		protected bool IsSaved = false;

		protected ChangeTrackingBaseUserControl() {
			Loaded += OnViewLoaded;
		}

		private void OnViewLoaded(object sender, RoutedEventArgs e) {
			var window = Window.GetWindow(this);
			if(window != null) {
				// A control that is not inside a window when it loads never shows the discard
				// prompt.
				window.Closing += OnWindowClosing;
			}
		}

		protected virtual void OnWindowClosing(object sender, CancelEventArgs e) {
			// A DataContext that is not a ChangeTrackingBaseViewModel counts as unchanged.
			if(((DataContext as ChangeTrackingBaseViewModel)?.Changed ?? false)
			&& !IsSaved
			&& NavigationService.ShowMessageBox(Window.GetWindow(this), Strings.DiscardChangesDesc, Strings.DiscardChanges, KvmMessageBoxButtons.OkCancel) == KvmMessageBoxResult.Cancel) {
				e.Cancel = true;
			}
		}

		public virtual void ButtonSaveClicked(object sender, RoutedEventArgs e) {
			var window = Window.GetWindow(this);
			if(window != null) {
				IsSaved = true;
				window.DialogResult = true;
			}
		}

		public virtual void ButtonCancelClicked(object sender, RoutedEventArgs e) {
			var window = Window.GetWindow(this);
			if(window != null) {
				window.DialogResult = false;
			}
		}
	}
}
