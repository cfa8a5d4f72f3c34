namespace KVM.Protocol.Classes.Extender.MC_Scalable.MC
{
    internal class MCSettings : MCSCSettings
    {
        public MCSettings(BaseMCSCKvmExtender extender) : base(extender)
        {
        }

        /// <summary>
        /// <para>Gets / sets wheter the extender uses DHCP only. Default: true</para>
        /// </summary>
        public bool DhcpOnly
        {
            get
            {
                return ReadSetting<bool>(PropNameToSettingKey());
            }
            set
            {
                StoreSetting<bool>(PropNameToSettingKey(), value);
            }
        }
    }
}
