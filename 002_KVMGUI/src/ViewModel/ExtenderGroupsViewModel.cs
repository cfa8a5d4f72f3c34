/*
 * Lists the stored extender groups and runs create, edit and delete on them. Create and edit open
 * an ExtenderGroupsEditViewModel dialog and, when it returns true, pass the edited group to
 * SaveExtenderGroup. That method adds or updates the group, writes all groups to
 * extender_groups.xml under GlobalSettings.BaseFolderPath and refreshes the list. Each saved or
 * deleted change is followed by UpdateLayout on the tree view root node fetched from the service
 * locator.
 */
using System;
using System.Collections.ObjectModel;
using System.Windows.Input;
using CommonServiceLocator;
using KVM.Protocol;
using KVM.Protocol.Classes;
using KVM.GUI.Utils;
using KVM.GUI.Localization;
using KVM.GUI.ViewModel.TreeView;

namespace KVM.GUI.ViewModel
{
    internal class ExtenderGroupsViewModel : KvmViewModelBase
    {
        public override string VmName
        {
            get
            {
                return Strings.SidebarExtenderGroups;
            }
        }
        
        public ExtenderGroupsViewModel()
        {
            SelectedExtenderGroup = null;
        }

        /// <summary>
        /// Built anew from GetAllExtenderGroups(false) on each read, so raising AllExtenderGroups
        /// is what shows additions and deletions.
        /// </summary>
        public ObservableCollection<ExtenderGroup> AllExtenderGroups
        {
            get
            {
                return new ObservableCollection<ExtenderGroup>(ExtenderGroup.GetAllExtenderGroups(false));
            }
        }

        private ExtenderGroup _selectedExtenderGroup;
        public ExtenderGroup SelectedExtenderGroup
        {
            get { return _selectedExtenderGroup; }
            set
            {
                // Raising the command names lets Edit and Delete re-check their can-execute test,
                // which needs a non-null group.
                _selectedExtenderGroup = value;
                RaisePropertyChanged("SelectedExtenderGroup");
                RaisePropertyChanged("EditExtenderGroup");
                RaisePropertyChanged("DeleteExtenderGroup");
            }
        }

        /// <summary>
        /// Chooses add or update by ID: a group whose ID is Guid.Empty gets a fresh Guid and is
        /// added, and any other group is updated. The whole set is written to disk after the
        /// in-memory change.
        /// </summary>
        private void SaveExtenderGroup(ExtenderGroup extenderGroup)
        {
            if (extenderGroup.ID == Guid.Empty)
            {
                extenderGroup.ID = Guid.NewGuid();
                ExtenderGroup.AddExtenderGroup(extenderGroup);
            }
            else
            {
                ExtenderGroup.UpdateExtenderGroup(extenderGroup);
            }
            ExtenderGroup.SaveExtenderGroups(GlobalSettings.BaseFolderPath, "extender_groups.xml");
            RaisePropertyChanged("AllExtenderGroups");
        }

        #region COMMANDS

        public ICommand CreateNewExtenderGroup
        {
            get
            {
                return new AlneVanCommand("ExtenderGroup",
                    () =>
                    {
                        // The new group becomes the selection before the dialog opens, and it
                        // stays selected whether or not the dialog is confirmed.
                        SelectedExtenderGroup = new ExtenderGroup();                        
                        if (NavigationService.OpenDialogWindow(new ExtenderGroupsEditViewModel(SelectedExtenderGroup), false, true, 1600, 800))
                        {
                            SaveExtenderGroup(SelectedExtenderGroup);                            
                            ServiceLocator.Current.GetInstance<TreeViewRootNodeViewModel>().UpdateLayout();
                        }
                    });
            }
        }

        public ICommand EditExtenderGroup
        {
            get
            {
                return new AlneVanCommand("ExtenderGroup",
                    () =>
                    {
                        // The dialog edits the object returned by Clone, not the selected group.
                        // That object reaches SaveExtenderGroup only when the dialog returns true,
                        // and it takes the update path only if its ID is not Guid.Empty.
                        var modifiedExtenderGroup = SelectedExtenderGroup.Clone() as ExtenderGroup;
                        if (NavigationService.OpenDialogWindow(new ExtenderGroupsEditViewModel(modifiedExtenderGroup), false, true, 1600, 800))
                        {
                            SaveExtenderGroup(modifiedExtenderGroup);                            
                            ServiceLocator.Current.GetInstance<TreeViewRootNodeViewModel>().UpdateLayout();
                        }
                    },
                    () => (_selectedExtenderGroup != null));
            }
        }

        public ICommand DeleteExtenderGroup
        {
            get
            {
                return new AlneVanCommand("ExtenderGroup",
                    () =>
                    {
                        // Deletes the group, refreshes the tree and the list, then writes the
                        // remaining groups to the same file that SaveExtenderGroup uses.
                        ExtenderGroup.DeleteExtenderGroup(_selectedExtenderGroup);
                        ServiceLocator.Current.GetInstance<TreeViewRootNodeViewModel>().UpdateLayout();
                        RaisePropertyChanged("AllExtenderGroups");
                        RaisePropertyChanged("DeleteExtenderGroup");
                        ExtenderGroup.SaveExtenderGroups(GlobalSettings.BaseFolderPath, "extender_groups.xml");
                    },
                    () => (_selectedExtenderGroup != null));
            }
        }

        #endregion
    }

}
