namespace KVM.Protocol.Classes.Extender.UVX
{
    /// <summary>
    ///  UVX EDID Modes for CPU_SET_REGISTER.edid_mode
    /// </summary>
    public enum UvxEDIDMode
    {
        /// <summary>
        /// Order gives the edid_mode register value, starting at 0; NUM_EDID_MODES is a count, not
        /// a mode.
        /// </summary>
        REMOTE_MONITOR,
        FIX1920x1080,
        FIX3840x2160,
        FIX2560x1440,
        NUM_EDID_MODES
    };
}
