/*
 * Register-change inform request with no payload fields; the base handles parsing, and GetBytes
 * throws.
 */
using KVM.Protocol.Commands;
using KVM.Protocol.EnumCollection;

namespace KVM.Protocol.ControlProtocolCommands.InformRequest
{
    class InformRequestRegisterChangeCommand : InformRequestBaseCommand
    {
        public InformRequestRegisterChangeCommand() { }

        public override ushort SubCommand => (ushort)InformRequestSubCommandType.RegisterChange;
    }
}
