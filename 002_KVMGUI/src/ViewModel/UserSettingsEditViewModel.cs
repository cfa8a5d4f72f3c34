/*
 * Holds the form state for adding a user or editing an existing one: the parameterless constructor
 * starts a new user, and the other constructor loads an existing one. Each setter marks the form
 * as changed and re-raises the derived flags the dialog binds to, and IsSaveable decides whether
 * the entered values may be accepted.
 */
using System.Collections.Generic;
using KVM.GUI.Localization;
using KVM.GUI.Utils;
using KVM.Protocol;
using KVM.Protocol.PermissionSystem;

namespace KVM.GUI.ViewModel
{
    internal class UserSettingsEditViewModel : ChangeTrackingBaseViewModel
    {
        private string _username;
        private string _password;
        private string _confirmpw;
        private bool _isadmin;
        private bool _isnew = true;
        private int _id;
        private UserRole _role;

        public override string VmName => Strings.UserSettingsEditUser;

        public UserSettingsEditViewModel()
        {

        }

        /// <summary>
        /// Writes the fields directly, so loading the existing values does not go through the
        /// setters that mark a change.
        /// </summary>
        public UserSettingsEditViewModel(int id, string username, bool isAdmin, UserRole role)
        {
            _id = id;
            _username = username;
            _isadmin = isAdmin;
            _role = role;
            _isnew = false;
            RaisePropertyChanged(() => IsSaveable);
        }

        public string Username
        {
            get { return _username; }
            set
            {
                if (value == _username)
                {
                    return;
                }
                _username = value;
                Changed = true;
                RaisePropertyChanged(() => Username);
                RaisePropertyChanged(() => IsSaveable);
            }
        }

        public string Password
        {
            get { return _password; }
            set
            {
                if (value == _password)
                {
                    return;
                }
                _password = value;
                Changed = true;
                RaisePropertyChanged(() => Password);
                RaisePropertyChanged(() => IsSaveable);
                RaisePropertyChanged(() => PasswordsDontMatch);
            }
        }

        public string ConfirmPassword
        {
            get { return _confirmpw; }
            set
            {
                if (value == _confirmpw)
                {
                    return;
                }
                _confirmpw = value;
                Changed = true;
                RaisePropertyChanged(() => ConfirmPassword);
                RaisePropertyChanged(() => IsSaveable);
                RaisePropertyChanged(() => PasswordsDontMatch);
            }
        }

        public UserRole UserRole
        {
            get { return _role; }
            set
            {
                Set(ref _role, value);
                Changed = true;
            }
        }

        public bool IsAdmin
        {
            get { return _isadmin; }
            set
            {
                // The user with id 1 keeps its admin flag, and attempts to change it are ignored
                // without notice.
                if (_id == 1 || value == _isadmin)
                {
                    return;
                }
                _isadmin = value;
                Changed = true;
            }
        }

        public int ID { get; }

        public IList<UserRole> AddUserAllUserRoles => UserRole.GetAllUserRoles();

        /// <summary>
        /// New users need a non-empty password, while an edit may leave both password boxes empty,
        /// which keeps the stored password. For example, editing with both boxes empty after a name
        /// change is saveable, but a new user with "x" and "y" is not, since the two entries
        /// differ.
        /// </summary>
        public bool IsSaveable => Changed && !string.IsNullOrEmpty(_username) && _password == _confirmpw && (!_isnew || !string.IsNullOrEmpty(_password));

        /// <summary>
        /// True for a new user whose password is still empty, or whenever the password and its
        /// confirmation differ.
        /// </summary>
        public bool PasswordsDontMatch => (string.IsNullOrEmpty(_password) && string.IsNullOrEmpty(_password) && _isnew) || _password != _confirmpw;
    }
}
