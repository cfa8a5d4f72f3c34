/*
 * Code-behind for a test window that only loads its XAML-defined content when constructed.
 */
using System.Windows;

namespace KVM.GUI.View
{
	/// <summary>
	/// Interaction logic for TestWindow.xaml
	/// </summary>
	public partial class TestWindow : Window
	{
		public TestWindow()
		{
			InitializeComponent();
		}

		private void ReadButton_Click(object sender, RoutedEventArgs e)
		{
		}

		private void WriteButton_Click(object sender, RoutedEventArgs e)
		{
		}
	}
}
