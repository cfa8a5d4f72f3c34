/*
 * Lets the user create, edit and delete multihead groups and pair a local group with a remote one.
 * It keeps no list of its own and works on MultiheadGroup's static store. Each command is built
 * anew on every read; every command except create acts on _selectedMultiheadGroup. After any
 * change, GroupsChanged raises the group list and the selection-dependent properties again and
 * asks the UI extender manager to redo the layouts. Create and edit follow one path: the edit
 * dialog, a name check, then SetMembers copies name, type, alignment and member order into the
 * group before it is stored.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Controls;
using System.Windows.Data;
using KVM.GUI.Localization;
using KVM.GUI.Utils;
using KVM.Protocol.Classes;
using KVM.Protocol.Classes.Extender;
using KVM.Utilities;

namespace KVM.GUI.ViewModel
{
    /// <summary>
    /// Sidebar page of the multihead groups: create, edit and delete them, and pair a local group
    /// with a remote group as static partners.
    /// </summary>
    internal class MultiheadGroupsViewModel : KvmViewModelBase
    {
        private MultiheadGroup _selectedMultiheadGroup;

        public override string VmName
        {
            get { return Strings.SidebarMultiheadGroups; }
        }

        /// <summary>
        /// A new collection on every read; raising AllMultiheadGroups reloads the list.
        /// </summary>
        public ObservableCollection<MultiheadGroup> AllMultiheadGroups
        {
            get { return new ObservableCollection<MultiheadGroup>(MultiheadGroup.GetAllMultiHeadGroups()); }
        }

        public MultiheadGroup SelectedMultiheadGroup
        {
            get { return _selectedMultiheadGroup; }
            set
            {
                Set(ref _selectedMultiheadGroup, value);
                // The partner name and the commands' can-execute checks read the selection, so
                // they are raised again on every set, even when Set saw no change.
                RaiseSelectionDependants();
            }
        }

        public string StaticPartnerDisplayName
        {
            // Null when nothing is selected or the selected group has no static partner.
            get { return _selectedMultiheadGroup?.StaticPartner?.DisplayName; }
        }

        private void RaiseSelectionDependants()
        {
            RaisePropertyChanged(nameof(StaticPartnerDisplayName));
            // The command getters build a new command on each read, so raising them makes bindings
            // fetch a command whose can-execute check sees the new selection.
            RaisePropertyChanged(nameof(EditMultiheadGroupCommand));
            RaisePropertyChanged(nameof(DeleteMultiheadGroupCommand));
            RaisePropertyChanged(nameof(SelectStaticPartnerCommand));
            RaisePropertyChanged(nameof(RemoveStaticPartnerCommand));
        }

        /// <summary>
        /// The layouts show a multihead group as one tile, so they are laid out again.
        /// </summary>
        private void GroupsChanged()
        {
            RaisePropertyChanged(nameof(AllMultiheadGroups));
            RaiseSelectionDependants();
            GetUIExtenderManager().UpdateLayoutRequested(this, new UpdateUILayoutEventArgs(true, true));
        }

        /// <summary>
        /// False (and says so) when another group has the name already.
        /// </summary>
        private static bool IsNameFree(string name, MultiheadGroup own)
        {
            // The edited group itself is skipped, so it may keep its own name; for a new group own
            // is null, so every existing group counts. The string comparison is ordinal, so names
            // that differ only in case do not clash.
            if (MultiheadGroup.GetAllMultiHeadGroups().Any(g => g != own && g.Name == name))
            {
                NavigationService.ShowMessageBox(Strings.MHCreateNewErrorMessage, Strings.MultiheadGroup);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Puts the dialog's members into the group, numbered from 1 in their order; extenders no
        /// longer listed leave it.
        /// </summary>
        private static void SetMembers(MultiheadGroup mhg, MultiheadGroupEditViewModel vm)
        {
            mhg.Name = vm.GroupName;
            mhg.Type = vm.GroupType;
            // 1 means vertical and 0 anything else; the edit command reads it back with Alignment
            // == 1.
            mhg.Alignment = vm.IsVertical ? 1 : 0;
            List<BaseKvmExtender> members = vm.MultiheadGroupMembers.Select(m => m.BaseKvmExtender).ToList();
            // Removal runs before renumbering. For example, with A, B and C in the group and C, A
            // in the dialog, B leaves, C gets index 1 and A gets index 2.
            foreach (BaseKvmExtender left in mhg.GetActualExtenders().OfType<BaseKvmExtender>().Where(e => !members.Contains(e)))
            {
                left.RemoveFromMultiheadGroup();
            }
            for (int i = 0; i < members.Count; i++)
            {
                members[i].SetMultiheadGroup(mhg, i + 1);
            }
        }

        /// <summary>
        /// Unpairs the group and its static partner group.
        /// </summary>
        private static void ResetStaticPartners(MultiheadGroup mhg)
        {
            // Both sides are reset, so neither group is left pointing at the other; a group that
            // is not in static partner mode is left as it is.
            if (mhg.IsStaticPartnerMode)
            {
                (mhg.StaticPartner as MultiheadGroup)?.ResetStaticPartner();
                mhg.ResetStaticPartner();
            }
        }

        public AlneVanCommand CreateMultiheadGroupCommand
        {
            get
            {
                return new AlneVanCommand("MultiheadGroup", () =>
                {
                    var vm = new MultiheadGroupEditViewModel();
                    // The name is checked only after the dialog is confirmed; if it is taken, the
                    // message is shown and no group is created.
                    if (NavigationService.OpenDialogWindow(vm, false, true, 1600, 800) && IsNameFree(vm.GroupName, null))
                    {
                        var mhg = new MultiheadGroup { ID = Guid.NewGuid() };
                        // Members, name and type are set before Add, so the group is complete when
                        // it enters the store.
                        SetMembers(mhg, vm);
                        MultiheadGroup.Add(mhg);
                        // Selected before GroupsChanged, so the dependants raised there already
                        // refer to the new group.
                        SelectedMultiheadGroup = mhg;
                        GroupsChanged();
                    }
                });
            }
        }

        public AlneVanCommand EditMultiheadGroupCommand
        {
            get
            {
                return new AlneVanCommand("MultiheadGroup", () =>
                {
                    MultiheadGroup mhg = _selectedMultiheadGroup;
                    // Takes the UI's view models of the group's extenders, ordered by their
                    // current group index, so the dialog opens with the existing order.
                    IEnumerable<ExtenderViewModelBase> members = GetUIExtenderManager().AllExtenderViewModels
                        .Where(evm => mhg.Extenders.Contains(evm.BaseKvmExtender))
                        .OrderBy(evm => evm.BaseKvmExtender.MultiheadGroupIndex);
                    var vm = new MultiheadGroupEditViewModel(mhg.Name, members, mhg.Type, mhg.Alignment == 1);
                    if (NavigationService.OpenDialogWindow(vm, false, true, 1600, 800) && IsNameFree(vm.GroupName, mhg))
                    {
                        SetMembers(mhg, vm);
                        // An existing group is written back with AddOrUpdateDatabase rather than
                        // Add.
                        MultiheadGroup.AddOrUpdateDatabase(mhg);
                        GroupsChanged();
                    }
                },
                () => _selectedMultiheadGroup != null);
            }
        }

        public AlneVanCommand DeleteMultiheadGroupCommand
        {
            get
            {
                return new AlneVanCommand("MultiheadGroup", () =>
                {
                    MultiheadGroup mhg = _selectedMultiheadGroup;
                    if (NavigationService.ShowMessageBox(Strings.DelMHGroup, mhg.Name, KvmMessageBoxButtons.YesNo) == KvmMessageBoxResult.Yes)
                    {
                        // Unpaired first, so the partner group is not left paired with a group
                        // that no longer exists; then every member leaves before the group is
                        // deleted.
                        ResetStaticPartners(mhg);
                        foreach (BaseKvmExtender member in mhg.GetActualExtenders().OfType<BaseKvmExtender>())
                        {
                            member.RemoveFromMultiheadGroup();
                        }
                        MultiheadGroup.Delete(mhg);
                        // Cleared so no command or partner name refers to the deleted group.
                        SelectedMultiheadGroup = null;
                        GroupsChanged();
                    }
                },
                () => _selectedMultiheadGroup != null);
            }
        }

        /// <summary>
        /// Pairs the group with a group of the other type; their extenders become static partners
        /// index by index.
        /// </summary>
        public AlneVanCommand SelectStaticPartnerCommand
        {
            get
            {
                return new AlneVanCommand("MultiheadGroup", () =>
                {
                    MultiheadGroup mhg = _selectedMultiheadGroup;
                    var selectVm = new SelectObjectsViewModel<MultiheadGroup>(Strings.MHSelectStaticPartnerWindowTitle,
                        Strings.MHSelectStaticPartnerWindowDescriptionText, Strings.MHSelectSP, false);
                    // Only groups of another type are offered, which also rules out the group
                    // itself.
                    selectVm.SetAllObjects(MultiheadGroup.GetAllMultiHeadGroups().Where(g => g.Type != mhg.Type));
                    selectVm.DataGridColumnDefinitions = new List<DataGridTextColumn>
                    {
                        new DataGridTextColumn { Header = Strings.MHName, IsReadOnly = true, Binding = new Binding(nameof(MultiheadGroup.Name)) },
                        new DataGridTextColumn { Header = Strings.MHExtenderCount, IsReadOnly = true, Binding = new Binding(nameof(MultiheadGroup.ExtenderCount)) }
                    };
                    // Null when the dialog returns nothing or an empty selection; only the first
                    // chosen group is used.
                    MultiheadGroup partner = NavigationService.ShowSelectObjectsListViewWindow(selectVm)?.FirstOrDefault();
                    if (partner != null)
                    {
                        // Each group is pointed at the other, matching the two-sided reset in
                        // ResetStaticPartners.
                        mhg.SetStaticPartner(partner);
                        partner.SetStaticPartner(mhg);
                        GroupsChanged();
                    }
                },
                () => _selectedMultiheadGroup != null);
            }
        }

        public AlneVanCommand RemoveStaticPartnerCommand
        {
            get
            {
                return new AlneVanCommand("MultiheadGroup", () =>
                {
                    // Offered only while the selected group is in static partner mode, as the
                    // can-execute check below requires.
                    ResetStaticPartners(_selectedMultiheadGroup);
                    GroupsChanged();
                },
                () => _selectedMultiheadGroup != null && _selectedMultiheadGroup.IsStaticPartnerMode);
            }
        }
    }
}
