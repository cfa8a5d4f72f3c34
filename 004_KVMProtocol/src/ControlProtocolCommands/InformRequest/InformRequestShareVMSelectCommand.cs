/*
 * Parses a share-VM-select inform request as four 32-bit words in fixed order: the gateway page
 * number and device index, then the VM page number and device index. The words are taken from the
 * bytes the base Deserialize returns, and no remaining bytes are handed back.
 */
using KVM.Protocol.EnumCollection;
using System.Collections.Generic;
using KVM.Utilities;

namespace KVM.Protocol.ControlProtocolCommands.InformRequest
{
    internal class InformRequestShareVMSelectCommand : InformRequestBaseCommand
    {
        public uint PageNoGW { get; set; }
        public uint DeviceIndexGW { get; set; }

        public uint PageNoVM { get; set; }
        public uint DeviceIndexVM { get; set; }

        public InformRequestShareVMSelectCommand()
        {
        }

        public override ushort SubCommand => (ushort)InformRequestSubCommandType.ShareVMSelect;

        public override IEnumerable<byte> Deserialize(IEnumerable<byte> byt)
        {
            var stream = new ByteStream(base.Deserialize(byt));
            PageNoGW = stream.ReadUInt32();
            DeviceIndexGW = stream.ReadUInt32();
            PageNoVM = stream.ReadUInt32();
            DeviceIndexVM = stream.ReadUInt32();
            return null;
        }
    }
}
