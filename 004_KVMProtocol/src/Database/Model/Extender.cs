using System.Collections.Generic;

namespace Database.Model
{
    /// <summary>
    /// An extender that a group may use; the key is the extender's id.
    /// </summary>
    public class Extender
    {
        public ulong Id { get; set; }

        public ICollection<Group> Groups { get; set; } = new List<Group>();
    }
}
