/*
 * Holds a fixed table that maps permission ids to the rules that grant access to them, and hands
 * those rules out by id. The table is built by a field initializer for each instance and is not
 * changed by any shown code. GetRulesFor is its only reader and returns an empty sequence for an
 * id with no entry.
 */
using System.Collections.Generic;
using System.Linq;
using KVM.Protocol.PermissionSystem;

namespace KVM.GUI.Permission
{
    public class PermissionRepository
    {

        /// <summary>
        /// Each key is an id, and each rule pairs a group with Edit permission. A null group
        /// appears in the sidebar, network, info, navigation, login and ButtonOkCommand entries.
        /// Setting, Update, adduser, deleteExtender, MultiheadGroup, ExtenderGroup and Reboot list
        /// only the admins group. Keys use the default ordinal comparer, so "setting" does not find
        /// Setting.
        /// </summary>
        private Dictionary<string, List<Rule>> _rules = new Dictionary<string, List<Rule>>
        {
            {
                "Setting", new List<Rule>
                {
                    new Rule(Group.GetAdminsGroup(), PermissionType.Edit)
                }
            },
            {
                "Update", new List<Rule>
                {
                    new Rule(Group.GetAdminsGroup(), PermissionType.Edit)
                }
            },
            {
                "sidebar", new List<Rule>
                {
                    new Rule(null, PermissionType.Edit), 
                    new Rule(Group.GetUsersGroup(), PermissionType.Edit), 
                    new Rule(Group.GetAdminsGroup(), PermissionType.Edit), 
                }
            },
            {
                "network", new List<Rule>
                {
                    new Rule(null, PermissionType.Edit),
                    new Rule(Group.GetUsersGroup(), PermissionType.Edit),
                    new Rule(Group.GetAdminsGroup(), PermissionType.Edit),
                }
            },
            {
                "info", new List<Rule>
                {
                    new Rule(null, PermissionType.Edit),
                    new Rule(Group.GetUsersGroup(), PermissionType.Edit),
                    new Rule(Group.GetAdminsGroup(), PermissionType.Edit)
                }
            },
            {
                "navigation", new List<Rule>
                {
                    new Rule(null, PermissionType.Edit), 
                    new Rule(Group.GetUsersGroup(), PermissionType.Edit), 
                    new Rule(Group.GetAdminsGroup(), PermissionType.Edit),
                }
            },
            {
                "login", new List<Rule>
                {
                    new Rule (null, PermissionType.Edit), 
                    new Rule (Group.GetAdminsGroup(), PermissionType.Edit), 
                    new Rule (Group.GetUsersGroup(), PermissionType.Edit) 
                }
            },
            {
                "adduser", new List<Rule>
                {
                    new Rule (Group.GetAdminsGroup(), PermissionType.Edit)
                }
            },
            {
                "deleteExtender", new List<Rule>
                {
                    new Rule (Group.GetAdminsGroup(), PermissionType.Edit)
                }
            },
            {
                "MultiheadGroup", new List<Rule>
                {
                    new Rule(Group.GetAdminsGroup(), PermissionType.Edit)
                }
            },
            {
                "ExtenderGroup", new List<Rule>
                {
                    new Rule(Group.GetAdminsGroup(), PermissionType.Edit)
                }
            },
            {
                "Reboot", new List<Rule>
                {
                    new Rule(Group.GetAdminsGroup(), PermissionType.Edit)
                }
            },
            {
                "ButtonOkCommand", new List<Rule>
                {
                    new Rule(null, PermissionType.Edit)
                }
            }
        };

        /// <summary>
        /// GetRulesFor("Reboot") yields one admins rule, while GetRulesFor("reboot") yields none. A
        /// null id makes ContainsKey throw ArgumentNullException.
        /// </summary>
        internal IEnumerable<Rule> GetRulesFor(string id)
        {
            // Checking first avoids the KeyNotFoundException that the indexer throws for a missing
            // key.
            if (!_rules.ContainsKey(id))
            {
                return Enumerable.Empty<Rule>();
            }

            return _rules[id];
        }

        /// <summary>
        /// The table is already filled by the field initializer before this empty body runs.
        /// </summary>
        public PermissionRepository()
        {

        }

    }
}
