/*
 * Describes one virtual monitor for mouse glide-and-switch: its rectangle, flags, address values
 * and splithead placement, tied to an extender object. The extender itself is excluded from XML
 * and JSON. XML carries it as SerializeExtender, which is resolved back through the associated
 * extenders when read.
 */
#region using

using KVM.Protocol.Classes.Extender;
using KVM.Protocol.Classes.Serialization;
using KVM.Protocol.EnumCollection;
using Newtonsoft.Json;
using System.Xml.Serialization;

#endregion

namespace KVM.Protocol.Classes.Features {
    public class VirtualMonitor {
        /// <summary>
        /// The parameterless constructor lets serializers create instances; Extender stays null, so
        /// ExtenderId reads 0.
        /// </summary>
        public VirtualMonitor() { }

        public VirtualMonitor(IMouseGlideNSwitchExtender extender, bool hasUsb = false, ExtenderTypes extenderType = ExtenderTypes.Undefined)
        {
            Extender = extender;
            HasUsb = hasUsb;
            ExtenderType = extenderType;
        }
        public ExtenderTypes ExtenderType { get; set; }
        public bool HasUsb { get; set; }
        /// <summary>
        /// Always true and read-only.
        /// </summary>
        public bool ShowRedFrame => true;
        public uint MouseSpeed { get; set; }
        [XmlIgnore, JsonIgnore]
        public IMouseGlideNSwitchExtender Extender { get; set; }
        public byte id { get; set; }
        public byte active { get; set; }
        public ushort X { get; set; }
        public ushort Y { get; set; }
        public ushort W { get; set; }
        public ushort H { get; set; }

        public uint monitor_mac { get; set; }
        public uint usb_dst_ip { get; set; }
        /// <summary>
        /// 0 when no extender is attached; otherwise the extender's id converted to ulong.
        /// </summary>
        public ulong ExtenderId => Extender == null ? 0 : (ulong)Extender.ExtenderID;
        /// <summary>
        /// The extender by its id, as saved connections write it to XML; read back, it is looked
        /// up among the associated extenders.
        /// </summary>
        [JsonIgnore]
        public SerializationExtender SerializeExtender
        {
            get => Extender?.AsSerializationExtender();
            // A null value clears Extender, and a lookup result that does not implement
            // IMouseGlideNSwitchExtender also becomes null through the as cast.
            set => Extender = value == null ? null : KvmProtocol.ExtenderManager.GetAssociatedExtender(value.ID) as IMouseGlideNSwitchExtender;
        }
        public int SplitheadMemberCount { get; set; }
        public int SplitheadIndex { get; set; }
        public int SplitheadLayout { get; set; }
    }
}
