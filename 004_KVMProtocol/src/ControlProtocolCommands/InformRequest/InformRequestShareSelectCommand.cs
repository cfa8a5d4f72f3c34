using KVM.Protocol.EnumCollection;
using System.Collections.Generic;
using KVM.Utilities;

namespace KVM.Protocol.ControlProtocolCommands.InformRequest
{
    /// <summary>
    /// Notification of a shared selection. The payload is page and device index, an optional MGS
    /// index, then the access mode.
    /// </summary>
    public class InformRequestShareSelectCommand : InformRequestBaseCommand
    {
        public uint PageNo { get; set; }
        public uint DeviceIndex { get; set; }

        public byte MGSIndex { get; set; }

        public byte AccessMode { get; set; }

        public InformRequestShareSelectCommand()
        {
        }

        public override ushort SubCommand => (ushort)InformRequestSubCommandType.ShareSelect;

        public override IEnumerable<byte> Deserialize(IEnumerable<byte> byt)
        {
            var stream = new ByteStream(base.Deserialize(byt));
            PageNo = stream.ReadUInt32();
            DeviceIndex = stream.ReadUInt32();
            // The MGS index is read only when it and the access mode both remain after the device
            // index. Otherwise it stays at its default of 0.
            if (stream.RemainingBytes().Count >= 8)
            {
                MGSIndex = (byte) stream.ReadUInt32();
            }

            // Each uint32 field keeps only its low byte once it is stored.
            AccessMode = (byte) stream.ReadUInt32();
            return null;
        }
    }
}
