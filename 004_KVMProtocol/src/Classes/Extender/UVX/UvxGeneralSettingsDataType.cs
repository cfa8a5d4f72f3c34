namespace KVM.Protocol.Classes.Extender.UVX
{
    /// <summary>
    ///  Type of UvX-General-Settings data
    /// </summary>
    public enum UvxGeneralSettingsDataType
    {
        /// <summary>
        /// Tags how a general setting value is encoded; NULL means no value is present.
        /// </summary>
        NULL,
        BOOL,
        INT,
        STRING,
        ARRAY
    };
}
