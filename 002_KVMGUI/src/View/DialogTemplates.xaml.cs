using System.Windows;
using System.Windows.Controls;
using KVM.GUI.ViewModel;

namespace KVM.GUI.View
{
	/// <summary>
	/// Interaction logic for DialogTemplates.xaml
	/// </summary>
	public partial class DialogTemplates : ResourceDictionary
	{
		/// <summary>
		/// App.xaml merges the dialog views by creating this dictionary, so its handlers are
		/// connected.
		/// </summary>
		public DialogTemplates()
		{
			this.InitializeComponent();
		}

		/// <summary>
		/// Closes the dialog with true, which OpenDialogWindow returns to the caller.
		/// </summary>
		private void OkButton_Click(object sender, RoutedEventArgs e)
		{
			Window.GetWindow((DependencyObject)sender).DialogResult = true;
		}

		/// <summary>
		/// A PasswordBox cannot be bound: the passwords typed go to the user dialog.
		/// </summary>
		private void UserPassword_PasswordChanged(object sender, RoutedEventArgs e)
		{
			var passwordBox = (PasswordBox)sender;
			((UserSettingsEditViewModel)passwordBox.DataContext).Password = passwordBox.Password;
		}

		private void UserConfirmPassword_PasswordChanged(object sender, RoutedEventArgs e)
		{
			var passwordBox = (PasswordBox)sender;
			((UserSettingsEditViewModel)passwordBox.DataContext).ConfirmPassword = passwordBox.Password;
		}

		/// <summary>
		/// The menu lock password goes to the handler the extender settings view model has for it.
		/// </summary>
		private void MenuLockedPassword_PasswordChanged(object sender, RoutedEventArgs e)
		{
			((ExtenderSettingsInfoViewModel)((FrameworkElement)sender).DataContext).PasswordChanged(sender, e);
		}
	}
}
