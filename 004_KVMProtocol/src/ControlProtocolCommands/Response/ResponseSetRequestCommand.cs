/*
 * Parses the acknowledgement of a set request: an ACK word and the sub-command the acknowledgement
 * refers to.
 */
using KVM.Protocol.EnumCollection;
using KVM.Utilities;
using System.Collections.Generic;

namespace KVM.Protocol.ControlProtocolCommands.Response
{
    public class ResponseSetRequestCommand : ResponseBaseCommand
    {
        public bool ACK { get; set; }

        public uint SetSubCommand { get; set; }

        public ResponseSetRequestCommand() { }

        public override ushort SubCommand => (ushort)ResponseSubCommandType.SetRequest;

        public override IEnumerable<byte> Deserialize(IEnumerable<byte> byt)
        {
            var bytStream = new ByteStream(base.Deserialize(byt));

            uint ack = bytStream.ReadUInt32();
            // Only bit 0 counts: 3 gives true and 2 gives false.
            ACK = (ack & 1) != 0;
            SetSubCommand = bytStream.ReadUInt32(); // requested SubCommand index
            return null;
        }
    }
}
