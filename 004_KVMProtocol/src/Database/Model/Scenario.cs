/*
 * A named set of connections; deleting a scenario deletes its Connection rows too.
 */
using System.Collections.Generic;

namespace Database.Model
{
    public class Scenario
    {
        public ulong Id { get; set; }
        public string Name { get; set; }

        public List<Connection> Connections { get; set; } = new List<Connection>();
    }
}
