/*
 * Implements the extender behaviour shared by the MC scalable device family on top of
 * BaseKvmExtender, keeping nearly all device settings in one MCSCSettings cache that the
 * properties read and write through. Device responses arrive through the two HandleResponse
 * overloads, which push values into that cache and then either raise change notifications or
 * signal the shared SettingsLoadEvent. The two AutoResetEvents are created here and handed to the
 * cache, so both objects hold the same instances. Feature availability comes from bits of the
 * Hardware value, health readings are gated by licensing, and device-list entries are built as
 * fixed-width text columns.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Xml.Serialization;
using KVM.Protocol.Classes.Extender.UVX;
using KVM.Protocol.Classes.Features;
using KVM.Protocol.ControlProtocolCommands;
using KVM.Protocol.ControlProtocolCommands.InformRequest;
using KVM.Protocol.ControlProtocolCommands.Response;
using KVM.Protocol.EnumCollection;
using KVM.Protocol.Interfaces;
using KVM.Protocol.PermissionSystem;
using KVM.Utilities.CustomCollections;
using Tuple = System.Tuple;

namespace KVM.Protocol.Classes.Extender.MC_Scalable
{
    public abstract class BaseMCSCKvmExtender : BaseKvmExtender, IMouseGlideNSwitchExtender
    {
        private bool _tmpConnectVideo1;
        /// <summary>
        /// Feature flags tested against the Hardware bit mask, one bit each, so several can be set
        /// at once. For example, Hardware = 0x03000 unlocks uncompressed video (0x01000) and
        /// redundancy (0x02000) but not simultaneous downscaling (0x04000).
        /// </summary>
        internal const int C_IS_SIMULTANEOUS_DOWNSCALING_ENABLED_CODE = 0x04000;
        internal const int C_IS_REDUNDANCY_FEATURE_ENABLED_CODE = 0x02000;
        internal const int C_IS_UNCOMPRESSED_ENABLED_CODE = 0x01000;
        internal const int C_IS_BIG_FPGA_CODE = 0x10000;
        internal const int C_IS_ME_SPECIAL_CODE = 0x40000;

        /// <summary>
        /// Shared with _mcscSettings in the constructor, so a Set from either side releases a
        /// WaitOne on the other; an AutoResetEvent lets only one waiter through per Set.
        /// </summary>
        public readonly AutoResetEvent SettingsResponseEvent;
        public readonly AutoResetEvent SettingsLoadEvent;

#region Ctr
        protected readonly MCSCSettings _mcscSettings;
        /// <summary>
        /// When no argument is given, C# overload resolution picks this parameterless constructor
        /// over the optional-parameter one, so the TTL timer is initialized with true.
        /// </summary>
        protected BaseMCSCKvmExtender()
        {
            CommandFactory = KvmProtocol.S_UVXCommandFactory;
            InitTTLTimer(true);

            // The settings object is built with this extender as its owner, and its constructor
            // immediately starts the background reader loop.
            _mcscSettings = new MCSCSettings(this);
            LoadingScenario = false;

            // Both events start unsignaled and are also stored on the settings object, so both
            // classes hold the same instances.
            SettingsResponseEvent = new AutoResetEvent(false);
            _mcscSettings.SettingsResponseEvent = SettingsResponseEvent;
            SettingsLoadEvent = new AutoResetEvent(false);
            _mcscSettings.SettingsLoadEvent = SettingsLoadEvent;
        }

        /// <summary>
        /// Class constructor
        /// </summary>
        /// <param name="initTTL">True if TTL timer should be initialized (optional, defaults to True)</param>
        protected BaseMCSCKvmExtender(bool initTTL = true)
        {
            CommandFactory = KvmProtocol.S_UVXCommandFactory;
            InitTTLTimer(initTTL);

            _mcscSettings = new MCSCSettings(this);
            LoadingScenario = false;

            SettingsResponseEvent = new AutoResetEvent(false);
            _mcscSettings.SettingsResponseEvent = SettingsResponseEvent;
            SettingsLoadEvent = new AutoResetEvent(false);
            _mcscSettings.SettingsLoadEvent = SettingsLoadEvent;
        }
        #endregion
#region Overridden Properties

        /// <summary>
        /// CreateDeviceListEntry pads each device-list entry to twice this value, which is 32
        /// characters.
        /// </summary>
        protected override int DeviceListMaximumLengthOfNameField => 16;
        /// <summary>
        /// Mirrors ConnectChanelVideo; assignments are ignored.
        /// </summary>
        public override bool ConnectChanelVideo1
        {
            get
            {
                return ConnectChanelVideo;
            }

            set
            {
            }
        }



        public bool IsUncompressedUnlocked
        {
            get
            {
                return(Hardware & C_IS_UNCOMPRESSED_ENABLED_CODE) != 0;
            }
        }
        public bool IsRedundancyUnlocked
        {
            get
            {
                return (Hardware & C_IS_REDUNDANCY_FEATURE_ENABLED_CODE) != 0;
            }
        }
        public bool IsSimultaneousDownscalingUnlocked
        {
            get
            {
                return(Hardware & C_IS_SIMULTANEOUS_DOWNSCALING_ENABLED_CODE) != 0;
            }
        }
        /// <summary>
        /// Always reads false. A write is forwarded to the settings cache, which exposes this key
        /// only as a setter.
        /// </summary>
        [XmlIgnore]
        public override bool CheckFiberLinkStatus
        {
            get
            {
                return false;
            }
            set
            {
                _mcscSettings.CheckFiberLinkStatus = value;
            }
        }
#endregion
        /// <summary>
        /// Places no restriction on which partner may be connected.
        /// </summary>
        public override bool IsSwitchingAllowed(IKvmExtender partnerToConnect)
        {
            return true;
        }

        /// <summary>
        /// Builds the fixed-width text shown for one device: an 8-character type column, an
        /// 8-character state column and up to 16 characters of display name, then pads to 32 with
        /// NUL. A null extender yields ID 0 and 32 spaces. Example: a local, connected Flexline
        /// extender in this extender's multicast group, named "Workstation-Left-Desk", gives "Flex
        /// " + the partner text padded to 8 + "Workstation-Left". A GatewayFlex product gets "Gw"
        /// even when it is Flexline.
        /// </summary>
        protected override Tuple<ExtenderId, string> CreateDeviceListEntry(IKvmExtender extender)
        {
            if (extender == null)
                return new Tuple<ExtenderId, string>(0, "".PadRight(32));

            StringBuilder name = new StringBuilder();

            //mark EL extender
            if (((BaseKvmExtender)extender).IsFlexline && extender.ProductType != ProductType.GatewayFlex)
                name.Append("Flex".PadRight(8));
            else if (extender.ProductType == ProductType.GatewayFlex)
                name.Append("Gw".PadRight(8));
            else
            {
                // EasyLine devices get no type column, so their state starts at column 0 and the
                // name ends by column 24, with the rest filled with NUL. A null type string
                // appends nothing, because the null-conditional yields null and
                // StringBuilder.Append ignores a null string.
                if (extender.ExtenderObjectTypeString != "EasyLine")
                    name.Append(extender.ExtenderObjectTypeString?.PadRight(8));
            }


            // Remote extenders distinguish only used and free; the partner and ready states apply
            // only to local ones.
            if (extender.IsRemote)
            {
                if (extender.IsConnected)
                    name.Append(C_DEVICE_LIST_ENTRY_STATE_TEXT_USED.PadRight(8));
                else
                    name.Append(C_DEVICE_LIST_ENTRY_STATE_TEXT_FREE.PadRight(8));
            }
            else
            {
                if (extender.IsConnected)
                {
                    // A shared multicast group ID marks a partner, and both groups must be
                    // non-null. Otherwise a nonzero USB partner ID counts as used, and a connected
                    // extender with neither is ready.
                    if (MulticastGroup != null && extender.MulticastGroup != null &&
                        MulticastGroup.ID == extender.MulticastGroup.ID)
                        name.Append(C_DEVICE_LIST_ENTRY_STATE_TEXT_PARTNER.PadRight(8));
                    else if (extender.UsbPartnerID != 0)
                        name.Append(C_DEVICE_LIST_ENTRY_STATE_TEXT_USED.PadRight(8));
                    else
                        name.Append(C_DEVICE_LIST_ENTRY_STATE_TEXT_READY.PadRight(8));
                }
                else
                    name.Append(C_DEVICE_LIST_ENTRY_STATE_TEXT_FREE.PadRight(8));
            }

            string dispName = extender.GetDisplayName(false);
            // PadRight never truncates, so the name is cut to 16 here to fit the 32-character
            // field; the type and state columns are not cut.
            if (dispName.Length > 16)
                dispName = dispName.Substring(0, 16);
            name.Append(dispName);

            // NUL padding fills a short entry, such as an EasyLine one, to 32 characters; an entry
            // that is already longer is returned unchanged.
            return new Tuple<ExtenderId, string>(extender.ExtenderID, name.ToString().PadRight(DeviceListMaximumLengthOfNameField * 2, '\0'));
        }

        /// <summary>
        /// Called upon reception of a InformRequest command from the destination target
        /// </summary>
        /// <param name="cmd">The command to be processed</param>
        /// <param name="srcIp">The IP of the sending device</param>
        internal override void Handle_InformRequest_StatusChange(InformRequestStatusChangeCommand cmd, IPAddress srcIp)
        {
            // if the license is not unlocked do not try anything on this
            if (!IsRedundancyUnlocked)
                return;

            _tmpConnectVideo1 = true;
            base.Handle_InformRequest_StatusChange(cmd, srcIp);
        }

        /// <summary>
        /// cmd must be a ResponseGetRequestSettingsStatusMCSC, or the direct cast throws
        /// InvalidCastException. Every public property of the response is copied into the cache by
        /// reflection, keyed through PropNameToSettingKey, except MyName and ReceivedVideo, which
        /// are handled separately. Afterwards setAlarm runs once for the whole batch.
        /// </summary>
        internal override void HandleResponse(ISettingsStatus cmd)
        {
            ResponseGetRequestSettingsStatusMCSC sts = (ResponseGetRequestSettingsStatusMCSC)cmd;
            foreach (var prop in sts.GetType().GetProperties())
            {
                if (prop.Name == "MyName")
                {
                    string myName = prop.GetValue(sts, null).ToString();
                    // The name is applied when it differs from the cached one or while
                    // refreshedDatabaseName is still false. So the first response after the flag
                    // is cleared raises the change events even for an unchanged name, and then
                    // sets the flag.
                    if (_mcscSettings.MyName != myName || !refreshedDatabaseName)
                    {
                        // The Name setter ignores an empty string, but _mcscSettings.Update below still
                        // stores the raw value.
                        Name = myName;
                        _mcscSettings.Update(PropNameToSettingKey(prop.Name), prop.GetValue(sts, null));
                        OnSettingChanged(EventArgs.Empty);
                        OnPropertyChanged(nameof(Name));
                        refreshedDatabaseName = true;
                    }
                }
                else if (prop.Name == "ReceivedVideo")
                {
                    // ReceivedVideo lives on the extender rather than in the cache, and its events
                    // fire only when the value actually changes.
                    if (ReceivedVideo != sts.ReceivedVideo)
                    {
                        ReceivedVideo = sts.ReceivedVideo;
                        OnSettingChanged(EventArgs.Empty);
                        OnPropertyChanged(nameof(ReceivedVideo));
                    }
                }
                else
                    _mcscSettings.Update(PropNameToSettingKey(prop.Name), prop.GetValue(sts, null));

            }
            setAlarm();
        }
        #region Settings Management

        internal override BaseSettings SettingsCache => _mcscSettings;

        /// <summary>
        /// Starts the full read on a pool task and returns at once. The result reflects only
        /// whether the extender is Active, not whether the read finished or succeeded.
        /// </summary>
        public override bool ReadAllSettings()
        {
            Task.Run(() => _mcscSettings.UpdateFromExtender());
            return Active;
        }


        /// <summary>
        /// Both parameters are ignored; saving is delegated entirely to the settings cache.
        /// </summary>
        public override void SaveSettings(UvxSaveType type, bool saveToExtender = true)
        {
            _mcscSettings.SaveSettings();
        }

        /// <summary>
        /// Each value is cast to the type named by SettingType before it enters the cache. Because
        /// of unboxing, an INT value must be boxed as uint and a BOOL as bool, or the cast throws.
        /// Types not listed leave the cache unchanged, but SettingsLoadEvent is still set, so a
        /// waiter is released either way.
        /// </summary>
        internal override void HandleResponse(ResponseGetRequestSetting grsCmd)
        {
            switch (grsCmd.SettingType)
            {
                case UvxGeneralSettingsDataType.BOOL:
                    _mcscSettings.Update(grsCmd.SettingKey, (bool)grsCmd.SettingValue);
                    break;
                case UvxGeneralSettingsDataType.INT:
                    _mcscSettings.Update(grsCmd.SettingKey, (uint)grsCmd.SettingValue);
                    break;
                case UvxGeneralSettingsDataType.STRING:
                    _mcscSettings.Update(grsCmd.SettingKey, (string)grsCmd.SettingValue);
                    break;
                case UvxGeneralSettingsDataType.ARRAY:
                    _mcscSettings.Update(grsCmd.SettingKey, grsCmd.SettingValue);
                    break;
            }
            SettingsLoadEvent.Set();
        }

        /// <summary>
        /// Reads fall back to "No Name" when the cached name is null or empty. This setter ignores
        /// null and empty values, so it never stores an empty name.
        /// </summary>
        public override string Name
        {
            get
            {
                string name = _mcscSettings.MyName;
                if (!string.IsNullOrEmpty(name))
                    return name;

                return "No Name";
            }
            set
            {
                if (value == null) return;
                if (value == "") return;
                // The first assignment also sets _mcscSettings.MyName, so the equality check below then finds
                // them equal and does not raise a second event.
                if (_mcscSettings.MyName == null)
                {
                    _mcscSettings.MyName = value;
                    OnPropertyChanged(nameof(Name));
                }
                if (!string.Equals(_mcscSettings.MyName, value))
                {
                    _mcscSettings.MyName = value;
                    OnPropertyChanged(nameof(Name));
                }
            }
        }

        #endregion

        #region Scalable parameters 2021
        [XmlIgnore]
        public override DDCSetting DDC
        {
            // The getter casts the stored number back to DDCSetting; the setter narrows the enum
            // to ushort before storing it.
            get => (DDCSetting)_mcscSettings.UpdateEdidMode;
            set
            {
                _mcscSettings.UpdateEdidMode = (ushort)value;
                OnPropertyChanged(nameof(DDC));
            }
        }
        [XmlIgnore]
        public override bool LinkRedundant => _mcscSettings.LinkRedundant;

        [XmlIgnore]
        public override bool TransmitEdid
        {

            get => _mcscSettings.TransmitEdid;
            set => _mcscSettings.TransmitEdid = value;
        }

        [XmlIgnore]
        public bool LowBandwithPrimary
        {

            get => _mcscSettings.LowBandwithPrimary;
            set => _mcscSettings.LowBandwithPrimary = value;
        }

        [XmlIgnore]
        public bool LowBandwithSecondary
        {

            get => _mcscSettings.LowBandwithSecondary;
            set => _mcscSettings.LowBandwithSecondary = value;
        }

        public bool CompressedVideoSwap
        {
            get => _mcscSettings.CompressedVideoSwap;
            set
            {
                // Calls Disconnect(true, false) before storing the new value, on every assignment,
                // including one that does not change the value.
                Disconnect(true, false);
                _mcscSettings.CompressedVideoSwap = value;
            }
        }
        [XmlIgnore]
        public override bool PowerRedundant => _mcscSettings.PowerRedundant;

        /// <summary>
        /// Health readings are hidden unless licensing enables health status. Whatever the cache
        /// holds, numbers then read 0, flags false and text empty.
        /// </summary>
        [XmlIgnore]
        public override uint FpgaTemperature
        {
            get
            {
                if (!Licensing.HealthStatusEnabled)
                    return default;
                return _mcscSettings.FpgaTemperature;
            }
        }
        [XmlIgnore]
        public override bool Link0CanSend
        {
            get
            {
                if (!Licensing.HealthStatusEnabled)
                    return false;
                return _mcscSettings.Link0CanSend;
            }
        }
        [XmlIgnore]
        public override bool Link1CanSend
        {
            get
            {
                if (!Licensing.HealthStatusEnabled)
                    return false;
                return _mcscSettings.Link1CanSend;
            }
        }
        [XmlIgnore]
        public override bool Power0Up
        {
            get
            {
                if (!Licensing.HealthStatusEnabled)
                    return false;
                return _mcscSettings.Power0Up;
            }
        }
        [XmlIgnore]
        public override bool Power1Up
        {
            get
            {
                if (!Licensing.HealthStatusEnabled)
                    return false;
                return _mcscSettings.Power1Up;
            }
        }
        [XmlIgnore]
        public override string MonitorSerialnumber
        {
            get
            {
                if (!Licensing.HealthStatusEnabled)
                    return "";
                return _mcscSettings.MonitorSerialnumber;
            }
        }
        [XmlIgnore]
        public override uint MonitorBrightness
        {
            get
            {
                if (!Licensing.HealthStatusEnabled)
                    return 0;
                return _mcscSettings.MonitorBrightness;
            }
        }
        [XmlIgnore]
        public bool LockEdid
        {
            get => _mcscSettings.LockEdid;
            set => _mcscSettings.LockEdid = value;
        }
        /// <summary>
        /// When IsMCFiber is true this always reports false, but the setter still stores the value
        /// in the cache.
        /// </summary>
        [XmlIgnore]
        public bool ScalableMaster
        {
            get => IsMCFiber ? false : _mcscSettings.ScalableMaster;
            set => _mcscSettings.ScalableMaster = value;
        }
        [XmlIgnore]
        public bool UsbRemoteWakeup
        {
            get => _mcscSettings.UsbRemoteWakeup;
            set => _mcscSettings.UsbRemoteWakeup = value;
        }
        [XmlIgnore]
        public bool UsbSaveFeature
        {
            get => _mcscSettings.UsbSaveFeature;
            set => _mcscSettings.UsbSaveFeature = value;
        }
        [XmlIgnore]
        public uint UsbFallback
        {
            get => _mcscSettings.UsbFallback;
            set => _mcscSettings.UsbFallback = value;
        }
        /// <summary>
        /// Write-only in effect: reads return 0, and writes go to the cache under the unlock-code
        /// key.
        /// </summary>
        [XmlIgnore]
        public uint UnlockCode
        {
            get => 0;
            set
            {
                _mcscSettings.UnlockCode = value;
            }
        }

        public bool UncompressedVideo
        {
            get => _mcscSettings.UncompressedVideo;
            set
            {
                _mcscSettings.UncompressedVideo = value;
            }
        }
        #endregion
        #region INotUsedAnymore
        /// <summary>
        /// Properties in this region read as 0 or false and discard writes.
        /// </summary>
        public override uint LocAudioGain
        {
            get
            {
                return 0;
            }

            set
            {
                // not used anymore
            }
        }

        public override uint RemAudioGain
        {
            get
            {
                return 0;
            }

            set
            {
                // not used anymore
            }
        }
        public override bool Register_USBLowSpeed { get => false; set => _ = value; }
        public override bool ShowlastImage { get => false; set => _ = value; }
        public override bool PowerSave
        {
            get
            {
                return false;
            }

            set
            {
                // not used anymore
            }
        }
        public override bool Register_SerialTxdDtrFixed_Enabled { get => false; set => _ = value; }
        public override bool Register_SerialTxdDtrFixed_Value { get => false; set => _ = value; }
        #endregion
        /// <summary>
        /// Until the cache holds VideoParameters, the size falls back to 3840 by 2160.
        /// </summary>
        public override uint VideoHeight => _mcscSettings.VideoParameters?.VActive ?? 2160;
        public override uint VideoWidth => _mcscSettings.VideoParameters?.HActive ?? 3840;
        /// <summary>
        /// Any feature value other than point-to-point reads as false. Writing false always selects
        /// matrix switching.
        /// </summary>
        public override bool PointToPointMode
        {
            get => _mcscSettings.Feature == (uint)UvxFeatureType.POINT_TO_POINT;
            set
            {
                if (value)
                    _mcscSettings.Feature = (uint)UvxFeatureType.POINT_TO_POINT;
                else
                    _mcscSettings.Feature = (uint)UvxFeatureType.MATRIX_SWITCHING;
            }
        }

        public override uint KeyboardLayout
        {
            get => _mcscSettings.KeyboardLocale;
            set => _mcscSettings.KeyboardLocale = value;
        }

        public override uint MouseSpeed
        {
            get => _mcscSettings.MouseSpeed;
            set => _mcscSettings.MouseSpeed = value;
        }
        /// <summary>
        /// Always 0; assignments are ignored.
        /// </summary>
        public override ExtenderId StaticPartnerAddress
        { 
            get => 0;
            set { } 
        }

        /// <summary>
        /// Alias for UsbHidMode, which reads and writes the cache directly.
        /// </summary>
        [XmlIgnore]
        public override bool USBHIDMode
        {
            get => UsbHidMode;
            set => UsbHidMode = value;
        }
        [XmlIgnore]
        public bool UsbHidMode
        {
            get => _mcscSettings.UsbHidMode;
            set => _mcscSettings.UsbHidMode = value;
        }
    }
}
