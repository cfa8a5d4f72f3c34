/*
 * Marks a status-change inform request; it adds only its sub-command and no fields of its own to
 * parse.
 */
using KVM.Protocol.EnumCollection;

namespace KVM.Protocol.ControlProtocolCommands.InformRequest
{
    internal class InformRequestStatusChangeCommand : InformRequestBaseCommand
    {
        public InformRequestStatusChangeCommand()
        {
        }

        public override ushort SubCommand => (ushort)InformRequestSubCommandType.StatusChange;
    }
}
