/*
 * Typed view over the UVX key-value settings cache. Each property maps to one string key, either a
 * constant below or the key that PropNameToSettingKey derives from the property name, and converts
 * the stored object to its type. Reads are lazy: a key not yet cached makes ReadSetting ask the
 * owning extender for it and return the type's default. Callers therefore see false, 0 or null
 * until the reply has been stored. Writes go through StoreSetting, and the nested
 * VideoParametersClass turns a stored byte list into eight timing values.
 */
using KVM.Protocol.Classes.Extender.UVX;
using KVM.Utilities;
using System.Collections.Generic;

namespace KVM.Protocol.Classes.Extender.UVX
{
    public class UvxSettings : BaseSettings
    {
        /// <summary>
        /// The new modifier hides any inherited member of the same name, so code in this class sees
        /// these values. Only the public constants are reachable from outside.
        /// </summary>
        private new const string GS_KEY_IS_UART_ENABLED = "is_uart_enabled";

        public new const string GS_KEY_IS_MV_ENABLED = "is_mv_enabled";
        
        private new const string GS_KEY_MY_NAME = "my_name";

        private new const string GS_KEY_MY_MAC = "my_mac";

        private new const string GS_KEY_MOUSE_SPEED = "mouse_speed";

        private new const string GS_KEY_MOUSE_X_SPEED = "mouse_x_speed";

        private new const string GS_KEY_MOUSE_Y_SPEED = "mouse_y_speed";

        private new const string GS_KEY_USB_SAVE_FEATURE = "usb_save_feature";

        private new const string GS_KEY_FEATURE_UNLOCK = "feature_unlock";

        private new const string GS_KEY_FEATURE_SELECTION = "feature_selection";

        private new const string GS_KEY_USB_REMOTE_WAKEUP = "usb_remote_wakeup";

        private new const string GS_KEY_IS_HIGHLIGHT_ENABLED = "is_highview_active";

        private new const string GS_KEY_IS_HIGHLIGHT_TRANSPARENT = "is_highview_transparent";

        private new const string GS_KEY_HIGHLIGHT_ON_VIEWCHANGE = "does_highview_on_viewchange";

        private new const string GS_KEY_HIGHLIGHT_ON_MOUSEMOVE = "does_highview_on_mouse_move";

        private new const string GS_KEY_LOCK_EDID = "lock_edid";

        private new const string GS_KEYBOARD_LOCALE = "keyboard_locale";

        private new const string RTS_KEY_MGS_MONITOR_ACTIVE = "mgs_monitor_active";

        private new const string RTS_KEY_MVC_VIEW_ENTERED = "mvc_active_view";

        private new const string RTS_KEY_EXTRA_SHARE_GROUP = "extra_share_groups";

        private new const string RTS_KEY_FS_TOGGLE_COMBINATION = "mvc_toggle_fs";

        private new const string RTS_KEY_MOUSE_MOVED = "mouse_moved";

        public new const string RTS_KEY_USB_HID_MODE = "usb_hid_mode";

        public new const string RTS_KEY_USB_HID_ABSOLUTE = "mouse_absolute_coordinates";

        public new const string RTS_KEY_SYNC_STRENGTH = "sync_strength";

        public new const string RTS_KEY_LED_IDENTIFY = "led_identify_enable";

        public new const string RTS_KEY_GET_NEW_IP = "get_new_ip";

        private new const string RTS_KEY_FS_STATE = "mvc_fs_state";

        private new const string RTS_KEY_EDID_MODE = "update_edid_mode";

        private new const string RTS_KEY_SAVE = "save_settings_cmd";

        private new const string RTS_KEY_FLASH_DENSITY = "flash_density";

        public new const string RTS_KEY_USE_FIX_FHD = "set_fix_fhd_edid";

        public new const string RTS_KEY_SEND_STRING_TO_USB = "usb_send_string";

        public string MyName
        {
            get
            {
                // The key comes from PropNameToSettingKey rather than a constant. Until the
                // requested value arrives, this returns null.
                return ReadSetting<string>(PropNameToSettingKey("MyName"), false);
            }

            set
            {
                StoreSetting(PropNameToSettingKey("MyName"), value);
            }
        }

        public bool IsUartEnabled
        {
            get
            {
                return ReadSetting<bool>(GS_KEY_IS_UART_ENABLED, false);
            }
            set
            {
                StoreSetting(GS_KEY_IS_UART_ENABLED, value);
            }
        }

        public bool IsMvEnabled
        {
            get
            {
                return ReadSetting<bool>(GS_KEY_IS_MV_ENABLED, false);
            }
            set
            {
                StoreSetting(GS_KEY_IS_MV_ENABLED, value);
            }
        }

        public bool UsbHidMode
        {
            get
            {
                return ReadSetting<bool>(PropNameToSettingKey("UsbHidMode"), false);
            }
            set
            {
                StoreSetting(PropNameToSettingKey("UsbHidMode"), value);
            }
        }

        public bool CheckFiberLinkStatus
        {
            // Write-only: the value is stored, but this class offers no getter for it.
            set
            {
                StoreSetting(PropNameToSettingKey("CheckFiberLinkStatus"), value);
            }
        }

        public uint SyncStrength
        {
            get
            {
                // The cached object must be a boxed uint, or the unboxing cast in ReadSetting
                // throws.
                return ReadSetting<uint>(RTS_KEY_SYNC_STRENGTH, false);
            }
            set
            {
                StoreSetting(RTS_KEY_SYNC_STRENGTH, value);
            }
        }

        public bool UsbHidAbsolute
        {
            get
            {
                return ReadSetting<bool>(PropNameToSettingKey("UsbHidAbsolute"), false);
            }
            set
            {
                StoreSetting(PropNameToSettingKey("UsbHidAbsolute"), value);
            }
        }

        /// <summary>
        /// Mouse speed and the separate X and Y speeds are independent keys; setting one does not
        /// change the others.
        /// </summary>
        public uint MouseSpeed
        {
            get
            {
                return ReadSetting<uint>(GS_KEY_MOUSE_SPEED, false);
            }
            set
            {
                StoreSetting(GS_KEY_MOUSE_SPEED, value);
            }
        }

        public uint MouseXSpeed
        {
            get
            {
                return ReadSetting<uint>(GS_KEY_MOUSE_X_SPEED, false);
            }
            set
            {
                StoreSetting(GS_KEY_MOUSE_X_SPEED, value);
            }
        }

        public uint MouseYSpeed
        {
            get
            {
                return ReadSetting<uint>(GS_KEY_MOUSE_Y_SPEED, false);
            }
            set
            {
                StoreSetting(GS_KEY_MOUSE_Y_SPEED, value);
            }
        }

        public uint Feature
        {
            get
            {
                return ReadSetting<uint>(GS_KEY_FEATURE_SELECTION, false);
            }
            set
            {
                StoreSetting(GS_KEY_FEATURE_SELECTION, value);
            }
        }

        public bool IsHighlightEnabled
        {
            get
            {
                return ReadSetting<bool>(GS_KEY_IS_HIGHLIGHT_ENABLED, false);
            }
            set
            {
                StoreSetting(GS_KEY_IS_HIGHLIGHT_ENABLED, value);
            }
        }

        public bool IsHighlightTransparent
        {
            get
            {
                return ReadSetting<bool>(GS_KEY_IS_HIGHLIGHT_TRANSPARENT, false);
            }
            set
            {
                StoreSetting(GS_KEY_IS_HIGHLIGHT_TRANSPARENT, value);
            }
        }

        public bool HighlightOnViewChange
        {
            get
            {
                return ReadSetting<bool>(GS_KEY_HIGHLIGHT_ON_VIEWCHANGE, false);
            }
            set
            {
                StoreSetting(GS_KEY_HIGHLIGHT_ON_VIEWCHANGE, value);
            }
        }

        public bool HighlightOnMouseMove
        {
            get
            {
                return ReadSetting<bool>(GS_KEY_HIGHLIGHT_ON_MOUSEMOVE, false);
            }
            set
            {
                StoreSetting(GS_KEY_HIGHLIGHT_ON_MOUSEMOVE, value);
            }
        }

        public uint MvcFsState
        {
            get
            {
                return ReadSetting<uint>(PropNameToSettingKey("MvcFsState"), false);
            }
            set
            {
                StoreSetting(PropNameToSettingKey("MvcFsState"), value);
            }
        }

        public uint MvcViewEntered
        {
            get
            {
                return ReadSetting<uint>(RTS_KEY_MVC_VIEW_ENTERED, false);
            }
            set
            {
                StoreSetting(RTS_KEY_MVC_VIEW_ENTERED, value);
            }
        }

        public uint ExtraShareGroup
        {
            get
            {
                return ReadSetting<uint>(RTS_KEY_EXTRA_SHARE_GROUP, false);
            }
            set
            {
                StoreSetting(RTS_KEY_EXTRA_SHARE_GROUP, value);
            }
        }

        public uint KeyboardLocale
        {
            get
            {
                return ReadSetting<uint>(GS_KEYBOARD_LOCALE, false);
            }
            set
            {
                StoreSetting(GS_KEYBOARD_LOCALE, value);
            }
        }

        public UvxEDIDMode EDIDMode
        {
            get
            {
                // The stored uint is cast to the enum, so an uncached key yields 0 as UvxEDIDMode.
                return (UvxEDIDMode)ReadSetting<uint>(RTS_KEY_EDID_MODE, false);
            }
            set
            {
                StoreSetting(RTS_KEY_EDID_MODE, (uint)value);
            }
        }

        public UvxSaveType SaveSettings
        {
            get
            {
                return (UvxSaveType)ReadSetting<uint>(RTS_KEY_SAVE, false);
            }
            // Storing a UvxSaveType writes its numeric value under the save key; reading returns
            // the cached number as that enum.
            set
            {
                StoreSetting(RTS_KEY_SAVE, (uint)value);
            }
        }

        public bool LockEdid
        {
            get
            {
                return ReadSetting<bool>(GS_KEY_LOCK_EDID, false);
            }
            set
            {
                StoreSetting(GS_KEY_LOCK_EDID, value);
            }
        }

        public uint FlashDensity
        {
            // Read-only here, with no setter in this class.
            get
            {
                return ReadSetting<uint>(RTS_KEY_FLASH_DENSITY, false);
            }
        }

        public VideoParametersClass VideoParameters
        {
            get
            {
                // A byte list that is not cached yet is null, which makes Deserialize return null,
                // so callers must handle a null VideoParameters.
                return VideoParametersClass.Deserialize(ReadSetting<List<byte>>(PropNameToSettingKey("VideoParameters"), false));
            }
        }

        public UvxSettings(BaseUVXKvmExtender extender)
            : base(extender)
        {
        }

        /// <summary>
        /// This override does not use forceread. A missing key triggers RequestSetting on the
        /// extender, when one is attached, and returns default(T) at once, so a later read sees the
        /// value only after the reply is stored. A cached value is unboxed directly to T, so, for
        /// example, a boxed int read as uint throws InvalidCastException.
        /// </summary>
        protected override T ReadSetting<T>(string key, bool forceread = false)
        {
            if (!_settings.ContainsKey(key))
            {
                _extender?.RequestSetting(key);
                return default;
            }
            return (T)_settings[key];
        }

        public void RequestMvcFullscreen()
        {
            // Only sends the request; the fullscreen state arrives later through the cache.
            _extender?.RequestSetting(RTS_KEY_FS_STATE);
        }

        /// <summary>
        /// Horizontal and vertical video timing values, filled in by Deserialize from the
        /// extender's byte list.
        /// </summary>
        public class VideoParametersClass
        {
            private uint _hstart;

            private uint _hsync_width;

            private uint _hactive;

            private uint _htotal;

            private uint _vstart;

            private uint _vsync_width;

            private uint _vactive;

            private uint _vtotal;

            public uint HStart => _hstart;

            public uint HSyncWidth => _hsync_width;

            public uint HActive
            {
                get => _hactive;
                set { }
            }

            public uint HTotal => _htotal;

            public uint VStart => _vstart;

            public uint VSyncWidth => _vsync_width;

            public uint VActive
            {
                get => _vactive;
                set { }
            }

            public uint VTotal => _vtotal;

            /// <summary>
            /// Reads eight consecutive 32-bit values, so the list needs at least 32 bytes. Byte
            /// order and the handling of shorter input are those of ByteStream. Null input returns
            /// null.
            /// </summary>
            public static VideoParametersClass Deserialize(List<byte> bytes)
            {
                if (bytes == null)
                {
                    return null;
                }
                VideoParametersClass videoParametersClass = new VideoParametersClass();
                // The stream reads sequentially, so the order of the assignments below is the
                // order of the values in the byte list.
                ByteStream byteStream = new ByteStream(bytes);
                videoParametersClass._hstart = byteStream.ReadUInt32();
                videoParametersClass._hsync_width = byteStream.ReadUInt32();
                videoParametersClass._hactive = byteStream.ReadUInt32();
                videoParametersClass._htotal = byteStream.ReadUInt32();
                videoParametersClass._vstart = byteStream.ReadUInt32();
                videoParametersClass._vsync_width = byteStream.ReadUInt32();
                videoParametersClass._vactive = byteStream.ReadUInt32();
                videoParametersClass._vtotal = byteStream.ReadUInt32();
                return videoParametersClass;
            }
        }
    }
}
