/*
 * Favorite extender with a position; joined to users many-to-many, and ExtenderId is a plain
 * value.
 */
using System.Collections.Generic;

namespace Database.Model
{
    public class FavoriteExtender
    {
        public ulong Id { get; set; }
        public ulong ExtenderId { get; set; }
        public int Index { get; set; }

        public ICollection<User> User { get; set; } = new List<User>();
    }
}
