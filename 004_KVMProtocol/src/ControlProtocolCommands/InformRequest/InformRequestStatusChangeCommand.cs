namespace KVM.Protocol.ControlProtocolCommands.InformRequest
{
    /// <summary>
    /// Status-change notification with no payload. The base class deserialization is used
    /// unchanged.
    /// </summary>
    internal class InformRequestStatusChangeCommand : InformRequestBaseCommand
    {
        public InformRequestStatusChangeCommand()
        {
        }

        public override ushort SubCommand => 5;
    }
}
