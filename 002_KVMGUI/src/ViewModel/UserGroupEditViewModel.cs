/*
 * Edits a user group's name and member list in a dialog. One constructor starts an empty new
 * group, the other wraps an existing name and member collection, and IsNew tells them apart.
 * AvailableUsers holds the users from Authority.GetUsers() that are not members. The add and
 * remove commands move the users chosen in the two grids between the sides, set Changed and raise
 * both lists. The selection-changed commands must run before add or remove can execute, because
 * they supply the stored selection lists.
 */
using System.Collections;
using System.Collections.ObjectModel;
using System.Linq;
using GalaSoft.MvvmLight.CommandWpf;
using KVM.GUI.Utils;
using KVM.GUI.Localization;
using KVM.Protocol.PermissionSystem;

namespace KVM.GUI.ViewModel
{
    internal class UserGroupEditViewModel : ChangeTrackingBaseViewModel
    {
        public override string VmName
        {
            get
            {
                return Strings.UserGroupEdit;
            }
        }

        private IList _selectedUserListToAdd;
        private IList _selectedUserListToDelete;

        private bool _isnew;

        private string _groupname;
        private ObservableCollection<User> _groupmember;

        /// <summary>
        /// Starts a new group with an empty name, an empty member collection owned by this view
        /// model, and IsNew set to true.
        /// </summary>
        public UserGroupEditViewModel()
        {
            _groupname = "";
            _groupmember = new ObservableCollection<User>();
            _isnew = true;

            RaisePropertyChanged("GroupName");
            RaisePropertyChanged("UserGroupMembers");
            RaisePropertyChanged("AvailableUsers");
        }

        /// <summary>
        /// The member collection is stored as given, not copied, so adds and removes change the
        /// caller's collection directly and nothing here reverts them.
        /// </summary>
        public UserGroupEditViewModel(string name, ObservableCollection<User> member)
        {
            _groupname = name;
            _groupmember = member;
            _isnew = false;

            RaisePropertyChanged("GroupName");
            RaisePropertyChanged("UserGroupMembers");
            RaisePropertyChanged("AvailableUsers");
        }

        #region PROPERTIES

        public string GroupName
        {
            get { return _groupname; }
            set 
            {
                // Changed is set only when the name really differs, so assigning the same text
                // does not mark the dialog as edited.
                if (value != _groupname)
                {
                    _groupname = value;
                    Changed = true;
                    RaisePropertyChanged("GroupName");
                }
            }
        }

        public bool IsNew
        {
            get { return _isnew; }
        }

        /// <summary>
        /// Rebuilt on each read, and with no member collection every user is available. Example:
        /// users C, A and B with B a member give A, C.
        /// </summary>
        public ObservableCollection<User> AvailableUsers
        {
            get
            {
                return new ObservableCollection<User>(
                         Authority.GetUsers().Where(u => _groupmember == null || !_groupmember.Contains(u))
                         .OrderBy(u => u.Name).ToList());
            }
        }

        public ObservableCollection<User> UserGroupMembers
        {
            get { return _groupmember; }
        }

        #endregion

        #region COMMANDS

        public RelayCommand<IList> DataGrid_AvailableUsers_SelectionChangedCommand
        {
            get
            {
                // Stores the available grid's selection and re-raises both commands so their
                // can-execute checks see it; a null list is ignored.
                return new RelayCommand<IList>(items =>
                {
                    if (items != null)
                    {
                        _selectedUserListToAdd = items;
                        RaisePropertyChanged("AddUserToGroupCommand");
                        RaisePropertyChanged("RemoveUserFromGroupCommand");
                    }
                });
            }
        }

        public RelayCommand<IList> DataGrid_UserGroupMembers_SelectionChangedCommand
        {
            get
            {
                return new RelayCommand<IList>(items =>
                {
                    if (items != null)
                    {
                        _selectedUserListToDelete = items;
                        RaisePropertyChanged("AddUserToGroupCommand");
                        RaisePropertyChanged("RemoveUserFromGroupCommand");
                    }
                });
            }
        }

        public AlneVanCommand AddUserToGroupCommand
        {
            get
            {
                return new AlneVanCommand("ExtenderGroup",
                    () =>
                    {
                        // OfType skips any selected entry that is not a User.
                        foreach (User u in _selectedUserListToAdd.OfType<User>())
                        {
                            _groupmember.Add(u);
                        }
                        Changed = true;
                        RaisePropertyChanged("UserGroupMembers");
                        RaisePropertyChanged("AvailableUsers");
                    },
                    () => (_selectedUserListToAdd != null && _selectedUserListToAdd.Count > 0));
            }
        }

        public AlneVanCommand RemoveUserFromGroupCommand
        {
            get
            {
                return new AlneVanCommand("ExtenderGroup",
                    () =>
                    {
                        // Removes element 0 until the stored list is empty. The loop ends only if
                        // each removal from the member collection also drops that user from the
                        // stored selection, as the member grid's selection does when bound to
                        // UserGroupMembers.
                        while (_selectedUserListToDelete.Count > 0)
                        {
                            _groupmember.Remove(_selectedUserListToDelete[0] as User);
                        }
                        Changed = true;
                        RaisePropertyChanged("UserGroupMembers");
                        RaisePropertyChanged("AvailableUsers");
                    },
                    () => (_selectedUserListToDelete != null && _selectedUserListToDelete.Count > 0));
            }
        }

        #endregion

    }
}
