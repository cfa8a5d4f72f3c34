/*
 * The abstract UVX extender keeps its settings in a UvxSettings cache created in the constructor,
 * and most properties read and write straight through that cache. Responses from the extender
 * (settings status, single setting, MVC setup) update the cache or the multiview monitor list and
 * then raise property changes. EDID and multiview commands are built by the UVX command factory
 * and sent with KvmProtocol.Send to the CPU port. The multiview monitor list is shared between
 * response handling and the disconnect and mouse glide methods, so every access here takes
 * _multiviewMonitorLock, and loops run over a copy taken under that lock.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;
using KVM.Protocol.Classes.Features;
using KVM.Protocol.ControlProtocolCommands.Response;
using KVM.Protocol.EnumCollection;
using KVM.Protocol.Interfaces;
using KVM.Protocol.PermissionSystem;

namespace KVM.Protocol.Classes.Extender.UVX
{
    /// <summary>
    /// The UVX family: settings through UvxSettings, EDID request and upload, and multiview (one
    /// screen showing up to four locals, one per monitor).
    /// </summary>
    public abstract class BaseUVXKvmExtender : BaseKvmExtender, IMultiviewExtender
    {
        /// <summary>
        /// Family bit of the hardware word.
        /// </summary>
        internal const uint C_HARDWARE_UVX = 0x800;

        /// <summary>
        /// Value of the setting mvc_fs_state while no monitor is shown full screen.
        /// </summary>
        private const uint C_NO_FULLSCREEN = 0xFF;

        /// <summary>
        /// Number of multiview monitors, so monitor IDs run 0 to 3; an mvc_fs_state below this
        /// count is read as a monitor ID, and any other value means no full-screen monitor.
        /// </summary>
        internal const int C_MULTIVIEW_MONITORS = 4;

        /// <summary>
        /// Setting key of the name; replies under this key raise a Name change.
        /// </summary>
        private const string C_KEY_MY_NAME = "my_name";

        /// <summary>
        /// Last temperature from a settings status; it is only read out through FpgaTemperature.
        /// </summary>
        private uint _extenderTemperature;

        protected readonly UvxSettings _settings;

        /// <summary>
        /// Guards MvMonitors; it is exposed as MultiviewMonitorLock so callers can hold the same
        /// lock while they iterate.
        /// </summary>
        private readonly object _multiviewMonitorLock = new object();

        /// <summary>
        /// The initTTL flag is passed on to InitTTLTimer, so a subclass can pass false.
        /// </summary>
        protected BaseUVXKvmExtender(bool initTTL = true)
        {
            CommandFactory = KvmProtocol.S_UVXCommandFactory;
            _settings = new UvxSettings(this);
            InitTTLTimer(initTTL);
        }

        internal static bool IsUvxExtender(uint hardwareBytes)
        {
            // Mask test on the family bit: for example 0x801 & 0x800 gives 0x800, which is true,
            // while 0x401 gives 0, which is false.
            return (hardwareBytes & C_HARDWARE_UVX) == C_HARDWARE_UVX;
        }

        public override string ExtenderObjectTypeString => "UVX";

        /// <summary>
        /// Any set fiber bit in the hardware word gives the fiber type; otherwise the extender is
        /// treated as copper.
        /// </summary>
        public override ProductType ProductType => (Hardware & C_HARDWARE_FIBER) != 0 ? ProductType.UVX_Fiber : ProductType.UVX_Copper;

        #region Settings

        internal override BaseSettings SettingsCache => _settings;

        public override string Name
        {
            get
            {
                // A null or empty cached name is shown as "No Name".
                string name = _settings.MyName;
                return string.IsNullOrEmpty(name) ? "No Name" : name;
            }
            set
            {
                // Empty values and a repeat of the current name are ignored, so neither the cache
                // nor the change event is touched.
                if (!string.IsNullOrEmpty(value) && value != _settings.MyName)
                {
                    _settings.MyName = value;
                    OnPropertyChanged(nameof(Name));
                }
            }
        }

        /// <summary>
        /// Copies the UVX settings status (name, temperature, device type) into the cache.
        /// </summary>
        internal override void HandleResponse(ISettingsStatus cmd)
        {
            // A settings status of another type makes this cast throw InvalidCastException.
            var sts = (ResponseGetRequestSettingsStatusUVX)cmd;
            // The name and the name events change only when the reported name differs; temperature
            // and device type are overwritten on every status.
            if (sts.MyName != _settings.MyName)
            {
                _settings.Update(C_KEY_MY_NAME, sts.MyName);
                OnPropertyChanged(nameof(Name));
                OnSettingChanged(EventArgs.Empty);
            }
            _extenderTemperature = sts.ExtenderTemperature;
            // The device type is stored under the key PropNameToSettingKey derives from the
            // property name.
            _settings.Update(PropNameToSettingKey(nameof(sts.DeviceType)), sts.DeviceType);
            OnPropertyChanged(nameof(FpgaTemperature));
        }

        internal override void HandleResponse(ResponseGetRequestSetting grsCmd)
        {
            // Every single-setting reply goes into the cache, but only a name reply raises a
            // property change, and no OnSettingChanged is raised here.
            _settings.Update(grsCmd.SettingKey, grsCmd.SettingValue);
            if (grsCmd.SettingKey == C_KEY_MY_NAME)
            {
                OnPropertyChanged(nameof(Name));
            }
        }

        public override bool ReadAllSettings()
        {
            // The refresh runs on the thread pool and this method returns at once, so the result
            // is Active and not the outcome of the read.
            System.Threading.Tasks.Task.Run(() => _settings.UpdateFromExtender());
            return Active;
        }

        /// <summary>
        /// Calling this with defaults, as DisconnectMvMonitor does, requests ALL_SETTINGS; with
        /// saveToExtender false nothing happens.
        /// </summary>
        public override void SaveSettings(UvxSaveType type = UvxSaveType.ALL_SETTINGS, bool saveToExtender = true)
        {
            if (saveToExtender)
            {
                _settings.SaveSettings = type;
            }
        }

        [XmlIgnore]
        public bool LockEdid
        {
            get => _settings.LockEdid;
            set => _settings.LockEdid = value;
        }

        [XmlIgnore]
        public UvxFlashDensity FlashDensity => (UvxFlashDensity)_settings.FlashDensity;

        [XmlIgnore]
        public bool UsbHidMode
        {
            get => _settings.UsbHidMode;
            set => _settings.UsbHidMode = value;
        }

        [XmlIgnore]
        public override bool USBHIDMode
        {
            get => UsbHidMode;
            set => UsbHidMode = value;
        }

        [XmlIgnore]
        public override uint MouseSpeed
        {
            get => _settings.MouseSpeed;
            set => _settings.MouseSpeed = value;
        }

        [XmlIgnore]
        public override uint KeyboardLayout
        {
            get => _settings.KeyboardLocale;
            set => _settings.KeyboardLocale = value;
        }

        /// <summary>
        /// Without video parameters in the cache, height and width are 0.
        /// </summary>
        [XmlIgnore]
        public override uint VideoHeight => _settings.VideoParameters?.VActive ?? 0;

        [XmlIgnore]
        public override uint VideoWidth => _settings.VideoParameters?.HActive ?? 0;

        [XmlIgnore]
        public override bool CheckFiberLinkStatus
        {
            get => false;
            set => _settings.CheckFiberLinkStatus = value;
        }

        /// <summary>
        /// The temperature the extender reports, where the health licence allows it.
        /// </summary>
        [XmlIgnore]
        public override uint FpgaTemperature => Licensing.HealthStatusEnabled ? _extenderTemperature : 0;

        #endregion

        #region EDID

        /// <summary>
        /// Asks the extender for the EDID of its monitor; it answers with an EDID inform request.
        /// </summary>
        public void RequestEDID()
        {
            KvmProtocol.Send(ExtenderID, CommandFactory.MakeInformRequestEDIDCommand(), UDPPort.CPU);
        }

        /// <summary>
        /// Sends an EDID (whole 128-byte blocks) for the extender to present.
        /// </summary>
        public void SetEDID(byte[] edid)
        {
            // Because edid defaults to null, passing null builds the same command that RequestEDID
            // builds.
            KvmProtocol.Send(ExtenderID, CommandFactory.MakeInformRequestEDIDCommand(edid), UDPPort.CPU);
        }

        #endregion

        #region Multiview

        [XmlIgnore]
        public override bool IsMultiviewEnabled
        {
            get => _settings.IsMvEnabled;
            set
            {
                // The change event is raised even when the value is unchanged.
                _settings.IsMvEnabled = value;
                OnPropertyChanged(nameof(IsMultiviewEnabled));
            }
        }

        [XmlIgnore]
        public List<MvMonitor> MvMonitors { get; set; } = new List<MvMonitor>();

        [XmlIgnore]
        public byte CurrentMvMonitorId { get; set; }

        /// <summary>
        /// The monitor shown full screen (setting mvc_fs_state), or null.
        /// </summary>
        [XmlIgnore]
        public byte? MvFullscreenId
        {
            get
            {
                // For example, a state of 2 gives monitor 2, while 0xFF, or any value of 4 or
                // more, gives null.
                uint state = _settings.MvcFsState;
                return state < C_MULTIVIEW_MONITORS ? (byte?)state : null;
            }
            set
            {
                // Null is written back as 0xFF; the setter does not check the range of other
                // values.
                _settings.MvcFsState = value ?? C_NO_FULLSCREEN;
                OnPropertyChanged(nameof(MvFullscreenId));
            }
        }

        [XmlIgnore]
        public object MultiviewMonitorLock => _multiviewMonitorLock;

        public MvMonitor GetMultiviewMonitor(byte? monitorId = null, ExtenderId? partnerAddress = null)
        {
            lock (_multiviewMonitorLock)
            {
                // A null filter matches any monitor, so with both filters null this returns the
                // first monitor, or null when the list is empty; partners are compared by their
                // underlying Value.
                return MvMonitors.FirstOrDefault(m => (monitorId == null || m.ID == monitorId)
                    && (partnerAddress == null || m.PartnerAdress.Value == partnerAddress.Value.Value));
            }
        }

        /// <summary>
        /// A multiview monitor as the extender reports it: the local whose USB it uses.
        /// </summary>
        internal override void HandleResponse(ResponseGetRequestMvcSetup cmd)
        {
            lock (_multiviewMonitorLock)
            {
                // An MVC setup reply for an unknown ID adds a new monitor, so the list can be
                // filled from replies alone.
                MvMonitor monitor = MvMonitors.FirstOrDefault(m => m.ID == cmd.Id);
                if (monitor == null)
                {
                    monitor = new MvMonitor { ID = cmd.Id };
                    MvMonitors.Add(monitor);
                }
                // An address of 0 means no USB partner and is stored as a default ExtenderId; any
                // other value is mapped from the IP address.
                monitor.PartnerAdress = cmd.UsbDestinationAdress == 0 ? new ExtenderId() : KvmProtocol.GetExtenderIdfromIP(cmd.UsbDestinationAdress);
            }
            // The event is raised after the lock is released.
            OnPropertyChanged(nameof(MvMonitors));
        }

        public void DisconnectMvMonitor(bool resetLastPartnerExtender, byte id, bool saveToExtender)
        {
            // An unknown ID returns before any command is sent.
            MvMonitor monitor = GetMultiviewMonitor(id);
            if (monitor == null)
            {
                return;
            }
            // Both addresses are sent as 0 for this monitor, the same value HandleResponse reads
            // as having no USB partner; the list entry is removed after the send.
            KvmProtocol.Send(ExtenderID, CommandFactory.MakeSetRequestMVCSetupCommand(id, 0, 0), UDPPort.CPU);
            lock (_multiviewMonitorLock)
            {
                MvMonitors.Remove(monitor);
            }
            if (resetLastPartnerExtender)
            {
                LastExtenderConnection = null;
            }
            if (saveToExtender)
            {
                SaveSettings();
            }
            OnPropertyChanged(nameof(MvMonitors));
        }

        public void DisconnectMvMonitor(bool resetLastPartnerExtender, IKvmExtender extender, bool saveToExtender)
        {
            // A null extender does nothing; only the first monitor whose partner matches is
            // disconnected.
            MvMonitor monitor = extender == null ? null : GetMultiviewMonitor(partnerAddress: extender.ExtenderID);
            if (monitor != null)
            {
                DisconnectMvMonitor(resetLastPartnerExtender, monitor.ID, saveToExtender);
            }
        }

        public void DisconnectAllMvMonitors(bool resetLastPartnerExtender)
        {
            List<byte> ids;
            lock (_multiviewMonitorLock)
            {
                // The IDs are copied under the lock because each disconnect removes an entry, and
                // enumerating the live list would fail once it changes; none of these calls saves.
                ids = MvMonitors.Select(m => m.ID).ToList();
            }
            foreach (byte id in ids)
            {
                DisconnectMvMonitor(resetLastPartnerExtender, id, false);
            }
        }

        /// <summary>
        /// Sends the mouse glide layout of the multiview screen: the monitors in a 2 x 2 grid of
        /// the video size, each with USB to the local it shows.
        /// </summary>
        public void SendCompleteMGSConfigurationForMultiview()
        {
            // Width and height are truncated to 16 bits for the virtual monitor fields.
            ushort width = (ushort)VideoWidth;
            ushort height = (ushort)VideoHeight;
            List<MvMonitor> monitors;
            lock (_multiviewMonitorLock)
            {
                monitors = MvMonitors.ToList();
            }
            foreach (MvMonitor monitor in monitors)
            {
                // Monitors fill a 2 x 2 grid: with 1920 x 1080 video, ID 1 sits at (1920, 0), ID 2
                // at (0, 1080) and ID 3 at (1920, 1080).
                var vmon = new VirtualMonitor(this, true)
                {
                    id = monitor.ID,
                    active = 1,
                    X = (ushort)(monitor.ID % 2 * width),
                    Y = (ushort)(monitor.ID / 2 * height),
                    W = width,
                    H = height,
                    monitor_mac = KvmProtocol.GetAddressfromID(ExtenderID),
                    usb_dst_ip = KvmProtocol.GetAddressfromID(monitor.PartnerAdress)
                };
                // Each monitor is sent with the save flag false.
                SendMgsSetupForVirtualMonitor(monitor.ID, vmon, false);
            }
        }

        #endregion
    }
}
