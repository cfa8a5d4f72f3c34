/*
 * Mirrors the tree's selection into the root node view model. When an extender node is selected,
 * it builds a fresh settings-info view model from that extender and stores it together with the
 * node itself.
 */
using System.Windows;
using System.Windows.Controls;
using KVM.GUI.ViewModel;
using KVM.GUI.ViewModel.TreeView;

namespace KVM.GUI.View
{
	/// <summary>
	/// Interaction logic for TreeViewControl.xaml
	/// </summary>
	public partial class TreeViewControl : UserControl
	{
		public TreeViewControl()
		{
			this.InitializeComponent();

			this.tvMain.SelectedItemChanged += this.TvMain_SelectedItemChanged;
		}

		private void TvMain_SelectedItemChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
		{
			// Nodes of other types, or a data context of another type, leave the previous
			// selection in the root model unchanged.
			var newsei = this.tvMain.SelectedItem as ExtenderViewModelBase;
			if (newsei != null)
			{
				var mm = this.DataContext as TreeViewRootNodeViewModel;
				if (mm != null)
				{
					mm.SelectedExtenderSettingsModel = new ExtenderSettingsInfoViewModel(newsei.BaseKvmExtender);
					mm.SelectedExtenderViewModel = newsei;
				}
			}
		}
	}
}
