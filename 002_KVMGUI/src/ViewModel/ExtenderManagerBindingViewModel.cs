/*
 * Lets the user move extenders between an available list and an associated list. The constructor
 * copies both input lists into private collections. The public list properties hand out freshly
 * sorted copies, so the view only sees a change after a property-changed notification. Each data
 * grid reports its selection through a selection-changed command, which stores the selected items
 * and notifies both move commands so the view fetches new command objects and re-checks whether
 * they can run. Running a move command shifts the stored items from one collection to the other
 * and sets Changed.
 */
using GalaSoft.MvvmLight.CommandWpf;
using KVM.GUI.Localization;
using KVM.GUI.Utils;
using KVM.Protocol.Classes.Extender;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace KVM.GUI.ViewModel
{
    internal class ExtenderManagerBindingViewModel : ChangeTrackingBaseViewModel
    {
        /// <summary>
        /// Working sets for the move commands; they are filled by the constructor, so the caller's
        /// lists are not changed when extenders are moved.
        /// </summary>
        private ObservableCollection<BaseKvmExtender> _availableExtenders;
        private ObservableCollection<BaseKvmExtender> _associatedExtenders;
        /// <summary>
        /// Hold the IList last reported by each grid; they stay null until that grid first reports
        /// a selection, which keeps the matching move command disabled.
        /// </summary>
        private IList _selectedExtenderListToAdd;
        private IList _selectedExtenderListToDelete;


        public override string VmName
        {
            get { return Strings.SettingsExtenderToManager; }
        }

        public ExtenderManagerBindingViewModel(IList<BaseKvmExtender> availableExtenders, IList<BaseKvmExtender> associatedExtenders)
        {
            _availableExtenders = new ObservableCollection<BaseKvmExtender>(availableExtenders);
            _associatedExtenders = new ObservableCollection<BaseKvmExtender>(associatedExtenders);
        }

        public ObservableCollection<BaseKvmExtender> AvailableExtenders
        {
            get
            {
                // A new collection sorted by DisplayName is built on each read, so adding to the
                // returned collection does not reach _availableExtenders.
                return new ObservableCollection<BaseKvmExtender>(_availableExtenders.OrderBy(ext => ext.DisplayName));
            }
        }

        public ObservableCollection<BaseKvmExtender> AssociatedExtenders
        {
            get
            {
                return new ObservableCollection<BaseKvmExtender>(_associatedExtenders.OrderBy(ext => ext.DisplayName));
            }
        }

        public RelayCommand<IList> DataGrid_AvailableExtenders_SelectionChangedCommand
        {
            get
            {
                return new RelayCommand<IList>(
                    items =>
                    {
                        // A null selection is ignored, so the previously stored selection stays in
                        // effect.
                        if (items != null)
                        {
                            _selectedExtenderListToAdd = items;
                            RaisePropertyChanged("AddToAssociatedExtenders");
                            RaisePropertyChanged("RemoveFromAssociatedExtenders");
                        }
                    });
            }
        }

        public RelayCommand<IList> DataGrid_AssociatedExtenders_SelectionChangedCommand
        {
            get
            {
                return new RelayCommand<IList>(
                    items =>
                    {
                        if (items != null)
                        {
                            _selectedExtenderListToDelete = items;
                            RaisePropertyChanged("AddToAssociatedExtenders");
                            RaisePropertyChanged("RemoveFromAssociatedExtenders");
                        }
                    });
            }
        }

        public AlneVanCommand AddToAssociatedExtenders
        {
            get
            {
                return new AlneVanCommand("ExtenderBinding", () =>
                    {
                        // Each selected item is added to the associated set and removed from the
                        // available set. For example, two extenders selected in the available grid
                        // both move in one run.
                        foreach (object ext in _selectedExtenderListToAdd)
                        {
                            _associatedExtenders.Add(ext as BaseKvmExtender);
                            _availableExtenders.Remove(ext as BaseKvmExtender);
                        }

                        Changed = true;
                        // Notifying the command property makes the view read a new command, so its
                        // CanExecute is evaluated again; the two list notifications make the view
                        // rebuild both sorted copies.
                        RaisePropertyChanged("AddToAssociatedExtenders");
                        RaisePropertyChanged("AssociatedExtenders");
                        RaisePropertyChanged("AvailableExtenders");
                    },
                    () =>
                    {
                        // Enabled only after the available grid has reported a non-empty
                        // selection.
                        return _selectedExtenderListToAdd != null && _selectedExtenderListToAdd.Count > 0;
                    });
            }
        }

        public AlneVanCommand RemoveFromAssociatedExtenders
        {
            get
            {
                return new AlneVanCommand("ExtenderBinding", () =>
                    {
                        // Mirror of the add command: each selected associated item goes back to
                        // the available set.
                        foreach (object ext in _selectedExtenderListToDelete)
                        {
                            _availableExtenders.Add(ext as BaseKvmExtender);
                            _associatedExtenders.Remove(ext as BaseKvmExtender);
                        }

                        Changed = true;
                        RaisePropertyChanged("RemoveFromAssociatedExtenders");
                        RaisePropertyChanged("AssociatedExtenders");
                        RaisePropertyChanged("AvailableExtenders");
                    },
                () =>
                    {
                        return _selectedExtenderListToDelete != null && _selectedExtenderListToDelete.Count > 0;
                    }
                );

            }
        }
    }
}
