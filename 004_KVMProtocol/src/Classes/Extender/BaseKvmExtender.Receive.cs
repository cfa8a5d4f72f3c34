using System;
using System.Buffers.Binary;
using System.Linq;
using System.Net;
using KVM.Protocol.Classes.Extender.MC_Scalable.Scalable;
using KVM.Protocol.Classes.Extender.UVX;
using KVM.Protocol.Classes.Features;
using KVM.Protocol.Commands.MVX;
using KVM.Protocol.ControlProtocolCommands.InformRequest;
using KVM.Protocol.ControlProtocolCommands.Response;
using KVM.Protocol.EnumCollection;
using KVM.Protocol.EventArguments;
using KVM.Protocol.PermissionSystem;

namespace KVM.Protocol.Classes.Extender
{
    /// <summary>
    /// What the extender does with the replies and inform requests the manager hands it: one
    /// HandleResponse per reply type and one Handle_InformRequest_* per inform request.
    /// </summary>
    public abstract partial class BaseKvmExtender
    {
        #region Device list (on-screen menu)

        protected const string C_DEVICE_LIST_ENTRY_STATE_TEXT_FREE = "Free";
        protected const string C_DEVICE_LIST_ENTRY_STATE_TEXT_USED = "Used";
        protected const string C_DEVICE_LIST_ENTRY_STATE_TEXT_READY = "Ready";
        protected const string C_DEVICE_LIST_ENTRY_STATE_TEXT_PARTNER = "Partner";

        /// <summary>
        /// Half the length of one device list entry.
        /// </summary>
        protected virtual int DeviceListMaximumLengthOfNameField => 16;

        /// <summary>
        /// One entry of the device list shown in the extender's menu: the id and the text.
        /// </summary>
        protected virtual Tuple<ExtenderId, string> CreateDeviceListEntry(IKvmExtender extender)
        {
            if (extender == null)
                return new Tuple<ExtenderId, string>(0, "".PadRight(DeviceListMaximumLengthOfNameField * 2));
            return new Tuple<ExtenderId, string>(extender.ExtenderID, extender.GetDisplayName(false).PadRight(DeviceListMaximumLengthOfNameField * 2, '\0'));
        }

        #endregion

        #region Status

        /// <summary>
        /// Asks the extender for its status.
        /// </summary>
        public virtual void RequestStatus()
        {
            LastRequestStatusSentDateTime = DateTime.UtcNow;
            KvmProtocol.Send(ExtenderID, CommandFactory.MakeGetRequestStatusCommand(), UDPPort.CPU);
        }

        /// <summary>
        /// Takes the status reply: status word, hardware word, versions and video partner; the
        /// extender is active from now on and its TTL count starts again. An extender that was
        /// inactive is asked for its settings status and its settings as well, a multiview extender
        /// for its monitors, and an extender of a stored mouse glide and switch layout for its
        /// setup (sent again when it differs).
        /// </summary>
        internal virtual void HandleResponse(ResponseStatusCommand cmd)
        {
            CpuPingCommand record = cmd.Record;
            bool wasActive = Active;

            Hardware = record.Hardware;
            Version = record.Version;
            SavedVersion = record.SavedVersion;
            Status = record.Status;
            // The partner field holds the video destination, an address written in network order.
            AssignPartner(DestinationChannel.VIDEO, BinaryPrimitives.ReverseEndianness((uint)record.PartnerMac));
            if (!USBActive)
            {
                UsbPartnerID = 0;
            }

            LastPingReceived = DateTime.UtcNow;
            _ttlTimerTimeoutCounter = 0;
            Active = true;
            if (_TTLTimer != null && !_TTLTimer.Enabled)
            {
                _TTLTimer.Enabled = true;
            }

            if (!wasActive)
            {
                KvmProtocol.Send(ExtenderID, CommandFactory.MakeGetRequestSettingsStatusCommand(), UDPPort.CPU);
                ReadAllSettings();
                if (this is IMultiviewExtender)
                {
                    for (byte id = 0; id < BaseUVXKvmExtender.C_MULTIVIEW_MONITORS; id++)
                    {
                        KvmProtocol.Send(ExtenderID, CommandFactory.MakeGetRequestMVCSetupCommand(id), UDPPort.CPU);
                    }
                }
                if (this is IMouseGlideNSwitchExtender mgs && KvmProtocol.MgsConfigManager?.IsExtenderInConfig(this) == true)
                {
                    mgs.StartReadMgsSetupFromExtender();
                }
            }
        }

        /// <summary>
        /// The extender acknowledged a set request.
        /// </summary>
        internal virtual void HandleResponse(ResponseSetRequestCommand cmd)
        {
            if (cmd.SetSubCommand == (uint)SetRequestSubCommandType.VsfSetup && this is SCKvmExtender sc)
            {
                sc.ScalableConfigurationManager.SetVsfResponseHandledEvent.Set();
            }
            _packetHandledEvent.Set();
        }

        /// <summary>
        /// The destination of one channel: the partner on that channel is the extender at that
        /// address, looked up now or when it first sends a packet.
        /// </summary>
        internal virtual void HandleResponse(ResponseGetRequestDestinationCommand cmd)
        {
            var pair = new DestinationChannelPair(0, cmd.DestinationChannel);
            AssignPartner(pair.Channel, cmd.DestinationAdress);
        }

        private void AssignPartner(DestinationChannel channel, uint address)
        {
            Action<uint, ExtenderId> assign;
            switch (channel)
            {
                case DestinationChannel.VIDEO: assign = AssignVideoPartnerId; break;
                case DestinationChannel.VIDEO1: assign = AssignVideo1PartnerId; break;
                case DestinationChannel.UVIDEO0: assign = AssignUVideoPartnerId; break;
                case DestinationChannel.UVIDEO1: assign = AssignUVideo1PartnerId; break;
                case DestinationChannel.USB: assign = AssignUsbPartnerId; break;
                case DestinationChannel.AUDIO: assign = AssignAudioPartnerId; break;
                case DestinationChannel.RS232: assign = AssignRs232PartnerId; break;
                case DestinationChannel.PREVIEW: assign = AssignPreviewPartnerId; break;
                default: return;
            }

            if (address == 0)
            {
                assign(0, 0);
                return;
            }

            // A multicast destination: the partner is the local of the group (for a remote) or
            // its first receiver (for a local).
            MulticastGroup group = KvmProtocol.ExtenderManager?.GetMCGroup()?.FirstOrDefault(g => g.GetAddress() == address);
            if (group != null)
            {
                IKvmExtender other = IsRemote ? group.GetMainLocalExtender() : group.PassiveExtenders.FirstOrDefault();
                assign(address, other?.ExtenderID ?? 0);
                return;
            }

            ExtenderId id = KvmProtocol.Sender != null ? KvmProtocol.GetExtenderIdfromIP(address) : new ExtenderId();
            if (id.Value != 0)
            {
                assign(address, id);
            }
            else
            {
                KvmProtocol.ExtenderManager?.OnPacketFromAddress(address, assign);
            }
        }

        /// <summary>
        /// A part of the register image (MX).
        /// </summary>
        internal virtual void HandleResponse(ResponseGetRequestRegisterCommand cmd)
        {
            if (_advancedSettings == null || !cmd.ACK)
            {
                return;
            }
            for (uint i = 0; i < cmd.Data.Length && cmd.Start + i < _advancedSettings.Length; i++)
            {
                _advancedSettings[cmd.Start + i] = cmd.Data[i];
            }
            OnSettingChanged(EventArgs.Empty);
            OnPropertyChanged(string.Empty);
        }

        /// <summary>
        /// A user logged in on the extender's menu: with the right password the user gets a new
        /// session on this extender; the extender is told whether the login holds.
        /// </summary>
        internal virtual void HandleResponse(ResponseSetRequestLoginCommand cmd)
        {
            User user = User.GetByName(cmd.User);
            bool loggedIn = user != null && user.CheckPW(cmd.HashedPassword);
            if (loggedIn)
            {
                CurrentSession?.CloseSession(Session.SessionCloseReasonType.LOGIN_BY_OTHER_USER);
                CurrentUser = user;
                CurrentSession = new Session(user, this);
            }
            else
            {
                Logger.Info("Login of " + cmd.User + " on " + Name + " refused");
            }
            KvmProtocol.Send(ExtenderID, CommandFactory.MakeSetRequestLoginCommand(loggedIn, loggedIn ? user.Name : string.Empty), UDPPort.CPU);
        }

        /// <summary>
        /// One virtual monitor of the extender's mouse glide and switch setup.
        /// </summary>
        internal virtual void HandleResponse(ResponseGetRequestMgsSetup cmd)
        {
            KvmProtocol.MgsConfigManager?.HandleMgsSetupResponse(this, cmd.Index, cmd.VirtualMonitor);
            MgsSetupResponseEvent.Set();
        }

        /// <summary>
        /// One monitor of a multiview extender; the multiview families override it.
        /// </summary>
        internal virtual void HandleResponse(ResponseGetRequestMvcSetup cmd)
        {
        }

        /// <summary>
        /// The size the extender sends its preview in.
        /// </summary>
        internal virtual void HandleResponse(ResponseGetRequestPreview cmd)
        {
            PreviewImage?.SetActualSize(cmd.Width, cmd.Heigth);
        }

        /// <summary>
        /// One window of a scalable extender's VSF setup.
        /// </summary>
        internal virtual void HandleResponse(ResponseGetRequestVsfSetup cmd)
        {
            (this as SCKvmExtender)?.HandleVsfSetupResponse(cmd.ScalableMonitor);
        }

        #endregion

        #region Inform requests

        /// <summary>
        /// The extender's status changed: ask for it.
        /// </summary>
        internal virtual void Handle_InformRequest_StatusChange(InformRequestStatusChangeCommand cmd, IPAddress srcIp)
        {
            RequestStatus();
        }

        /// <summary>
        /// The extender announced itself (after a start): ask for its status.
        /// </summary>
        internal virtual void Handle_InformRequest_Discover(InformRequestDiscoverCommand cmd, IPAddress srcIp)
        {
            RequestStatus();
        }

        /// <summary>
        /// A setting was changed on the extender: read it again.
        /// </summary>
        internal virtual void Handle_InformRequest_SettingChange(InformRequestSettingChangedCommand cmd, IPAddress srcIp)
        {
            ReadChangedSetting(cmd.SettingsName);
        }

        protected virtual void ReadChangedSetting(string setting)
        {
            if (!string.IsNullOrEmpty(setting))
            {
                RequestSetting(setting);
            }
        }

        internal virtual void Handle_InformRequest_ActionNotify(InformRequestActionNotifyCommand cmd, IPAddress srcIp)
        {
            if (cmd.ActionID == (uint)InformRequestActionNotifyIDType.REDUNDANCY_CHANGED && cmd.ActionParameters.Length > 0)
            {
                HandleLinkStatusChanged(cmd.ActionParameters[0]);
            }
        }

        /// <summary>
        /// The redundant links changed (1, 2: one link down; 3: both up).
        /// </summary>
        protected virtual void HandleLinkStatusChanged(uint actionParams)
        {
        }

        /// <summary>
        /// Raised with the text an extender sends to the manager.
        /// </summary>
        public event EventHandler<MessageFromExtenderEventArgs> MessageFromExtender;

        internal virtual void Handle_InformRequest_MessageFromExtender(InformRequestMessageFromExtenderCommand cmd, IPAddress srcIp)
        {
            MessageFromExtender?.Invoke(this, new MessageFromExtenderEventArgs { Message = cmd.Message });
        }

        /// <summary>
        /// The user logged out on the extender's menu.
        /// </summary>
        internal virtual void Handle_InformRequest_Logout(InformRequestLogoutCommand cmd, IPAddress srcIp)
        {
            CurrentSession?.CloseSession(Session.SessionCloseReasonType.USER_LOGOUT);
            CurrentSession = null;
            CurrentUser = null;
        }

        // The EDID an extender sends goes to the GUI through the manager's OnInformRequest; the
        // VSF requests of a scalable extender's menu are left to the scalable families. The other
        // menu requests are answered in BaseKvmExtender.Menu.cs.
        internal virtual void Handle_InformRequest_EDID(InformRequestEDIDCommand cmd, IPAddress srcIp) { }
        internal virtual void Handle_InformRequest_VsfSelect(InformRequestVsfSelectCommand cmd, IPAddress srcIp) { }
        internal virtual void Handle_InformRequest_VsfSaveScenario(InformRequestVsfSaveScenarioCommand cmd, IPAddress srcIp) { }
        internal virtual void Handle_InformRequest_VsfLoadScenario(InformRequestVsfLoadScenarioCommand cmd, IPAddress srcIp) { }

        #endregion

        #region TTL

        /// <summary>
        /// Applies the current ExtenderTTLTimerIntervall to the TTL timer.
        /// </summary>
        internal void ResetTTLTimerIntervall()
        {
            if (_TTLTimer != null)
            {
                _TTLTimer.Interval = GlobalSettings.Current.ExtenderTTLTimerIntervall * 1000;
            }
        }

        #endregion
    }
}
