/*
 * Parses the settings-status response variant whose layout has no temperature word: the name, two
 * resolution words, then USB and share flags and the received-video word. Flags are true only for
 * the exact value 1. VideoParameters is created in the constructor because Deserialize assigns
 * into it directly.
 */
using KVM.Protocol.Classes.Extender;
using KVM.Protocol.EnumCollection;
using KVM.Protocol.Interfaces;
using KVM.Utilities;
using System.Collections.Generic;

namespace KVM.Protocol.ControlProtocolCommands.Response
{
    class ResponseGetRequestSettingsStatusMX : ResponseBaseCommand, ISettingsStatus
    {
        private const int c_DDCMonitorNameLength = 16;

        public ResponseGetRequestSettingsStatusMX()
        {
            VideoParameters = new VideoParameters();
        }

        public VideoParameters VideoParameters { get; set; }
        public bool ShareAnyKey { get; set; }
        public bool UsbSaveFeature { get; set; }
        public uint UsbFallbackMode { get; set; }
        public uint ReceivedVideo { get; set; }
        public bool UsbCompatibility { get; set; }
        public uint DeviceType { get; set; }
        public string MyName { get; set; }

        public override ushort SubCommand => (ushort)ResponseSubCommandType.SettingsStatus;

        public override IEnumerable<byte> Deserialize(IEnumerable<byte> byt)
        {
            var bytStream = new ByteStream(base.Deserialize(byt));
            
            // The name takes a fixed 16-long field, so all later words start at a known offset.
            MyName = bytStream.ReadString(c_DDCMonitorNameLength);
            VideoParameters.HActive = bytStream.ReadUInt32();
            VideoParameters.VActive = bytStream.ReadUInt32();
            ShareAnyKey = bytStream.ReadUInt32() == 1;
            UsbSaveFeature = bytStream.ReadUInt32() == 1;
            UsbFallbackMode = bytStream.ReadUInt32();
            // UsbCompatibility comes after UsbFallbackMode on the wire, unlike the property
            // declaration order.
            UsbCompatibility = bytStream.ReadUInt32() == 1;
            ReceivedVideo = bytStream.ReadUInt32();

            return null;
        }
    }
}
