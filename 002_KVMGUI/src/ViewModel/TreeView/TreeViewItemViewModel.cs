/*
 * Base class for tree nodes: it holds the parent link, the child collection and the checked,
 * selected and expanded states, each raising change notifications. Subclasses fill
 * ChildTreeViewItems by overriding LoadChildren, which the constructor here does not call, and
 * RefreshControl rebuilds them by clearing and reloading.
 */
using System.Collections.ObjectModel;
using System.ComponentModel;

namespace KVM.GUI.ViewModel.TreeView
{
    internal class TreeViewItemViewModel : KvmViewModelBase, ITreeViewItemViewModel, INotifyPropertyChanged
    {
        private ITreeViewItemViewModel _parent;
        private readonly ObservableCollection<ITreeViewItemViewModel> _children;
        private bool _isExpanded;
        private bool _isSelected;
        private bool _isChecked;
        
        protected TreeViewItemViewModel(ITreeViewItemViewModel parent, bool lazyLoadChildren = false)
        {
            // The parent may be null for top-level nodes; expansion propagation stops there.
            _parent = parent;
            _children = new ObservableCollection<ITreeViewItemViewModel>();
        }

        public override string VmName
        {
            get { return string.Empty; }
        }

        public virtual string DisplayName
        {
            get { return null; }
        }
        
        public void RefreshControl()
        {
            RaisePropertyChanged("RefreshControl");

            // Cleared first because LoadChildren only appends; without it a refresh would
            // duplicate every child.
            ChildTreeViewItems.Clear();

            LoadChildren();
        }

        #region ITreeViewItemViewModel

        public bool Checked
        {
            get
            {
                return _isChecked;
            }
            set
            {
                // Notifies only on a real change, so bindings are not updated for nothing.
                if (value != _isChecked)
                {
                    _isChecked = value;
                    this.RaisePropertyChanged("Checked");
                }
            }
        }
        public bool IsTreeViewItemSelected
        {
            get
            {
                return _isSelected;
            }
            set
            {
                if (value != _isSelected)
                {
                    _isSelected = value;
                    this.RaisePropertyChanged("IsTreeViewItemSelected");
                }
            }
        }
        public bool IsTreeViewItemExpanded
        {
            get
            {
                return _isExpanded;
            }
            set
            {
                // Expand all the way up to the root.
                if (value != _isExpanded)
                {
                    _isExpanded = value;
                    this.RaisePropertyChanged("IsTreeViewItemExpanded");
                }
                // Runs even when the value did not change, so setting true again on an expanded
                // node still walks up the parents; each parent's setter repeats this until one has
                // no parent.
                if (_isExpanded && _parent != null)
                {
                    _parent.IsTreeViewItemExpanded = true;
                }
            }
        }

        public ObservableCollection<ITreeViewItemViewModel> ChildTreeViewItems
        {
            get { return _children; }
        }

        public ITreeViewItemViewModel ParentTreeViewItem
        {
            get { return _parent; }
            // Only relinks the parent; it raises no notification and does not touch either
            // parent's child collection.
            set { _parent = value; }
        }

        protected virtual void LoadChildren() { }

        #endregion
    }
}
