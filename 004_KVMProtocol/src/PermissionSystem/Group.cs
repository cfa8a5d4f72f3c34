/*
 * A named authority kept in the shared registry, with lookup by id, access to the two default
 * groups, and loading of the saved group list.
 */
using KVM.Protocol.Classes;
using KVM.Utilities;
using System;
using System.Collections.Generic;
using System.Linq;

namespace KVM.Protocol.PermissionSystem
{
    public class Group : Authority
    {
        public Group(int id = 0, string name = "<not defined>", bool viewOnly = false) : base(id, name, viewOnly)
        {
        }

        /// <summary>
        /// Registers itself without an id, a name or the duplicate-name check.
        /// </summary>
        public Group()
        {
            _knownAuthorities.Add(this);
        }

        internal static Group GetById(int id)
        {
            return _knownAuthorities
                            .OfType<Group>()
                            .FirstOrDefault(auth => auth.Id == id);
        }

        public static Group GetAdminsGroup()
        {
            // Finds the group with id 1, as InitDefaultGroups creates it; returns null if none has
            // it.
            return GetById(1);
        }

        public static Group GetUsersGroup()
        {
            return GetById(2);
        }

        public static bool LoadGroups(string baseFolderPath, string fileName)
        {
            // Default groups are created only when loading fails and no group is registered yet.
            var retVal = FileSystemStorageHelper.Load(GlobalSettings.GetSettingsFilePath(baseFolderPath, fileName), typeof(List<Group>), delegate (Object deserializedData) {; });

            if (!retVal && GetGroups().Count == 0)
                InitDefaultGroups();

            return retVal;
        }
    }
}
