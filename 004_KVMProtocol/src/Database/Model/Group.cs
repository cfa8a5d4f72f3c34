/*
 * A named set of extenders given to users; both collections are many-to-many joins set up in
 * SwitchingManagerContext.
 */
using System.Collections.Generic;

namespace Database.Model
{
    public class Group
    {
        public ulong Id { get; set; }
        public string Name { get; set; }
        public bool ViewOnly { get; set; }

        public ICollection<Extender> Extenders { get; set; } = new List<Extender>();
        public ICollection<User> Users { get; set; } = new List<User>();
    }
}
