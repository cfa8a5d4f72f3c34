using System.Windows;
using System.Windows.Controls;
using KVM.GUI.ViewModel;

namespace KVM.GUI.View
{
	/// <summary>
	/// Interaction logic for PageTemplates.xaml
	/// </summary>
	public partial class PageTemplates : ResourceDictionary
	{
		/// <summary>
		/// App.xaml merges the page views by creating this dictionary, so its handlers are
		/// connected.
		/// </summary>
		public PageTemplates()
		{
			this.InitializeComponent();
		}

		/// <summary>
		/// A PasswordBox cannot be bound: the mail password typed goes to the settings page.
		/// </summary>
		private void EmailPassword_PasswordChanged(object sender, RoutedEventArgs e)
		{
			var passwordBox = (PasswordBox)sender;
			((GeneralSettingsViewModel)passwordBox.DataContext).EmailPW = passwordBox.Password;
		}
	}
}
