/*
 * Rows belong to one MouseGlideSwitchConfiguration and are deleted with it; ExtenderId is a plain
 * value, not a link to the Extender table.
 */
namespace Database.Model
{
    /// <summary>
    /// One monitor of a mouse glide &amp; switch layout.
    /// </summary>
    public class VirtualMonitor
    {
        public ulong Id { get; set; }
        /// <summary>
        /// Active is a byte, unlike the bool flags HasUsb and ShowRedFrame.
        /// </summary>
        public byte Active { get; set; }
        public ulong ExtenderId { get; set; }
        public bool HasUsb { get; set; }
        /// <summary>
        /// A byte, so monitor indices range from 0 to 255.
        /// </summary>
        public byte Index { get; set; }
        public uint MouseSpeed { get; set; }
        public ushort OffsetX { get; set; }
        public ushort OffsetY { get; set; }
        public ushort Width { get; set; }
        public ushort Height { get; set; }
        public bool ShowRedFrame { get; set; }
        public uint UsbIp { get; set; }
        public uint VideoIp { get; set; }
        public uint ExtenderType { get; set; }
        public bool IsScalableMonitor { get; set; }

        public MouseGlideSwitchConfiguration MouseGlideSwitchConfiguration { get; set; }
    }
}
