/*
 * Lists the users from the authority store and lets an operator add, edit and remove them, and
 * edit their favourite extenders, through dialog view models. Each dialog result is written back
 * onto the User objects, group membership is kept in line with the admin flag, and the user store
 * is saved. Users is rebuilt from the store on every read, so raising its change after an edit
 * reloads the list. The selection setter likewise raises the commands so their can-execute checks
 * are redone.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Input;
using KVM.Protocol.PermissionSystem;
using KVM.GUI.Localization;
using KVM.GUI.Utils;
using KVM.Protocol.Classes;

namespace KVM.GUI.ViewModel
{
    internal class UserSettingsViewModel : KvmViewModelBase
    {
        private User _selectedUser;

        public override string VmName => Strings.SidebarUserSettings;

        public UserSettingsViewModel()
        {

        }

        /// <summary>
        /// Builds a new collection on each access rather than keeping one, so it mirrors the store
        /// as of that read.
        /// </summary>
        public ObservableCollection<User> Users => new ObservableCollection<User>(Authority.GetUsers());

        public IList<UserRole> AddUserAllUserRoles => UserRole.GetAllUserRoles();

        public ICommand AddUser
            => new AlneVanCommand("adduser", () =>
            {
                UserSettingsEditViewModel vm = new UserSettingsEditViewModel();
                if (NavigationService.OpenDialogWindow(vm))
                {
                    User u;
                    try
                    {
                        u = new User(0, vm.Username, "")
                        {
                            Password = vm.Password,
                            Role = vm.UserRole,
                            IsAdmin = vm.IsAdmin
                        };
                    }
                    catch (System.ArgumentException ex)
                    {
                        // The name is already taken by a user or a group.
                        NavigationService.ShowMessageBox(ex.Message, "User Error", KvmMessageBoxButtons.Ok);
                        return;
                    }
                    // A user belongs to exactly one of the admins and users groups, chosen from
                    // the admin flag the user took (the licence may refuse the dialog's).
                    if (u.IsAdmin)
                    {
                        u.JoinGroup(Group.GetAdminsGroup());
                    }
                    else
                    {
                        u.JoinGroup(Group.GetUsersGroup());
                    }
                    User.SaveUsers();
                }
                // Runs whether or not the dialog was confirmed, so the list is reloaded even after
                // a cancel.
                RaisePropertyChanged(() => Users);
                RaisePropertyChanged(() => AddUser);
            });

        public ICommand EditUser
            => new AlneVanCommand("adduser", () =>
            {
                UserSettingsEditViewModel vm = new UserSettingsEditViewModel(_selectedUser.Id, _selectedUser.Name, _selectedUser.IsAdmin, _selectedUser.Role);
                if (NavigationService.OpenDialogWindow(vm))
                {
                    // An empty password box means the stored password stays as it is.
                    if (!string.IsNullOrEmpty(vm.Password))
                    {
                        _selectedUser.Password = vm.Password;
                    }
                    _selectedUser.Role = vm.UserRole;
                    _selectedUser.Name = vm.Username;
                    _selectedUser.IsAdmin = vm.IsAdmin;
                    // Leaving the opposite group before joining keeps the user in just one of the
                    // two groups when the admin flag flips.
                    if (_selectedUser.IsAdmin)
                    {
                        _selectedUser.LeaveGroup(Group.GetUsersGroup());
                        _selectedUser.JoinGroup(Group.GetAdminsGroup());
                    }
                    else
                    {
                        _selectedUser.LeaveGroup(Group.GetAdminsGroup());
                        _selectedUser.JoinGroup(Group.GetUsersGroup());
                    }
                    User.SaveUsers();
                }
                RaisePropertyChanged(() => Users);
                RaisePropertyChanged(() => EditUser);
            }, () => _selectedUser != null);

        public ICommand RemoveUser
            => new AlneVanCommand("adduser", () =>
            {
                // The user with id 1 is never removed, matching the edit dialog that also locks
                // its admin flag.
                if(_selectedUser != null && _selectedUser.Id != 1)
                {
                    Authority.RemoveAuthority(_selectedUser);
                    User.SaveUsers();
                    RaisePropertyChanged(() => Users);
                }
            }, () => _selectedUser != null);

        public AlneVanCommand EditFavorites
            => new AlneVanCommand("userfavs", () =>
            {
                if(_selectedUser != null)
                {
                    // The dialog is given this copy, and after it closes the old and new lists are
                    // compared by Extender to apply the differences.
                    List<ExtenderFavourite> extenders = new List<ExtenderFavourite>(_selectedUser.FavouriteExtenders);
                    UserSettingsFavoritesViewModel vm = new UserSettingsFavoritesViewModel(extenders);
                    if (NavigationService.OpenDialogWindow(vm, false, true, 1600, 800))
                    {
                        // Removal comes first because the reindexing loop below uses First, which
                        // throws if one of the user's favourites is missing from the dialog's
                        // list. Example: with favourites A and B and a dialog result of B and C, A
                        // is removed here, B takes its new index next, and C is added last.
                        foreach (ExtenderFavourite ext in new List<ExtenderFavourite>(extenders.Where(e => !vm.Extenders.Any(f => e.Extender == f.Extender))))
                        {
                            _selectedUser.RemoveFavouriteExtender(ext.Extender);
                        }
                        foreach (ExtenderFavourite fav in _selectedUser.FavouriteExtenders)
                        {
                            ExtenderFavourite vmfav = vm.Extenders.First(f => f.Extender == fav.Extender);
                            fav.Index = vmfav.Index;
                        }
                        // Only favourites the user did not have before are added, each with the
                        // index chosen in the dialog.
                        foreach (ExtenderFavourite fav in new List<ExtenderFavourite>(vm.Extenders.Where(f => !extenders.Any(e => e.Extender == f.Extender))))
                        {
                            _selectedUser.AddFavouriteExtender(fav.Extender, fav.Index);
                        }
                    }
                }
            }, () => SelectedUser != null);

        public User SelectedUser
        {
            get { return _selectedUser; }
            set
            {
                // Raising the three commands makes the view fetch new command instances whose
                // can-execute checks see the new selection.
                _selectedUser = value;
                RaisePropertyChanged(() => EditUser);
                RaisePropertyChanged(() => RemoveUser);
                RaisePropertyChanged(() => EditFavorites);
            }
        }
    }
}
