/*
 * Tells the settings view which controls to show for this extender family. Most settings are
 * always visible and keyboard locale is always hidden. USB low-speed register and HID relative
 * show only when IsLoc is set, and HID mode and last image show only when IsRem is set.
 */
namespace KVM.GUI.ViewModel.ExtenderSettingsInfoView.SettingsVisibility
{
    class FlexLineVisibility : ISettingsVisibility
    {
        /// <summary>
        /// IsLoc and IsRem are set independently; when both are false, every side-dependent setting
        /// is hidden and the rest stay visible.
        /// </summary>
        public bool IsLoc { get; set; }
        public bool IsRem { get; set; }

        public bool StaticPartnerVisibility => true;
        public bool DDCVisibility => true;
        public bool KeyboardLocaleVisibility => false;
        public bool SyncStrengthVisibility => true;
        public bool LockEdidVisibility => true;
        public bool USBLowSpeed_RegisterVisibility => IsLoc;
        public bool USBHIDRelativeVisibility => IsLoc;
        public bool USBHIDModeVisibility => IsRem;
        public bool ShowLastImageVisibility => IsRem;
        public bool PowerSaveLeftVisibility => true;
        public bool PowerSaveVisibility => true;
        public bool UsbSaveFeatureVisibility=> true;
        public bool UsbRemoteWakeupVisibility=> true;
        public bool UsbFallbackVisibility=> true;
        public bool AudioGainLocRemVisibility=> true;
        public bool ShareAnyKeyVisibility=> true;
        public bool FreezLastImageVisibility=> true;
        public bool HideStatusScreenVisibility=> true;
        public bool UsbCompatibilityVisibility=> true;
        public bool UsbLinuxLagacyModeVisibility=> true;
        public bool MenuLockedVisibility=> true;
        public bool IpConfigVisibility=> true;
        public bool SaveSettingsVisibility=> true;
    }
}
