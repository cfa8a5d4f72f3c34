/*
 * A mutable data holder for one monitor slot in a scalable layout. It holds position, size, layer,
 * stream addresses and ports, multihead fields and a local extender id, is filled from extender
 * replies, and is mapped to and from database rows.
 */
namespace KVM.Protocol.Classes.Features {
    public class ScalableMonitor {
        /// <summary>
        /// The slot number within a layout; the manager accepts only 0–15 and keeps one monitor per
        /// Index.
        /// </summary>
        public uint Index { get; set; }
        public bool ShowRedFrame { get; set; }
        public ushort X { get; set; }
        public ushort Y { get; set; }
        public ushort Layer { get; set; }
        public ushort OffsetX { get; set; }
        public ushort OffsetY { get; set; }
        public ushort Width { get; set; }
        public ushort Height { get; set; }
        public uint VideoIp { get; set; }
        public ushort VideoPort { get; set; }
        public uint DigitalAudioIp { get; set; }
        public ushort DigitalAudioPort { get; set; }
        public uint AudioIp { get; set; }
        public ushort AudioPort { get; set; }
        public uint UsbDestIp { get; set; }
        public uint UsbDestPort { get; set; }
        public uint Status { get; set; }
        public uint OrigW { get; set; }
        public uint OrigH { get; set; }
        /// <summary>
        /// Stored in the database as DeviceId and restored from it on load.
        /// </summary>
        public uint ID { get; set; }
        public uint MhElementNr { get; set; }
        public uint MhMaxElements { get; set; }
        public uint MhLayout { get; set; }
        public uint MhUsbHost { get; set; }
        public uint MhHostW { get; set; }
        public uint MhHostH { get; set; }
        public uint MhHostId { get; set; }
        /// <summary>
        /// Set by the manager to the matching local extender's id, or to 0 when VideoIp is 0 or no
        /// extender matches.
        /// </summary>
        public ulong LocalId { get; set; }
        public ulong MhUsbHostId { get; set; }
        /// <summary>
        /// True when VideoIp matched the extender's second video multicast group rather than its
        /// main one.
        /// </summary>
        public bool ConnectedToSecondVideo { get; set; }
        public uint DeviceType { get; set; }

      }
}
