/*
 * Parses an action-notify inform request: after the base consumes the 16-bit sub-command, it reads
 * an action ID, a declared parameter count, and that many 32-bit parameters. The count is checked
 * against the bytes actually left before the array is built. A payload with too few bytes raises
 * InvalidDataException, and trailing bytes beyond the declared parameters are ignored.
 */
using KVM.Protocol.EnumCollection;
using KVM.Utilities;
using System.Collections.Generic;
using System.IO;

namespace KVM.Protocol.ControlProtocolCommands.InformRequest
{
    public class InformRequestActionNotifyCommand : InformRequestBaseCommand
    {
        public InformRequestActionNotifyCommand()
        {}

        public uint ActionID { get; set; }
        public uint ActionParamLength { get; set; }
        public uint[] ActionParameters { get; set; }

        public override ushort SubCommand => (ushort)InformRequestSubCommandType.ACTION_NOTIFY;

        public override IEnumerable<byte> Deserialize(IEnumerable<byte> byt)
        {
            var bytStream = new ByteStream(base.Deserialize(byt));
            ActionID = bytStream.ReadUInt32();
            ActionParamLength = bytStream.ReadUInt32();
            var remaining = bytStream.RemainingBytes();
            // Whole 4-byte words left after the two header fields; a null result counts as zero.
            // For example, 10 remaining bytes give 2 available parameters, so a declared length of
            // 3 is rejected.
            long availableParameters = (remaining?.Count ?? 0) / 4;
            // Rejecting here keeps a bogus count from sizing the array from the wire value or
            // reading past the payload.
            if (ActionParamLength > availableParameters)
            {
                throw new InvalidDataException("Action parameter length exceeds payload size.");
            }
            ActionParameters = new uint[ActionParamLength];
            for (int i = 0; i < ActionParamLength; i++)
            {
                ActionParameters[i] = bytStream.ReadUInt32();
            }
            return null;
        }
    }
}
