/*
 * Tells the settings view which controls to show for this extender family. Most are always hidden;
 * lock EDID shows only with IsLoc, and keyboard locale and the USB save, remote-wakeup and
 * fallback options show only with IsRem.
 */
namespace KVM.GUI.ViewModel.ExtenderSettingsInfoView.SettingsVisibility
{
    class Media4kconnectVisibility : ISettingsVisibility
    {
        public bool IsLoc { get; set; }
        public bool IsRem { get; set; }

        public bool StaticPartnerVisibility => false;
        /// <summary>
        /// Equal to !IsLoc, so DDC is shown on a remote and also when neither flag is set, unlike
        /// the settings bound to IsRem, which need that flag.
        /// </summary>
        public bool DDCVisibility => !IsLoc ? true : false;
        public bool KeyboardLocaleVisibility => IsRem;
        public bool SyncStrengthVisibility => false;
        public bool LockEdidVisibility => IsLoc;
        public bool USBLowSpeed_RegisterVisibility => false;
        public bool USBHIDRelativeVisibility => false;
        public bool USBHIDModeVisibility => false;
        public bool ShowLastImageVisibility => false;
        public bool PowerSaveLeftVisibility => false;
        public bool PowerSaveVisibility => false;
        public bool UsbSaveFeatureVisibility => IsRem;
        public bool UsbRemoteWakeupVisibility => IsRem;
        public bool UsbFallbackVisibility => IsRem;
        public bool AudioGainLocRemVisibility => false;
        public bool ShareAnyKeyVisibility => false;
        public bool FreezLastImageVisibility => false;
        public bool HideStatusScreenVisibility => false;
        public bool UsbCompatibilityVisibility => false;
        public bool UsbLinuxLagacyModeVisibility => false;
        public bool MenuLockedVisibility => false;
        public bool IpConfigVisibility => false;
        public bool SaveSettingsVisibility => false;
    }
}
