/*
 * Holds the editable name and numeric level of a user role for an edit dialog, sets Changed when
 * either value is edited, and reports whether the current name allows saving.
 */
using KVM.Protocol;
using GalaSoft.MvvmLight;
using KVM.Protocol.PermissionSystem;
using KVM.GUI.Localization;

namespace KVM.GUI.ViewModel.Users
{
    internal class UserRolesEditViewModel : ChangeTrackingBaseViewModel
    {
        private string _name;
        private int _securityLevel;

        public override string VmName
        {
            get { return Strings.EditUserRole; }
        }

        public UserRolesEditViewModel (string name, int securityLevel)
        {
            _name = name;
            _securityLevel = securityLevel;
            RaisePropertyChanged("IsSaveable");
        }

        public string Name
        {
            get { return _name; }
            set
            {
                if (value != _name)
                {
                    _name = value;
                    // Changed is set only when the new name differs, so entering the same text
                    // again leaves it untouched.
                    Changed = true;
                    RaisePropertyChanged("Name");
                    RaisePropertyChanged("IsSaveable");
                }
            }
        }
        public string SecurityLevelString
        {
            // A stored 999 reads back as empty text, and clearing the text stores 999 again; text
            // that does not parse leaves the level as it was, so "abc" over 5 keeps 5.
            get { return _securityLevel == 999 ? "" : _securityLevel.ToString(); }
            set
            {
                if (value == "")
                {
                    _securityLevel = 999;
                    return;
                }
                int newSecurityLevel;
                if (int.TryParse(value, out newSecurityLevel))
                {
                    _securityLevel = newSecurityLevel;
                    Changed = true;
                }

            }
        }
        public int SecurityLevel
        {
            get { return _securityLevel; }
        }

        public bool IsSaveable
        {
            // Only the name matters here: null or an empty name gives false, whatever the level.
            get { return _name != null && _name.Length > 0; }
        }
    }
}
