namespace KVM.Protocol.Classes.Extender.UVX
{
    /// <summary>
    ///  Scalable line flash size
    /// </summary>
    public enum UvxFlashDensity
    {
        /// <summary>
        /// Values are the flash size numbers themselves, so they can be used directly in
        /// arithmetic.
        /// </summary>
        FLASH128 = 128,
        FLASH256 = 256
    };
}
