/*
 * Edits the member list of a glide-and-switch setup. AssociatedExtenders holds the members.
 * AvailableExtenders is computed from the extender manager's remote extender models on every read,
 * leaving out current members and inactive extenders. The grids report their selections through
 * the two selection-changed commands, which store the selected list and notify the matching add or
 * remove command so its enablement is re-checked. Adding and removing change AssociatedExtenders
 * in place, set Changed, and notify both lists so the available list is recomputed against the new
 * members.
 */
using GalaSoft.MvvmLight.Command;
using KVM.GUI.Localization;
using KVM.GUI.Utils;
using KVM.Protocol.Classes.Extender;
using KVM.Protocol.Classes.Features;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace KVM.GUI.ViewModel
{
    internal class MouseGlideSwitchBindViewModel : ChangeTrackingBaseViewModel
    {
        private IList _selectedExtenderListToAdd;
        private IList _selectedExtenderListToDelete;
        /// <summary>
        /// Backing list of members; the constructor fills it from the extenders passed in, and the
        /// add and remove commands change it in place.
        /// </summary>
        private ObservableCollection<IKvmExtender> _associatedextenders;

        public override string VmName
        {
            get { return Strings.MGSAssociateExtenders; }
        }

        public MouseGlideSwitchBindViewModel(List<IMouseGlideNSwitchExtender> extenders)
        {
            AssociatedExtenders = new ObservableCollection<IKvmExtender>(extenders);
        }

        public ObservableCollection<IKvmExtender> AssociatedExtenders
        {
            get
            {
                return _associatedextenders;
            }
            private set
            {
                Set(ref _associatedextenders, value, false, "AssociatedExtenders");
            }
        }

        public ObservableCollection<IKvmExtender> AvailableExtenders
        {
            get
            {
                // An active remote extender that is already a member is dropped by the Contains
                // check, and an inactive one is dropped by the Active check, so only active
                // non-members are offered, sorted by Name.
                return new ObservableCollection<IKvmExtender>(
                    GetUIExtenderManager()
                        .GetRemoteExtenderModels(false, false)
                             .Where(ext => !_associatedextenders.Contains(ext.BaseKvmExtender) && ext.BaseKvmExtender.Active)
                             .Select(ext => ext.BaseKvmExtender)
                             .OrderBy(ext => ext.Name));
            }
        }

        public RelayCommand<IList> DataGrid_AvailableExtenders_SelectionChangedCommand
        {
            get
            {
                return new RelayCommand<IList>(
                    items =>
                    {
                        if (items != null)
                        {
                            // Stored only when not null, so a null report keeps the earlier
                            // selection.
                            _selectedExtenderListToAdd = items;
                            RaisePropertyChanged("AddExtenderToMGS");
                        }
                    }
                    );
            }
        }

        public RelayCommand<IList> DataGrid_ExtenderGroupMembers_SelectionChangedCommand
        {
            get
            {
                return new RelayCommand<IList>(
                    items =>
                    {
                        if (items != null)
                        {
                            _selectedExtenderListToDelete = items;
                            RaisePropertyChanged("RemoveExtenderFromMGS");
                        }
                    }
                    );
            }
        }

        public AlneVanCommand AddExtenderToMGS
        {
            get
            {
                return new AlneVanCommand("MSGBind", () =>
                    {
                        // OfType skips any selected item that does not implement
                        // IMouseGlideNSwitchExtender, so such items are never added.
                        foreach (IMouseGlideNSwitchExtender e in _selectedExtenderListToAdd.OfType<IMouseGlideNSwitchExtender>())
                        {
                            AssociatedExtenders.Add(e);
                        }

                        Changed = true;
                        RaisePropertyChanged("AssociatedExtenders");
                        // AvailableExtenders must be notified because it is filtered against the
                        // members; after an add, the new members drop out of it.
                        RaisePropertyChanged("AvailableExtenders");
                    },
                    () =>
                    {
                        return _selectedExtenderListToAdd != null && _selectedExtenderListToAdd.Count > 0;
                    }
                );
            }
        }

        public AlneVanCommand RemoveExtenderFromMGS
        {
            get
            {
                return new AlneVanCommand("MSGBind", () =>
                    {
                        // The loop always removes the first selected entry and ends only once the
                        // selection list is empty. This code never removes from that list itself,
                        // so it relies on the list shrinking as members leave AssociatedExtenders.
                        while (_selectedExtenderListToDelete.Count > 0)
                        {
                            AssociatedExtenders.Remove(_selectedExtenderListToDelete[0] as IMouseGlideNSwitchExtender);
                        }
                        Changed = true;
                        RaisePropertyChanged("AssociatedExtenders");
                        RaisePropertyChanged("AvailableExtenders");
                    },
                    () =>
                    {
                        // Enabled only after the member grid has reported a non-empty selection.
                        return _selectedExtenderListToDelete != null && _selectedExtenderListToDelete.Count > 0;
                    }
                );
            }
        }
    }
}
