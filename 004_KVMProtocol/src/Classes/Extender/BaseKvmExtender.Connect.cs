using System;
using System.Linq;
using KVM.Protocol.Classes.Features;
using KVM.Protocol.EnumCollection;
using KVM.Protocol.EventArguments;
using KVM.Protocol.PermissionSystem;

namespace KVM.Protocol.Classes.Extender
{
    /// <summary>
    /// Routing: channels to addresses, and connecting, sharing and disconnecting a local (PC
    /// side) and a remote (console side). A connect runs on the local: the local sends its video
    /// into its multicast group, the remote joins the group, and USB, serial and audio go between
    /// the two addresses.
    /// </summary>
    public abstract partial class BaseKvmExtender
    {
        public event EventHandler<LocalRemoteExtenderEventArgs> Connected;

        public event EventHandler<LocalRemoteExtenderEventArgs> Disconnected;

        /// <summary>
        /// True while a scenario is being applied.
        /// </summary>
        protected bool LoadingScenario { get; set; }

        #region Channels

        /// <summary>
        /// Sends this extender's channel to the address (0 clears it); the device picks the port.
        /// </summary>
        public void ConnectChannelTo(uint destinationAddress, DestinationChannel Channel)
        {
            ConnectChannelTo(ExtenderID, destinationAddress, Channel, 0);
        }

        public void ConnectChannelTo(uint destinationAddress, DestinationChannel Channel, UDPPort port)
        {
            ConnectChannelTo(ExtenderID, destinationAddress, Channel, (uint)port);
        }

        private void ConnectChannelTo(ExtenderId target, uint destinationAddress, DestinationChannel channel, uint port)
        {
            KvmProtocol.Send(target, CommandFactory.MakeSetRequestDestinationCommand(destinationAddress, channel, port), UDPPort.CPU);
        }

        #endregion

        #region Connect

        /// <summary>
        /// Connects this extender and the partner, one local and one remote. Without
        /// connectAsAdmin the switch must be allowed (IsSwitchingAllowed).
        /// </summary>
        public void DoConnect(IKvmExtender partner, AccessModes accessMode = AccessModes.FULL_ACCESS, bool connectAsAdmin = false)
        {
            if (partner == null || partner.IsRemote == IsRemote)
            {
                Logger.Warn("Connect needs one local and one remote extender: " + Name + ", " + partner?.Name);
                return;
            }
            if (IsRemote)
            {
                ((BaseKvmExtender)partner).DoConnect(this, accessMode, connectAsAdmin);
                return;
            }
            if (!connectAsAdmin && !IsSwitchingAllowed(partner))
            {
                Logger.Info("Connect of " + partner.Name + " to " + Name + " not allowed");
                return;
            }

            partner.AccessMode = accessMode;
            if (MultiheadGroup != null && partner.MultiheadGroup != null)
            {
                // A multihead group connects to the partner's group head by head (heads of equal
                // index), each local head sending into its own multicast groups.
                MultiheadGroup.GetActualExtenders().OfType<BaseKvmExtender>().ToList().ForEach(head => head.EnsureMulticastGroupsExist());
                MultiheadGroup.DoConnect(partner.MultiheadGroup);
                return;
            }
            PreSpecificDoConnectLogic(partner);
        }

        /// <summary>
        /// Takes the remote off what it shows now, then connects.
        /// </summary>
        protected virtual void PreSpecificDoConnectLogic(IKvmExtender partner, bool wasAutoConnect = false)
        {
            var remote = (BaseKvmExtender)partner;
            bool inOwnGroup = remote.MulticastGroup != null && (remote.MulticastGroup == MulticastGroup || remote.MulticastGroup == MulticastGroupVideo1);
            if (!inOwnGroup && (remote.MulticastGroup != null || (remote.VideoPartnerID.Value != 0 && remote.VideoPartnerID.Value != ExtenderID.Value)))
            {
                remote.SelfDisconnect(false);
            }

            SpecificDoConnectLogic(partner, wasAutoConnect);
        }

        /// <summary>
        /// Connects the remote to this local (or to the physical extender standing in for it):
        /// multicast groups, channels, the connection to restore later and the session entry.
        /// </summary>
        public virtual void SpecificDoConnectLogic(IKvmExtender partner, bool wasAutoConnect = false, BaseKvmExtender physicalKvmExtender = null)
        {
            EnsureMulticastGroupsExist();

            if (partner is IMultiviewExtender multiview && multiview.IsMultiviewEnabled)
            {
                ConnectMultiviewMonitor(multiview, physicalKvmExtender);
            }
            else
            {
                ConnectExtenderToExtender(partner, physicalKvmExtender?.Address ?? 0);
            }

            LastExtenderConnection = new BackupExtenderConnection { ConnectionType = BackupExtenderConnection.BackupConnectionType.NormalConnect, Extender = partner };
            partner.LastExtenderConnection = new BackupExtenderConnection { ConnectionType = BackupExtenderConnection.BackupConnectionType.NormalConnect, Extender = this };
            partner.CurrentSession?.NewConnection(this);

            OnConnection(new LocalRemoteExtenderEventArgs { localExtenderID = ExtenderID, remoteExtenderID = partner.ExtenderID });
        }

        /// <summary>
        /// The local's multicast groups: one for the video (and digital audio) it sends, one for
        /// analog audio. The families add their second video groups.
        /// </summary>
        protected virtual void EnsureMulticastGroupsExist()
        {
            if (MulticastGroup == null)
            {
                lock (addToMulticastGroup)
                {
                    MulticastGroup = KvmProtocol.ExtenderManager.CreateMulticastGroup();
                }

                MulticastGroup.AddExtender(this);
                Register_MulticastGroupID = (ushort)MulticastGroup.ID;
                ConnectChannelTo(MulticastGroup.McAddress.ToUInt32(), DestinationChannel.ALL_PRIMARY_LOCAL_CONNECTONS);
                Logger.Info("ExtenderId -> " + ExtenderID + " ; New IP; MulticastGroupId -> " + MulticastGroup.ID);
            }

            if (MulticastGroupAudio == null && ConnectChanelAudio)
            {
                lock (addToMulticastGroup)
                {
                    MulticastGroupAudio = KvmProtocol.ExtenderManager.CreateMulticastGroup();
                }

                MulticastGroupAudio.AddExtender(this);
                ConnectChannelTo(MulticastGroupAudio.McAddress.ToUInt32(), DestinationChannel.AUDIO);
            }
        }

        /// <summary>
        /// Routes the channels between this local and the remote. localExtenderAddress names the
        /// device that stands for this local on the wire (0: this one).
        /// </summary>
        public virtual void ConnectExtenderToExtender(IKvmExtender partner, ulong localExtenderAddress = 0)
        {
            var remote = (BaseKvmExtender)partner;
            ExtenderId localId = localExtenderAddress != 0 ? (ExtenderId)localExtenderAddress : ExtenderID;
            uint localIp = KvmProtocol.GetAddressfromID(localId);
            uint remoteIp = KvmProtocol.GetAddressfromID(remote.ExtenderID);

            if (MulticastGroup != null)
            {
                ConnectExtenderSpecificVideo(remote);
            }
            else if (ConnectChanelVideo && remote.ConnectChanelVideo)
            {
                ConnectChannelTo(localId, remoteIp, DestinationChannel.VIDEO, 0);
                remote.ConnectChannelTo(localIp, DestinationChannel.VIDEO);
            }
            VideoPartnerID = remote.ExtenderID;
            remote.VideoPartnerID = localId;

            if ((ConnectChanelUSBHID || ConnectChanelUSB2) && remote.AccessMode != AccessModes.VIEW_ONLY)
            {
                remote.ConnectChannelTo(localIp, DestinationChannel.USB);
                ConnectChannelTo(localId, remoteIp, DestinationChannel.USB, 0);
                remote.UsbPartnerID = localId;
                UsbPartnerID = remote.ExtenderID;
            }

            if (ConnectChanelSerial && remote.ConnectChanelSerial)
            {
                remote.ConnectChannelTo(localIp, DestinationChannel.RS232);
                ConnectChannelTo(localId, remoteIp, DestinationChannel.RS232, 0);
                remote.Rs232PartnerID = localId;
                Rs232PartnerID = remote.ExtenderID;
            }

            if (ConnectChanelAudio && remote.ConnectChanelAudio)
            {
                if (MulticastGroupAudio != null)
                {
                    remote.ConnectChannelTo(MulticastGroupAudio.McAddress.ToUInt32(), DestinationChannel.DUMMY);
                    MulticastGroupAudio.AddExtender(remote);
                    remote.MulticastGroupAudio = MulticastGroupAudio;
                }
                remote.ConnectChannelTo(localIp, DestinationChannel.AUDIO);
                remote.AudioPartnerID = localId;
                AudioPartnerID = remote.ExtenderID;
            }
        }

        /// <summary>
        /// The remote joins this local's video group; the families choose group and channel.
        /// </summary>
        protected virtual void ConnectExtenderSpecificVideo(IKvmExtender remotePartner)
        {
            if (ConnectChanelVideo && ((BaseKvmExtender)remotePartner).ConnectChanelVideo && MulticastGroup != null)
            {
                MulticastGroup.AddExtender(remotePartner);
                remotePartner.MulticastGroup = MulticastGroup;
                ((BaseKvmExtender)remotePartner).ConnectChannelTo(MulticastGroup.McAddress.ToUInt32(), DestinationChannel.ALL_PRIMARY_LOCAL_CONNECTONS);
            }
        }

        /// <summary>
        /// Shows this local on the multiview remote's current monitor: video from the local's
        /// group, USB to the local.
        /// </summary>
        internal virtual void ConnectMultiviewMonitor(IMultiviewExtender multiviewExtender, BaseKvmExtender physicalKvmExtender = null)
        {
            BaseKvmExtender local = physicalKvmExtender ?? this;
            MvMonitor monitor;
            lock (multiviewExtender.MultiviewMonitorLock)
            {
                monitor = multiviewExtender.GetMultiviewMonitor(multiviewExtender.CurrentMvMonitorId);
                if (monitor == null)
                {
                    monitor = new MvMonitor { ID = multiviewExtender.CurrentMvMonitorId };
                    multiviewExtender.MvMonitors.Add(monitor);
                }
                monitor.PartnerAdress = ExtenderID;
            }
            uint video = MulticastGroup != null ? MulticastGroup.McAddress.ToUInt32() : KvmProtocol.GetAddressfromID(local.ExtenderID);
            KvmProtocol.Send(multiviewExtender.ExtenderID,
                multiviewExtender.CommandFactory.MakeSetRequestMVCSetupCommand(monitor.ID, video, KvmProtocol.GetAddressfromID(local.ExtenderID)), UDPPort.CPU);
        }

        /// <summary>
        /// A remote joins this local's video (or the video of the local this remote shows) as a
        /// further receiver; with full access it also gets USB.
        /// </summary>
        public virtual void Share(IKvmExtender shareExtender, int? view = null)
        {
            BaseKvmExtender local = IsRemote ? VideoPartner as BaseKvmExtender : this;
            if (local == null || shareExtender == null || !shareExtender.IsRemote)
            {
                return;
            }

            local.ConnectExtenderSpecificVideo(shareExtender);
            shareExtender.VideoPartnerID = local.ExtenderID;
            if (shareExtender.AccessMode == AccessModes.FULL_ACCESS)
            {
                shareExtender.ConnectChannelTo(KvmProtocol.GetAddressfromID(local.ExtenderID), DestinationChannel.USB);
                shareExtender.UsbPartnerID = local.ExtenderID;
            }
            CurrentSession?.AddShare(shareExtender);
            shareExtender.LastExtenderConnection = new BackupExtenderConnection { ConnectionType = BackupExtenderConnection.BackupConnectionType.PassiveShare, Extender = local };
        }

        /// <summary>
        /// The older, MAC-addressed connect; the current families connect through DoConnect.
        /// </summary>
        public virtual void Connect(ulong destinationMacAddress)
        {
        }

        [Obsolete]
        protected virtual void CheckForDuplicateConnections()
        {
        }

        #endregion

        #region Disconnect

        /// <summary>
        /// Takes this extender off its connection; with requestPartnerStatus the former partner
        /// is asked for its status afterwards.
        /// </summary>
        public void Disconnect(bool resetLastPartnerExtender, bool requestPartnerStatus = true)
        {
            // A head of a multihead group of its own side takes the whole group off; the group
            // takes each head off through SpezificDisconnectLogic.
            if (MultiheadGroup != null && MultiheadGroup.Type == (IsRemote ? MultiheadGroup.MultiheadGroupType.Remote : MultiheadGroup.MultiheadGroupType.Local))
            {
                MultiheadGroup.Disconnect(resetLastPartnerExtender);
                return;
            }
            SpezificDisconnectLogic(resetLastPartnerExtender, requestPartnerStatus);
        }

        internal void SpezificDisconnectLogic(bool resetLastPartner, bool requestPartnerStatus)
        {
            IKvmExtender partner = VideoPartner ?? UsbPartner;
            SelfDisconnect(resetLastPartner);
            if (requestPartnerStatus)
            {
                partner?.RequestStatus();
            }
        }

        /// <summary>
        /// Clears this extender's destinations, leaves (remote) or dissolves (local) its multicast
        /// groups and forgets its partners.
        /// </summary>
        public virtual void SelfDisconnect(bool resetLastPartner = true)
        {
            IKvmExtender partner = VideoPartner ?? UsbPartner;

            SpecificSelfDisconnectLogic();

            if (IsRemote)
            {
                MulticastGroup?.RemoveFromGroup(this);
                MulticastGroupVideo1?.RemoveFromGroup(this);
                MulticastGroupAudio?.RemoveFromGroup(this);
                MulticastGroupUncompVideo1?.RemoveFromGroup(this);
            }
            else
            {
                lock (addToMulticastGroup)
                {
                    MulticastGroup?.DeleteAndCleanUpGroup(resetLastPartner, MultiCastGroupTypes.Video);
                    MulticastGroupVideo1?.DeleteAndCleanUpGroup(resetLastPartner, MultiCastGroupTypes.Video1);
                    MulticastGroupAudio?.DeleteAndCleanUpGroup(resetLastPartner, MultiCastGroupTypes.Audio);
                    MulticastGroupUncompVideo1?.DeleteAndCleanUpGroup(resetLastPartner, MultiCastGroupTypes.UVideo1);
                }
            }
            MulticastGroup = null;
            MulticastGroupVideo1 = null;
            MulticastGroupAudio = null;
            MulticastGroupUncompVideo1 = null;

            if (resetLastPartner)
            {
                LastExtenderConnection = null;
            }
            // The session is the remote's (its user logged in there); its entries name the local.
            if (partner != null)
            {
                if (IsRemote)
                {
                    CurrentSession?.CloseConnection(partner);
                }
                else
                {
                    partner.CurrentSession?.CloseConnection(this);
                }
            }

            VideoPartnerID = 0;
            Video1PartnerID = 0;
            UVideoPartnerID = 0;
            UVideo1PartnerID = 0;
            UsbPartnerID = 0;
            AudioPartnerID = 0;
            Rs232PartnerID = 0;

            ExtenderId partnerId = partner?.ExtenderID ?? 0;
            OnDisconnection(new LocalRemoteExtenderEventArgs
            {
                localExtenderID = IsRemote ? partnerId : ExtenderID,
                remoteExtenderID = IsRemote ? ExtenderID : partnerId
            });
            RequestStatus();
        }

        /// <summary>
        /// Clears every destination but the preview on the device.
        /// </summary>
        protected virtual void SpecificSelfDisconnectLogic()
        {
            ConnectChannelTo(0, DestinationChannel.ALL_WITHOUT_PREVIEW);
        }

        #endregion

        #region Permissions

        /// <summary>
        /// Whether the partner may be connected to this extender; the families decide.
        /// </summary>
        public virtual bool IsSwitchingAllowed(IKvmExtender partnerToConnect)
        {
            return true;
        }

        /// <summary>
        /// A user may take over when no user is known on either side, or when the user's security
        /// level is not below that of this extender's user (or of the user at its USB partner).
        /// </summary>
        protected bool IsAllowedAccordingToUserSecurityLevel(User other)
        {
            User own = CurrentUser ?? UsbPartner?.CurrentUser;
            if (other == null || own == null || own == other)
            {
                return true;
            }
            return (other.Role?.SecurityLevel ?? UserRole.C_Default_SecurityLevel) >= (own.Role?.SecurityLevel ?? UserRole.C_Default_SecurityLevel);
        }

        /// <summary>
        /// Whether the user at the remote may use USB of this extender (its channel permissions).
        /// </summary>
        protected bool CheckGroupAllowConnectUsb(IKvmExtender remote)
        {
            var permissions = remote?.CurrentUser?.ChannelPerissions;
            if (permissions != null && permissions.TryGetValue(this, out ExtenderChannelPermission permission))
            {
                return permission.IsUSBHIDAllowed || permission.IsUSB2Allowed;
            }
            return true;
        }

        #endregion

        #region Events

        internal void OnConnection(LocalRemoteExtenderEventArgs e)
        {
            Connected?.Invoke(this, e);
        }

        internal void OnDisconnection(LocalRemoteExtenderEventArgs e)
        {
            Disconnected?.Invoke(this, e);
        }

        #endregion
    }
}
