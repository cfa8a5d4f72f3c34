namespace KVM.Protocol.Classes.Extender.UVX
{
    /// <summary>
    ///  UVX save types
    /// </summary>
    public enum UvxSaveType
    {
        /// <summary>
        /// Chooses which group of settings SaveSettings writes.
        /// </summary>
        ALL_SETTINGS,
        GENERAL_SETTINGS,
        VIDEO_SETTINGS
    };
}
