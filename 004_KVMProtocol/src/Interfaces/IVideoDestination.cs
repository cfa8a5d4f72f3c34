namespace KVM.Protocol.Interfaces
{
    /// <summary>
    /// For DVI-Out and Mosaic-Out
    /// </summary>
    public interface IVideoDestination
    {
        /// <summary>
        /// Gets the address for the MemObject in Flex Registers
        /// </summary>
        /// <returns>The address.</returns>
        ulong GetAddress();
    }
}
