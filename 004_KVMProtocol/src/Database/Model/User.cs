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

        public ICollection<Group> Groups { get; set; } = new List<Group>();
        public ICollection<FavoriteExtender> FavoriteExtenders { get; set; } = new List<FavoriteExtender>();
        public ICollection<FavoriteScenario> FavoriteScenarios { get; set; } = new List<FavoriteScenario>();
    }
}
