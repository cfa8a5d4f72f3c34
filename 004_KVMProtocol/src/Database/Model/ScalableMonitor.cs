/*
 * Each row belongs to one ScalableVirtualMonitorConfiguration and is deleted with it. The fields
 * hold the window's placement and size, its stream addresses and ports, and the values the device
 * reports about its host and layout.
 */
namespace Database.Model
{
    /// <summary>
    /// One VSF window; the names match KVM.Protocol.Classes.Features.ScalableMonitor, which it is
    /// mapped from and to.
    /// </summary>
    public class ScalableMonitor
    {
        public ulong Id { get; set; }
        public uint Index { get; set; }
        public bool ShowRedFrame { get; set; }
        /// <summary>
        /// Placement and size values are ushort, so each ranges from 0 to 65535.
        /// </summary>
        public ushort X { get; set; }
        public ushort Y { get; set; }
        public ushort Layer { get; set; }
        public ushort OffsetX { get; set; }
        public ushort OffsetY { get; set; }
        public ushort Width { get; set; }
        public ushort Height { get; set; }
        /// <summary>
        /// Addresses are 32-bit values and ports ushort, except UsbDestPort, which is a uint.
        /// </summary>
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
        /// The window's ID on the device (Features.ScalableMonitor.ID; Id is the row's key).
        /// </summary>
        public uint DeviceId { get; set; }
        public uint MhElementNr { get; set; }
        public uint MhMaxElements { get; set; }
        public uint MhLayout { get; set; }
        public uint MhUsbHost { get; set; }
        public uint MhHostW { get; set; }
        public uint MhHostH { get; set; }
        public uint MhHostId { get; set; }
        public ulong LocalId { get; set; }
        public ulong MhUsbHostId { get; set; }
        public bool ConnectedToSecondVideo { get; set; }
        public uint DeviceType { get; set; }

        /// <summary>
        /// Navigation to the owning configuration; the cascade set up in SwitchingManagerContext
        /// removes this row with it.
        /// </summary>
        public ScalableVirtualMonitorConfiguration ScalableVirtualMonitorConfiguration { get; set; }
    }
}
