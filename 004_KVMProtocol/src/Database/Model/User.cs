using System;
using System.Collections.Generic;

namespace Database.Model
{
    public class User
    {
        public ulong Id { get; set; }
        public string Username { get; set; }
        /// <summary>
        /// MD5 of the password, lower-case hex.
        /// </summary>
        public string Password { get; set; }
        /// <summary>
        /// The name of a RoleType.
        /// </summary>
        public string Role { get; set; }
        /// <summary>
        /// The ID of the user's UserRole (userroles.xml), if it has one.
        /// </summary>
        public Guid? UserRoleId { get; set; }
        /// <summary>
        /// The IDs of the extender groups (extender_groups.xml) the user may use.
        /// </summary>
        public List<Guid> ExtenderGroupIds { get; set; } = new List<Guid>();

        public ICollection<Group> Groups { get; set; } = new List<Group>();
        /// <summary>
        /// The extenders the user may use besides those of its groups.
        /// </summary>
        public ICollection<Extender> Extenders { get; set; } = new List<Extender>();
        public ICollection<FavoriteExtender> FavoriteExtenders { get; set; } = new List<FavoriteExtender>();
        public ICollection<FavoriteScenario> FavoriteScenarios { get; set; } = new List<FavoriteScenario>();
    }
}
