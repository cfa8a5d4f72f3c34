/*
 * Edits which extenders belong to one ExtenderGroup inside a dialog. Two grids are fed from one
 * source, the UI extender manager's AllExtenderViewModels, split by whether the group's Extenders
 * list holds each view model's BaseKvmExtender. The grids report their selections through the two
 * selection-changed commands, which store the selected lists in fields. The add and remove
 * commands then change the group's Extenders, set Changed and raise change notifications so both
 * lists are rebuilt. Every list and command property creates a new object on each read, so raising
 * a property's name is how a fresh list or command reaches the view.
 */
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Input;
using GalaSoft.MvvmLight.CommandWpf;
using KVM.GUI.Utils;
using KVM.GUI.Localization;
using KVM.Protocol.Classes;
using KVM.Protocol.Classes.Extender;

namespace KVM.GUI.ViewModel
{
    internal class ExtenderGroupsEditViewModel : ChangeTrackingBaseViewModel
    {
        public override string VmName
        {
            get
            {
                return Strings.ExtenderGroupEdit;
            }
        }

        /// <summary>
        /// The group is edited in place, so every add and remove goes straight into this object.
        /// ExtenderGroupsViewModel passes either a new group or the result of Clone on the selected
        /// one, and saves it only when the dialog returns true.
        /// </summary>
        public ExtenderGroupsEditViewModel(ExtenderGroup selectedExtenderGroup)
        {
            SelectedExtenderGroup = selectedExtenderGroup;
        }

        private ExtenderGroup _selectedExtenderGroup;
        public ExtenderGroup SelectedExtenderGroup
        {
            get { return _selectedExtenderGroup; }
            set
            {
                // Raising every derived property makes the bound grids and the parent list re-read
                // themselves against the new group; without it they would keep showing the
                // previous group's split.
                _selectedExtenderGroup = value;
                RaisePropertyChanged("AvailableExtenders");
                RaisePropertyChanged("ExtenderGroupMembers");
                RaisePropertyChanged("ParentExtenderGroups");
                RaisePropertyChanged("SaveExtenderGroup");
                RaisePropertyChanged("SelectedExtenderGroup");
            }
        }

        #region COMMANDS

        /// <summary>
        /// Stores the available grid's selection list, and a null list is ignored so the last
        /// selection stays. Raising the command names makes the bindings read those properties
        /// again, which returns new command objects whose can-execute checks see the new selection.
        /// </summary>
        public RelayCommand<IList> DataGrid_AvailableExtenders_SelectionChangedCommand
        {
            get
            {
                return new RelayCommand<IList>(items =>
                {
                    if (items != null)
                    {
                        _selectedExtenderListToAdd = items;
                        RaisePropertyChanged("AddExtenderToExtenderGroup");
                        RaisePropertyChanged("RemoveExtenderFromExtenderGroup");
                    }
                });
            }
        }

        /// <summary>
        /// Does the same for the member grid, and also refreshes AddToAvailableExtender, which
        /// depends on this selection.
        /// </summary>
        public RelayCommand<IList> DataGrid_ExtenderGroupMembers_SelectionChangedCommand
        {
            get
            {
                return new RelayCommand<IList>(items =>
                {
                    if (items != null)
                    {
                        _selectedExtenderListToDelete = items;
                        RaisePropertyChanged("AddExtenderToExtenderGroup");
                        RaisePropertyChanged("RemoveExtenderFromExtenderGroup");
                        RaisePropertyChanged("AddToAvailableExtender");
                    }
                });
            }
        }

        #endregion

        #region PROPERTIES

        /// <summary>
        /// Rebuilt on every read from the view models whose BaseKvmExtender is not in the group,
        /// sorted by Name. Example: with view models named C, A and B, and the group holding B's
        /// extender, the result is A, C.
        /// </summary>
        public ObservableCollection<ExtenderViewModelBase> AvailableExtenders
        {
            get
            {
                // With no group yet, the grid gets null rather than an empty list.
                if (_selectedExtenderGroup == null)
                {
                    return null;
                }
                return new ObservableCollection<ExtenderViewModelBase>(
                            GetUIExtenderManager().AllExtenderViewModels
                            .Where(ext => !_selectedExtenderGroup.Extenders.Contains(ext.BaseKvmExtender))
                            .OrderBy(ext => ext.Name).ToList());
            }
        }

        /// <summary>
        /// Holds the groups from GetAllExtenderGroups(false) minus the one being edited, matched by
        /// ID, so the edited group is left out of this list.
        /// </summary>
        public IEnumerable<ExtenderGroup> ParentExtenderGroups
        {
            get
            {
                return (_selectedExtenderGroup != null)
                  ? ExtenderGroup.GetAllExtenderGroups(false).Where(eg => eg.ID != _selectedExtenderGroup.ID)
                  : ExtenderGroup.GetAllExtenderGroups(false);
            }
        }

        /// <summary>
        /// Uses the negated test of AvailableExtenders over the same source and ordering, so each
        /// extender view model appears in just one of the two grids.
        /// </summary>
        public ObservableCollection<ExtenderViewModelBase> ExtenderGroupMembers
        {
            get
            {
                if (_selectedExtenderGroup == null)
                {
                    return null;
                }
                return new ObservableCollection<ExtenderViewModelBase>(
                          GetUIExtenderManager().AllExtenderViewModels
                            .Where(ext => _selectedExtenderGroup.Extenders.Contains(ext.BaseKvmExtender))
                          .OrderBy(ext => ext.Name).ToList());
            }
        }

        private string _statusMsg;

        public string ExtenderGroupStatusMsg
        {
            get { return _statusMsg; }
            set
            {
                _statusMsg = value;
                RaisePropertyChanged("ExtenderGroupStatusMsg");
            }
        }

        #endregion

        #region COMMANDS

        /// <summary>
        /// Hold the last selection list reported by each grid. They stay null until a grid reports,
        /// and the can-execute checks below require them to be non-null and non-empty.
        /// </summary>
        private IList _selectedExtenderListToAdd;
        private IList _selectedExtenderListToDelete;

        /// <summary>
        /// Adds each selected available extender through AddExtenderToGroup, then sets Changed and
        /// rebuilds both lists, so the added extenders move from the available grid to the member
        /// grid.
        /// </summary>
        public ICommand AddExtenderToExtenderGroup
        {
            get
            {
                return new AlneVanCommand("ExtenderGroup",
                    () =>
                    {
                        foreach (ExtenderViewModelBase e in _selectedExtenderListToAdd.OfType<ExtenderViewModelBase>())
                        {
                            _selectedExtenderGroup.AddExtenderToGroup(e.BaseKvmExtender);
                        }
                        Changed = true;
                        RaisePropertyChanged("AvailableExtenders");
                        RaisePropertyChanged("ExtenderGroupMembers");
                    },
                    () => ((_selectedExtenderGroup != null) && (_selectedExtenderListToAdd != null) && (_selectedExtenderListToAdd.Count > 0)));
            }
        }

        /// <summary>
        /// Removes the selected members from the group's Extenders directly. Its action and
        /// can-execute check match RemoveExtenderFromExtenderGroup except for the order in which
        /// the two lists are raised.
        /// </summary>
        public ICommand AddToAvailableExtender
        {
            get
            {
                return new AlneVanCommand("ExtenderGroup",
                    () =>
                    {
                        foreach (ExtenderViewModelBase e in _selectedExtenderListToDelete.OfType<ExtenderViewModelBase>())
                        {
                            _selectedExtenderGroup.Extenders.Remove(e.BaseKvmExtender);
                        }
                        Changed = true;
                        RaisePropertyChanged("ExtenderGroupMembers");
                        RaisePropertyChanged("AvailableExtenders");
                    },
                    () => ((_selectedExtenderGroup != null) && (_selectedExtenderListToDelete != null) && (_selectedExtenderListToDelete.Count > 0)));
            }
        }

        public ICommand RemoveExtenderFromExtenderGroup
        {
            get
            {
                return new AlneVanCommand("ExtenderGroup",
                    () =>
                    {
                        // Removes each selected member's BaseKvmExtender from the group's
                        // Extenders, so it reappears in AvailableExtenders once the lists are
                        // raised.
                        foreach (ExtenderViewModelBase e in _selectedExtenderListToDelete.OfType<ExtenderViewModelBase>())
                        {
                            _selectedExtenderGroup.Extenders.Remove(e.BaseKvmExtender);
                        }
                        Changed = true;
                        RaisePropertyChanged("AvailableExtenders");
                        RaisePropertyChanged("ExtenderGroupMembers");
                    },
                    () => ((_selectedExtenderGroup != null) && (_selectedExtenderListToDelete != null) && (_selectedExtenderListToDelete.Count > 0)));
            }
        }

        #endregion

    }
}
