using System.Collections.Generic;

namespace KVM.Protocol.Classes.Features
{
    /// <summary>
    /// One layout of a scalable extender: its 16 VSF windows, stored under a scenario index.
    /// </summary>
    public class ScalableConfiguration
    {
        public uint Index { get; set; }

        public List<ScalableMonitor> ScalableMonitors { get; set; } = new List<ScalableMonitor>();
    }
}
