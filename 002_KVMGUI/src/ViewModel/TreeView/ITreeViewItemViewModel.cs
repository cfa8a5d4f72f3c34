/*
 * Tree node view model that raises property changes, links to its parent and children, tracks
 * expanded, selected and checked state, and can refresh its control.
 */
using System.Collections.ObjectModel;
using System.ComponentModel;

namespace KVM.GUI.ViewModel.TreeView {
	public interface ITreeViewItemViewModel : INotifyPropertyChanged {
		ObservableCollection<ITreeViewItemViewModel> ChildTreeViewItems { get; }
		bool IsTreeViewItemExpanded { get; set; }
		bool IsTreeViewItemSelected { get; set; }
		bool Checked { get; set; }
		ITreeViewItemViewModel ParentTreeViewItem { get; set; }

		void RefreshControl();
	}
}
