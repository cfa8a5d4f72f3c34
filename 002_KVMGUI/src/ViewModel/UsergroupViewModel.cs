/*
 * Drives the user group page by listing groups from Authority, tracking one selected group and
 * offering commands to create, edit and delete groups. Create and edit open a
 * UserGroupEditViewModel in a dialog and, when it is confirmed, pass its member list to
 * SaveUserGroup, which brings user memberships in line with that list. Create and edit raise
 * AllGroups afterwards whatever the dialog result, while delete raises it only after a confirmed
 * removal.
 */
using System.Linq;
using KVM.Protocol.PermissionSystem;
using System.Collections.ObjectModel;
using GalaSoft.MvvmLight;
using KVM.GUI.Localization;
using KVM.GUI.Utils;

namespace KVM.GUI.ViewModel
{
    internal class UsergroupViewModel : KvmViewModelBase
    {
        public override string VmName
        {
            get { return Strings.SidebarUserGroups; }
        }

        public UsergroupViewModel()
        {

        }

        private Group _selectedGroup = null;

        /// <summary>
        /// Provides a list of all available groups
        /// </summary>
        public ObservableCollection<Group> AllGroups
        {
            get
            {
                // A new collection is built on every read, so raising AllGroups makes bindings
                // fetch the current groups from Authority.
                return new ObservableCollection<Group>(Authority.GetGroups());
            }
        }

        public Group SelectedGroup
        {
            get { return _selectedGroup; }
            set
            {
                // The edit and delete commands are rebuilt on each read, so raising their names
                // makes bindings pick up can-execute checks that see the new selection.
                _selectedGroup = value;
                RaisePropertyChanged("AvailableUsers");
                RaisePropertyChanged("UserGroupMembers");
                RaisePropertyChanged("DeleteGroupCommand");
                RaisePropertyChanged("EditUserGroup");
            }
        }

        /// <summary>
        /// Create new UserGroup
        /// </summary>
        public AlneVanCommand CreateUserGroupCommand
        {
            get
            {
                return new AlneVanCommand("UserGroup", () =>
                {
                    UserGroupEditViewModel input = new UserGroupEditViewModel();
                    if (NavigationService.OpenDialogWindow(input, false, true, 1600, 800))
                    {
                        // Id 0 is passed for a new group. A name already taken by a group or a
                        // user, in any case, is refused by the group itself.
                        try
                        {
                            SaveUserGroup(new Group(0, input.GroupName), input.UserGroupMembers);
                        }
                        catch (System.ArgumentException)
                        {
                            NavigationService.ShowMessageBox("Can't create group. Name of group is already taken", "User Group Error", KvmMessageBoxButtons.Ok);
                        }
                    }
                    // Runs whether the dialog was confirmed or cancelled, so the group list is
                    // refreshed either way.
                    RaisePropertyChanged("AllGroups");
                }, () => true);
            }
        }

        /// <summary>
        /// Edit the UserGroup
        /// </summary>
        public AlneVanCommand EditUserGroup
        {
            get
            {
                return new AlneVanCommand("UserGroup", () =>
                {
                    // The dialog starts with the users who are currently in the selected group,
                    // sorted by name.
                    ObservableCollection<KVM.Protocol.PermissionSystem.User> selectedUser = new ObservableCollection<KVM.Protocol.PermissionSystem.User>(
                        Authority.GetUsers().Where(u => u.IsInGroup(_selectedGroup.Id)).OrderBy(u => u.Name));

                    var input = new UserGroupEditViewModel(_selectedGroup.Name, selectedUser);

                    if (NavigationService.OpenDialogWindow(input, false, true, 1600, 800))
                    {
                        // The existing group object, with its Id, is passed so memberships are
                        // updated for that group.
                        SaveUserGroup(_selectedGroup, input.UserGroupMembers);
                    }
                    RaisePropertyChanged("AllGroups");
                }, () => _selectedGroup != null);
            }
        }

        /// <summary>
        /// Delete the selected Group
        /// </summary>
        public AlneVanCommand DeleteGroupCommand
        {
            get
            {
                return new AlneVanCommand("UserGroup", () =>
                {
                    // The Id 1 check comes before the prompt, so for that group no confirmation is
                    // shown and nothing is removed; answering No also leaves the list unrefreshed.
                    if (_selectedGroup != null && _selectedGroup.Id != 1 && 
                        NavigationService.ShowMessageBox(Strings.UserGroupDeleteConfirmationMessage + _selectedGroup.Name, Strings.DeleteGroup, KvmMessageBoxButtons.YesNo) == KvmMessageBoxResult.Yes)
                    {
                        Authority.RemoveAuthority(_selectedGroup);
                        RaisePropertyChanged("AllGroups");
                    }
                }, () => _selectedGroup != null);
            }
        }

        /// <summary>
        /// Brings memberships in line with the given list in two passes: users in grp but not in
        /// member leave it, then users not in grp but in member join it. Example: current members
        /// {A, B} with list {B, C} makes A leave and C join, while B is untouched. Each pass copies
        /// its matches into a new collection before looping, so joining or leaving cannot change
        /// the sequence being walked.
        /// </summary>
        private void SaveUserGroup(Group grp, ObservableCollection<KVM.Protocol.PermissionSystem.User> member)
        {
            foreach (var outdated in new ObservableCollection<KVM.Protocol.PermissionSystem.User>((Authority.GetUsers().Where(u => u.IsInGroup(grp.Id) && !member.Contains(u))).OrderBy(u => u.Name)))
            {
                outdated.LeaveGroup(grp);
            }

            foreach (var newMember in new ObservableCollection<KVM.Protocol.PermissionSystem.User>((Authority.GetUsers().Where(u => !u.IsInGroup(grp.Id) && member.Contains(u))).OrderBy(u => u.Name)))
            {
                newMember.JoinGroup(grp);
            }
        }
    }
}
