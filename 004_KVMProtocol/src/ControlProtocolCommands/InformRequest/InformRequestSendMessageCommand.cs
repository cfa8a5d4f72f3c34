/*
 * Parses a send-message inform request from the bytes the base Deserialize returns: a 32-bit
 * length followed by a string read with that length.
 */
using KVM.Protocol.EnumCollection;
using System.Collections.Generic;
using KVM.Utilities;

namespace KVM.Protocol.ControlProtocolCommands.InformRequest
{
    internal class InformRequestSendMessageCommand : InformRequestBaseCommand
    {
        private uint MsgLength;

        public string Message;

        public InformRequestSendMessageCommand()
        {
        }

        public override ushort SubCommand => (ushort)InformRequestSubCommandType.SendMessage;

        public override IEnumerable<byte> Deserialize(IEnumerable<byte> byt)
        {
            var stream = new ByteStream(base.Deserialize(byt));
            MsgLength = stream.ReadUInt32();
            Message = stream.ReadString((byte) MsgLength);
            // Returns null, so nothing after the message is handed back.
            return null;
        }
    }
}
