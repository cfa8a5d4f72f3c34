namespace KVM.Protocol.Interfaces
{
    /// <summary>
    /// For DeviceGroups and Extenders, will return another DeviceGroup/Extender
    /// So we always "see" aloways our device when selected, and never the group
    /// DeviceGroups and Extenders must register this list when deserializing
    /// </summary>
    public interface IStaticPartnerEnabledObject : IDisplayNameObject
    {
        /// <summary>
        /// check if this object is in a static parter mode
        /// </summary>
        bool IsStaticPartnerMode { get; }

        /// <summary>
        /// Set static Partner
        /// </summary>
        /// <param name="staticPartnerObject"></param>
        void SetStaticPartner(IStaticPartnerEnabledObject staticPartnerObject);

        /// <summary>
        /// Reset static Partner
        /// </summary>
        void ResetStaticPartner();

        /// <summary>
        /// Gets the static Partner (if Devicegroup exist, return DeviceGroup else the Extender)
        /// </summary>
        /// <value>The static partner.</value>
        IStaticPartnerEnabledObject StaticPartner { get; }


        /// <summary>
        /// Gets the address (for ip address objects)
        /// or the memory address (for extenders)
        /// but only to be used by the static Partner logic
        /// </summary>
        /// <returns></returns>
        object GetAddressForStaticPartner();
    }
}
