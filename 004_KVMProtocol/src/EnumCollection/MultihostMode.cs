namespace KVM.Protocol.EnumCollection
{
    /// <summary>
    /// How a VSF window of a scalable extender takes part in a multihost setup.
    /// </summary>
    public enum MultihostMode : uint
    {
        INDEPENDENT = 0
    }
}
