/*
 * Carries a control-protocol command inside MVX CPU framing. GetBytes puts a header in front of
 * the control command's payload, and Deserialize checks the protocol version and returns the bytes
 * that follow it to the caller.
 */
using System.Collections.Generic;
using KVM.Protocol.Classes.Exceptions;
using KVM.Protocol.ControlProtocolCommands;
using KVM.Utilities;

namespace KVM.Protocol.Commands.MVX.MX
{
    internal class MXControlProtocolCommand : MVXCpuCommand
    {
        public BaseControlProtocolCommand ControlCommand { get; }

        public MXControlProtocolCommand(BaseControlProtocolCommand controlCommand)
        {
            ControlCommand = controlCommand;
        }
        public uint ProtocolVersion { get; set; }

        public override CpuCommandType CommandType
        {
            get { return ControlCommand.CpuCommand; }
        }

        public override ICollection<byte> GetBytes()
        {
            var stream = new ByteStream();
            var payload = ControlCommand.GetBytes();

            stream.WriteUInt16((ushort)CommandType);
            // This is the length in 32-bit words: three header words plus the payload rounded up,
            // so a 10-byte payload gives 3 + 13 / 4 = 6.
            stream.WriteUInt16((ushort)(3 + (payload.Count + 3) / 4));
            stream.WriteUInt32(0x10, false);
            stream.WriteUInt32((uint)ControlCommand.SubCommand, false);
            stream.WriteBytes(payload);
            return stream.GetBytes();
        }

        public override IEnumerable<byte> Deserialize(IEnumerable<byte> byt)
        {
            var stream = new ByteStream(byt);
            ProtocolVersion = stream.ReadUInt32();
            // Versions above 2 are rejected; Sender is filled only when parsing came through the
            // overload that takes the packet sender.
            if (ProtocolVersion > 2)
                throw new InvalidMXProtocolVersionException(ProtocolVersion, Sender);

            stream.ReadUInt32();

            return stream.RemainingBytes();
        }
    }
}
