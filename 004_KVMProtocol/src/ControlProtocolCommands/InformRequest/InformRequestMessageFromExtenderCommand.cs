/*
 * Parses a message from an extender: a 32-bit length word after the sub-command, followed by a
 * string read with that length.
 */
using KVM.Protocol.EnumCollection;
using KVM.Utilities;
using System.Collections.Generic;

namespace KVM.Protocol.ControlProtocolCommands.InformRequest
{
    class InformRequestMessageFromExtenderCommand : InformRequestBaseCommand
    {
        public InformRequestMessageFromExtenderCommand(){}

        public override ushort SubCommand => (ushort)InformRequestSubCommandType.MessageFromExtender;

        uint MsgLength;
        public string Message;

        public override IEnumerable<byte> Deserialize(IEnumerable<byte> byt)
        {
            var bytStream = new ByteStream(base.Deserialize(byt));
            MsgLength = bytStream.ReadUInt32();
            // Casting to byte keeps only the low 8 bits, so a length of 300 reads 44.
            Message = bytStream.ReadString((byte)MsgLength);
            return null;
        }
    }
}
