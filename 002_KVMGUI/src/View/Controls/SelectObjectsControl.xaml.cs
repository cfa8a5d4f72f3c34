/*
 * Shows a configurable object list in a data grid inside a dialog. The view model decides whether
 * the search area shows, whether several rows can be selected and which extra columns are added.
 * Submit stores the grid's selected items and ends the dialog with a true result, and the caller
 * then reads them through GetSelectedItems.
 */
using System.Collections;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using KVM.GUI.ViewModel;
using MahApps.Metro.Controls;

namespace KVM.GUI.View.Controls
{
	/// <summary>
	/// Interaction logic for SelectObjectsControl.xaml
	/// </summary>
	public partial class SelectObjectsControl : UserControl
	{
		/// <summary>
		/// Null until Submit is clicked.
		/// </summary>
		private IList _selectedItems;

		private readonly SelectObjectsViewModelBase _viewModel;

		internal SelectObjectsControl(SelectObjectsViewModelBase viewModel)
		{
			this.InitializeComponent();

			this.DataContext = viewModel;
			this.spSearchArea.Visibility = viewModel.SearchEnabled ? Visibility.Visible : Visibility.Collapsed;
			this.dgObjectsList.SelectionMode = viewModel.AllowMultiselection ? DataGridSelectionMode.Extended : DataGridSelectionMode.Single;

			if (viewModel.DataGridColumnDefinitions != null)
			{
				viewModel.DataGridColumnDefinitions.ToList().ForEach(lc => this.dgObjectsList.Columns.Add(lc));
			}

			this._viewModel = viewModel;
		}

		public IList GetSelectedItems()
		{
			return this._selectedItems;
		}

		private void SubmitButton_Click(object sender, RoutedEventArgs e)
		{
			this._selectedItems = this.dgObjectsList.SelectedItems;

			var mww = Window.GetWindow(this);
			if (mww != null)
			{
				mww.DialogResult = true;
				mww.Close();
			}
		}

		/// <summary>
		/// Pressing Enter in the search box runs the view model's search command with no parameter.
		/// </summary>
		private void txtSearch_KeyDown(object sender, KeyEventArgs e)
		{
			if (e.Key == Key.Return)
			{
				this._viewModel.SearchCommand.Execute(null);
			}
		}
	}
}
