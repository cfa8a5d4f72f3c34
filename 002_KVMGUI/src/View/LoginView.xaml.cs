using System.Windows;
using System.Windows.Controls;
using KVM.GUI.Localization;
using KVM.GUI.ViewModel;

namespace KVM.GUI.View
{
	/// <summary>
	/// Interaction logic for LoginView.xaml
	/// </summary>
	public partial class LoginView : UserControl
	{
		/// <summary>
		/// The view of the LoginViewModel page, which has no command: a PasswordBox cannot be
		/// bound, so the login runs from here.
		/// </summary>
		public LoginView()
		{
			this.InitializeComponent();
			this.Loaded += (sender, e) => this.txtUserName.Focus();
		}

		/// <summary>
		/// Logs in through the window's ApplicationViewModel, which then shows the first page; a
		/// wrong user name or password shows the error text.
		/// </summary>
		private void LoginButton_Click(object sender, RoutedEventArgs e)
		{
			var applicationViewModel = (ApplicationViewModel)Window.GetWindow(this).DataContext;
			bool loggedIn = applicationViewModel.Login(this.txtUserName.Text, this.passwordBox.Password);
			this.txtError.Text = loggedIn ? string.Empty : Strings.LoginErrorMessage;
			this.passwordBox.Clear();
		}
	}
}
