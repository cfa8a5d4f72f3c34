using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Net;
using System.Threading;
using System.Xml.Serialization;
using KVM.Protocol.Classes.Extender.FlexLine;
using KVM.Protocol.Classes.Extender.MC_Scalable.MC;
using KVM.Protocol.Classes.Extender.MC_Scalable.Scalable;
using KVM.Protocol.Classes.Extender.MX;
using KVM.Protocol.Classes.Extender.Simulation;
using KVM.Protocol.Classes.Extender.UVX;
using KVM.Protocol.Classes.Serialization;
using KVM.Protocol.Commands.Factory;
using KVM.Protocol.EnumCollection;
using KVM.Protocol.Interfaces;
using KVM.Protocol.PermissionSystem;
using KVM.Utilities;
using Newtonsoft.Json;

namespace KVM.Protocol.Classes.Extender
{
    /// <summary>
    /// State of one extender: identity and family, the status word of its last status reply,
    /// partners and channel choice, the settings the families override, and its multihead,
    /// split-head and static-partner bookkeeping.
    /// </summary>
    public abstract partial class BaseKvmExtender
    {
        #region Fields

        private ExtenderId _extenderId;
        private string _name;
        private uint _status;
        private uint _hardware;
        private uint _version;
        private uint _savedVersion;
        private bool _active;
        private bool _isBlinking;
        private DateTime? _lastPingReceived;
        private ExtenderId _videoPartnerId;
        private ExtenderId _video1PartnerId;
        private ExtenderId _uVideoPartnerId;
        private ExtenderId _uVideo1PartnerId;
        private ExtenderId _usbPartnerId;
        private ExtenderId _audioPartnerId;
        private ExtenderId _rs232PartnerId;
        private ExtenderId _previewPartnerId;
        private ExtenderId _staticPartnerAddress;
        private uint _receivedVideo;
        private System.Timers.Timer _TTLTimer;
        private int _ttlTimerTimeoutCounter;
        private int _splitheadGroupIndex;
        private int _multiheadGroupIndex;
        private MultiheadGroup _multiheadGroup;
        private User _currentUser;
        private Session _currentSession;
        private bool _isMultiviewEnabled;

        /// <summary>
        /// Set by the reply (ack) to a set request; SetSetting waits on it.
        /// </summary>
        private readonly AutoResetEvent _packetHandledEvent = new AutoResetEvent(false);

        /// <summary>
        /// Cancelled when the manager removes the extender; the readers of its settings then end.
        /// </summary>
        internal CancellationTokenSource Removed { get; } = new CancellationTokenSource();

        /// <summary>
        /// Register image of the older (MX) extenders, indexed by RegPos; null for the others.
        /// </summary>
        protected uint[] _advancedSettings;

        /// <summary>
        /// False until the name from the first settings status has been applied.
        /// </summary>
        protected bool refreshedDatabaseName;

        /// <summary>
        /// Set when the extender reported a status change (active port switch) by inform request.
        /// </summary>
        protected bool _statusChanged;

        #endregion

        #region Events

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Raised when a setting reported by the extender changed (name, received video).
        /// </summary>
        public event EventHandler SettingChanged;

        public event EventHandler<UpdateUILayoutEventArgs> UpdateUILayoutRequested;

        protected internal void OnSettingChanged(EventArgs e)
        {
            SettingChanged?.Invoke(this, e);
        }

        #endregion

        #region Ctr

        protected BaseKvmExtender()
        {
            SetDefaultChannels();
        }

        #endregion

        #region Identity and family

        /// <summary>
        /// The 48-bit device address (MAC); the key of the extender everywhere.
        /// </summary>
        public ExtenderId ExtenderID
        {
            get => _extenderId;
            set
            {
                if (_extenderId.Value != value.Value)
                {
                    _extenderId = value;
                    OnPropertyChanged(nameof(ExtenderID));
                    OnPropertyChanged(nameof(Id));
                }
            }
        }

        /// <summary>
        /// The device address as a number (the name the MAC-addressed code uses).
        /// </summary>
        [XmlIgnore]
        [JsonIgnore]
        public ulong Address
        {
            get => ExtenderID.Value;
            set => ExtenderID = value;
        }

        public ulong GetAddress()
        {
            return ExtenderID.Value;
        }

        /// <summary>
        /// The device address in decimal, as the database stores it.
        /// </summary>
        [XmlIgnore]
        public string Id => ExtenderID.ToString();

        /// <summary>
        /// The device name; the families keep it as the setting my_name.
        /// </summary>
        public virtual string Name
        {
            get => _name;
            set => SetProperty(ref _name, value);
        }

        [XmlIgnore]
        public string DisplayName => GetDisplayName(true);

        public string GetDisplayName(bool forUserInterface)
        {
            return Name ?? string.Empty;
        }

        [XmlIgnore]
        public virtual string ExtenderObjectTypeString => string.Empty;

        /// <summary>
        /// The hardware word of the status reply: family, side (0x40 = remote) and feature bits.
        /// </summary>
        public uint Hardware
        {
            get => _hardware;
            set
            {
                if (SetProperty(ref _hardware, value))
                {
                    OnPropertyChanged(nameof(ProductType));
                }
            }
        }

        [XmlIgnore]
        public uint Version
        {
            get => _version;
            set
            {
                if (SetProperty(ref _version, value))
                {
                    OnPropertyChanged(nameof(FirmwareVersionFormatted));
                }
            }
        }

        /// <summary>
        /// The firmware version waiting in the extender's flash (reported in the status reply,
        /// set after a FlexLine update).
        /// </summary>
        [XmlIgnore]
        public uint SavedVersion
        {
            get => _savedVersion;
            internal set => SetProperty(ref _savedVersion, value);
        }

        [XmlIgnore]
        public virtual string FirmwareVersionFormatted => Version.ToString();

        [XmlIgnore]
        public uint FWChecksum { get; protected set; }

        /// <summary>
        /// The control protocol version of the extender (16 for the UVX control protocol).
        /// </summary>
        [XmlIgnore]
        public uint ProtocolVersion => CommandFactory?.FactoryType == KvmCommandFactoryType.UVX_COMMAND_TYPE ? 16u : 0u;

        [XmlIgnore]
        public bool HasProtocolVersionConflict => KvmProtocol.GetCommandFactory((ushort)ProtocolVersion) == null;

        [XmlIgnore]
        public string ProtocolVersionConflictMessage => HasProtocolVersionConflict ? "Unsupported protocol version " + ProtocolVersion : string.Empty;

        /// <summary>
        /// The product, from the class and the hardware word.
        /// </summary>
        [XmlIgnore]
        public virtual ProductType ProductType
        {
            get
            {
                switch (this)
                {
                    case MCSpecialExtender _:
                        return ProductType.MC_Special;
                    case MCBasicExtender _:
                        return ProductType.MC_Basic;
                    case SCProKvmExtender _:
                        return ProductType.SC_Pro;
                    case SCBasicKvmExtender _:
                        return ProductType.SC_Basic;
                    case BaseMXKvmExtender _:
                        return (Hardware & C_HARDWARE_FIBER) != 0 ? ProductType.MX_Fiber : ProductType.MX_Copper;
                    default:
                        return ProductType.UNKNOWN;
                }
            }
        }

        /// <summary>
        /// Hardware bit of the fiber variants (UVX, MX).
        /// </summary>
        internal const uint C_HARDWARE_FIBER = 0x02;

        /// <summary>
        /// Hardware bit of the remote (console) side.
        /// </summary>
        internal const uint C_HARDWARE_REMOTE = 0x40;

        [XmlIgnore]
        public bool IsRemote { get; internal set; }

        [XmlIgnore] public bool IsSvx => ProductType == ProductType.SVX;
        [XmlIgnore] public bool IsMvx => IsMvxCopper || IsMvxFiber;
        [XmlIgnore] public bool IsMvxCopper => ProductType == ProductType.MVX_Copper;
        [XmlIgnore] public bool IsMvxFiber => ProductType == ProductType.MVX_Fiber;
        [XmlIgnore] public bool IsMx => IsMxCopper || IsMxFiber;
        [XmlIgnore] public bool IsMxCopper => ProductType == ProductType.MX_Copper;
        [XmlIgnore] public bool IsMxFiber => ProductType == ProductType.MX_Fiber;
        [XmlIgnore] public bool IsUvx => IsUvxCopper || IsUvxFiber;
        [XmlIgnore] public bool IsUvxCopper => ProductType == ProductType.UVX_Copper;
        [XmlIgnore] public bool IsUvxFiber => ProductType == ProductType.UVX_Fiber;

        /// <summary>
        /// The MC family, the one that carries uncompressed video.
        /// </summary>
        [XmlIgnore] public bool IsMCFiber => this is MCKvmExtender;
        [XmlIgnore] public bool IsMCBasic => this is MCBasicExtender;
        [XmlIgnore] public bool IsSCExtender => this is SCKvmExtender;
        [XmlIgnore] public bool IsFlexline => this is BaseFlexKvmExtender;

        #endregion

        #region State

        /// <summary>
        /// True while status replies arrive; the TTL timer clears it.
        /// </summary>
        [XmlIgnore]
        public bool Active
        {
            get => _active;
            set => SetProperty(ref _active, value);
        }

        /// <summary>
        /// The status word of the last status reply: 0x2 connected (video destination set), 0x4 USB
        /// destination set.
        /// </summary>
        [XmlIgnore]
        public virtual uint Status
        {
            get => _status;
            set
            {
                if (SetProperty(ref _status, value))
                {
                    OnPropertyChanged(nameof(IsConnected));
                    OnPropertyChanged(nameof(USBActive));
                    OnPropertyChanged(nameof(UsbStatus));
                }
            }
        }

        [XmlIgnore]
        public virtual bool IsConnected => (Status & 2u) != 0;

        [XmlIgnore]
        public uint UsbStatus => (Status & 4u) != 0 ? 1u : 0u;

        [XmlIgnore]
        public bool USBActive => (Status & 4u) != 0;

        [XmlIgnore]
        public bool IsUSBPluggedIn => USBActive;

        [XmlIgnore]
        public bool USBSenderLowSpeed => Register_USBLowSpeed;

        [XmlIgnore]
        public bool USBUriMode => false;

        [XmlIgnore]
        public bool USBKeyboardStatus => USBActive;

        [XmlIgnore]
        public bool VIDActive => IsConnected;

        /// <summary>
        /// The video the extender receives, as its settings status reports it.
        /// </summary>
        [XmlIgnore]
        public uint ReceivedVideo
        {
            get => _receivedVideo;
            set => _receivedVideo = value;
        }

        /// <summary>
        /// When the last status reply arrived, in UTC.
        /// </summary>
        [XmlIgnore]
        public DateTime? LastPingReceived
        {
            get => _lastPingReceived;
            protected set => _lastPingReceived = value;
        }

        [XmlIgnore]
        public DateTime? LastStatusRequest => LastRequestStatusSentDateTime;

        [XmlIgnore]
        public bool IsBlinking => _isBlinking;

        /// <summary>
        /// Lets the extender's LED blink (identify) or stop.
        /// </summary>
        public void SendNotifyLedCommand(bool on)
        {
            if (KvmProtocol.Send(ExtenderID, CommandFactory.MakeLedCommand(on), UDPPort.CPU))
            {
                _isBlinking = on;
                OnPropertyChanged(nameof(IsBlinking));
            }
        }

        /// <summary>
        /// Asks the views to lay the extenders out again.
        /// </summary>
        public void UpdateUI()
        {
            UpdateUILayoutRequested?.Invoke(this, new UpdateUILayoutEventArgs(!IsRemote, IsRemote));
        }

        /// <summary>
        /// Asks the extender for its status again.
        /// </summary>
        public void Refresh()
        {
            RequestStatus();
        }

        [XmlIgnore]
        [JsonIgnore]
        public ICommandFactory CommandFactory { get; protected set; }

        /// <summary>
        /// Takes the factory of the extender's protocol; true when it changed.
        /// </summary>
        internal virtual bool UpdateCommandFactory(ICommandFactory newCommandFactory)
        {
            if (newCommandFactory == null || newCommandFactory == CommandFactory)
            {
                return false;
            }
            CommandFactory = newCommandFactory;
            return true;
        }

        public SerializationExtender AsSerializationExtender()
        {
            return new SerializationExtender { ID = ExtenderID.Value };
        }

        public IList<IKvmExtender> GetActualExtenders()
        {
            return new List<IKvmExtender> { this };
        }

        #endregion

        #region Partners

        [XmlIgnore] public ExtenderId VideoPartnerID { get => _videoPartnerId; set => SetPartnerId(ref _videoPartnerId, value); }
        [XmlIgnore] public ExtenderId Video1PartnerID { get => _video1PartnerId; set => SetPartnerId(ref _video1PartnerId, value); }
        [XmlIgnore] public ExtenderId UVideoPartnerID { get => _uVideoPartnerId; set => SetPartnerId(ref _uVideoPartnerId, value); }
        [XmlIgnore] public ExtenderId UVideo1PartnerID { get => _uVideo1PartnerId; set => SetPartnerId(ref _uVideo1PartnerId, value); }
        [XmlIgnore] public ExtenderId UsbPartnerID { get => _usbPartnerId; set => SetPartnerId(ref _usbPartnerId, value); }
        [XmlIgnore] public ExtenderId AudioPartnerID { get => _audioPartnerId; set => SetPartnerId(ref _audioPartnerId, value); }
        [XmlIgnore] public ExtenderId Rs232PartnerID { get => _rs232PartnerId; set => SetPartnerId(ref _rs232PartnerId, value); }
        [XmlIgnore] public ExtenderId PreviewPartnerID { get => _previewPartnerId; set => SetPartnerId(ref _previewPartnerId, value); }

        private void SetPartnerId(ref ExtenderId field, ExtenderId value, [System.Runtime.CompilerServices.CallerMemberName] string propName = null)
        {
            if (field.Value != value.Value)
            {
                field = value;
                OnPropertyChanged(propName);
                OnPropertyChanged(propName.Substring(0, propName.Length - 2));
            }
        }

        [XmlIgnore] [JsonIgnore] public IKvmExtender VideoPartner => GetPartner(VideoPartnerID);
        [XmlIgnore] [JsonIgnore] public IKvmExtender UsbPartner => GetPartner(UsbPartnerID);
        [XmlIgnore] [JsonIgnore] public IKvmExtender AudioPartner => GetPartner(AudioPartnerID);
        [XmlIgnore] [JsonIgnore] public IKvmExtender Rs232Partner => GetPartner(Rs232PartnerID);

        private static IKvmExtender GetPartner(ExtenderId id)
        {
            return id.Value == 0 ? null : KvmProtocol.ExtenderManager?.GetAssociatedExtender(id);
        }

        /// <summary>
        /// The partner addresses under their older (MAC-addressed) names.
        /// </summary>
        [XmlIgnore] public virtual ulong VideoPartnerAddress { get => VideoPartnerID; set => VideoPartnerID = value; }
        [XmlIgnore] public virtual ulong UsbPartnerAddress { get => UsbPartnerID; set => UsbPartnerID = value; }
        [XmlIgnore] public virtual ulong AudioPartnerAddress { get => AudioPartnerID; set => AudioPartnerID = value; }

        /// <summary>
        /// True when either extender is the other's video or USB partner.
        /// </summary>
        public bool IsPartner(IKvmExtender extender)
        {
            if (extender == null)
            {
                return false;
            }
            return VideoPartnerID.Value == extender.ExtenderID.Value || UsbPartnerID.Value == extender.ExtenderID.Value
                || extender.VideoPartnerID.Value == ExtenderID.Value || extender.UsbPartnerID.Value == ExtenderID.Value;
        }

        public IVideoDestination GetVideoPartner()
        {
            return VideoPartner;
        }

        [XmlIgnore] [JsonIgnore] public IKvmExtender MessageTarget { get; set; }

        [XmlIgnore]
        [JsonIgnore]
        public User CurrentUser
        {
            get => _currentUser;
            set => SetProperty(ref _currentUser, value);
        }

        [XmlIgnore]
        [JsonIgnore]
        public Session CurrentSession
        {
            get => _currentSession;
            set => SetProperty(ref _currentSession, value);
        }

        [XmlIgnore]
        public AccessModes AccessMode { get; set; }

        [XmlIgnore]
        public BackupExtenderConnection LastExtenderConnection { get; set; }

        [XmlIgnore] [JsonIgnore] public MulticastGroup MulticastGroup { get; set; }
        [XmlIgnore] [JsonIgnore] public MulticastGroup MulticastGroupVideo1 { get; set; }
        [XmlIgnore] [JsonIgnore] public MulticastGroup MulticastGroupAudio { get; set; }
        [XmlIgnore] [JsonIgnore] public MulticastGroup MulticastGroupUncompVideo1 { get; set; }

        [XmlIgnore]
        public ushort Register_MulticastGroupID { get; set; }

        /// <summary>
        /// A remote that receives the video of a local's multicast group without being the remote
        /// the local is connected to (its video partner): one added by Share.
        /// </summary>
        [XmlIgnore]
        public bool IsPassiveMulticast => IsRemote && MulticastGroup != null && !MulticastGroup.IsMainExtender(this)
            && MulticastGroup.GetMainLocalExtender()?.VideoPartnerID.Value != ExtenderID.Value;

        [XmlIgnore]
        public bool IsMulticastState => MulticastGroup != null;

        [XmlIgnore]
        public uint SavedSwitchingManagerAddress { get; set; }

        #endregion

        #region Channels

        [XmlIgnore] public virtual bool ConnectChanelVideo { get; set; }
        [XmlIgnore] public virtual bool ConnectChanelVideo1 { get; set; }
        [XmlIgnore] public virtual bool ConnectChanelAudio { get; set; }
        [XmlIgnore] public virtual bool ConnectChanelSerial { get; set; }
        [XmlIgnore] public virtual bool ConnectChanelUSB2 { get; set; }
        [XmlIgnore] public virtual bool ConnectChanelUSBHID { get; set; }

        /// <summary>
        /// A connect routes video, audio, serial and USB HID; USB 2 only when it is shared.
        /// </summary>
        public void SetDefaultChannels()
        {
            ConnectChanelVideo = true;
            ConnectChanelVideo1 = true;
            ConnectChanelAudio = true;
            ConnectChanelSerial = true;
            ConnectChanelUSBHID = true;
            ConnectChanelUSB2 = false;
        }

        #endregion

        #region Static partner, multihead, split-head

        public virtual ExtenderId StaticPartnerAddress
        {
            get => _staticPartnerAddress;
            set => _staticPartnerAddress = value;
        }

        [XmlIgnore]
        public bool IsStaticPartnerMode => StaticPartnerAddress.Value != 0;

        [XmlIgnore]
        [JsonIgnore]
        public IStaticPartnerEnabledObject StaticPartner => IsStaticPartnerMode ? KvmProtocol.ExtenderManager?.GetAssociatedExtender(StaticPartnerAddress) : null;

        public void SetStaticPartner(IStaticPartnerEnabledObject staticPartnerObject)
        {
            if (staticPartnerObject is IKvmExtender partner)
            {
                StaticPartnerAddress = partner.ExtenderID;
                OnPropertyChanged(nameof(StaticPartner));
            }
        }

        public void ResetStaticPartner()
        {
            StaticPartnerAddress = 0;
            OnPropertyChanged(nameof(StaticPartner));
        }

        public object GetAddressForStaticPartner()
        {
            return ExtenderID.Value;
        }

        [XmlIgnore]
        [JsonIgnore]
        public MultiheadGroup MultiheadGroup
        {
            get => _multiheadGroup;
            set => SetProperty(ref _multiheadGroup, value);
        }

        [XmlIgnore]
        public int MultiheadGroupIndex
        {
            get => _multiheadGroupIndex;
            set => SetProperty(ref _multiheadGroupIndex, value);
        }

        [XmlIgnore] public bool IsMultihead => MultiheadGroup != null;
        [XmlIgnore] public bool IsMultiheadMaster => MultiheadGroup != null && MultiheadGroup.GetMaster() == this;
        [XmlIgnore] public bool IsMultiheadSlave => MultiheadGroup != null && MultiheadGroup.GetMaster() != this;

        /// <summary>
        /// The other members of this extender's multihead group when it is the master.
        /// </summary>
        [XmlIgnore]
        [JsonIgnore]
        public List<BaseKvmExtender> MultiheadGroupSlaveExtenders => IsMultiheadMaster
            ? MultiheadGroup.Extenders.OfType<BaseKvmExtender>().Where(x => x != this).ToList()
            : new List<BaseKvmExtender>();

        public bool SetMultiheadGroup(MultiheadGroup mhg, int index)
        {
            if (mhg == null)
            {
                return false;
            }
            MultiheadGroup?.Extenders.Remove(this);
            MultiheadGroup = mhg;
            MultiheadGroupIndex = index;
            if (!mhg.Extenders.Contains(this))
            {
                mhg.Extenders.Add(this);
            }
            return true;
        }

        public void RemoveFromMultiheadGroup()
        {
            MultiheadGroup?.Extenders.Remove(this);
            MultiheadGroup = null;
            MultiheadGroupIndex = 0;
        }

        public bool SetSplitheadGroup(SplitHeadGroup shg, int index)
        {
            if (shg == null)
            {
                return false;
            }
            SplitheadGroup = shg;
            SplitheadGroupIndex = index;
            OnPropertyChanged(nameof(SplitheadGroup));
            return true;
        }

        public void RemoveFromSplitheadGroup()
        {
            SplitheadGroup = null;
            SplitheadGroupIndex = 0;
        }

        #endregion

        #region Simulation

        /// <summary>
        /// The simulation extender that currently borrows this physical extender.
        /// </summary>
        [XmlIgnore]
        [JsonIgnore]
        public BaseSimulationExtender CurrentSimulationExtender { get; internal set; }

        public BaseSimulationExtender GetSimulationExtenderOfPhysicalExtender()
        {
            return CurrentSimulationExtender;
        }

        #endregion

        #region Settings the families override

        [XmlIgnore] public virtual DDCSetting DDC { get; set; }
        [XmlIgnore] public string DDCMonitorName { get; protected set; }
        [XmlIgnore] public virtual uint KeyboardLayout { get; set; }
        [XmlIgnore] public virtual uint MouseSpeed { get; set; }
        [XmlIgnore] public virtual bool MGSEnableRedFrame { get; set; }
        [XmlIgnore] public virtual bool PowerSave { get; set; }
        [XmlIgnore] public virtual bool ShowlastImage { get; set; }
        [XmlIgnore] public virtual uint LocAudioGain { get; set; }
        [XmlIgnore] public virtual uint RemAudioGain { get; set; }
        [XmlIgnore] public virtual bool TransmitEdid { get; set; }
        [XmlIgnore] public virtual bool PointToPointMode { get; set; }
        [XmlIgnore] public virtual bool CheckFiberLinkStatus { get; set; }
        [XmlIgnore] public virtual bool DhcpOnly { get; set; }
        [XmlIgnore] public virtual uint VideoHeight => Register_VDisp;
        [XmlIgnore] public virtual uint VideoWidth => Register_HDisp;

        /// <summary>
        /// The family's settings cache; null for an extender without one (simulation), whose IP
        /// settings read as 0 and are not written.
        /// </summary>
        internal virtual BaseSettings SettingsCache => null;

        [XmlIgnore]
        public IPAddress StaticIP0
        {
            get => new IPAddress(SettingsCache?.StaticIp0 ?? 0);
            set
            {
                if (SettingsCache != null)
                {
                    SettingsCache.StaticIp0 = value.ToUInt32();
                }
            }
        }

        [XmlIgnore]
        public IPAddress StaticIP1
        {
            get => new IPAddress(SettingsCache?.StaticIp1 ?? 0);
            set
            {
                if (SettingsCache != null)
                {
                    SettingsCache.StaticIp1 = value.ToUInt32();
                }
            }
        }

        /// <summary>
        /// 0 DHCP, 1 static, 2 DHCP with static fallback.
        /// </summary>
        [XmlIgnore]
        public uint IpConfig
        {
            get => SettingsCache?.IpConfig ?? 0;
            set
            {
                if (SettingsCache != null)
                {
                    SettingsCache.IpConfig = value;
                }
            }
        }

        [XmlIgnore]
        public virtual bool IsMultiviewEnabled
        {
            get => _isMultiviewEnabled;
            set => SetProperty(ref _isMultiviewEnabled, value);
        }

        [XmlIgnore]
        public bool IsMultiviewSupported => this is Features.IMultiviewExtender;

        /// <summary>
        /// The number of registers in the register image (MX); 0 for the key/value families.
        /// </summary>
        [XmlIgnore]
        public virtual uint SettingsRegisterSize => 0;

        /// <summary>
        /// When set, SetSetting sends nothing.
        /// </summary>
        [XmlIgnore]
        public bool StopSendSettings { get; set; }

        /// <summary>
        /// Asks the extender for its settings (the families read them key by key); true while
        /// the extender is active.
        /// </summary>
        public virtual bool ReadAllSettings()
        {
            KvmProtocol.Send(ExtenderID, CommandFactory.MakeGetRequestSettingsStatusCommand(), UDPPort.CPU);
            return Active;
        }

        /// <summary>
        /// Makes the extender keep its settings; the families with a settings store override it.
        /// </summary>
        public virtual void SaveSettings(UvxSaveType type = UvxSaveType.ALL_SETTINGS, bool saveToExtender = true)
        {
        }

        /// <summary>
        /// Restarts the extender.
        /// </summary>
        public virtual bool Reboot()
        {
            return KvmProtocol.Send(ExtenderID, CommandFactory.MakeRebootCommand(), UDPPort.CPU);
        }

        #endregion

        #region Health (the families report them where the licence allows)

        [XmlIgnore] public virtual bool LinkRedundant => false;
        [XmlIgnore] public virtual bool PowerRedundant => false;
        [XmlIgnore] public virtual bool Link0CanSend => false;
        [XmlIgnore] public virtual bool Link1CanSend => false;
        [XmlIgnore] public virtual bool Power0Up => false;
        [XmlIgnore] public virtual bool Power1Up => false;
        [XmlIgnore] public virtual uint FpgaTemperature => 0;
        [XmlIgnore] public virtual uint MonitorBrightness => 0;
        [XmlIgnore] public virtual string MonitorSerialnumber => string.Empty;

        private bool _healthAlarm;

        /// <summary>
        /// Logs when a redundant link or power supply of the extender goes down (or comes back),
        /// as far as the health licence lets the values be seen.
        /// </summary>
        protected void setAlarm()
        {
            bool alarm = Licensing.HealthStatusEnabled
                && ((LinkRedundant && !(Link0CanSend && Link1CanSend)) || (PowerRedundant && !(Power0Up && Power1Up)));
            if (alarm == _healthAlarm)
            {
                return;
            }
            _healthAlarm = alarm;
            if (alarm)
            {
                Logger.Warn("Extender " + Name + " (" + Id + ") lost redundancy: link 0 " + Link0CanSend + ", link 1 " + Link1CanSend
                    + ", power 0 " + Power0Up + ", power 1 " + Power1Up);
            }
            else
            {
                Logger.Info("Extender " + Name + " (" + Id + ") is redundant again");
            }
        }

        #endregion

        #region Registers (MX)

        private uint GetRegister(RegPos pos)
        {
            return _advancedSettings != null && (int)pos < _advancedSettings.Length ? _advancedSettings[(int)pos] : 0;
        }

        private void SetRegister(RegPos pos, uint value, string propName)
        {
            if (_advancedSettings != null && (int)pos < _advancedSettings.Length && _advancedSettings[(int)pos] != value)
            {
                _advancedSettings[(int)pos] = value;
                OnPropertyChanged(propName);
            }
        }

        [XmlIgnore] public virtual DisplayState Register_DisplayState { get => (DisplayState)(ushort)GetRegister(RegPos.i_DISPLAY_STATE); set => SetRegister(RegPos.i_DISPLAY_STATE, (uint)value, nameof(Register_DisplayState)); }
        [XmlIgnore] public virtual uint Register_HDisp { get => GetRegister(RegPos.i_HDISP); set => SetRegister(RegPos.i_HDISP, value, nameof(Register_HDisp)); }
        [XmlIgnore] public virtual uint Register_VDisp { get => GetRegister(RegPos.i_VDISP); set => SetRegister(RegPos.i_VDISP, value, nameof(Register_VDisp)); }
        [XmlIgnore] public uint Register_HTotal { get => GetRegister(RegPos.i_HTOTAL); set => SetRegister(RegPos.i_HTOTAL, value, nameof(Register_HTotal)); }
        [XmlIgnore] public uint Register_VTotal { get => GetRegister(RegPos.i_VTOTAL); set => SetRegister(RegPos.i_VTOTAL, value, nameof(Register_VTotal)); }
        [XmlIgnore] public virtual bool Register_USBLowSpeed { get => GetRegister(RegPos.i_usb_low_speed) != 0; set => SetRegister(RegPos.i_usb_low_speed, value ? 1u : 0u, nameof(Register_USBLowSpeed)); }
        [XmlIgnore] public virtual bool Register_SerialTxdDtrFixed_Enabled { get; set; }
        [XmlIgnore] public virtual bool Register_SerialTxdDtrFixed_Value { get; set; }

        private int _asyncRegisterWrites;

        /// <summary>
        /// Writes one register of the image to the extender in the background.
        /// </summary>
        protected void WriteExtenderSettingsRegisterAsync(uint reg, uint value)
        {
            Interlocked.Increment(ref _asyncRegisterWrites);
            System.Threading.Tasks.Task.Run(() =>
            {
                try
                {
                    KvmProtocol.Send(ExtenderID, CommandFactory.MakeSetRequestRegisterCommand(reg, 1, new[] { value }), UDPPort.CPU);
                }
                finally
                {
                    Interlocked.Decrement(ref _asyncRegisterWrites);
                }
            });
        }

        /// <summary>
        /// Writes the whole register image to the extender in the background.
        /// </summary>
        [Obsolete("Only the register families (MX) have a register image")]
        public void WriteAllExtenderSettingsRegisterAsync()
        {
            if (_advancedSettings == null)
            {
                return;
            }
            uint[] image = (uint[])_advancedSettings.Clone();
            Interlocked.Increment(ref _asyncRegisterWrites);
            System.Threading.Tasks.Task.Run(() =>
            {
                try
                {
                    KvmProtocol.Send(ExtenderID, CommandFactory.MakeSetRequestRegisterCommand(0, (uint)image.Length, image), UDPPort.CPU);
                }
                finally
                {
                    Interlocked.Decrement(ref _asyncRegisterWrites);
                }
            });
        }

        protected bool IsSendingAsyncExtenderSettings()
        {
            return Volatile.Read(ref _asyncRegisterWrites) > 0;
        }

        #endregion

        #region Communication test

        private const int C_COM_TEST_INTERVAL = 100;
        private volatile bool _stopComTest;
        private string _comTestResult = string.Empty;

        /// <summary>
        /// Asks the extender for its status every 100 ms in the background, until StopComTest is
        /// set, and counts the requests it answers in time ("answered/sent" in ComTestResult).
        /// </summary>
        public void RunComTest()
        {
            _stopComTest = false;
            System.Threading.Tasks.Task.Run(() =>
            {
                int sent = 0;
                int answered = 0;
                while (!_stopComTest)
                {
                    DateTime? lastReply = LastPingReceived;
                    RequestStatus();
                    sent++;
                    Thread.Sleep(C_COM_TEST_INTERVAL);
                    if (LastPingReceived != lastReply)
                    {
                        answered++;
                    }
                    ComTestResult = answered + "/" + sent;
                }
            });
        }

        [XmlIgnore]
        public bool StopComTest
        {
            set => _stopComTest = value;
        }

        [XmlIgnore]
        public string ComTestResult
        {
            get => _comTestResult;
            private set => SetProperty(ref _comTestResult, value);
        }

        #endregion
    }
}
