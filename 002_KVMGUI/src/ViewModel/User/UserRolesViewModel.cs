/*
 * Lists the user roles and lets the user create, edit and delete them, saving the whole set to
 * userroles.xml in the base folder after each command. Create and edit both go through
 * OpenEditView, which opens a dialog seeded from a role and then either adds a new role or updates
 * the given one, depending on whether its ID is empty. AllUserRoles builds a new collection from
 * the store on every read, so raising its notification is enough to refresh the list.
 */
using System;
using System.Collections.ObjectModel;
using GalaSoft.MvvmLight.CommandWpf;
using KVM.Protocol;
using KVM.Protocol.PermissionSystem;
using KVM.GUI.Localization;
using KVM.GUI.Utils;

namespace KVM.GUI.ViewModel.Users
{
    internal class UserRolesViewModel : KvmViewModelBase
    {
        public override string VmName
        {
            get { return Strings.UserRoles; }
        }

        private UserRole _selectedUserRole;

        public UserRolesViewModel()
        {
            // Nothing selected at first, so edit and delete start disabled.
            _selectedUserRole = null;
        }

        public ObservableCollection<UserRole> AllUserRoles
        {
            get
            {
                return new ObservableCollection<UserRole>(UserRole.GetAllUserRoles());
            }
        }

        public UserRole SelectedUserRole
        {
            get { return _selectedUserRole; }
            set
            {
                _selectedUserRole = value;
                RaisePropertyChanged("SelectedUserRole");
                // Raising the command properties makes bindings fetch new command objects, which
                // re-check whether a role is selected.
                RaisePropertyChanged("EditUserRole");
                RaisePropertyChanged("DeleteUserRole");
            }
        }

        private void OpenEditView(UserRole role)
        {
            UserRolesEditViewModel viewmodel = new UserRolesEditViewModel(role.Name, role.SecurityLevel);
            // If the dialog is not confirmed, the role is left untouched.
            bool confirmed = NavigationService.OpenDialogWindow(viewmodel, false, false);
            if(confirmed)
            {
                // An empty ID marks the placeholder from CreateNewUserRole: it is replaced by a
                // new role with a fresh ID and added to the store, while an existing role is
                // edited in place.
                if(role.ID == Guid.Empty)
                {
                    role = new UserRole(Guid.NewGuid(), viewmodel.Name, viewmodel.SecurityLevel);
                    UserRole.AddUserRole(role);
                }
                else
                {
                    role.Name = viewmodel.Name;
                    role.SecurityLevel = viewmodel.SecurityLevel;
                }

                RaisePropertyChanged("AllUserRoles");
                RaisePropertyChanged("SelectedUserRole");
                RaisePropertyChanged("EditUserRole");
                RaisePropertyChanged("DeleteUserRole");
            }
        }

        public AlneVanCommand CreateNewUserRole
        {
            get
            {
                return new AlneVanCommand("userrole",
                    () =>
                    {
                        // Placeholder for a new role with the default security level; its empty ID makes
                        // OpenEditView add it instead of editing in place.
                        OpenEditView(new UserRole(Guid.Empty, string.Empty, UserRole.C_Default_SecurityLevel));
                        // Saves after the dialog closes, whether or not it was confirmed.
                        UserRole.SaveUserRoles(GlobalSettings.BaseFolderPath, "userroles.xml");
                    });
            }
        }

        public AlneVanCommand EditUserRole
        {
            get
            {
                return new AlneVanCommand("userrole",
                    () =>
                    {
                        OpenEditView(_selectedUserRole);
                        UserRole.SaveUserRoles(GlobalSettings.BaseFolderPath, "userroles.xml");
                    }, 
                    () => SelectedUserRole != null);
            }
        }

        public AlneVanCommand DeleteUserRole
        {
            get
            {
                return new AlneVanCommand("userrole",
                    () =>
                    {
                        // Guards against no selection and against a role with an empty ID.
                        if (_selectedUserRole != null && _selectedUserRole.ID != Guid.Empty)
                        {
                            // A role still assigned to any user is kept; the command returns
                            // without a message and without saving.
                            if (UserRole.IsAssignedToAnyUser(_selectedUserRole))
                            {
                                return;
                            }

                            UserRole.DeleteUserRole(_selectedUserRole);
                            RaisePropertyChanged("AllUserRoles");
                            UserRole.SaveUserRoles(GlobalSettings.BaseFolderPath, "userroles.xml");                            
                        }
                    }, 
                    () => SelectedUserRole != null);
            }
        }
    }
}
