namespace KVM.Utilities
{
    /// <summary>
    /// An object that can be sent and also be read back from received bytes.
    /// </summary>
    public interface ITransceiveable : ITransmittable, IReceiveable
    {
    }
}
