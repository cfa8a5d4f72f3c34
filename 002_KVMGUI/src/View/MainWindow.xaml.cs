using System.Windows;
using KVM.GUI.ViewModel;
using MahApps.Metro.Controls;

namespace KVM.GUI.View
{
	/// <summary>
	/// Interaction logic for MainWindow.xaml
	/// </summary>
	public partial class MainWindow : MetroWindow
	{
		/// <summary>
		/// The program's window; its DataContext is the ApplicationViewModel.
		/// </summary>
		public MainWindow()
		{
			this.InitializeComponent();
		}

		/// <summary>
		/// A page clicked in the sidebar becomes the current page.
		/// </summary>
		private void SidebarPage_Click(object sender, RoutedEventArgs e)
		{
			var applicationViewModel = (ApplicationViewModel)this.DataContext;
			applicationViewModel.CurrentSidebarPage = (ApplicationViewModel.SidebarPage)((FrameworkElement)sender).DataContext;
		}
	}
}
