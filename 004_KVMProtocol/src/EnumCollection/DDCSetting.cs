namespace KVM.Protocol.EnumCollection
{
    /// <summary>
    /// Where an extender takes the EDID it shows to the PC. Host and the fixed resolutions keep the
    /// values of UvxEDIDMode, as MC and FlexLine write the value straight into update_edid_mode;
    /// Missing marks an extender whose settings were not read yet.
    /// </summary>
    public enum DDCSetting : ushort
    {
        Host = 0,
        FIX1920x1080 = 1,
        FIX3840x2160 = 2,
        Unchanged = 4,
        DefaultEDID,
        UseDefinedEDID,
        EDIDA,
        EDIDB,
        EDIDC,
        EDIDD,
        AutoEDID,
        UseCustomEDID,
        UsbCapture,
        UsbNative,
        Missing = 0xFFFF
    }
}
