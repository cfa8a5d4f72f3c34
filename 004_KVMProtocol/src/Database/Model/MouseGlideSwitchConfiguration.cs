/*
 * A named mouse glide & switch layout; its Guid is separate from the Id row key.
 */
using System;
using System.Collections.Generic;

namespace Database.Model
{
    public class MouseGlideSwitchConfiguration
    {
        public ulong Id { get; set; }
        public Guid Guid { get; set; }
        public string Name { get; set; }
        public uint MgsMulticastAddress { get; set; }

        /// <summary>
        /// Deleting the configuration deletes these monitors too, by cascade.
        /// </summary>
        public ICollection<VirtualMonitor> VirtualMonitors { get; set; } = new List<VirtualMonitor>();
    }
}
