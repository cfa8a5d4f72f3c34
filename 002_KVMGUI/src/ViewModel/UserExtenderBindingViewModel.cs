/*
 * Edits which extenders and extender groups the selected user may access. Selecting a user
 * refreshes the derived lists and both commands. Each command opens a dialog seeded with the
 * user's current assignments. If the dialog returns true, the command applies the differences as
 * add and remove calls on the user and then saves through User.SaveUsers.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using GalaSoft.MvvmLight.Command;
using KVM.GUI.Localization;
using KVM.GUI.Utils;
using KVM.Protocol.Classes;
using KVM.Protocol.PermissionSystem;

namespace KVM.GUI.ViewModel
{
    /// <summary>
    /// View for creating and removing User - Extender or User - Group associate
    /// </summary>
    internal class UserExtenderBindingViewModel : KvmViewModelBase
    {
        public override string VmName => Strings.SidebarUserExtenderBinding;

        private User _selectedUser;


        /// <summary>
        /// Rebuilt as a new name-sorted collection on every read, and null while no user is
        /// selected.
        /// </summary>
        public ObservableCollection<ExtenderGroup> ExtenderGroupsOfUser =>
            _selectedUser == null
                ? null
                : new ObservableCollection<ExtenderGroup>(_selectedUser.AllowedExtenderGroups.OrderBy(eg => eg.Name));

        public User SelectedUser
        {
            get { return _selectedUser; }
            // Assigns without an equality check and announces both commands, so the view fetches
            // new command instances whose CanExecute reflects this user.
            set
            {
                _selectedUser = value;
                RaisePropertyChanged(nameof(ExtendersOfUser));
                RaisePropertyChanged(nameof(ExtenderGroupsOfUser));
                RaisePropertyChanged(nameof(BindExtenders));
                RaisePropertyChanged(nameof(BindExtenderGroups));
            }
        }

        /// <summary>
        /// Queries the user store and sorts by name on every read.
        /// </summary>
        public IList<User> AllUsers =>
            User.GetUsers().OrderBy(u => u.Name).ToList();




        /// <summary>
        /// Each read creates a new command, which can run only while a user is selected.
        /// </summary>
        public AlneVanCommand BindExtenders => new AlneVanCommand("UserExtBinding",
            () =>
            {
                var vm = new UserExtenderBindingExtViewModel(ExtendersOfUser);

                if (NavigationService.OpenDialogWindow(vm, false, true, 1600d, 800d))
                {
                    // Extenders are compared by BaseKvmExtender. Example: if the user has A and B
                    // and the dialog returns B and C, C is added here and A is removed below.
                    // ExtendersOfUser is recomputed per access, so the removal pass already sees
                    // C, which the dialog also holds.
                    vm.Extenders.Where(evm => !ExtendersOfUser.Select(_evm => _evm.BaseKvmExtender).Contains(evm.BaseKvmExtender))
                        .ToList()
                        .ForEach(e => _selectedUser.AddAllowedExtender(e.BaseKvmExtender));

                    ExtendersOfUser.Where(evm => !vm.Extenders.Select(_evm => _evm.BaseKvmExtender).Contains(evm.BaseKvmExtender))
                        .ToList()
                        .ForEach(e => _selectedUser.RemoveAllowedExtender(e.BaseKvmExtender));
                    User.SaveUsers();

                    RaisePropertyChanged(nameof(BindExtenders));
                    RaisePropertyChanged(nameof(ExtendersOfUser));
                    RaisePropertyChanged(nameof(SelectedUser));
                    RaisePropertyChanged(nameof(AllUsers));
                }               
            },
            () => _selectedUser != null);




        public AlneVanCommand BindExtenderGroups => new AlneVanCommand("UserExtBinding",
            () =>
            {
                var vm = new UserExtenderBindingExtGrpViewModel(ExtenderGroupsOfUser);

                if (NavigationService.OpenDialogWindow(vm, false, true, 1600d, 800d))
                {
                    // Groups are compared with Contains on the ExtenderGroup objects themselves,
                    // and ExtenderGroupsOfUser is rebuilt for each predicate call.
                    vm.ExtenderGroups.Where(evm => !ExtenderGroupsOfUser.Contains(evm))
                        .ToList()
                        .ForEach(eg => _selectedUser.AddAllowedExtenderGroup(eg));

                    ExtenderGroupsOfUser.Where(evm => !vm.ExtenderGroups.Contains(evm))
                        .ToList()
                        .ForEach(eg => _selectedUser.RemoveAllowedExtenderGroup(eg));
                    User.SaveUsers();

                    RaisePropertyChanged(nameof(BindExtenderGroups));
                    RaisePropertyChanged(nameof(ExtenderGroupsOfUser));
                    RaisePropertyChanged(nameof(AllUsers));
                    RaisePropertyChanged(nameof(SelectedUser));
                }
            },
            () => _selectedUser != null);


        /// <summary>
        /// Keeps the extender view models whose BaseKvmExtender the user is allowed, sorted by
        /// name; it returns a new list per read, or null without a user.
        /// </summary>
        public IList<ExtenderViewModelBase> ExtendersOfUser =>
            _selectedUser == null
                ? null
                : GetUIExtenderManager().AllExtenderViewModels.Where(ext => _selectedUser.AllowedExtenders.Contains(ext.BaseKvmExtender)).OrderBy(ext => ext.Name).ToList();
    }
}
