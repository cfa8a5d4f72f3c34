/*
 * Legacy command of type UPDATE_CONTROL_CMD whose content is an UpdateType. It is sent as the PC
 * MAC followed by the type as a UInt32, and read back from the base class's leftover bytes.
 */
using System.Collections.Generic;
using KVM.Protocol.Commands.Factory;
using KVM.Protocol.EnumCollection;
using KVM.Utilities;

namespace KVM.Protocol.Commands.MVX.Update
{
    internal class UpdateControlCommand : LegacyControlProtocolCommand
    {
        public UpdateType Type { get; set; }
        public ulong Pcmac { get; set; }
        public override CpuCommandType CommandType
        {
            get { return CpuCommandType.UPDATE_CONTROL_CMD; }
        }

        public UpdateControlCommand()
        {
        }

        public UpdateControlCommand(KvmCommandFactoryType factoryType, ulong pcMac)
            : base(factoryType, pcMac)
        {
            this.Pcmac = pcMac;
        }

        public override IEnumerable<byte> Deserialize(IEnumerable<byte> byt)
        {
            // Skips a UInt16 and a byte, then takes the next byte as the type, so the layout read
            // here is not the one GetPayload writes.
            var stream = new ByteStream(base.Deserialize(byt));
            stream.ReadUInt16();
            stream.ReadByte();
            Type = (UpdateType)stream.ReadByte();
            return null;
        }

        protected override ICollection<byte> GetPayload()
        {
            var stream = new ByteStream();
            stream.WriteUInt64(Pcmac);
            stream.WriteUInt32((uint)Type, false);
            return stream.GetBytes();
        }
    }
}
