/*
 * Parses a user-select inform request as two 32-bit words, page number then user index, from the
 * bytes the base Deserialize returns. Deserialize returns null, so no trailing bytes are passed
 * on.
 */
using KVM.Protocol.EnumCollection;
using System.Collections.Generic;
using KVM.Utilities;

namespace KVM.Protocol.ControlProtocolCommands.InformRequest
{
    public class InformRequestUserSelectCommand : InformRequestBaseCommand
    {
        public uint PageNo { get; set; }
        public uint UserIndex { get; set; }

        public InformRequestUserSelectCommand()
        {
        }

        public override ushort SubCommand => (ushort)InformRequestSubCommandType.UserSellected;

        public override IEnumerable<byte> Deserialize(IEnumerable<byte> byt)
        {
            var stream = new ByteStream(base.Deserialize(byt));
            PageNo = stream.ReadUInt32();
            UserIndex = stream.ReadUInt32();
            return null;
        }
    }
}
