/*
 * Shows one KVM extender's status and editable settings to a WPF view, and writes edits back to
 * the device. The constructor copies device values into view properties in branches for MC, MX and
 * flex devices, picks a visibility strategy, and subscribes to the device so its property changes
 * are raised again here. Read-only status properties query the device each time they are read.
 * Most editable properties are held locally until the save command copies them to the device under
 * a lock and asks it to save and write its registers. A few setters (USB, lock-EDID, DDC,
 * keyboard) write straight to M4k or UVX devices, and the other commands act on the device
 * directly.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Imaging;
using KVM.GUI.Enumerations;
using KVM.GUI.Localization;
using KVM.GUI.Model;
using KVM.GUI.Utils;
using KVM.GUI.ViewModel.ExtenderSettingsInfoView.SettingsVisibility;
using KVM.Protocol;
using KVM.Protocol.Classes.Extender;
using KVM.Protocol.Classes.Extender.FlexLine;
using KVM.Protocol.Classes.Extender.MC_Scalable;
using KVM.Protocol.Classes.Extender.MC_Scalable.MC;
using KVM.Protocol.Classes.Extender.MX;
using KVM.Protocol.Classes.Extender.UVX;
using KVM.Protocol.EnumCollection;
using KVM.Protocol.Interfaces;
using KVM.Utilities.Extensions;
using log4net;
using MahApps.Metro.Controls;
using CommonServiceLocator;

namespace KVM.GUI.ViewModel
{
    /// <summary>
    /// Change tracking comes from the base class; the save command sets Changed back to false once
    /// the device has been written.
    /// </summary>
    internal class ExtenderSettingsInfoViewModel : ChangeTrackingBaseViewModel
    {
        /// <summary>
        /// The device being shown. It is set only in the constructor, every command acts on it, and
        /// SaveSettings uses it as its lock object.
        /// </summary>
        private BaseKvmExtender _extender;
        private DDCSetting _selectedDDCSettingValue;
        private KeyboardSettings _selectedKeyboardSettings;
        /// <summary>
        /// Strategy that answers every ...Visibility property below. SetVisibility chooses it from
        /// IsM4k and seeds it with IsLoc and IsRem.
        /// </summary>
        private ExtenderSettingsInfoView.SettingsVisibility.ISettingsVisibility _settingsVisibility;
        /// <summary>
        /// Backing fields for the settings whose setters write straight to an M4k device. For other
        /// devices they only hold the edit until SaveSettings copies it.
        /// </summary>
        private bool _usbSaveFeature;
        private bool _usbRemoteWakeup;
        private bool _lockEdid;
        private uint _usbFallback;

        /// <summary>
        /// Display name of this VM.
        /// </summary>
        public override string VmName
        {
            get { return Strings.ExtenderInformation; }
        }

        /// <summary>
        /// Reads the device once into view properties. The order matters: the device type is
        /// settled first, then visibility, then the values.
        /// </summary>
        public ExtenderSettingsInfoViewModel(BaseKvmExtender extender)
        {
            // Only the field is set here. The setter runs later through PreviewDefaultResolution =
            // true, after _extender is assigned, because that setter writes to the device.
            _previewDefaultResolution = true;

            if (extender != null)
            {
                _extender = extender;
              

                // IsM4k is decided here and must be set before SetVisibility, which picks the
                // Media4kconnect strategy from it.
                MCKvmExtender mcExtender = _extender as MCKvmExtender;
                if (mcExtender != null)
                {
                    IsM4k = true;
                    _usbRemoteWakeup = mcExtender.UsbRemoteWakeup;
                    // The cast to ushort keeps only the low 16 bits in the default unchecked
                    // context. For example, a layout of 0x10002 would become the member whose
                    // value is 2.
                    _selectedKeyboardSettings = (KeyboardSettings)(ushort)extender.KeyboardLayout;
                    _usbFallback = mcExtender.UsbFallback;
                    _usbSaveFeature = mcExtender.UsbSaveFeature;
                }

                // Runs after _extender is assigned, because the IsLoc and IsRem values passed to
                // the strategy read it.
                SetVisibility();

                Name = extender.Name;

                _selectedDDCSettingValue = extender.DDC;

                // MX devices supply HID mode, absolute/relative mouse and sync stretch.
                // SaveSettings writes the same three back.
                BaseMXKvmExtender mxExtender = extender as BaseMXKvmExtender;

                if (mxExtender != null)
                {
                    USBHIDMode = mxExtender.UsbHidMode;
                    USBHIDRelative = mxExtender.UsbHidAbsolute;
                    SyncStrength = mxExtender.SyncStrech;
                }

                // Flex values are copied after the MX ones, so on a device that matches both,
                // USBHIDRelative ends up with MouseAbsoluteCoords. UsbSaveFeature,
                // UsbRemoteWakeup, LockEdid and UsbFallback go through their setters. These also
                // write back to an M4k device, and LockEdid writes to a UVX device as well.
                BaseFlexKvmExtender flexExtender = _extender as BaseFlexKvmExtender;
                if (flexExtender != null)
                {
                    IsUartEnabled = flexExtender.IsUartEnabled;
                    MouseSpeed = flexExtender.MouseSpeed;
                    UsbSaveFeature = flexExtender.UsbSaveFeature;
                    LockEdid = flexExtender.LockEdid;
                    UsbRemoteWakeup = flexExtender.UsbRemoteWakeup;
                    UsbHidMode = flexExtender.UsbHidMode;
                    FeatureSelection = flexExtender.FeatureSelection;
                    IsHighviewActive = flexExtender.IsHighviewActive;
                    IsHighviewTransparent = flexExtender.IsHighviewTransparent;
                    HighviewColor = flexExtender.HighviewColor;
                    DoesHighviewOnViewchange = flexExtender.DoesHighviewOnViewchange;
                    DoesHighviewOnMouseMove = flexExtender.DoesHighviewOnMouseMove;
                    KeyboardLocale = flexExtender.KeyboardLocale;
                    ShortcutMain = flexExtender.ShortcutMain;
                    ShortcutDeviceList = flexExtender.ShortcutDeviceList;
                    ShortcutStatus = flexExtender.ShortcutStatus;
                    ShortcutDisconnect = flexExtender.ShortcutDisconnect;
                    ShortcutFavourites = flexExtender.ShortcutFavourites;
                    StormControl = flexExtender.StormControl;
                    ActionNotifyEna = flexExtender.ActionNotifyEna;
                    FreezLastImage = flexExtender.FreezLastImage;
                    UsbCompatibility = flexExtender.UsbCompatibility;
                    UsbLinuxLagacyMode = flexExtender.UsbLinuxLagacyMode;
                    ShareAnyKey = flexExtender.ShareAnyKey;
                    AudioGainRemLoc = flexExtender.AudioGainRemLoc;
                    AudioGainLocRem = flexExtender.AudioGainLocRem;
                    PowerSaveMode = flexExtender.PowerSaveMode;
                    HideStatusScreen = flexExtender.HideStatusScreen;
                    UsbFallback = flexExtender.UsbFallbackMode;
                    MenuLocked = flexExtender.MenuLocked;
                    MenuLockedTime = flexExtender.MenuLockedTime;
                    MenuLockedPassword = flexExtender.MenuLockedPassword;
                    BroadbandReduction = flexExtender.BroadbandReduction;
                    USBHIDRelative = flexExtender.MouseAbsoluteCoords;
                }


                ShowLastImage = extender.ShowlastImage;
                PowerSave = extender.PowerSave;
                // The audio gains are crossed: GainLocRem reads RemAudioGain and GainRemLoc reads
                // LocAudioGain. SaveSettings writes them back crossed the same way, so an unedited
                // value comes back unchanged.
                GainLocRem = (int)extender.RemAudioGain;
                GainRemLoc = (int)extender.LocAudioGain;
                SerialTxdDtrFixed = extender.Register_SerialTxdDtrFixed_Enabled;
                SerialTxdDtrValue = extender.Register_SerialTxdDtrFixed_Value;
                // The setter writes the default preview size into the device, so the two custom
                // sizes read next start at those defaults.
                PreviewDefaultResolution = true;
                CustomPreviewHeight = _extender.PreviewHeight;
                CustomPreviewWidth = _extender.PreviewWidth;

                // Addresses become text for editing. SaveSettings parses them back with
                // IPAddress.Parse.
                StaticIP0 = _extender.StaticIP0.ToString();
                StaticIP1 = _extender.StaticIP1.ToString();
                IpConfig = _extender.IpConfig;

                // First needs a view model in the manager whose BaseKvmExtender is this same
                // object. If there is none, it throws InvalidOperationException.
                ExtenderViewModel = GetUIExtenderManager().AllExtenderViewModels.First(vm => vm.BaseKvmExtender == _extender);
            }

           
            // Every device property change is raised again under the same name. A binding
            // refreshes only where this view model has a property of that name.
            _extender.PropertyChanged += ExtenderChanged;
        }

        private bool _previewDefaultResolution;

       

        /// <summary>
        /// Hides the bound control whenever the global release mode flag is on.
        /// </summary>
        public Visibility CollapsedIfRelease
        {
            get
            {
                if (GlobalSettings.Current.ReleaseMode)
                {
                    return Visibility.Collapsed;
                }
                return Visibility.Visible;
            }
        }

        /// <summary>
        /// Picks Media4kconnectVisibility for M4k devices and FlexLineVisibility for all others,
        /// then passes in the local/remote role that several visibility answers depend on.
        /// </summary>
        private void SetVisibility()
        {
            if (IsM4k)
            {
                _settingsVisibility = new Media4kconnectVisibility();
            }
            else
            {
                _settingsVisibility = new FlexLineVisibility();
            }

            _settingsVisibility.IsLoc = IsLoc;
            _settingsVisibility.IsRem = IsRem;
        }

        /// <summary>
        /// Passes the name on unchanged, so device property names and view property names must
        /// match for the refresh to reach the view.
        /// </summary>
        private void ExtenderChanged(object sender, PropertyChangedEventArgs e)
        {
            RaisePropertyChanged(e.PropertyName);
        }

        public ExtenderViewModelBase ExtenderViewModel { get; private set; }


        #region Visibility of Controls

        /// <summary>
        /// Each property in this region returns the answer of the strategy chosen in SetVisibility.
        /// The shown controls therefore depend on whether the device is M4k and whether it is local
        /// or remote.
        /// </summary>
        public bool StaticPartnerVisibility
        {
            get { return _settingsVisibility.StaticPartnerVisibility; }
        }

        public bool DDCVisibility
        {
            get { return _settingsVisibility.DDCVisibility; }
        }

        public bool KeyboardLocaleVisibility
        {
            get { return _settingsVisibility.KeyboardLocaleVisibility; }
        }

        public bool SyncStrengthVisibility
        {
            get { return _settingsVisibility.SyncStrengthVisibility; }
        }

        public bool LockEdidVisibility
        {
            get { return _settingsVisibility.LockEdidVisibility; }
        }

        public bool USBLowSpeed_RegisterVisibility
        {
            get { return _settingsVisibility.USBLowSpeed_RegisterVisibility; }
        }

        public bool USBHIDRelativeVisibility
        {
            get { return _settingsVisibility.USBHIDRelativeVisibility; }
        }

        public bool USBHIDModeVisibility
        {
            get { return _settingsVisibility.USBHIDModeVisibility; }
        }

        public bool ShowLastImageVisibility
        {
            get { return _settingsVisibility.ShowLastImageVisibility; }
        }

        public bool PowerSaveLeftVisibility
        {
            get { return _settingsVisibility.PowerSaveLeftVisibility; }
        }

        public bool PowerSaveVisibility
        {
            get { return _settingsVisibility.PowerSaveVisibility; }
        }

        public bool UsbSaveFeatureVisibility
        {
            get { return _settingsVisibility.UsbSaveFeatureVisibility; }
        }

        public bool UsbRemoteWakeupVisibility
        {
            get { return _settingsVisibility.UsbRemoteWakeupVisibility; }
        }

        public bool UsbFallbackVisibility
        {
            get { return _settingsVisibility.UsbFallbackVisibility; }
        }

        public bool AudioGainLocRemVisibility
        {
            get { return _settingsVisibility.AudioGainLocRemVisibility; }
        }

        public bool ShareAnyKeyVisibility
        {
            get { return _settingsVisibility.ShareAnyKeyVisibility; }
        }

        public bool FreezLastImageVisibility
        {
            get { return _settingsVisibility.FreezLastImageVisibility; }
        }

        public bool HideStatusScreenVisibility
        {
            get { return _settingsVisibility.HideStatusScreenVisibility; }
        }

        public bool UsbCompatibilityVisibility
        {
            get { return _settingsVisibility.UsbCompatibilityVisibility; }
        }

        public bool UsbLinuxLagacyModeVisibility
        {
            get { return _settingsVisibility.UsbLinuxLagacyModeVisibility; }
        }

        public bool MenuLockedVisibility
        {
            get { return _settingsVisibility.MenuLockedVisibility; }
        }

        public bool IpConfigVisibility
        {
            get { return _settingsVisibility.IpConfigVisibility; }
        }

        public bool SaveSettingsVisibility
        {
            get { return _settingsVisibility.SaveSettingsVisibility; }
        }

        /// <summary>
        /// Upper bound offered for UsbFallback: 3 on M4k devices, 2 on all others.
        /// </summary>
        public uint MaxUsbFallback
        {
            get
            {
                if (IsM4k)
                {
                    return 3;
                }
                return 2;
            }
        }
        #endregion

        /// <summary>
        /// With no device, both IsRem and IsLoc are false, so Type returns an empty string.
        /// </summary>
        public bool IsRem
        {
            get
            {
                return _extender?.IsRemote ?? false;
            }
        }

        public bool IsLoc
        {
            get { return _extender != null && !_extender.IsRemote; }
        }

        /// <summary>
        /// False with no device. UVX devices get an empty VideoSourceType, are the target of the
        /// EDID commands, and are excluded from Reboot and from static partner candidates.
        /// </summary>
        public bool IsUvx
        {
            get { return _extender != null && _extender.IsUvx; }
        }

        /// <summary>
        /// Set only in the constructor, when the device is an MCKvmExtender. Several setters read
        /// it to decide whether to write straight to the device.
        /// </summary>
        public bool IsM4k { get; set; }

        /// <summary>
        /// Localized product type name. With no device, the UNKNOWN member's localized name is
        /// returned instead of an empty string.
        /// </summary>
        public string Product
        {
            get
            {
                if (_extender != null)
                {
                    return _extender.ProductType.GetLocalizedEnumValueDisplayName(typeof (Strings));
                }
                else
                {
                    // unknown product
                    return ProductType.UNKNOWN.GetLocalizedEnumValueDisplayName(typeof (Strings));
                }
            }
        }

        /// <summary>
        /// Get the ID
        /// </summary>
        public string ID
        {
            get
            {
                if (_extender != null)
                {
                    return _extender.Id;
                }
                return string.Empty;
            }
        }

        /// <summary>
        /// Get the type of the extender (local or not local)
        /// </summary>
        public string Type
        {
            get
            {
                if (IsLoc && _extender != null)
                {
                    return Strings.Local;
                }
                if (IsRem && _extender != null)
                {
                    return Strings.Remote;
                }

                return string.Empty;
            }
        }

        /// <summary>
        /// Get the firmware version
        /// </summary>
        public string Firmware
        {
            get
            {
                // Null when there is no device.
                return _extender?.FirmwareVersionFormatted;
            }
        }

        /// <summary>
        /// Get the protocol version
        /// </summary>
        public string ProtocolVersion
        {
            get
            {
                // Null or zero both give an empty string; for example, 5 gives "5".
                uint? protocolVersion = _extender?.ProtocolVersion;
                if (protocolVersion != null && protocolVersion > 0)
                {
                    return protocolVersion.Value.ToString();
                }
                return string.Empty;
            } 
        }

        /// <summary>
        /// Extender Blinks Property
        /// </summary>
        public bool IsBlinking
        {
            get
            {
                // Read live from the device. ToggleNotifyLedCommand uses it to choose the opposite
                // state.
                return _extender != null && _extender.IsBlinking;
            }
        }

        /// <summary>
        /// Get the current user
        /// </summary>
        public string CurrentExtenderUser
        {
            get
            {
                // Null when there is no device or no current user.
                return _extender?.CurrentUser?.Name;
            }
        }

        /// <summary>
        /// Get the video resolution of the video stream
        /// </summary>
        public string VideoResolution
        {
            get
            {
                if (_extender == null)
                {
                    return string.Empty;
                }

                // For example, width 1920 and height 1080 give "1920x1080".
                return string.Format("{0}x{1}", _extender.VideoWidth, _extender.VideoHeight);
            }
        }

        /// <summary>
        /// Get the video monitor name
        /// </summary>
        public string VideoMonitorName
        {
            get
            {
                return _extender?.DDCMonitorName;
            }
        }

        /// <summary>
        /// Get the extender display state
        /// </summary>
        public string VideoSourceType
        {
            get
            {
                // UVX devices return empty before the display state register is read.
                if (IsUvx)
                {
                    return string.Empty;
                }

                // A null state (no device) and any state outside the listed ones both fall through
                // to an empty string.
                DisplayState? displayState = _extender?.Register_DisplayState;
                if (displayState != null)
                {
                    if (displayState == DisplayState.NONE)
                    {
                        return Strings.VideoNoVideoFromPc;
                    }
                    // The VGA states and the DVI states each collapse into a single label. Only VGA
                    // versus DVI is told apart.
                    if (displayState == DisplayState.VGA
                        || displayState == DisplayState.VGA_NOTIFY_ON
                        || displayState == DisplayState.VGA_NOTIFY_OFF
                        || displayState == DisplayState.VGA_INI_CHIP
                        || displayState == DisplayState.VGA_CHECK)
                    {
                        return DisplayState.VGA.GetLocalizedEnumValueDisplayName(typeof(Strings));
                    }
                    if (displayState == DisplayState.DVI
                        || displayState == DisplayState.DVI_NOTIFY_ON
                        || displayState == DisplayState.DVI_NOTIFY_OFF
                        || displayState == DisplayState.DVI_INI_CHIP
                        || displayState == DisplayState.DVI_CHECK)
                    {
                        return DisplayState.DVI.GetLocalizedEnumValueDisplayName(typeof(Strings));
                    }
                }

                return string.Empty;
            }
        }

        /// <summary>
        /// Get the status type of the USB feature
        /// </summary>
        public string USBStatus
        {
            get
            {
                // Builds two lines: first whether USB reaches the PC, then a speed note or an
                // emulation note. The low-speed flag alone counts as active; for example,
                // USBActive false and USBSenderLowSpeed true give the active line plus the
                // low-speed line. With no device, every flag is null and only the no-USB line is
                // produced.
                StringBuilder stringBuilder = new StringBuilder();

                bool? usbActive = _extender?.USBActive;
                bool? lowSpeed = _extender?.USBSenderLowSpeed;

                if (usbActive == true || lowSpeed == true)
                {
                    stringBuilder.AppendLine(Strings.UsbActiveToPC);

                    if (lowSpeed == true)
                    {
                        stringBuilder.Append(Strings.UsbLowSpeedMode);
                    }
                    else
                    {
                        stringBuilder.Append(Strings.UsbHighSpeedMode);
                    }
                }
                else
                {
                    stringBuilder.AppendLine(Strings.UsbNoUsbFromPc);

                    bool? uriMode = _extender?.USBUriMode;
                    if (uriMode == true)
                    {
                        stringBuilder.Append(Strings.UsbEmulationActive);
                    }
                }

                return stringBuilder.ToString();
            }
        }


        public bool LockEdid
        {
            get
            {
                // UVX is checked before M4k, so a device flagged as both reads its lock state from
                // the UVX type. Any other device reads the value kept in the field.
                if (IsUvx)
                {
                    return (_extender as BaseUVXKvmExtender)?.LockEdid ?? false;
                }

                // Only available with M4k
                if (IsM4k)
                {
                    return (_extender as BaseMCSCKvmExtender)?.LockEdid ?? false;
                }

                return _lockEdid;

            }
            // The setter writes straight to the device object for UVX or M4k. For other devices
            // the value waits in the field until SaveSettings copies it.
            set
            {
                _lockEdid = value;
                if (IsUvx)
                {
                    (_extender as BaseUVXKvmExtender).LockEdid = value;

                }

                // Only available with M4k
                if (IsM4k)
                {

                    (_extender as BaseMCSCKvmExtender).LockEdid = value;

                }
            }
        }


        /// <summary>
        /// Get the usb keyboard detected state
        /// </summary>
        public string USBKeyboardStatus
        {
            get
            {
                // Null and false both give an empty string.
                bool? value = _extender?.USBKeyboardStatus;
                if (value != null && value.Value)
                {
                    return Strings.UsbKeyboardDetected;
                }

                return string.Empty;
            }
        }

        /// <summary>
        /// Get the name of the static partner
        /// </summary>
        public string StaticPartnerDisplayName
        {
            get
            {
                // Empty unless the device is in static partner mode. In that mode, a missing
                // partner object still yields a placeholder that shows the stored partner address.
                if (_extender != null && _extender.IsStaticPartnerMode)
                {
                    IStaticPartnerEnabledObject staticPartner = _extender.StaticPartner;
                    if (staticPartner != null)
                    {
                        return staticPartner.DisplayName;
                    }
                    
                    // we are in static partner mode but dont know which here
                    return $@"<{Strings.PartnerUnknown}> ({_extender.StaticPartnerAddress})";
                    
                }

                return string.Empty;
            }
        }

        /// <summary>
        /// Edited name. Only SetName copies it to the device, and RunComTest, StopComTest and
        /// SetName all require it to be non-empty.
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// Filled from UsbHidAbsolute (MX) or MouseAbsoluteCoords (flex). SaveSettings writes it
        /// back to whichever of the two applies.
        /// </summary>
        public bool USBHIDRelative { get; set; }

        public bool USBHIDMode { get; set; }

        /// <summary>
        /// Read from and saved to the MX SyncStrech value; other devices leave it at zero.
        /// </summary>
        public uint SyncStrength { get; set; }

        public bool ShowLastImage { get; set; }

        public bool PowerSave { get; set; }

        public int GainLocRem { get; set; }

        public int GainRemLoc { get; set; }

        public bool SerialTxdDtrFixed { get; set; }

        public bool SerialTxdDtrValue { get; set; }

        /// <summary>
        /// From here on, the plain auto-properties hold edits only. They reach the device through
        /// SaveSettings, and most of them only when the device is a flex device.
        /// </summary>
        public bool IsUartEnabled { get; set; }

        public uint MouseSpeed { get; set; }

        /// <summary>
        /// The getter always returns the field, not the device. The setter writes to an M4k device
        /// at once.
        /// </summary>
        public bool UsbSaveFeature 
        {
            get
            {
                return _usbSaveFeature;
            }
            set
            {
                _usbSaveFeature = value;
                if (IsM4k)
                {

                    (_extender as BaseMCSCKvmExtender).UsbSaveFeature = _usbSaveFeature;
                }
            } 
        }

        /// <summary>
        /// Same pattern as UsbSaveFeature: the field is returned, and M4k devices are written
        /// immediately.
        /// </summary>
        public bool UsbRemoteWakeup
        {
            get
            {
                return _usbRemoteWakeup;
            }
            set
            {
                _usbRemoteWakeup = value;
                if (IsM4k)
                {
                    (_extender as BaseMCSCKvmExtender).UsbRemoteWakeup = _usbRemoteWakeup;
                }
            }
        }

        public bool UsbHidMode { get; set; }

        public uint FeatureSelection { get; set; }

        public bool IsHighviewActive { get; set; }

        public bool IsHighviewTransparent { get; set; }

        public bool HighviewColor { get; set; }

        public bool DoesHighviewOnViewchange { get; set; }

        public bool DoesHighviewOnMouseMove { get; set; }

        public uint KeyboardLocale { get; set; }

        public uint ShortcutMain { get; set; }

        public uint ShortcutDeviceList { get; set; }

        public uint ShortcutStatus { get; set; }

        public uint ShortcutDisconnect { get; set; }

        public uint ShortcutFavourites { get; set; }
        public uint[] MyMac { get; set; }

        public bool StormControl { get; set; }

        public bool ActionNotifyEna { get; set; }

        public bool FreezLastImage { get; set; }

        public bool UsbCompatibility { get; set; }

        public bool UsbLinuxLagacyMode { get; set; }

        public bool ShareAnyKey { get; set; }

        public uint AudioGainRemLoc { get; set; }

        public uint AudioGainLocRem { get; set; }

        public bool PowerSaveMode { get; set; }

        public bool HideStatusScreen { get; set; }

        /// <summary>
        /// Writes to an M4k device only when the value differs, so assigning the same value again
        /// sends nothing. Values are bounded in the view by MaxUsbFallback.
        /// </summary>
        public uint UsbFallback
        {
            get
            {
                return _usbFallback;
            }
            set
            {
                if (value != _usbFallback)
                {
                    _usbFallback = value;
                    if (IsM4k)
                    {

                        (_extender as BaseMCSCKvmExtender).UsbFallback = _usbFallback;
                    }
                }
            }
        }

        public bool MenuLocked { get; set; }

        public uint MenuLockedTime { get; set; }

        /// <summary>
        /// Holds the hash built by MenuLockedPasswordString, not the text. The device receives this
        /// number at save.
        /// </summary>
        public uint MenuLockedPassword { get; set; }

        public uint BroadbandReduction { get; set; }

        // Workaround - we cant use password in password field set String
        public string MenuLockedPasswordString
        {
            // Zero shows empty text. Any other hash shows the mask, so the stored value is never
            // turned back into text.
            get
            {
                return MenuLockedPassword == 0 ? ("") : ("********");
            }

            set
            {
                // Starts at 5381 and folds in each UTF-16 code unit; for example, "a" (97) gives
                // 5381*33 + 97 = 177670. Long input wraps modulo 2^32 in the default unchecked
                // context. An empty string leaves 5381, which the getter then shows as masked.
                uint hash = 5381;

                foreach (uint c in value.ToCharArray())
                {
                    hash = ((hash << 5) + hash) + c; // hash * 33 + c
                }

                MenuLockedPassword = hash;
            }
        }

        #region Network settings

        /// <summary>
        /// Must stay text that IPAddress.Parse accepts. Otherwise SaveSettings throws at the parse,
        /// after the earlier values were copied and before the device save calls.
        /// </summary>
        public string StaticIP0 { get; set; }

        public string StaticIP1 { get; set; }

        /// <summary>
        /// Copied from the device in the constructor and written back unchanged in meaning at save.
        /// </summary>
        public uint IpConfig { get; set; }

        #endregion

        #region Preview settings

        /// <summary>
        /// Is used because I wanted to do it with radiobutton and this was the easiest way...
        /// </summary>
        public bool PreviewDefaultResolution
        {
            // Choosing the default writes the default size to the device. SaveSettings later
            // writes CustomPreviewWidth and CustomPreviewHeight to the device, so the saved size
            // is whatever those two hold.
            get
            {
                return _previewDefaultResolution;
            }
            set
            {
                _previewDefaultResolution = value;
                if (value)
                {
                    _extender.PreviewHeight = KVM.Protocol.Preview.KvmPreviewImage.C_DefaultHeight;
                    _extender.PreviewWidth = KVM.Protocol.Preview.KvmPreviewImage.C_DefaultWidth;
                }
                RaisePropertyChanged("PreviewDefaultResolution");
                RaisePropertyChanged("CustomPreviewWidth");
                RaisePropertyChanged("CustomPreviewHeight");
            }
        }

        public uint CustomPreviewWidth { get; set; }

        public uint CustomPreviewHeight { get; set; }

        #endregion

        /// <summary>
        /// Writes at once to an M4k device. SaveSettings writes this field to every device type.
        /// </summary>
        public DDCSetting SelectedDDCSettingValue
        {
            get { return _selectedDDCSettingValue; }
            set
            {
                _selectedDDCSettingValue = value;
                if (IsM4k)
                {
                    (_extender as BaseMCSCKvmExtender).DDC = _selectedDDCSettingValue;
                }
            }
        }

        /// <summary>
        /// Builds a new dictionary on each read: four options for M4k devices and ten for all
        /// others, in the order added.
        /// </summary>
        public Dictionary<DDCSetting, string> AvailableDDCSettingEnumValues
        {
            get 
            {
                Dictionary<DDCSetting, string> dic = new Dictionary<DDCSetting, string>();
                if (IsM4k)
                {
                    dic.Add(DDCSetting.UseDefinedEDID,
                        DDCSetting.UseDefinedEDID.GetLocalizedEnumValueDisplayName(typeof(Strings)));

                    dic.Add(DDCSetting.Host,
                        DDCSetting.Host.GetLocalizedEnumValueDisplayName(typeof(Strings)));

                    dic.Add(DDCSetting.UsbCapture,
                        DDCSetting.UsbCapture.GetLocalizedEnumValueDisplayName(typeof(Strings)));

                    dic.Add(DDCSetting.UsbNative,
                        DDCSetting.UsbNative.GetLocalizedEnumValueDisplayName(typeof(Strings)));
                    
                }
                else
                {
                    dic.Add(DDCSetting.Unchanged,
                        DDCSetting.Unchanged.GetLocalizedEnumValueDisplayName(typeof(Strings)));

                    dic.Add(DDCSetting.Host,
                        DDCSetting.Host.GetLocalizedEnumValueDisplayName(typeof(Strings)));

                    dic.Add(DDCSetting.DefaultEDID,
                        DDCSetting.DefaultEDID.GetLocalizedEnumValueDisplayName(typeof(Strings)));

                    dic.Add(DDCSetting.UseDefinedEDID,
                        DDCSetting.UseDefinedEDID.GetLocalizedEnumValueDisplayName(typeof(Strings)));

                    dic.Add(DDCSetting.EDIDA,
                        DDCSetting.EDIDA.GetLocalizedEnumValueDisplayName(typeof(Strings)));

                    dic.Add(DDCSetting.EDIDB,
                        DDCSetting.EDIDB.GetLocalizedEnumValueDisplayName(typeof(Strings)));
                    dic.Add(DDCSetting.EDIDC,
                    DDCSetting.EDIDC.GetLocalizedEnumValueDisplayName(typeof (Strings)));
                    dic.Add(DDCSetting.EDIDD,
                        DDCSetting.EDIDD.GetLocalizedEnumValueDisplayName(typeof(Strings)));

                    dic.Add(DDCSetting.AutoEDID,
                        DDCSetting.AutoEDID.GetLocalizedEnumValueDisplayName(typeof(Strings)));

                    dic.Add(DDCSetting.UseCustomEDID,
                        DDCSetting.UseCustomEDID.GetLocalizedEnumValueDisplayName(typeof(Strings)));
                }
                
                return dic;
            }
        }

        /// <summary>
        /// Writes the layout to an M4k device at once as a uint. SaveSettings does not copy it, so
        /// other devices keep the choice only here.
        /// </summary>
        public KeyboardSettings SelectedKeyboardSettingValue
        {
            get { return _selectedKeyboardSettings; }
            set
            {
                _selectedKeyboardSettings = value;
                if (IsM4k)
                {
                    (_extender as BaseMCSCKvmExtender).KeyboardLayout = (uint)_selectedKeyboardSettings;
                }
            }
        }
        /// <summary>
        /// Lists every KeyboardSettings member with its identifier as the text, without
        /// localization.
        /// </summary>
        public Dictionary<KeyboardSettings, string> AvailableKeyboardSettingEnumValues
        {
            get
            {
                Dictionary<KeyboardSettings, string> dic = new Dictionary<KeyboardSettings, string>();
                foreach (KeyboardSettings setting in Enum.GetValues(typeof(KeyboardSettings)).Cast<KeyboardSettings>())
                {
                    dic.Add(setting, setting.ToString());
                }

                return dic;
            }
        }

        /// <summary>
        /// Plain property. Its changes are announced by the explicit RaisePropertyChanged calls in
        /// SaveSettings.
        /// </summary>
        public string StatusText { get; set; }

        /// <summary>
        /// Each read builds a new command whose condition only requires a device.
        /// </summary>
        public ICommand SaveSettings
        {
            get
            {
                return new AlneVanCommand("Setting", () =>
                {
                    // Locks on the device object, so code that also locks on it waits until all
                    // values are copied and both save calls return.
                    lock (_extender)
                    {
                        StatusText = "Save to Extender...";
                        RaisePropertyChanged("StatusText");

                        // Flex values are copied first. LockEdid here goes through the getter,
                        // which for UVX or M4k returns the device's own value rather than the
                        // field.
                        BaseFlexKvmExtender flexExtender = _extender as BaseFlexKvmExtender;
                        if (flexExtender != null)
                        {
                            flexExtender.IsUartEnabled = IsUartEnabled;
                            flexExtender.MouseSpeed = MouseSpeed;
                            flexExtender.UsbSaveFeature = UsbSaveFeature;
                            flexExtender.LockEdid = LockEdid;
                            flexExtender.UsbRemoteWakeup = UsbRemoteWakeup;
                            flexExtender.UsbHidMode = UsbHidMode;
                            flexExtender.FeatureSelection = FeatureSelection;
                            flexExtender.IsHighviewActive = IsHighviewActive;
                            flexExtender.IsHighviewTransparent = IsHighviewTransparent;
                            flexExtender.HighviewColor = HighviewColor;
                            flexExtender.DoesHighviewOnViewchange = DoesHighviewOnViewchange;
                            flexExtender.DoesHighviewOnMouseMove = DoesHighviewOnMouseMove;
                            flexExtender.KeyboardLocale = KeyboardLocale;
                            flexExtender.ShortcutMain = ShortcutMain;
                            flexExtender.ShortcutDeviceList = ShortcutDeviceList;
                            flexExtender.ShortcutStatus = ShortcutStatus;
                            flexExtender.ShortcutDisconnect = ShortcutDisconnect;
                            flexExtender.ShortcutFavourites = ShortcutFavourites;
                            flexExtender.StormControl = StormControl;
                            flexExtender.ActionNotifyEna = ActionNotifyEna;
                            flexExtender.FreezLastImage = FreezLastImage;
                            flexExtender.UsbCompatibility = UsbCompatibility;
                            flexExtender.UsbLinuxLagacyMode = UsbLinuxLagacyMode;
                            flexExtender.ShareAnyKey = ShareAnyKey;
                            flexExtender.AudioGainRemLoc = AudioGainRemLoc;
                            flexExtender.AudioGainLocRem = AudioGainLocRem;
                            flexExtender.PowerSaveMode = PowerSaveMode;
                            flexExtender.HideStatusScreen = HideStatusScreen;
                            flexExtender.UsbFallbackMode = UsbFallback;
                            flexExtender.MenuLocked = MenuLocked;
                            flexExtender.MenuLockedTime = MenuLockedTime;
                            flexExtender.MenuLockedPassword = MenuLockedPassword;
                            flexExtender.BroadbandReduction = BroadbandReduction;
                            flexExtender.MouseAbsoluteCoords = USBHIDRelative;
                        }

                        // Values common to every device type. The gains are crossed back the same
                        // way the constructor read them.
                        _extender.PreviewWidth = CustomPreviewWidth;
                        _extender.PreviewHeight = CustomPreviewHeight;
                        _extender.ShowlastImage = ShowLastImage;
                        _extender.PowerSave = PowerSave;
                        _extender.LocAudioGain = (uint)GainRemLoc;
                        _extender.RemAudioGain = (uint)GainLocRem;
                        _extender.Register_SerialTxdDtrFixed_Enabled = SerialTxdDtrFixed;
                        _extender.Register_SerialTxdDtrFixed_Value = SerialTxdDtrValue;
                        _extender.DDC = _selectedDDCSettingValue;

                        // Only MX devices take these three values; USBHIDRelative may also have
                        // gone to the flex MouseAbsoluteCoords above.
                        BaseMXKvmExtender mxExtender = _extender as BaseMXKvmExtender;
                        if (mxExtender != null)
                        {

                            mxExtender.UsbHidMode = USBHIDMode;
                            mxExtender.UsbHidAbsolute = USBHIDRelative;
                            mxExtender.SyncStrech = SyncStrength;
                        }
                        // IPAddress.Parse throws on text that is not an address. The exception
                        // leaves the lock and skips both save calls and the reset of Changed.
                        _extender.StaticIP0 = IPAddress.Parse(StaticIP0);
                        _extender.StaticIP1 = IPAddress.Parse(StaticIP1);
                        _extender.IpConfig = IpConfig;

#pragma warning disable CS0618 // Veraltet
                        // SaveSettings runs before the register write is started. StatusText is
                        // cleared once both calls return.
                        _extender.SaveSettings();
                        _extender.WriteAllExtenderSettingsRegisterAsync();
#pragma warning restore CS0618 // Veraltet
                        StatusText = "";
                        RaisePropertyChanged("StatusText");
                        
                    }

                    // Cleared outside the lock, and only when nothing above threw.
                    Changed = false;
                    RaisePropertyChanged("SaveSettings");
                    RaisePropertyChanged("SelectedExtenderSettingsViewModel");
                },
                (() =>
                {
                    return _extender != null;
                }
                ));
            }
        }

        /// <summary>
        /// Needs a device and a non-empty Name; the test itself runs on the device object.
        /// </summary>
        public AlneVanCommand RunComTest
        {
            get
            {
                return new AlneVanCommand("Setting", () =>
                {
                    _extender.RunComTest();
                },
                (() =>
                {
                    return (_extender != null && !string.IsNullOrEmpty(Name));
                }
                ));
            }
        }

        public AlneVanCommand StopComTest
        {
            get
            {
                return new AlneVanCommand("Setting", () =>
                {
                    // Only sets the device's StopComTest flag; nothing else happens here.
                    _extender.StopComTest = true;

                },
                (() =>
                {
                    return (_extender != null && !string.IsNullOrEmpty(Name));
                }
                ));
            }
        }

        /// <summary>
        /// Read straight from the device. The view refreshes it through the forwarded device
        /// property change.
        /// </summary>
        public string ComTestResult
        {
            get
            {
                return _extender.ComTestResult;
            }
        }

        /// <summary>
        /// Only this command copies Name to the device; SaveSettings does not.
        /// </summary>
        public AlneVanCommand SetName
        {
            get
            {
                return new AlneVanCommand("Setting", () =>
                {
                    _extender.Name = Name;
                },
                (() =>
                {
                    return (_extender != null && !string.IsNullOrEmpty(Name));
                }
                ));
            }
        }

        public ICommand GetPreviewCommand
        {
            get
            {

                return new AlneVanCommand("Setting", () =>
                {
                    _extender.GetPreview();
                },
                (() =>
                {
                    // Available only for a local, active device whose preview height is positive
                    // and whose width is non-zero.
                    return ((_extender != null) && (_extender.IsRemote == false) && (_extender.Active == true) && (_extender.PreviewHeight > 0 && _extender.PreviewWidth != 0));
                }
                ));
            }
        }

        /// <summary>
        /// Asks a UVX device for its EDID. The condition already requires UVX, so the
        /// null-conditional call is a second guard.
        /// </summary>
        public ICommand GetEDIDCommand
        {
            get
            {

                return new AlneVanCommand("Setting", () =>
                {
                    var uvx = _extender as BaseUVXKvmExtender;
                    uvx?.RequestEDID();
                },
                (() =>
                {
                    return ((_extender != null) && (_extender.Active == true) && (_extender.IsUvx == true));
                }
                ));
            }
        }
        public ICommand SendEDIDCommand
        {
            get
            {

                return new AlneVanCommand("Setting", () =>
                {
                    // Uses a WinForms dialog. The filter offers .edid, .bin or any file.
                    var openFileDialog = new System.Windows.Forms.OpenFileDialog
                    {
                        AddExtension = true,
                        CheckPathExists = true,
                        DefaultExt = "edid",
                        Filter = "EDID files (*.edid)|*.edid|bin files (*.bin)|*.bin|All files (*.*)|*.*",
                        ValidateNames = true
                    };

                    if (openFileDialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                    {
                        byte[] edid = File.ReadAllBytes(openFileDialog.FileName);

                        // Only files whose length is a multiple of 128 bytes, the EDID block size,
                        // are sent. For example, 256 bytes pass as two blocks, while 200 bytes
                        // return without any message. A zero-length file also passes, since 0 %
                        // 128 is 0.
                        if ((edid.Length % 128) != 0)
                        {
                            // wrong EDID file size
                            return;
                        }

                        var uvx = _extender as BaseUVXKvmExtender;
                        uvx?.SetEDID(edid);

                    }
                },
                (() =>
                {
                    return ((_extender != null) && (_extender.Active == true) && (_extender.IsUvx == true));
                }
                ));
            }
        }

        
        /// <summary>
        /// Offered for active devices that are not UVX.
        /// </summary>
        public ICommand RebootCommand
        {
            get
            {
                return new AlneVanCommand("Reboot", () => 
                {
                    _extender.Reboot();

                }, () => _extender != null && _extender.Active && !_extender.IsUvx);

            }
        }

        public ICommand ToggleNotifyLedCommand
        {
            get
            {
                // Sends the opposite of the current blink state, then raises IsBlinking so the
                // view rereads the device value.
                return new AlneVanCommand("Setting", () =>
                {
                    _extender.SendNotifyLedCommand(!IsBlinking);
                    RaisePropertyChanged("IsBlinking");
                }, () => _extender != null && _extender.Active);
            }
        }

        /// <summary>
        /// Handler for a PasswordBox, whose Password cannot be bound. The text goes through
        /// MenuLockedPasswordString and is kept only as its hash.
        /// </summary>
        public void PasswordChanged(object sender, RoutedEventArgs routedEventArgs)
        {
            var pwbox = (PasswordBox)sender;
            MenuLockedPasswordString = pwbox.Password;
        }

        public AlneVanCommand SelectStaticPartnerCommand
        {
            get
            {

                return new AlneVanCommand("Setting", () =>
                {
                        if (_extender == null)
                        {
                            return;
                        }

                        // Candidates are other connected devices, not multihead, with the opposite
                        // local/remote role and not UVX. For example, a local extender is offered
                        // only remote ones.
                        var devices = GetUIExtenderManager().AllExtenderViewModels.Where(evm =>
                        evm.Address != _extender.ExtenderID &&
                        evm.State != ExtenderState.Disconnected &&
                        evm.ExtenderUIType != ExtenderUIType.Multihead &&
                        evm.BaseKvmExtender.IsRemote != _extender.IsRemote &&
                        evm.BaseKvmExtender.IsUvx != true);

                        var displayVM =
                            new SelectObjectsViewModel<ExtenderViewModelBase>(
                                Strings.SelectStaticPartner,
                                Strings.SelectStaticPartnerWindowDescriptionText,
                                Strings.Select,
                                false,
                                true,
                                Strings.Name,
                                ((obj, searchText) =>
                                    obj.DisplayName.ToLowerInvariant().Contains(searchText.ToLowerInvariant()))
                                    );
                        // Search matches the display name case-insensitively; the column layout
                        // comes from ExtenderViewModelBase.
                        displayVM.SetAllObjects(devices);
                        displayVM.DataGridColumnDefinitions = ExtenderViewModelBase.GetListColumns();


                        IEnumerable<ExtenderViewModelBase> result = NavigationService.ShowSelectObjectsListViewWindow(displayVM);
                        if (result != null)
                        {
                            // Only the first selected entry is used; a null result or an empty
                            // selection changes nothing.
                            ExtenderViewModelBase selectedPartner = result.FirstOrDefault();
                            if (selectedPartner != null)
                            {
                                // The pairing is set on both devices so that each names the other.
                                _extender.SetStaticPartner(selectedPartner.BaseKvmExtender);
                                selectedPartner.BaseKvmExtender.SetStaticPartner(_extender);
                                RaisePropertyChanged("StaticPartnerDisplayName");
                                RaisePropertyChanged("SelectStaticPartnerCommand");
                                RaisePropertyChanged("RemoveStaticPartnerCommand");

                                // The command properties are raised so their availability is
                                // checked again; UpdateUI then refreshes the device's own view.
                                _extender.UpdateUI();
                            }
                        }

                },
                () => _extender != null && !_extender.IsMultihead
                );
            }
        }

        public AlneVanCommand RemoveStaticPartnerCommand
        {
            get
            {

                // Offered only for an active, non-multihead device that is in static partner mode.
                return new AlneVanCommand("Setting", () =>
                {
                    if (_extender != null)
                    {
                        // The partner's side is reset through the link held by this device before
                        // this device's own reset, which comes last.
                        if (_extender.StaticPartner != null)
                        {
                            _extender.StaticPartner.ResetStaticPartner();
       
                        }

                        _extender.ResetStaticPartner();
                        RaisePropertyChanged("StaticPartnerDisplayName");
                        RaisePropertyChanged("SelectStaticPartnerCommand");
                        RaisePropertyChanged("RemoveStaticPartnerCommand");

                        _extender.UpdateUI();
                    }
                },
                () => (_extender != null && _extender.Active && !_extender.IsMultihead && _extender.IsStaticPartnerMode)
                );
            }
        }

        public AlneVanCommand SavePreview
        {
            get
            {

                return new AlneVanCommand("Setting", () =>
                {
                    // Returns early when there is no preview image to save.
                    if (ExtenderViewModel.PreviewImageSource == null &&
                        !(ExtenderViewModel.PreviewImageSource is BitmapSource))
                    {
                        return;
                    }

                    var saveFileDialog = new System.Windows.Forms.SaveFileDialog();
                    saveFileDialog.Filter = "Bitmap files (*.bmp)|*.bmp";
                    saveFileDialog.RestoreDirectory = true;

                    if (saveFileDialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                    {
                        // The chosen file is written as a single-frame BMP built from the preview
                        // image, and the stream is closed after saving.
                        Stream stream = saveFileDialog.OpenFile();
                        if (stream != null)
                        {
                            BmpBitmapEncoder encoder = new BmpBitmapEncoder();
                            encoder.Frames.Add(BitmapFrame.Create(ExtenderViewModel.PreviewImageSource as BitmapSource));
                            encoder.Save(stream);
                            stream.Close();
                        }
                    }
                },
                (() =>
                {
                    return ((_extender != null) && (_extender.Active == true));
                }
                ));
            }
        }
    }
}
