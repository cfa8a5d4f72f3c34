/*
 * Lets the user pick extenders from a grid and hands each choice to the view model's SelectAction.
 * Choices come either from all selected rows at once or from the single row whose button was
 * pressed. The host window then closes when the view model asked for auto-close.
 */
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using KVM.GUI.ViewModel;
using CommonServiceLocator;

namespace KVM.GUI.View.Controls
{
	/// <summary>
	/// Interaction logic for SelectExtenderListControl.xaml
	/// </summary>
	public partial class SelectExtenderListControl : UserControl
	{
		private readonly bool _autoCloseOnSelect;

		internal SelectExtenderListControl(SelectExtenderListViewModel viewModel)
		{
			this.InitializeComponent();

			this.DataContext = viewModel;
			// The flag is read once here, so changing AutoCloseWindowOnSelect later has no effect
			// on this control.
			this._autoCloseOnSelect = viewModel.AutoCloseWindowOnSelect;
		}

		private void TakeOverButton_Click(object sender, RoutedEventArgs e)
		{
			var mm = this.DataContext as SelectExtenderListViewModel;
			foreach (var so in this.dgAllExtenderList.SelectedItems.OfType<ExtenderViewModelBase>())
			{
				mm.SelectAction(so);
			}

			if (this._autoCloseOnSelect)
			{
				var mww = Window.GetWindow(this);
				mww?.Close();
			}
		}

		private void SelectButton_Click(object sender, RoutedEventArgs e)
		{
			var dsender = sender as Button;
			var ds = dsender?.DataContext as ExtenderViewModelBase;
			var dc = this.DataContext as SelectExtenderListViewModel;
			if (ds != null)
			{
				dc.SelectAction(ds);
			}

			// The window closes even when the button carried no extender.
			if (this._autoCloseOnSelect)
			{
				var mww = Window.GetWindow(this);
				mww?.Close();
			}
		}
	}
}
