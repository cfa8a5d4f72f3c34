using System.Windows.Controls;
using KVM.GUI.ViewModel;

namespace KVM.GUI.View
{
	/// <summary>
	/// Interaction logic for ExtenderInfo.xaml
	/// </summary>
	public partial class ExtenderInfo : UserControl
	{
		/// <summary>
		/// Builds the control defined in its XAML file.
		/// </summary>
		public ExtenderInfo()
		{
			this.InitializeComponent();
		}
	}
}
