namespace KVM.Protocol.Interfaces
{
    /// <summary>
    /// Shared by objects shown by name in the Webservice; DisplayName is read-only here.
    /// </summary>
    public interface IDisplayNameObject
    {
        /// <summary>
        /// Gets the name of the display.
        /// Used to display a name in Webservice for a device
        /// </summary>
        /// <value>The name of the display.</value>
        string DisplayName { get; }
    }
}
