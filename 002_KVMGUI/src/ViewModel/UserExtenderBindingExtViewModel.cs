/*
 * Edits the list of extenders bound to a user in a dialog. The constructor copies the given view
 * models into its own collection, exposed as Extenders, and AvailableExtenders holds every other
 * extender view model from the UI extender manager. Two selection-changed commands store the
 * grids' selected lists. The add and remove commands move entries between the two sides, set
 * Changed and raise the lists again.
 */
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using GalaSoft.MvvmLight.CommandWpf;
using KVM.GUI.Controls;
using KVM.GUI.Localization;
using KVM.Protocol.Classes.Extender;
using KVM.GUI.Utils;

namespace KVM.GUI.ViewModel
{
    internal class UserExtenderBindingExtViewModel : ChangeTrackingBaseViewModel
    {
        public override string VmName
        {
            get
            {
                return Strings.UserExtBindExt;
            }
        }

        private ObservableCollection<ExtenderViewModelBase> _extenders;
        /// <summary>
        /// The list is copied into a new ObservableCollection, so adds and removes do not change
        /// the caller's list; the result is read back from Extenders.
        /// </summary>
        public UserExtenderBindingExtViewModel(IList<ExtenderViewModelBase> extenders)
        {
            _extenders = new ObservableCollection<ExtenderViewModelBase>(extenders);
            RaisePropertyChanged("Extenders");
            RaisePropertyChanged("AvailableExtenders");
        }

        private IList _selectedExtenderListToAdd;
        private IList _selectedExtenderListToDelete;

        /// <summary>
        /// Rebuilt on each read and compared by BaseKvmExtender rather than by view model instance,
        /// so a different view model wrapping an already bound extender is still left out. The
        /// result is sorted by Name.
        /// </summary>
        public ObservableCollection<ExtenderViewModelBase> AvailableExtenders
        {
            get
            {
                return new ObservableCollection<ExtenderViewModelBase>(
                         GetUIExtenderManager().AllExtenderViewModels
                         .Where(ext => !Extenders.Select(_evm => _evm.BaseKvmExtender).Contains(ext.BaseKvmExtender))
                         .OrderBy(ext => ext.Name).ToList());
            }
        }

        public ObservableCollection<ExtenderViewModelBase> Extenders
        {
            get { return _extenders; }
        }

        #region COMMANDS

        /// <summary>
        /// Stores the available grid's selection and makes both command properties be read again,
        /// so their can-execute checks see it; a null list is ignored.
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
                        RaisePropertyChanged("AddExtenderToUser");
                        RaisePropertyChanged("RemoveExtenderFromUser");
                    }
                });
            }
        }

        /// <summary>
        /// Does the same for the grid of bound extenders, whose selection feeds
        /// RemoveExtenderFromUser.
        /// </summary>
        public RelayCommand<IList> DataGrid_ExtendersOfUser_SelectionChangedCommand
        {
            get
            {
                return new RelayCommand<IList>(items =>
                {
                    if (items != null)
                    {
                        _selectedExtenderListToDelete = items;
                        RaisePropertyChanged("AddExtenderToUser");
                        RaisePropertyChanged("RemoveExtenderFromUser");
                    }
                });
            }
        }

        /// <summary>
        /// Appends each selected available view model, then raises AddExtenderToUser so its
        /// can-execute check runs again.
        /// </summary>
        public AlneVanCommand AddExtenderToUser
        {
            get
            {
                return new AlneVanCommand("UserExtBinding",
                    () =>
                    {
                        foreach (ExtenderViewModelBase e in _selectedExtenderListToAdd.OfType<ExtenderViewModelBase>())
                        {
                            _extenders.Add(e);
                        }
                        Changed = true;
                        RaisePropertyChanged("AvailableExtenders");
                        RaisePropertyChanged("Extenders");
                        RaisePropertyChanged("AddExtenderToUser");
                    },
                    () => (_selectedExtenderListToAdd != null && _selectedExtenderListToAdd.Count > 0));
            }
        }

        public AlneVanCommand RemoveExtenderFromUser
        {
            get
            {
                return new AlneVanCommand("UserExtBinding",
                    () =>
                    {
                        // Reads element 0 until the stored list is empty. The loop ends only if
                        // each removal from _extenders also drops that item from the stored
                        // selection, as happens when that list is the selection of the grid bound
                        // to Extenders.
                        while (_selectedExtenderListToDelete.Count > 0)
                        {
                            _extenders.Remove(_selectedExtenderListToDelete[0] as ExtenderViewModelBase);
                        }
                        Changed = true;
                        RaisePropertyChanged("AvailableExtenders");
                        RaisePropertyChanged("Extenders");
                        RaisePropertyChanged("RemoveExtenderFromUser");
                    },
                    () => (_selectedExtenderListToDelete != null && _selectedExtenderListToDelete.Count > 0));
            }
        }

        #endregion

    }
}
