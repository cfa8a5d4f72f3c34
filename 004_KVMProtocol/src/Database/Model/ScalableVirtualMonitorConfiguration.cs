using System.Collections.Generic;

namespace Database.Model
{
    /// <summary>
    /// The VSF windows of one scalable extender's configuration.
    /// </summary>
    public class ScalableVirtualMonitorConfiguration
    {
        public ulong Id { get; set; }
        public uint Index { get; set; }
        public ulong ExtenderID { get; set; }

        public ICollection<ScalableMonitor> ScalableMonitors { get; set; } = new List<ScalableMonitor>();
    }
}
