using System.Windows;
using System.Windows.Controls;
using KVM.GUI.ViewModel;

namespace KVM.GUI.View.Controls
{
	/// <summary>
	/// Interaction logic for PreviewImageControl.xaml
	/// </summary>
	public partial class PreviewImageControl : UserControl
	{
		/// <summary>
		/// Builds the preview image control from its XAML file.
		/// </summary>
		public PreviewImageControl()
		{
			this.InitializeComponent();
		}
	}
}
