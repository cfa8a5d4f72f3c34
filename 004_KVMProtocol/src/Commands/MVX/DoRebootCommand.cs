/*
 * Builds a reboot request whose payload is just the 8-byte PC MAC; outside the UVX factory type,
 * the base GetBytes frames it with the command type and a size word of 8/4 + 1 = 3.
 */
using System.Collections.Generic;
using KVM.Protocol.Commands.Factory;
using KVM.Utilities;

namespace KVM.Protocol.Commands.MVX
{
    internal class DoRebootCommand : LegacyControlProtocolCommand
    {
        private readonly ulong _pcmac;

        public DoRebootCommand(KvmCommandFactoryType factoryType, ulong pcmac) : base(factoryType, pcmac)
        {
            _pcmac = pcmac;
        }

        public override CpuCommandType CommandType => CpuCommandType.DO_REBOOT_CMD;

        protected override ICollection<byte> GetPayload()
        {
            ByteStream stream = new ByteStream();
            stream.WriteUInt64(_pcmac);
            return stream.GetBytes();
        }
    }
}
