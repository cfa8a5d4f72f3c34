using KVM.Protocol.Commands;
using KVM.Utilities;
using System.Collections.Generic;

namespace KVM.Protocol.ControlProtocolCommands.InformRequest
{
    class InformRequestActiveManagerRunningCommand : InformRequestBaseCommand
    {
        public ulong _pcmac;

        public InformRequestActiveManagerRunningCommand(ulong PCMac)
        {
            _pcmac = PCMac;
        }

        /// <summary>
        /// The sub command is given in decimal here, unlike the hex values elsewhere.
        /// </summary>
        public override ushort SubCommand => 55;

        public override IEnumerable<byte> Deserialize(IEnumerable<byte> byt)
        {
            var bytStream = new ByteStream(base.Deserialize(byt));
            _pcmac = bytStream.ReadUInt64();
            return null;
        }

        /// <summary>
        /// Overrides the base class, which throws, so this request can also be sent. It writes the
        /// 64-bit value with the stream's default byte order.
        /// </summary>
        public override ICollection<byte> GetBytes()
        {
            var bytStream = new ByteStream();
            bytStream.WriteUInt64(_pcmac);
            return bytStream.GetBytes();
        }
    }
}
