/*
 * Caches the settings of an MC scalable extender as typed properties over string keys, reading
 * through ReadSetting and writing through StoreSetting of BaseSettings. Most properties derive
 * their key from their own name with PropNameToSettingKey, some use the fixed key constants
 * declared here, and several return fixed values instead of stored ones. The constructor starts a
 * long-running reader loop that drains the _settingsToRead queue one key at a time. For each key
 * it resets the owning extender's SettingsResponseEvent, asks the extender for the setting, and
 * waits up to 120 ms for that event before taking the next key, so requests are sent one after
 * another.
 */
using System;
using System.Threading;
using System.Threading.Tasks;

namespace KVM.Protocol.Classes.Extender.MC_Scalable
{
    /// <summary>
    /// Class to handle all settings requests and commands. While a request is pending blocks all further requests
    /// </summary>
    public class MCSCSettings : BaseSettings
    {
#region Remote Keys
        /// <summary>
        /// Key for get remote setting
        /// </summary>
        public const string RTS_KEY_LOW_BW_PRI = "rt_low_bw_pri";
        public const string RTS_KEY_LOW_BW_SEC = "rt_low_bw_sec";
#endregion

#region Global keys
        private const string GS_KEY_IS_UART_ENABLED = "is_uart_enabled";
        public const string GS_KEY_IS_MV_ENABLED = "is_mv_enabled";
        private const string GS_KEY_MY_NAME = "my_name";
        private const string GS_KEY_MY_MAC = "my_mac";
        private const string GS_KEY_MOUSE_SPEED = "mouse_speed";
        private const string GS_KEY_USB_SAVE_FEATURE = "usb_save_feature";
        private const string GS_KEY_FEATURE_UNLOCK = "feature_unlock";
        private const string GS_KEY_FEATURE_SELECTION = "feature_selection";

        // saving KM-feature settings
        private const string GS_KEY_USB_REMOTE_WAKEUP = "usb_remote_wakeup";
        private const string GS_KEY_LOCK_EDID = "lock_edid";

        // MV tasks (like starting a MV more view) especially for multiview
        private const string RTS_KEY_MGS_MONITOR_ACTIVE = "mgs_monitor_active";
        private const string RTS_KEY_MVC_VIEW_ENTERED = "mvc_active_view";
        private const string RTS_KEY_FS_TOGGLE_COMBINATION = "mvc_toggle_fs";
        private const string RTS_KEY_MOUSE_MOVED = "mouse_moved";

        // for fullscreen/multiview toggling
        public const string RTS_KEY_USB_HID_MODE = "usb_hid_mode";
        public const string RTS_KEY_LED_IDENTIFY = "led_identify_enable";
        private const string RTS_KEY_FS_STATE = "mvc_fs_state";
        private const string RTS_KEY_EDID_MODE = "update_edid_mode";
        private const string RTS_KEY_SAVE = "save_settings_cmd";
        private const string RTS_KEY_FLASH_DENSITY = "flash_density";

        public const string RTS_KEY_USE_FIX_FHD = "set_fix_fhd_edid";
        public const string RTS_KEY_UNLOCK_CODE = "rt_unlock_code";
        public const string RTS_KEY_UNCOMPRESSED_VIDEO = "uncompressed_video";

        // fiber link status
        private const string RTS_KEY_LINK_0_CAN_SEND = "link_0_can_send";
        private const string RTS_KEY_LINK_1_CAN_SEND = "link_1_can_send";
        private const string RTS_KEY_FPGA_TEMPERATURE = "fpga_temperature";
        #endregion
        /// <summary>
        /// Milliseconds, because WaitOne takes an int in milliseconds. If the device never answers,
        /// ten queued keys take about 1.2 s to work through.
        /// </summary>
        private const int c_SettingsResponseTimeout = 120;

#region Properties
        #region Scalable parameters 2021
        /// <summary>
        /// Backs the extender's Name property, which substitutes "No Name" when this value is null
        /// or empty.
        /// </summary>
        public string MyName
        {
            get => ReadSetting<string>(PropNameToSettingKey(nameof(MyName)));
            set => StoreSetting<string>(PropNameToSettingKey(nameof(MyName)), value);
        }
        public uint FpgaTemperature => ReadSetting<uint>(PropNameToSettingKey(nameof(FpgaTemperature)));
        public bool Link0CanSend => ReadSetting<bool>(PropNameToSettingKey(nameof(Link0CanSend)));
        public bool Link1CanSend => ReadSetting<bool>(PropNameToSettingKey(nameof(Link1CanSend)));
        public bool Power0Up => ReadSetting<bool>(PropNameToSettingKey(nameof(Power0Up)));
        public bool Power1Up => ReadSetting<bool>(PropNameToSettingKey(nameof(Power1Up)));
        public bool CheckFiberLinkStatus
        {
            set => StoreSetting<bool>(PropNameToSettingKey(nameof(CheckFiberLinkStatus)), value);
        }
        public bool TransmitEdid
        {
            get => ReadSetting<bool>(PropNameToSettingKey(nameof(TransmitEdid)));
            set => StoreSetting<bool>(PropNameToSettingKey(nameof(TransmitEdid)), value);
        }
        /// <summary>
        /// These are fixed values, not stored settings; the extender exposes them only when health
        /// status is licensed.
        /// </summary>
        public string MonitorSerialnumber => "MonSerialNR";
        public uint MonitorBrightness => 50;
        public bool CompressedVideoSwap
        {
            get => ReadSetting<bool>(PropNameToSettingKey(nameof(CompressedVideoSwap)));
            set => StoreSetting<bool>(PropNameToSettingKey(nameof(CompressedVideoSwap)), value);
        }
        public bool IsUartEnabled { get => ReadSetting<bool>(PropNameToSettingKey(nameof(IsUartEnabled))); set => StoreSetting<bool>(PropNameToSettingKey(nameof(IsUartEnabled)), value); }
        public bool UsbHidMode
        {
            get => ReadSetting<bool>(PropNameToSettingKey(nameof(UsbHidMode))); set => StoreSetting<bool>(PropNameToSettingKey(nameof(UsbHidMode)), value);
        }
        public uint MouseSpeed { get => ReadSetting<uint>(PropNameToSettingKey(nameof(MouseSpeed))); set => StoreSetting<uint>(PropNameToSettingKey(nameof(MouseSpeed)), value); }
        public uint KeyboardLocale { get => ReadSetting<uint>(PropNameToSettingKey(nameof(KeyboardLocale))); set => StoreSetting<uint>(PropNameToSettingKey(nameof(KeyboardLocale)), value); }
        /// <summary>
        /// Uses GS_KEY_FEATURE_SELECTION directly. The extender maps point-to-point and matrix
        /// switching onto this number.
        /// </summary>
        public uint Feature { get => ReadSetting<uint>(GS_KEY_FEATURE_SELECTION); set => StoreSetting<uint>(GS_KEY_FEATURE_SELECTION, value); }
        public bool LockEdid { get => ReadSetting<bool>(GS_KEY_LOCK_EDID); set => StoreSetting<bool>(GS_KEY_LOCK_EDID, value); }
        public bool ScalableMaster { get => ReadSetting<bool>(PropNameToSettingKey(nameof(ScalableMaster))); set => StoreSetting<bool>(PropNameToSettingKey(nameof(ScalableMaster)), value); }
        public uint UpdateEdidMode
        {
            get => ReadSetting<uint>(PropNameToSettingKey(nameof(UpdateEdidMode)));
            set => StoreSetting<uint>(PropNameToSettingKey(nameof(UpdateEdidMode)), value);
        }
        /// <summary>
        /// Both redundancy flags are fixed to true, and writes are discarded.
        /// </summary>
        public bool LinkRedundant { get => true; set { } }
        public bool PowerRedundant { get => true; set { } }
        public bool UsbRemoteWakeup
        {
            get => ReadSetting<bool>(PropNameToSettingKey(nameof(UsbRemoteWakeup)));
            set => StoreSetting<bool>(PropNameToSettingKey(nameof(UsbRemoteWakeup)), value);
        }
        public bool UsbSaveFeature
        {
            get => ReadSetting<bool>(PropNameToSettingKey(nameof(UsbSaveFeature)));
            set => StoreSetting<bool>(PropNameToSettingKey(nameof(UsbSaveFeature)), value);
        }
        public uint UsbFallback
        {
            get => ReadSetting<uint>(PropNameToSettingKey(nameof(UsbFallback)));
            set => StoreSetting<uint>(PropNameToSettingKey(nameof(UsbFallback)), value);
        }
        /// <summary>
        /// Write-only in effect: reads give 0, and writes are stored under RTS_KEY_UNLOCK_CODE
        /// rather than a name-derived key.
        /// </summary>
        public uint UnlockCode
        {
            get => 0;
            set => StoreSetting<uint>(RTS_KEY_UNLOCK_CODE, value);
        }
        /// <summary>
        /// The setter discards the value. It only changes through _mcscSettings.Update from device responses.
        /// </summary>
        public VideoParameters VideoParameters
        {
            get => ReadSetting<VideoParameters>(PropNameToSettingKey(nameof(VideoParameters)));
            set { }
        }
        /// <summary>
        /// Follows the same pattern as VideoParameters under its own key; the extender reads only
        /// VideoParameters for its video size.
        /// </summary>
        public VideoParameters VideoParameters1
        {
            get => ReadSetting<VideoParameters>(PropNameToSettingKey(nameof(VideoParameters1)));
            set { }
        }

        public bool UncompressedVideo
        {
            get => ReadSetting<bool>(PropNameToSettingKey(nameof(UncompressedVideo)));
            set => StoreSetting<bool>(PropNameToSettingKey(nameof(UncompressedVideo)), value);
        }
        #endregion
        /// <summary>
        /// Both low-bandwidth flags use the RTS_KEY_LOW_BW constants instead of name-derived keys.
        /// </summary>
        public bool LowBandwithPrimary
        {
            get => ReadSetting<bool>(RTS_KEY_LOW_BW_PRI);
            set => StoreSetting<bool>(RTS_KEY_LOW_BW_PRI, value);
        }

        public bool LowBandwithSecondary
        {
            get => ReadSetting<bool>(RTS_KEY_LOW_BW_SEC);
            set => StoreSetting<bool>(RTS_KEY_LOW_BW_SEC, value);
        }
#endregion

        /// <summary>
        /// The owning extender assigns its own event instances here right after construction. The
        /// reader loop itself waits on the extender's field.
        /// </summary>
        public AutoResetEvent SettingsResponseEvent { get; set; }
        public AutoResetEvent SettingsLoadEvent { get; set; }

        /// <summary>
        /// Starts a reader loop on a thread of its own (not the pool's); it ends when the manager
        /// removes the extender.
        /// </summary>
        public MCSCSettings( BaseMCSCKvmExtender extender) : base( extender ) 
        {
            Task.Factory.StartNew(SettingsReader, TaskCreationOptions.LongRunning);
        }
        
        /// <summary>
        /// Runs until the extender's Removed token is cancelled, polling every 10 ms while the
        /// queue is empty.
        /// </summary>
        protected void SettingsReader()
        {
            while (!_extender.Removed.IsCancellationRequested)
            {
                if (_extender == null || _settingsToRead.Count <= 0)
                {
                    Thread.Sleep(10);
                    continue;
                }
                var ext = (BaseMCSCKvmExtender)_extender;
                string settingName = _settingsToRead.Take();
                // Resetting before the request clears any signal left over from an earlier
                // response, so WaitOne waits for the reply to this request.
                ext.SettingsResponseEvent.Reset();
                ext.RequestSetting(settingName);
                // The timeout result is not checked: after 120 ms without a signal the loop moves
                // on to the next key without retrying.
                ext.SettingsResponseEvent.WaitOne(c_SettingsResponseTimeout);
            }
        }

        /// <summary>
        /// Reads the key as uint with the second argument set to true and discards the returned
        /// value.
        /// </summary>
        internal void ReadRequestedSetting(string settingsName)
        {
            ReadSetting<uint>(settingsName , true);
        }

        public void RequestMvcFullscreen()
        {
            // Does nothing when no extender is attached.
            _extender?.RequestSetting( RTS_KEY_FS_STATE );
        }       
    }
}
