namespace KVM.Protocol.Preview
{
    /// <summary>
    /// havardware spezific Preivew Encodings
    /// </summary>
    public enum ColorEncoding
    {
        /// <summary>
        /// YUV is zero, so an unset ColorEncoding reads as YUV.
        /// </summary>
        YUV,
        RGB
    }
}
