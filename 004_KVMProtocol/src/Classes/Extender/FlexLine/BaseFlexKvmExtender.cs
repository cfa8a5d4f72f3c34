/*
 * Exposes a FlexLine or EasyLine extender's key/value settings as properties, each reading from
 * the FlexLineSettings cache with Get and writing through Set under its setting key. The product
 * is worked out from the top byte of the hardware word in the status reply. The settings status
 * reaches the cache by reflection: each field name becomes a setting key through s_statusKeys or
 * PropNameToSettingKey. Single setting replies go through Update and signal SettingsResponseEvent.
 * ReadAllSettings queues a fresh read of the keys used by the cache's own properties and this
 * extender's declared properties. Health values depend on the health status licence, and updates
 * go to the base class's StartLocalUpdate.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Xml.Serialization;
using KVM.Protocol.Classes.Extender.UVX;
using KVM.Protocol.ControlProtocolCommands.Response;
using KVM.Protocol.EnumCollection;
using KVM.Protocol.Interfaces;
using KVM.Protocol.PermissionSystem;
using KVM.Protocol.Update;

namespace KVM.Protocol.Classes.Extender.FlexLine
{
    /// <summary>
    /// The FlexLine family (and its EasyLine products): key/value settings read one at a time and
    /// filled by the FlexLine settings status, health values where the licence allows them, and
    /// the FlexLine update (send, copy, or both).
    /// </summary>
    public class BaseFlexKvmExtender : BaseKvmExtender
    {
        /// <summary>
        /// Family bit of the hardware word; bits 24..31 name the product, counted from SmartFlex.
        /// </summary>
        internal const uint C_HARDWARE_FLEX = 0x200;
        /// <summary>
        /// Shifting Hardware right by 24 leaves only bits 24..31. For Hardware 0x03000200 that
        /// gives 3, so the product is the third entry after SmartFlex.
        /// </summary>
        private const int C_PRODUCT_SHIFT = 24;

        /// <summary>
        /// These keys are used in more than one place. The other properties write their key inline,
        /// so a renamed key has to be changed in both the getter and the setter.
        /// </summary>
        private const string C_KEY_MY_NAME = "my_name";
        private const string C_KEY_EDID_MODE = "update_edid_mode";
        private const string C_KEY_VIDEO_PARAMETERS = "video_parameters";
        private const string C_KEY_EASY_LINE = "easy_line";
        private const string C_KEY_STATIC_PARTNER = "static_partner";

        /// <summary>
        /// Settings status fields whose setting key is not their name's.
        /// </summary>
        private static readonly Dictionary<string, string> s_statusKeys = new Dictionary<string, string>
        {
            { nameof(ResponseGetRequestSettingsStatusFlexLine.IsHighlightTransparent), "is_highview_transparent" },
            { nameof(ResponseGetRequestSettingsStatusFlexLine.HighlightOnViewchange), "does_highview_on_viewchange" },
            { nameof(ResponseGetRequestSettingsStatusFlexLine.HighlightOnMouseMove), "does_highview_on_mouse_move" },
        };

        /// <summary>
        /// The one cache this extender reads and writes. SettingsCache returns the same instance,
        /// so base class code sees the values these properties use.
        /// </summary>
        private readonly FlexLineSettings _settings;

        /// <summary>
        /// Passes true for initTTL.
        /// </summary>
        public BaseFlexKvmExtender() : this(true)
        {
        }

        public BaseFlexKvmExtender(bool initTTL)
        {
            // The FlexLine family builds its commands with the UVX command factory.
            CommandFactory = KvmProtocol.S_UVXCommandFactory;
            _settings = new FlexLineSettings(this);
            InitTTLTimer(initTTL);
        }

        internal static bool IsFlexExtender(uint hardwareBytes)
        {
            // Only bit 0x200 is tested and every other bit is ignored. 0x03000200 counts as
            // FlexLine, while 0x100 does not.
            return (hardwareBytes & C_HARDWARE_FLEX) == C_HARDWARE_FLEX;
        }

        #region Product

        public override ProductType ProductType
        {
            get
            {
                // Hardware >> 24 is at most 255, and it is added to SmartFlex, so the sum can
                // never fall below SmartFlex.
                int product = (int)ProductType.SmartFlex + (int)(Hardware >> C_PRODUCT_SHIFT);
                // Any index past EcoFlex gives UNKNOWN, so this depends on EcoFlex being the last
                // FlexLine product in the enum's order.
                return product <= (int)ProductType.EcoFlex ? (ProductType)product : ProductType.UNKNOWN;
            }
        }

        /// <summary>
        /// This depends on the enum order: every EasyLine product lies from SmartEasy through
        /// MaxEasyDual.
        /// </summary>
        [XmlIgnore]
        public bool IsEasyLine => ProductType >= ProductType.SmartEasy && ProductType <= ProductType.MaxEasyDual;

        /// <summary>
        /// Switches the extender between FlexLine and EasyLine, a setting of the extender like its
        /// other options; it names the new product in the hardware word of its next status.
        /// </summary>
        public void ToggleFlexEasy()
        {
            // This writes the opposite of the current product, and IsEasyLine itself is read from
            // Hardware. Until the next status reply replaces Hardware, a second call writes the
            // same value again instead of switching back.
            _settings.Set(C_KEY_EASY_LINE, !IsEasyLine);
        }

        public override string ExtenderObjectTypeString => IsEasyLine ? "EasyLine" : "FlexLine";

        /// <summary>
        /// One video link (every product but the dual ones).
        /// </summary>
        [XmlIgnore]
        public bool IsSingle
        {
            get
            {
                // UNKNOWN and any other product not listed fall through to default, so they count
                // as single.
                switch (ProductType)
                {
                    case ProductType.SmartFlexDual:
                    case ProductType.MasterFlexDual:
                    case ProductType.MaxFlexDual:
                    case ProductType.SmartEasyDual:
                    case ProductType.MasterEasyDual:
                    case ProductType.MaxEasyDual:
                        return false;
                    default:
                        return true;
                }
            }
        }

        [XmlIgnore]
        public bool IsSmartFlexExtender => ProductType == ProductType.SmartFlex || ProductType == ProductType.SmartFlexDual
            || ProductType == ProductType.SmartEasy || ProductType == ProductType.SmartEasyDual;

        [XmlIgnore]
        public bool IsUSBFlexExtender => ProductType == ProductType.USBFlex;

        [XmlIgnore]
        public bool IsEcoFlexExtender => ProductType == ProductType.EcoFlex;

        #endregion

        #region Settings status and replies

        /// <summary>
        /// Copies the FlexLine settings status into the cache, field by field.
        /// </summary>
        internal override void HandleResponse(ISettingsStatus cmd)
        {
            // The cast requires a FlexLine status reply; any other ISettingsStatus throws
            // InvalidCastException here.
            var sts = (ResponseGetRequestSettingsStatusFlexLine)cmd;
            foreach (PropertyInfo prop in sts.GetType().GetProperties())
            {
                // Properties that ResponseBaseCommand declares under the same name are common
                // reply fields, not settings, so they are skipped.
                if (typeof(ResponseBaseCommand).GetProperty(prop.Name) != null)
                {
                    continue;
                }
                object value = prop.GetValue(sts, null);
                // The name is checked against the cache first. Name and setting change events are
                // raised only when the name really differs, not on every status.
                if (prop.Name == nameof(sts.MyName))
                {
                    if (!Equals(_settings.Get<string>(C_KEY_MY_NAME), value))
                    {
                        _settings.Update(C_KEY_MY_NAME, value);
                        OnPropertyChanged(nameof(Name));
                        OnSettingChanged(EventArgs.Empty);
                    }
                }
                else if (prop.Name == nameof(sts.ReceivedVideo))
                {
                    // ReceivedVideo lives on the extender, not in the cache, so it is copied
                    // directly and signalled only on change.
                    if (ReceivedVideo != sts.ReceivedVideo)
                    {
                        ReceivedVideo = sts.ReceivedVideo;
                        OnSettingChanged(EventArgs.Empty);
                        OnPropertyChanged(nameof(ReceivedVideo));
                    }
                }
                else
                {
                    // A field in s_statusKeys maps to the key that the Highview properties read,
                    // so IsHighlightTransparent is stored as "is_highview_transparent". Every
                    // other field is converted by PropNameToSettingKey, so a field LockEdid lands
                    // under "lock_edid".
                    _settings.Update(s_statusKeys.TryGetValue(prop.Name, out string key) ? key : PropNameToSettingKey(prop.Name), value);
                }
            }
            // An empty property name tells listeners that any property may have changed, because
            // many cache keys were just written.
            OnPropertyChanged(string.Empty);
        }

        internal override void HandleResponse(ResponseGetRequestSetting grsCmd)
        {
            // The value is stored before the event is set, so whoever waits on
            // SettingsResponseEvent finds it in the cache.
            _settings.Update(grsCmd.SettingKey, grsCmd.SettingValue);
            _settings.SettingsResponseEvent.Set();
            // Name is computed from my_name, so a reply for that key also raises Name.
            if (grsCmd.SettingKey == C_KEY_MY_NAME)
            {
                OnPropertyChanged(nameof(Name));
            }
        }

        /// <summary>
        /// Base class code that handles settings works on this FlexLine cache.
        /// </summary>
        internal override BaseSettings SettingsCache => _settings;

        /// <summary>
        /// The FlexLine settings are properties of the extender, so they are read from there.
        /// </summary>
        public override bool ReadAllSettings()
        {
            // Reading every property through reflection runs on a pool task, so the caller is not
            // held up. The return value is Active at the moment of the call, not the outcome of
            // the reads.
            System.Threading.Tasks.Task.Run(() => _settings.UpdateFromExtender(this));
            return Active;
        }

        /// <summary>
        /// type is ignored, so a save always asks the extender to keep all settings. With
        /// saveToExtender false the method does nothing.
        /// </summary>
        public override void SaveSettings(UvxSaveType type = UvxSaveType.ALL_SETTINGS, bool saveToExtender = true)
        {
            if (saveToExtender)
            {
                _settings.SaveSettings();
            }
        }

        #endregion

        #region Settings

        public override string Name
        {
            get
            {
                string name = _settings.Get<string>(C_KEY_MY_NAME);
                // An unset or empty my_name is shown as "No Name".
                return string.IsNullOrEmpty(name) ? "No Name" : name;
            }
            set
            {
                // Empty names are refused, and the same name is not written again. Setting "No
                // Name" on an unnamed extender does write it, because the cache holds nothing
                // under my_name.
                if (!string.IsNullOrEmpty(value) && value != _settings.Get<string>(C_KEY_MY_NAME))
                {
                    _settings.Set(C_KEY_MY_NAME, value);
                    OnPropertyChanged(nameof(Name));
                }
            }
        }

        [XmlIgnore]
        public override DDCSetting DDC
        {
            // The cached update_edid_mode number is cast directly to DDCSetting, so a number the
            // enum does not name passes through unchanged.
            get => (DDCSetting)_settings.Get<uint>(C_KEY_EDID_MODE);
            set
            {
                _settings.Set(C_KEY_EDID_MODE, (uint)value);
                OnPropertyChanged(nameof(DDC));
            }
        }

        /// <summary>
        /// Both sizes read 0 until a video_parameters value is cached.
        /// </summary>
        [XmlIgnore] public override uint VideoHeight => _settings.Get<VideoParameters>(C_KEY_VIDEO_PARAMETERS)?.VActive ?? 0;
        [XmlIgnore] public override uint VideoWidth => _settings.Get<VideoParameters>(C_KEY_VIDEO_PARAMETERS)?.HActive ?? 0;

        [XmlIgnore] public bool IsUartEnabled { get => _settings.Get<bool>("is_uart_enabled"); set => _settings.Set("is_uart_enabled", value); }
        [XmlIgnore] public override uint MouseSpeed { get => _settings.Get<uint>("mouse_speed"); set => _settings.Set("mouse_speed", value); }
        [XmlIgnore] public bool UsbSaveFeature { get => _settings.Get<bool>("usb_save_feature"); set => _settings.Set("usb_save_feature", value); }
        [XmlIgnore] public bool LockEdid { get => _settings.Get<bool>("lock_edid"); set => _settings.Set("lock_edid", value); }
        [XmlIgnore] public bool UsbRemoteWakeup { get => _settings.Get<bool>("usb_remote_wakeup"); set => _settings.Set("usb_remote_wakeup", value); }
        [XmlIgnore] public bool UsbHidMode { get => _settings.Get<bool>("usb_hid_mode"); set => _settings.Set("usb_hid_mode", value); }
        /// <summary>
        /// USBHIDMode and UsbHidMode share the usb_hid_mode key.
        /// </summary>
        [XmlIgnore] public override bool USBHIDMode { get => UsbHidMode; set => UsbHidMode = value; }
        [XmlIgnore] public uint FeatureSelection { get => _settings.Get<uint>("feature_selection"); set => _settings.Set("feature_selection", value); }
        [XmlIgnore] public bool IsHighviewActive { get => _settings.Get<bool>("is_highview_active"); set => _settings.Set("is_highview_active", value); }
        [XmlIgnore] public bool IsHighviewTransparent { get => _settings.Get<bool>("is_highview_transparent"); set => _settings.Set("is_highview_transparent", value); }
        [XmlIgnore] public bool HighviewColor { get => _settings.Get<bool>("highview_color"); set => _settings.Set("highview_color", value); }
        [XmlIgnore] public bool DoesHighviewOnViewchange { get => _settings.Get<bool>("does_highview_on_viewchange"); set => _settings.Set("does_highview_on_viewchange", value); }
        [XmlIgnore] public bool DoesHighviewOnMouseMove { get => _settings.Get<bool>("does_highview_on_mouse_move"); set => _settings.Set("does_highview_on_mouse_move", value); }
        [XmlIgnore] public uint KeyboardLocale { get => _settings.Get<uint>("keyboard_locale"); set => _settings.Set("keyboard_locale", value); }
        /// <summary>
        /// KeyboardLayout and KeyboardLocale share the keyboard_locale key.
        /// </summary>
        [XmlIgnore] public override uint KeyboardLayout { get => KeyboardLocale; set => KeyboardLocale = value; }
        [XmlIgnore] public uint ShortcutMain { get => _settings.Get<uint>("shortcut_main"); set => _settings.Set("shortcut_main", value); }
        [XmlIgnore] public uint ShortcutDeviceList { get => _settings.Get<uint>("shortcut_device_list"); set => _settings.Set("shortcut_device_list", value); }
        [XmlIgnore] public uint ShortcutStatus { get => _settings.Get<uint>("shortcut_status"); set => _settings.Set("shortcut_status", value); }
        [XmlIgnore] public uint ShortcutDisconnect { get => _settings.Get<uint>("shortcut_disconnect"); set => _settings.Set("shortcut_disconnect", value); }
        [XmlIgnore] public uint ShortcutFavourites { get => _settings.Get<uint>("shortcut_favourites"); set => _settings.Set("shortcut_favourites", value); }
        [XmlIgnore] public bool StormControl { get => _settings.Get<bool>("storm_control"); set => _settings.Set("storm_control", value); }
        [XmlIgnore] public bool ActionNotifyEna { get => _settings.Get<bool>("action_notify_ena"); set => _settings.Set("action_notify_ena", value); }
        [XmlIgnore] public bool FreezLastImage { get => _settings.Get<bool>("freez_last_image"); set => _settings.Set("freez_last_image", value); }
        [XmlIgnore] public bool UsbCompatibility { get => _settings.Get<bool>("usb_compatibility"); set => _settings.Set("usb_compatibility", value); }
        [XmlIgnore] public bool UsbLinuxLagacyMode { get => _settings.Get<bool>("usb_linux_legacy_mode"); set => _settings.Set("usb_linux_legacy_mode", value); }
        [XmlIgnore] public bool ShareAnyKey { get => _settings.Get<bool>("share_any_key"); set => _settings.Set("share_any_key", value); }
        [XmlIgnore] public uint AudioGainRemLoc { get => _settings.Get<uint>("audio_gain_rem_loc"); set => _settings.Set("audio_gain_rem_loc", value); }
        [XmlIgnore] public uint AudioGainLocRem { get => _settings.Get<uint>("audio_gain_loc_rem"); set => _settings.Set("audio_gain_loc_rem", value); }

        /// <summary>
        /// On or off; the extender keeps it as a number.
        /// </summary>
        [XmlIgnore] public bool PowerSaveMode { get => _settings.Get<uint>("power_save_mode") != 0; set => _settings.Set("power_save_mode", value ? 1u : 0u); }
        [XmlIgnore] public bool HideStatusScreen { get => _settings.Get<bool>("hide_status_screen"); set => _settings.Set("hide_status_screen", value); }
        [XmlIgnore] public uint UsbFallbackMode { get => _settings.Get<uint>("usb_fallback_mode"); set => _settings.Set("usb_fallback_mode", value); }
        [XmlIgnore] public bool MenuLocked { get => _settings.Get<bool>("menu_locked"); set => _settings.Set("menu_locked", value); }
        [XmlIgnore] public uint MenuLockedTime { get => _settings.Get<uint>("menu_locked_time"); set => _settings.Set("menu_locked_time", value); }
        [XmlIgnore] public uint MenuLockedPassword { get => _settings.Get<uint>("menu_locked_password"); set => _settings.Set("menu_locked_password", value); }
        [XmlIgnore] public uint BroadbandReduction { get => _settings.Get<uint>("broadband_reduction"); set => _settings.Set("broadband_reduction", value); }
        /// <summary>
        /// The setting static_partner, the partner's address (the settings status carries it).
        /// </summary>
        [XmlIgnore]
        public override ExtenderId StaticPartnerAddress
        {
            // The setting holds an address. The getter turns it into an extender id and the setter
            // turns an id back into an address.
            get => KvmProtocol.GetExtenderIdfromIP(_settings.Get<uint>(C_KEY_STATIC_PARTNER));
            set => _settings.Set(C_KEY_STATIC_PARTNER, KvmProtocol.GetAddressfromID(value));
        }

        [XmlIgnore] public bool MouseAbsoluteCoords { get => _settings.Get<bool>("mouse_absolute_coordinates"); set => _settings.Set("mouse_absolute_coordinates", value); }

        #endregion

        #region Health (behind the health status licence)

        /// <summary>
        /// Without the health status licence these read 0 or false, whatever the cache holds.
        /// </summary>
        [XmlIgnore] public override uint FpgaTemperature => Licensing.HealthStatusEnabled ? _settings.Get<uint>("fpga_temperature") : 0;
        [XmlIgnore] public override bool Link0CanSend => Licensing.HealthStatusEnabled && _settings.Get<bool>("link_0_can_send");
        [XmlIgnore] public override bool Link1CanSend => Licensing.HealthStatusEnabled && _settings.Get<bool>("link_1_can_send");
        [XmlIgnore] public override bool Power0Up => Licensing.HealthStatusEnabled && _settings.Get<bool>("power_0_up");
        [XmlIgnore] public override bool Power1Up => Licensing.HealthStatusEnabled && _settings.Get<bool>("power_1_up");

        #endregion

        #region Update

        /// <summary>
        /// StartLocalUpdate(update, noCheck) reopens the given file through this method, so an
        /// image the update accepts must be a KvmFlexUpdate or one of its base types.
        /// </summary>
        public override BaseKvmUpdate CreateKvmUpdate()
        {
            return new KvmFlexUpdate();
        }

        public override BaseKvmUpdate CreateKvmUpdate(string filename)
        {
            return new KvmFlexUpdate(filename);
        }

        /// <summary>
        /// Runs the FlexLine update: mode 0 sends the images, 1 copies them into place, 2 does
        /// both.
        /// </summary>
        public bool StartUpdate(BaseKvmUpdate update, int mode)
        {
            // A null update or a mode outside 0 to 2 returns false without starting anything.
            return StartLocalUpdate(update, mode);
        }

        #endregion
    }
}
