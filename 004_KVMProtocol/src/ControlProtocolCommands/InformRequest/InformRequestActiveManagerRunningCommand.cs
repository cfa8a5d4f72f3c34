/*
 * Carries one 64-bit value given as the PC MAC. GetBytes writes only that value, while Deserialize
 * expects it after the base has consumed the 16-bit sub-command field.
 */
using KVM.Protocol.Commands;
using KVM.Protocol.EnumCollection;
using KVM.Utilities;
using System.Collections.Generic;

namespace KVM.Protocol.ControlProtocolCommands.InformRequest
{
    class InformRequestActiveManagerRunningCommand : InformRequestBaseCommand
    {
        /// <summary>
        /// Public field shared by both directions: set by the constructor or by Deserialize, and
        /// read by GetBytes.
        /// </summary>
        public ulong _pcmac;

        public InformRequestActiveManagerRunningCommand(ulong PCMac)
        {
            _pcmac = PCMac;
        }

        public override ushort SubCommand => (ushort)InformRequestSubCommandType.ActiveManagerRunning;

        public override IEnumerable<byte> Deserialize(IEnumerable<byte> byt)
        {
            var bytStream = new ByteStream(base.Deserialize(byt));
            _pcmac = bytStream.ReadUInt64();
            return null;
        }

        public override ICollection<byte> GetBytes()
        {
            var bytStream = new ByteStream();
            bytStream.WriteUInt64(_pcmac);
            return bytStream.GetBytes();
        }
    }
}
