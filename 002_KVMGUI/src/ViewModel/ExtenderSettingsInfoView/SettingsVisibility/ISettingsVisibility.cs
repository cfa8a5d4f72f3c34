/*
 * Read by an extender settings view to decide which settings to show. IsLoc and IsRem are the only
 * settable members and mark the extender as local or remote. Each other member is a read-only flag
 * for one setting or setting group, such as static partner, DDC, keyboard locale, USB options,
 * power saving, IP configuration or saving settings.
 */
namespace KVM.GUI.ViewModel.ExtenderSettingsInfoView.SettingsVisibility {
	internal interface ISettingsVisibility {
		bool IsLoc { get; set; }
		bool IsRem { get; set; }
		bool StaticPartnerVisibility { get; }
		bool DDCVisibility { get; }
		bool KeyboardLocaleVisibility { get; }
		bool SyncStrengthVisibility { get; }
		bool LockEdidVisibility { get; }
		bool USBLowSpeed_RegisterVisibility { get; }
		bool USBHIDRelativeVisibility { get; }
		bool USBHIDModeVisibility { get; }
		bool ShowLastImageVisibility { get; }
		bool PowerSaveLeftVisibility { get; }
		bool PowerSaveVisibility { get; }
		bool UsbSaveFeatureVisibility { get; }
		bool UsbRemoteWakeupVisibility { get; }
		bool UsbFallbackVisibility { get; }
		bool AudioGainLocRemVisibility { get; }
		bool ShareAnyKeyVisibility { get; }
		bool FreezLastImageVisibility { get; }
		bool HideStatusScreenVisibility { get; }
		bool UsbCompatibilityVisibility { get; }
		bool UsbLinuxLagacyModeVisibility { get; }
		bool MenuLockedVisibility { get; }
		bool IpConfigVisibility { get; }
		bool SaveSettingsVisibility { get; }
	}
}
