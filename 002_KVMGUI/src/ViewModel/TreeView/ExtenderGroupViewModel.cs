/*
 * Represents one extender group as a tree node and offers the commands that edit the group
 * hierarchy. The full constructor loads children at once: first a node for each child group, built
 * recursively, then the extender view models from the UI extender manager whose address matches an
 * extender in the group. Every command that changes the hierarchy saves all groups to
 * extender_groups.xml in the base folder and then asks the root view model to rebuild the tree
 * through UpdateLayout. A second, light constructor wraps a group without children or root, for
 * use as an entry in a selection list.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Controls;
using System.Windows.Data;
using GalaSoft.MvvmLight.CommandWpf;
using KVM.Protocol.Classes;
using KVM.Protocol.Classes.Extender;
using KVM.GUI.Interfaces;
using System;
using KVM.Protocol;
using KVM.GUI.Localization;
using KVM.GUI.Utils;
using KVM.Protocol.Classes.Extender.UVX;

namespace KVM.GUI.ViewModel.TreeView
{
    internal class ExtenderGroupViewModel : TreeViewItemViewModel, IListSelectionObject
    {
        private readonly ExtenderGroup _extenderGroup;

        private readonly ExtendersViewModelBase _rootViewModel;
        public ExtendersViewModelBase RootViewModel
        {
            get { return _rootViewModel; }
        }

        public ExtenderGroup ExtenderGroup
        {
            get { return _extenderGroup; }
        }

        /// <summary>
        /// Leaves the root null and loads no children, so commands on such an instance skip
        /// UpdateLayout through the null-conditional call.
        /// </summary>
        public ExtenderGroupViewModel(ExtenderGroup extenderGroup) : base(null)
        {
            _extenderGroup = extenderGroup;
        }

        /// <summary>
        /// Calls LoadChildren here, so building the top node builds the whole subtree beneath it.
        /// </summary>
        public ExtenderGroupViewModel(ExtenderGroup extenderGroup, TreeViewItemViewModel parent, ExtendersViewModelBase rootViewModel) : base(parent)
        {
            _extenderGroup = extenderGroup;
            _rootViewModel = rootViewModel;
            LoadChildren();
        }

        public override string DisplayName
        {
            get { return _extenderGroup.Name; }
        }

        protected override void LoadChildren()
        {
            foreach (ExtenderGroup childExtenderGroup in _extenderGroup.ChildExtenderGroups)
            {
                // Setting expanded after construction, with this node as parent, also expands
                // every ancestor up to the root.
                ChildTreeViewItems.Add(new ExtenderGroupViewModel(childExtenderGroup, this, _rootViewModel) { IsTreeViewItemExpanded = true });
            }

            GetUIExtenderManager();
            // Fetched once before the loop; both lists honour the HideInactiveExtenders setting,
            // so an extender filtered out there gets no node in the group.
            ObservableCollection<LocalExtenderViewModel> locals = this.Locals;
            ObservableCollection<RemoteExtenderViewModel> remotes = this.Remotes;
            foreach (IKvmExtender extender in _extenderGroup.Extenders)
            {
                ExtenderViewModelBase extenderModel;
                if (extender.IsRemote)
                {
                    // Matches by comparing the view model's Address with the extender's ID and
                    // takes the first hit; remote and local extenders are looked up in separate
                    // lists.
                    extenderModel = remotes.FirstOrDefault(extModel => extModel.Address == extender.ExtenderID);
                }
                else
                {
                    extenderModel = locals.FirstOrDefault(extModel => extModel.Address == extender.ExtenderID);
                }

                // An extender with no matching view model is skipped silently.
                if (extenderModel != null)
                {
                    extenderModel.IsTreeViewItemExpanded = true;
                    ChildTreeViewItems.Add(extenderModel);
                    // The manager's view model is added as it is and its parent overwritten, so if
                    // one instance is reached from several groups, the last group loaded becomes
                    // its parent.
                    extenderModel.ParentTreeViewItem = this;
                }
            }
        }

        public ObservableCollection<LocalExtenderViewModel> Locals
        {
            get
            {
                return GetUIExtenderManager().GetLocalExtenderModels(GlobalSettings.Current.HideInactiveExtenders);
            }
        }

        public ObservableCollection<RemoteExtenderViewModel> Remotes
        {
            get
            {
                return GetUIExtenderManager().GetRemoteExtenderModels(GlobalSettings.Current.HideInactiveExtenders);
            }
        }

        /// <summary>
        /// Lets selection dialogs reach the underlying group behind this node.
        /// </summary>
        public object BusinessObject
        {
            get
            {
                return this.ExtenderGroup;
            }
        }
        
        /// <summary>
        /// Columns for the group selection dialog: a read-only name column bound to DisplayName and
        /// an empty column that takes the remaining star width, capped at 500.
        /// </summary>
        public IList<DataGridTextColumn> GetListColumns()
        {
            return new List<DataGridTextColumn>()
            {
                new DataGridTextColumn()
                {
                    Header = Strings.Name,
                    IsReadOnly = true,
                    Binding = new Binding("DisplayName"),
                },
                new DataGridTextColumn()
                {
                    Header = "",
                    IsReadOnly = true,
                    Width = new DataGridLength(100, DataGridLengthUnitType.Star),
                    MaxWidth = 500
                }
            };
        }

        public AlneVanCommand CreateNewExtenderGroupCommand
        {
            get
            {
                return new AlneVanCommand("ExtenderGroup",
                    () => 
                    {
                        // A cancelled or empty input leaves everything unchanged and nothing is
                        // saved.
                        var name = NavigationService.ShowInputBox(Strings.Name + ":", Strings.CreateNewExtenderButton);
                        if (!string.IsNullOrEmpty(name))
                        {
                            // The new group gets this group as its parent and is registered in the
                            // static group store before saving.
                            ExtenderGroup.AddExtenderGroup(new ExtenderGroup(name, _extenderGroup));
                            ExtenderGroup.SaveExtenderGroups(GlobalSettings.BaseFolderPath, "extender_groups.xml");
                            _rootViewModel?.UpdateLayout();
                        }
                    }, 
                    () => true);
            }
        }

        public AlneVanCommand AddExtenderToExtenderGroupCommand
        {
            get
            {
                return new AlneVanCommand("ExtenderGroup",
                    () =>
                    {
                        IEnumerable<ExtenderId> idsToExclude = _extenderGroup.Extenders.Select(extender => extender.ExtenderID);
                        // Offers only extenders not yet in this group, compared by ID against the
                        // view models' Address.
                        IEnumerable<ExtenderViewModelBase> extenderModels = GetUIExtenderManager().AllExtenderViewModels.Where(evm => !idsToExclude.Contains(evm.Address));
                        var selectVm = new SelectObjectsViewModel<ExtenderViewModelBase>("Select Extenders To Add", "Here you can select multiple extenders you want to add to the given extender group " + _extenderGroup.Name + ".", "Add selected extenders");
                        selectVm.SetAllObjects(extenderModels);
                        selectVm.DataGridColumnDefinitions = ExtenderViewModelBase.GetListColumns();
                        // A null result means the dialog was cancelled; then nothing is added or
                        // saved.
                        var result = NavigationService.ShowSelectObjectsListViewWindow(selectVm);
                        if (result != null)
                        {
                            foreach (ExtenderViewModelBase selectedExtenderModel in result)
                            {
                                if (selectedExtenderModel != null)
                                {
                                    _extenderGroup.AddExtenderToGroup(selectedExtenderModel.BaseKvmExtender);
                                    // Re-parents the view model to this node right away; the
                                    // rebuild through UpdateLayout follows after saving.
                                    selectedExtenderModel.ParentTreeViewItem = this;
                                }
                            }
                            ExtenderGroup.SaveExtenderGroups(GlobalSettings.BaseFolderPath, "extender_groups.xml");
                            _rootViewModel?.UpdateLayout();
                        }
                    },
                    () => true);
            }
        }

        public AlneVanCommand AddExtenderGroupToExtenderGroupCommand
        {
            get
            {
                return new AlneVanCommand("ExtenderGroup",
                    () =>
                    {
                        // Excludes the direct children, the group itself and, below, all its
                        // ancestors, so the hierarchy cannot gain a cycle. Example: for B in A > B
                        // > C, the list holds C, B and A.
                        List<ExtenderGroup> idsToExclude = new List<ExtenderGroup>(_extenderGroup.ChildExtenderGroups);
                        idsToExclude.Add(_extenderGroup);
                        // A top-level group has no parent, so the ancestor walk is skipped.
                        if (_extenderGroup.ParentExtenderGroupObject != null)
                        {
                            idsToExclude.AddRange(_extenderGroup.GetAllParentExtenderGroups());
                        }
                        // Candidates are wrapped with the light constructor, so no child nodes are
                        // built for the list.
                        IEnumerable<ExtenderGroupViewModel> extenderGroupViewModels = ExtenderGroup.GetAllExtenderGroups(false, idsToExclude).Select(eg => new ExtenderGroupViewModel(eg));
                        var selectVm = new SelectObjectsViewModel<ExtenderGroupViewModel>("Select Extender Groups To Add", "Here you can select multiple extender groups you want to add to the given extender group " + _extenderGroup.Name + ".", "Add selected extender groups");
                        selectVm.SetAllObjects(extenderGroupViewModels);
                        selectVm.DataGridColumnDefinitions = GetListColumns();
                        var result = NavigationService.ShowSelectObjectsListViewWindow(selectVm);
                        if (result != null)
                        {
                            foreach (ExtenderGroupViewModel selectedExtenderGroupModel in result)
                            {
                                if (selectedExtenderGroupModel != null)
                                {
                                    // Attaching happens by assigning this group as the chosen
                                    // group's parent object.
                                    selectedExtenderGroupModel.ExtenderGroup.ParentExtenderGroupObject = _extenderGroup;
                                }
                            }
                            ExtenderGroup.SaveExtenderGroups(GlobalSettings.BaseFolderPath, "extender_groups.xml");
                            _rootViewModel?.UpdateLayout();
                        }
                    },
                    () => true);
            }
        }

        public AlneVanCommand RemoveExtenderGroupCommand
        {
            get
            {
                // Enabled only for nodes with a parent in the tree; the root view model builds its
                // top-level nodes with a null parent, so those cannot be removed.
                return new AlneVanCommand("ExtenderGroup",
                    () =>
                    {
                        if (NavigationService.ShowMessageBox("Do you really want to remove the Extender Group '" + _extenderGroup.Name + "' from its parent Extender Group?", "Remove Extender Group", KvmMessageBoxButtons.YesNo) == KvmMessageBoxResult.Yes)
                        {
                            // Detaches the group by clearing its parent object instead of deleting
                            // it.
                            ExtenderGroup.ParentExtenderGroupObject = null;
                            ExtenderGroup.SaveExtenderGroups(GlobalSettings.BaseFolderPath, "extender_groups.xml");
                            _rootViewModel?.UpdateLayout();
                        }
                    },
                    () => ParentTreeViewItem != null);
            }
        }
        
        public AlneVanCommand DeleteExtenderGroupCommand
        {
            get
            {
                // Same enable rule as removal, so top-level group nodes cannot be deleted from
                // here either.
                return new AlneVanCommand("ExtenderGroup",
                    () =>
                    {
                        if (NavigationService.ShowMessageBox("Do you really want to delete the Extender Group '" + _extenderGroup.Name + "'?", "Delete Extender Group", KvmMessageBoxButtons.YesNo) == KvmMessageBoxResult.Yes)
                        {
                            // The group store is changed before the save, so the save writes the
                            // state after deletion.
                            ExtenderGroup.DeleteExtenderGroup(_extenderGroup);
                            ExtenderGroup.SaveExtenderGroups(GlobalSettings.BaseFolderPath, "extender_groups.xml");
                            _rootViewModel?.UpdateLayout();
                        }
                    },
                    () => ParentTreeViewItem != null);
            }
        }
    }
}
