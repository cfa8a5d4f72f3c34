/*
 * Logout inform request with no payload; the inherited GetBytes throws NotSupportedException.
 */
using KVM.Protocol.EnumCollection;

namespace KVM.Protocol.ControlProtocolCommands.InformRequest
{
    class InformRequestLogoutCommand : InformRequestBaseCommand
    {
        public InformRequestLogoutCommand() { }
        public override ushort SubCommand
        {
            get { return (ushort)InformRequestSubCommandType.Logout; }
        }
    }
}
