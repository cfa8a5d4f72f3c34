/*
 * Network-refresh inform request with no payload; the base handles parsing and serialization.
 */
using KVM.Protocol.EnumCollection;

namespace KVM.Protocol.ControlProtocolCommands.InformRequest
{
    class InformRequestNetworkRefreshCommand : InformRequestBaseCommand
    {
        public InformRequestNetworkRefreshCommand() { }

        public override ushort SubCommand => (ushort)InformRequestSubCommandType.NetworkRefresh;
    }
}
