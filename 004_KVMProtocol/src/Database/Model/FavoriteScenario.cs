/*
 * Favorite scenario with a position; joined to users many-to-many, and ScenarioId is a plain
 * value.
 */
using System.Collections.Generic;

namespace Database.Model
{
    public class FavoriteScenario
    {
        public ulong Id { get; set; }
        public ulong ScenarioId { get; set; }
        public int Index { get; set; }

        public ICollection<User> User { get; set; } = new List<User>();
    }
}
