/*
 * Root of the extender tree: it builds one expanded node per group returned by the group store,
 * each with no parent and this object as its root, and exposes them as a read-only list.
 * UpdateLayout, which the group commands call after saving, rebuilds that list from scratch so the
 * tree follows the stored hierarchy. It also holds the selected extender and its settings model
 * for binding.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using KVM.Protocol.Classes;

namespace KVM.GUI.ViewModel.TreeView
{
    internal class TreeViewRootNodeViewModel : ExtendersViewModelBase
    {
        private ExtenderSettingsInfoViewModel _selectedExtenderSettingsModel;
        private ExtenderViewModelBase _selectedExtenderViewModel;

        public ReadOnlyCollection<ExtenderGroupViewModel> ExtenderGroups
        {
            get { return _allExtenderGroups; }
        }

        public ExtenderSettingsInfoViewModel SelectedExtenderSettingsModel
        {
            get { return _selectedExtenderSettingsModel; }
            set
            {
                _selectedExtenderSettingsModel = value;
                RaisePropertyChanged("SelectedExtenderSettingsModel");
            }
        }
        
        public ExtenderViewModelBase SelectedExtenderViewModel
        {
            get { return _selectedExtenderViewModel; }
            set
            {
                // Raises the notification on every assignment, even of the same value.
                _selectedExtenderViewModel = value;
                RaisePropertyChanged("SelectedExtenderViewModel");
            }
        }

        private ReadOnlyCollection<ExtenderGroupViewModel> _allExtenderGroups;

        public override string VmName
        {
            get { return Localization.Strings.SidebarTreeview; }
        }

        public TreeViewRootNodeViewModel()
        {
            LoadAllExtenderGroups();
        }

        private void LoadAllExtenderGroups()
        {
            List<ExtenderGroupViewModel> allExtenderGroups = ExtenderGroup.GetAllExtenderGroups().Select(extenderGroup => new ExtenderGroupViewModel(extenderGroup, null, this) {IsTreeViewItemExpanded = true}).ToList();
            // The list is replaced, not changed in place, so the ExtenderGroups notification below
            // is what makes bindings show the new nodes.
            _allExtenderGroups = new ReadOnlyCollection<ExtenderGroupViewModel>(allExtenderGroups);
            RaisePropertyChanged("ExtenderGroups");
        }

        public override void UpdateLayout()
        {
            LoadAllExtenderGroups();
        }
    }
}
