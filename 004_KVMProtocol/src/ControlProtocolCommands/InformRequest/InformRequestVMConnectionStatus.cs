/*
 * Parses a VM connection-status inform request whose only field is one 32-bit word, stored as
 * VirtualMachineIP, read from the bytes the base Deserialize returns.
 */
using KVM.Protocol.EnumCollection;
using System.Collections.Generic;
using KVM.Utilities;

namespace KVM.Protocol.ControlProtocolCommands.InformRequest
{
    internal class InformRequestVMConnectionStatus : InformRequestBaseCommand
    {
        public uint VirtualMachineIP { get; set; }

        public InformRequestVMConnectionStatus()
        {
        }

        public override ushort SubCommand => (ushort)InformRequestSubCommandType.VMConnectionStatus;

        public override IEnumerable<byte> Deserialize(IEnumerable<byte> byt)
        {
            var stream = new ByteStream(base.Deserialize(byt));
            VirtualMachineIP = stream.ReadUInt32();
            return null;
        }
    }
}
