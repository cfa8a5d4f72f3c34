/*
 * Builds an identify-LED request with a 12-byte payload: the 8-byte PC MAC and a 32-bit word that
 * is 1 for on and 0 for off. Outside the UVX factory type, the base GetBytes frames it with a size
 * word of 12/4 + 1 = 4.
 */
using System.Collections.Generic;
using KVM.Protocol.Commands.Factory;
using KVM.Utilities;

namespace KVM.Protocol.Commands.MVX
{
    internal class LedCommand : LegacyControlProtocolCommand
    {
        private readonly uint _on;
        private readonly ulong _pcmac;

        public LedCommand(KvmCommandFactoryType factoryType, ulong pcmac, bool on) : base(factoryType, pcmac)
        {
            _on = (uint) (on ? 1 : 0);
            _pcmac = pcmac;
        }

        public override CpuCommandType CommandType => CpuCommandType.LED_IDENTIFY_CMD;

        protected override ICollection<byte> GetPayload()
        {
            ByteStream stream = new ByteStream();
            stream.WriteUInt64(_pcmac);
            stream.WriteUInt32(_on);
            return stream.GetBytes();
        }
    }
}
