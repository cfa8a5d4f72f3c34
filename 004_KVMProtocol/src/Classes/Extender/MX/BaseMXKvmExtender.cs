/*
 * Shared base for the MX extender family. It keeps configuration in two stores: a raw uint
 * register array (_advancedSettings), whose slots and bits back many properties, and an MXSettings
 * key-value cache (_settings), which the remaining properties read and write. ReadAllSettings asks
 * the device for the register block in two halves and then starts _settings.UpdateFromExtender on
 * a background task. Key-value replies come back through the two HandleResponse overloads, which
 * route each value into _settings and raise change events. Most register setters only edit the
 * local array; DDC and SetMgsDependantExtenderSettings also send a register write to the device.
 */
using KVM.Protocol.Classes.Extender.UVX;
using KVM.Protocol.Classes.Features;
using KVM.Protocol.ControlProtocolCommands.Response;
using KVM.Protocol.Commands.Factory;
using KVM.Protocol.EnumCollection;
using KVM.Protocol.Interfaces;
using KVM.Protocol.Update;
using log4net;
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Threading;
using System.Xml.Serialization;

namespace KVM.Protocol.Classes.Extender.MX
{
    [Serializable]
    [XmlInclude(typeof(MXKvmRemoteExtender))]
    [XmlInclude(typeof(MXKvmLocalExtender))]
    public abstract class BaseMXKvmExtender : BaseKvmExtender, IMouseGlideNSwitchExtender, IKvmExtender, IVideoDestination
    {
        /// <summary>
        /// Register count used when the firmware Version is 0 or lies between the two version
        /// bounds tested in SettingsRegisterSize.
        /// </summary>
        private const int c_MX_SETTINGS_REGISTER_SIZE = 73;

        /// <summary>
        /// Mirrors CommandFactory.FactoryType; UpdateCommandFactory refreshes it whenever a factory
        /// is present.
        /// </summary>
        private KvmCommandFactoryType _factoryType;

        internal readonly AutoResetEvent SettingsResponseEvent;

        /// <summary>
        /// Key-value cache behind Name and the Usb*, Mouse*, MyIp and related wrappers. The
        /// constructor creates it with this extender as owner, and SettingsCache exposes it to the
        /// base class.
        /// </summary>
        internal readonly MXSettings _settings;

        private bool? _usbHidMode;

        private bool? _usbHidAbosolute;

        private uint _syncStrength;

        private static readonly ILog _logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        public override string ExtenderObjectTypeString => KvmProtocol.LocalizationProvider?.GetResourceString("MX");

        /// <summary>
        /// Family bit of the hardware word (0x100).
        /// </summary>
        internal static bool IsMxExtender(uint hardwareBytes)
        {
            // For example, 0x1FF & 0x100 gives 0x100, so the result is true; 0x0FF gives 0, so it
            // is false. All other bits are ignored.
            return (hardwareBytes & 0x100) == 0x100;
        }

        /// <summary>
        /// The order matters. The register array is sized from SettingsRegisterSize, which reads
        /// Version at this moment, and nothing in this class resizes it later. The command factory
        /// is fetched before _settings is built, and the TTL timer starts last, only when initTTL
        /// is true.
        /// </summary>
        protected BaseMXKvmExtender(bool initTTL = true)
        {
            if (SettingsRegisterSize > 0)
            {
                _advancedSettings = new uint[SettingsRegisterSize];
            }
            UpdateCommandFactory(KvmProtocol.GetCommandFactory());
            SettingsResponseEvent = new AutoResetEvent(initialState: false);
            _settings = new MXSettings(this);
            if (initTTL)
            {
                InitTTLTimer(false);
            }
        }

        /// <summary>
        /// Register count by firmware Version: 0 gives 73; 1 through 70143 gives 71; 70144 through
        /// 195999 gives 73; 196000 and above gives 71. For example, Version 100000 falls between
        /// the bounds and yields 73.
        /// </summary>
        public override uint SettingsRegisterSize
        {
            get
            {
                if (Version == 0)
                {
                    return c_MX_SETTINGS_REGISTER_SIZE;
                }
                if (Version <= 70143)
                {
                    return 71u;
                }
                if (Version >= 196000)
                {
                    return 71u;
                }
                return c_MX_SETTINGS_REGISTER_SIZE;
            }
        }

        public KvmCommandFactoryType CommandFactoryType
        {
            get
            {
                return _factoryType;
            }
            set
            {
                _factoryType = value;
                // Setting the type does not swap the factory. A factory is fetched only when none
                // is set, and UpdateCommandFactory later overwrites _factoryType with that
                // factory's own type.
                if (CommandFactory == null)
                {
                    CommandFactory = KvmProtocol.GetCommandFactory();
                }
            }
        }

        /// <summary>
        /// Applies a full status reply to this extender. The argument must be a
        /// ResponseGetRequestSettingsStatusMX, or the cast throws InvalidCastException. Every
        /// public property of the reply is visited by reflection, so a property added to that reply
        /// type becomes a settings key here.
        /// </summary>
        internal override void HandleResponse(ISettingsStatus cmd)
        {
            ResponseGetRequestSettingsStatusMX responseGetRequestSettingsStatusMX = (ResponseGetRequestSettingsStatusMX)cmd;
            PropertyInfo[] properties = responseGetRequestSettingsStatusMX.GetType().GetProperties();
            foreach (PropertyInfo propertyInfo in properties)
            {
                if (propertyInfo.Name == "MyName")
                {
                    string text = propertyInfo.GetValue(responseGetRequestSettingsStatusMX, null).ToString();
                    // The name is taken over only when it differs from the cache or when
                    // refreshedDatabaseName is still false. Once the flag is true, a repeated
                    // identical name raises no events.
                    if (_settings.MyName != text || !refreshedDatabaseName)
                    {
                        // Name's setter writes _settings.MyName first, so the following Update
                        // stores the same text under the mapped key.
                        Name = text;
                        _settings.Update(PropNameToSettingKey(propertyInfo.Name), propertyInfo.GetValue(responseGetRequestSettingsStatusMX, null));
                        OnSettingChanged(EventArgs.Empty);
                        OnPropertyChanged("Name");
                        refreshedDatabaseName = true;
                    }
                }
                else if (propertyInfo.Name == "ReceivedVideo")
                {
                    if (ReceivedVideo != responseGetRequestSettingsStatusMX.ReceivedVideo)
                    {
                        ReceivedVideo = responseGetRequestSettingsStatusMX.ReceivedVideo;
                        OnSettingChanged(EventArgs.Empty);
                        OnPropertyChanged("ReceivedVideo");
                    }
                }
                else
                {
                    // Every other property goes into the cache under the key that
                    // PropNameToSettingKey derives from its name. No change events are raised for
                    // these.
                    _settings.Update(PropNameToSettingKey(propertyInfo.Name), propertyInfo.GetValue(responseGetRequestSettingsStatusMX, null));
                }
            }
        }

        internal override bool UpdateCommandFactory(ICommandFactory newCommandFactory)
        {
            // The base call decides whether the factory changed. Afterwards the cached type is
            // synced, so CommandFactoryType reports the active factory's type.
            bool changed = base.UpdateCommandFactory(newCommandFactory);
            if (CommandFactory != null)
            {
                _factoryType = CommandFactory.FactoryType;
            }
            return changed;
        }

        public override BaseKvmUpdate CreateKvmUpdate(string filename)
        {
            return new KvmUpdate(filename);
        }

        public override bool Reboot()
        {
            // Protocol version 16 uses a dedicated reboot command. Any other version reboots by
            // writing 1 into the single register at i_REBOOT_DEVICE_FLAG. Both go to the CPU port,
            // and the return value is whatever KvmProtocol.Send reports.
            if (ProtocolVersion == 16)
            {
                return KvmProtocol.Send(ExtenderID, CommandFactory.MakeRebootCommand(), UDPPort.CPU);
            }
            return KvmProtocol.Send(ExtenderID, CommandFactory.MakeSetRequestRegisterCommand((uint)RegPos.i_REBOOT_DEVICE_FLAG, 1u, new uint[1] { 1u }), UDPPort.CPU);
        }

        /// <summary>
        /// Splits Version into bytes: bits 16-23 are the major part, bits 8-15 the minor part and
        /// bits 0-7 the revision. For example, 0x010203 formats as "1.2 Rev 3"; the byte casts drop
        /// any bits above 23.
        /// </summary>
        public override string FirmwareVersionFormatted => $"{(byte)(Version >> 16)}.{(byte)(Version >> 8)} Rev {(byte)Version}";

        internal override BaseSettings SettingsCache => _settings;

        public override bool ReadAllSettings()
        {
            // Returns false without sending anything while the extender is inactive or an
            // asynchronous settings send is still running.
            if (!Active || IsSendingAsyncExtenderSettings())
            {
                return false;
            }
            // The register block is requested in two parts. With 73 registers, the first request
            // asks for 36 starting at 0 and the second for 37 starting at 36; with 71 registers,
            // the split is 35 and 36.
            uint num = SettingsRegisterSize / 2;
            // Only this first send's outcome is returned; the second send's result is discarded.
            bool result = KvmProtocol.Send(ExtenderID, CommandFactory.MakeGetRequestRegisterCommand(0u, num), UDPPort.CPU);
            KvmProtocol.Send(ExtenderID, CommandFactory.MakeGetRequestRegisterCommand(num, SettingsRegisterSize - num), UDPPort.CPU);
            // UpdateFromExtender runs on a thread-pool task that is not awaited. A true return
            // therefore means the requests were sent, not that _settings has been refreshed.
            System.Threading.Tasks.Task.Run(delegate
            {
                _settings.UpdateFromExtender();
            });
            return result;
        }

        public override void SaveSettings(UvxSaveType type, bool saveToExtender = true)
        {
            // Both type and saveToExtender are ignored; saving is left entirely to
            // _settings.SaveSettings.
            _settings.SaveSettings();
        }

        public override string Name
        {
            get
            {
                // A null or empty cached name reads as "No Name"; reading does not change the
                // stored value.
                string myName = _settings.MyName;
                if (!string.IsNullOrEmpty(myName))
                {
                    return myName;
                }
                return "No Name";
            }
            set
            {
                // Null is ignored, so this setter can never clear the name. The first branch
                // handles the first assignment. The second branch raises PropertyChanged only when
                // the text actually changes, so after the first branch it finds the values equal
                // and does nothing.
                if (value != null)
                {
                    if (_settings.MyName == null)
                    {
                        _settings.MyName = value;
                        OnPropertyChanged("Name");
                    }
                    if (!string.Equals(_settings.MyName, value))
                    {
                        _settings.MyName = value;
                        OnPropertyChanged("Name");
                    }
                }
            }
        }

        [XmlIgnore]
        public override bool CheckFiberLinkStatus
        {
            get
            {
                // The getter reports false whatever was set; writes go only to _settings.
                return false;
            }
            set
            {
                _settings.CheckFiberLinkStatus = value;
            }
        }

        [XmlIgnore]
        public override bool USBHIDMode
        {
            get
            {
                // Forwards to UsbHidMode, which itself forwards to _settings, so both property
                // names share one stored value.
                return UsbHidMode;
            }
            set
            {
                UsbHidMode = value;
            }
        }

        /// <summary>
        /// This and the following [XmlIgnore] wrappers hold no state of their own. Each reads and
        /// writes the matching entry in _settings, so XML serialization of the extender skips them
        /// and their values come from the cache.
        /// </summary>
        [XmlIgnore]
        public bool UsbSaveFeature
        {
            get
            {
                return _settings.UsbSaveFeature;
            }
            set
            {
                _settings.UsbSaveFeature = value;
            }
        }

        [XmlIgnore]
        public bool UsbHidAbsolute
        {
            get
            {
                return _settings.UsbHidAbsolute;
            }
            set
            {
                _settings.UsbHidAbsolute = value;
            }
        }

        [XmlIgnore]
        public bool UsbHidMode
        {
            get
            {
                return _settings.UsbHidMode;
            }
            set
            {
                _settings.UsbHidMode = value;
            }
        }

        [XmlIgnore]
        public bool UsbCompatibilityMode
        {
            get
            {
                return _settings.UsbCompatibilityMode;
            }
            set
            {
                _settings.UsbCompatibilityMode = value;
            }
        }

        [XmlIgnore]
        public uint MouseXSpeed
        {
            get
            {
                return _settings.MouseXSpeed;
            }
            set
            {
                _settings.MouseXSpeed = value;
            }
        }

        [XmlIgnore]
        public uint MouseYSpeed
        {
            get
            {
                return _settings.MouseYSpeed;
            }
            set
            {
                _settings.MouseYSpeed = value;
            }
        }

        [XmlIgnore]
        public uint MyIp
        {
            get
            {
                return _settings.MyIp;
            }
            set
            {
                _settings.MyIp = value;
            }
        }

        [XmlIgnore]
        public uint SyncStrech
        {
            get
            {
                return _settings.SyncStrength;
            }
            set
            {
                _settings.SyncStrength = value;
            }
        }

        [XmlIgnore]
        public bool ShareAnyKey
        {
            get
            {
                return _settings.ShareAnyKey;
            }
            set
            {
                _settings.ShareAnyKey = value;
            }
        }

        [XmlIgnore]
        public bool UsbRemoteWakeup
        {
            get
            {
                return _settings.UsbRemoteWakeup;
            }
            set
            {
                _settings.UsbRemoteWakeup = value;
            }
        }

        [XmlIgnore]
        public uint UsbFallback
        {
            get
            {
                return _settings.UsbFallback;
            }
            set
            {
                _settings.UsbFallback = value;
            }
        }

        [XmlIgnore]
        public override bool Register_SerialTxdDtrFixed_Enabled
        {
            get
            {
                // Mask 4 of register i_OTHER_SETTINGS_2. The neighbouring mask 8 in the same
                // register is Register_SerialTxdDtrFixed_Value.
                if ((_advancedSettings[(int)RegPos.i_OTHER_SETTINGS_2] & 4) != 0)
                {
                    return true;
                }
                return false;
            }
            set
            {
                if (value)
                {
                    _advancedSettings[(int)RegPos.i_OTHER_SETTINGS_2] |= 4u;
                }
                else
                {
                    // AND with -5 (every bit except mask 4) clears only this flag, so 0x0F becomes
                    // 0x0B. The setter changes only the local array and sends nothing to the
                    // device.
                    _advancedSettings[(int)RegPos.i_OTHER_SETTINGS_2] = (uint)(_advancedSettings[(int)RegPos.i_OTHER_SETTINGS_2] & -5);
                }
                OnPropertyChanged("Register_SerialTxdDtrFixed_Enabled");
            }
        }

        public override bool Register_SerialTxdDtrFixed_Value
        {
            get
            {
                if ((_advancedSettings[(int)RegPos.i_OTHER_SETTINGS_2] & 8) != 0)
                {
                    return true;
                }
                return false;
            }
            set
            {
                if (value)
                {
                    _advancedSettings[(int)RegPos.i_OTHER_SETTINGS_2] |= 8u;
                }
                else
                {
                    // AND with -9 clears only mask 8, so 0x0F becomes 0x07 and the Enabled flag at
                    // mask 4 is kept.
                    _advancedSettings[(int)RegPos.i_OTHER_SETTINGS_2] = (uint)(_advancedSettings[(int)RegPos.i_OTHER_SETTINGS_2] & -9);
                }
                OnPropertyChanged("Register_SerialTxdDtrFixed_Value");
            }
        }

        public override bool Register_USBLowSpeed
        {
            get
            {
                // A missing register array reads as false; any nonzero register value counts as
                // enabled.
                if (_advancedSettings != null)
                {
                    if (_advancedSettings[(int)RegPos.i_usb_low_speed] == 0)
                    {
                        return false;
                    }
                    return true;
                }
                return false;
            }
            set
            {
                // The register is set to exactly 1 or 0. PropertyChanged is raised here only when
                // SetProperty returns true.
                if (SetProperty(ref _advancedSettings[(int)RegPos.i_usb_low_speed], value ? 1u : 0u, "Register_USBLowSpeed"))
                {
                    OnPropertyChanged("Register_USBLowSpeed");
                }
            }
        }

        [XmlIgnore]
        public override bool PointToPointMode
        {
            get
            {
                // Any nonzero value reads as true; the setter stores exactly 1 or 0.
                if (_advancedSettings[(int)RegPos.i_POINT_TO_POINT_MODE] != 0)
                {
                    return true;
                }
                return false;
            }
            set
            {
                if (SetProperty(ref _advancedSettings[(int)RegPos.i_POINT_TO_POINT_MODE], value ? 1u : 0u, "PointToPointMode"))
                {
                    OnPropertyChanged("PointToPointMode");
                }
            }
        }

        [XmlIgnore]
        public override bool ShowlastImage
        {
            get
            {
                // ShowlastImage and PowerSave share register i_other_settings at masks 4 and 2.
                // Clearing one with -5 or -3 leaves the other untouched; for example, 0x06 with
                // ShowlastImage turned off becomes 0x02.
                if ((_advancedSettings[(int)RegPos.i_other_settings] & 4) != 0)
                {
                    return true;
                }
                return false;
            }
            set
            {
                if (value)
                {
                    _advancedSettings[(int)RegPos.i_other_settings] |= 4u;
                }
                else
                {
                    _advancedSettings[(int)RegPos.i_other_settings] = (uint)(_advancedSettings[(int)RegPos.i_other_settings] & -5);
                }
                OnPropertyChanged("ShowlastImage");
            }
        }

        [XmlIgnore]
        public override bool PowerSave
        {
            get
            {
                if ((_advancedSettings[(int)RegPos.i_other_settings] & 2) != 0)
                {
                    return true;
                }
                return false;
            }
            set
            {
                if (value)
                {
                    _advancedSettings[(int)RegPos.i_other_settings] |= 2u;
                }
                else
                {
                    _advancedSettings[(int)RegPos.i_other_settings] = (uint)(_advancedSettings[(int)RegPos.i_other_settings] & -3);
                }
                OnPropertyChanged("PowerSave");
            }
        }

        [XmlIgnore]
        public override DDCSetting DDC
        {
            get
            {
                // Without a register array the value is DDCSetting.Missing. Otherwise only the low
                // 16 bits of the register are used, so 0x10003 reads as 3.
                if (_advancedSettings == null)
                {
                    return DDCSetting.Missing;
                }
                return (DDCSetting)(ushort)_advancedSettings[(int)RegPos.i_DDC_OPTION];
            }
            set
            {
                // Unlike the bit flags, DDC is also sent to the device through
                // WriteExtenderSettingsRegisterAsync. The local copy is updated first, so the
                // array and the write carry the same truncated value.
                _advancedSettings[(int)RegPos.i_DDC_OPTION] = (ushort)value;
                WriteExtenderSettingsRegisterAsync((uint)RegPos.i_DDC_OPTION, _advancedSettings[(int)RegPos.i_DDC_OPTION]);
                OnPropertyChanged("DDC");
            }
        }

        [XmlIgnore]
        public override uint RemAudioGain
        {
            get
            {
                // The gain and keyboard-layout accessors read and write raw register slots, with
                // no range check and no device write.
                return _advancedSettings[(int)RegPos.i_AUDIO_IN_GAIN];
            }
            set
            {
                _advancedSettings[(int)RegPos.i_AUDIO_IN_GAIN] = value;
            }
        }

        [XmlIgnore]
        public override uint LocAudioGain
        {
            get
            {
                return _advancedSettings[(int)RegPos.i_AUDIO_OUT_GAIN];
            }
            set
            {
                _advancedSettings[(int)RegPos.i_AUDIO_OUT_GAIN] = value;
            }
        }

        [XmlIgnore]
        public override uint KeyboardLayout
        {
            get
            {
                return _advancedSettings[(int)RegPos.i_TASTATUR];
            }
            set
            {
                _advancedSettings[(int)RegPos.i_TASTATUR] = value;
            }
        }

        [XmlIgnore]
        public override uint MouseSpeed
        {
            get
            {
                if (_advancedSettings != null)
                {
                    return _advancedSettings[(int)RegPos.i_MGS_MOUSESPEED];
                }
                // Without a register array the speed reads as 15 and writes are dropped.
                return 15u;
            }
            set
            {
                if (_advancedSettings != null)
                {
                    _advancedSettings[(int)RegPos.i_MGS_MOUSESPEED] = value;
                }
            }
        }

        [XmlIgnore]
        public override bool MGSEnableRedFrame
        {
            get
            {
                if (_advancedSettings != null)
                {
                    // Mask 6 covers bits 1 and 2. The flag reads true if either bit is set, while
                    // the setter sets or clears both together. uint.MaxValue - 6 equals ~6, so
                    // 0x07 turned off becomes 0x01.
                    return (_advancedSettings[(int)RegPos.i_OTHER_SETTINGS_3] & 6) != 0;
                }
                return false;
            }
            set
            {
                if (_advancedSettings != null)
                {
                    if (value)
                    {
                        _advancedSettings[(int)RegPos.i_OTHER_SETTINGS_3] |= 6u;
                    }
                    else
                    {
                        _advancedSettings[(int)RegPos.i_OTHER_SETTINGS_3] &= uint.MaxValue - 6;
                    }
                }
            }
        }

        public override void SetMgsDependantExtenderSettings(uint mouseSpeed, bool showRedFrame)
        {
            base.SetMgsDependantExtenderSettings(mouseSpeed, showRedFrame);
            // After the base class handles both arguments, register i_OTHER_SETTINGS_3 is written
            // to the device asynchronously.
            WriteExtenderSettingsRegisterAsync((uint)RegPos.i_OTHER_SETTINGS_3, 2u);
        }

        /// <summary>
        /// Handles a single key-value reply. The boxed SettingValue is unboxed to the exact type
        /// named by SettingType, so an INT reply must carry a boxed uint and a STRING reply a
        /// string, or the cast throws. Replies of any other type fall through the switch and are
        /// dropped without logging.
        /// </summary>
        internal override void HandleResponse(ResponseGetRequestSetting grsCmd)
        {
            switch (grsCmd.SettingType)
            {
                // Of the BOOL keys only these three are MX settings.
                case UvxGeneralSettingsDataType.BOOL:
                    if (grsCmd.SettingKey == "usb_hid_mode" || grsCmd.SettingKey == "mouse_absolute_coordinates" || grsCmd.SettingKey == "sync_strength")
                    {
                        _settings.Update(grsCmd.SettingKey, grsCmd.SettingValue);
                    }
                    else
                    {
                        // Unsupported boolean keys are only logged at Info level, and _settings is
                        // left unchanged.
                        _logger.Info($"Settings not supported by MX firmware. Key={grsCmd.SettingKey}, Type={grsCmd.SettingType}, Value={grsCmd.SettingValue}");
                    }
                    break;
                case UvxGeneralSettingsDataType.INT:
                    _settings.Update(grsCmd.SettingKey, (uint)grsCmd.SettingValue);
                    break;
                case UvxGeneralSettingsDataType.STRING:
                    _settings.Update(grsCmd.SettingKey, (string)grsCmd.SettingValue);
                    break;
                case UvxGeneralSettingsDataType.ARRAY:
                    // Arrays are stored as received, without conversion.
                    _settings.Update(grsCmd.SettingKey, grsCmd.SettingValue);
                    break;
            }
        }
    }
}
