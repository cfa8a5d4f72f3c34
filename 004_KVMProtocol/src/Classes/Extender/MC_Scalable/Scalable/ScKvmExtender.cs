/*
 * Base for Scalable extenders, which show virtual monitor windows (VSF) fed from other extenders'
 * multicast groups. It reads the 16 window setups into a fresh configuration, files each response
 * under the current scenario index, and writes setups back with a blocking send-and-wait that
 * retries. Menu inform requests select a source for a window, save the windows just read as a
 * scenario, or replay a stored one, and link-status changes move the USB of windows that show a
 * swapped local. A per-instance mutex serialises each kind of exchange because each kind waits on
 * one event held by ScalableConfigurationManager. The class also formats device list entries and
 * creates SC firmware updates.
 */
using KVM.Protocol.Classes.Features;
using KVM.Protocol.Classes.Extender.MC_Scalable.MC;
using KVM.Protocol.ControlProtocolCommands.InformRequest;
using KVM.Protocol.EnumCollection;
using KVM.Protocol.Update;

using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace KVM.Protocol.Classes.Extender.MC_Scalable.Scalable
{
    public abstract class SCKvmExtender : BaseMCSCKvmExtender
    {
        #region Member variables
        /// <summary>
        /// Hardware bit read by IsWorkplaceRedundancyUnlocked.
        /// </summary>
        internal const int C_IS_WORKPLACE_REDUNDANCY_ENABLED_CODE = 0x8000;

        /// <summary>
        /// Held around each whole SendVsfSetup exchange, so two threads never reset and wait on
        /// SetVsfResponseHandledEvent at the same time and take each other's response.
        /// </summary>
        private Mutex mutexSetVSFSetup = new Mutex();
        /// <summary>
        /// Same role for SendVsfMonitorRequest and GetVsfMonitorResponseHandledEvent; the two kinds
        /// of exchange can run at the same time.
        /// </summary>
        private Mutex mutexVSFRequest = new Mutex();

        /// <summary>
        /// Holds the stored scenarios, the configuration being read (ActualConfiguration) and the
        /// two response events, built for the ID passed to the constructor.
        /// </summary>
        public ScalableConfigurationManager ScalableConfigurationManager;
        
        #endregion

        #region Init
        public override string ExtenderObjectTypeString => "SC";

        /// <summary>
        /// This constructor does not pass initTTL, so the base parameterless constructor runs. A
        /// call with only an ID binds here, not to the overload with the default.
        /// </summary>
        public SCKvmExtender(ulong id)
        {
            ScalableConfigurationManager = new ScalableConfigurationManager(id);
        }

        public SCKvmExtender(ulong id, bool initTTL = true) : base(initTTL)
        {
            ScalableConfigurationManager = new ScalableConfigurationManager(id);
        }

        #endregion

        #region Properties

        /// <summary>
        /// Returns a bool value indicating whether the Scalable Extender is set to local only outputstreaming, or whether it is set to remote outputstreaming.
        /// </summary>
        public bool IsSingle
        {
            get
            {
                // Equals IsRemote: true for a remote unit, false for a local one.
                if (IsRemote)
                    return true;
                else
                    return false;
            }
        }

        /// <summary>
        /// <para>Returns whether or not the function <c>Workplace Redundancy</c> is unlocked.</para>
        /// </summary>
        public bool IsWorkplaceRedundancyUnlocked => (Hardware & C_IS_WORKPLACE_REDUNDANCY_ENABLED_CODE) != 0;

        /// <summary>
        /// True for the Pro subclass and for any type derived from it.
        /// </summary>
        public bool IsSCPro => this is SCProKvmExtender;

        #endregion

        #region Public methods
        public override BaseKvmUpdate CreateKvmUpdate()
        {
            return new KvmSCUpdate();
        }

        public override BaseKvmUpdate CreateKvmUpdate(string filename)
        {
            return new KvmSCUpdate(filename);
        }

        /// <summary>
        /// Requests the setups of the virtual monitors from the extender.
        /// </summary>
        public void GetAllVsfMonitors()
        {
            // A new configuration is created before any request goes out, so windows from an
            // earlier read are dropped.
            ScalableConfigurationManager.ActualConfiguration = new ScalableConfiguration();
           
            // Responses are filed under Secession until another read sets a different index.
            currentScenarioIndex = (int)MonitorScenarios.Secession;
            // Indexes 0 to 15, with one blocking request each. On an active extender that never
            // answers, each request takes four sends of up to 300 ms, so the caller is blocked for
            // about 19 s.
            for (uint mindex = 0; mindex < 16; mindex++)
            {
                SendVsfMonitorRequest(mindex);
            }
        }

        /// <summary>
        /// Per unit, so a request on one unit does not change how responses from other units
        /// are filed.
        /// </summary>
        private int currentScenarioIndex = (int)MonitorScenarios.Secession;
        /// <summary>
        /// Reads all windows first (a blocking step, see GetAllVsfMonitors), then clears each
        /// window that shows the local's primary or Video1 group and writes it back with a red
        /// frame. A null group on the local matches no window.
        /// </summary>
        public void DisconnectLocalFromVsfSetup(BaseKvmExtender local)
        {
            GetAllVsfMonitors();
            
            foreach (var monitor in ScalableConfigurationManager.ActualConfiguration.ScalableMonitors
                .Where(x => x.VideoIp == local.MulticastGroup?.GetAddress() || x.VideoIp == local.MulticastGroupVideo1?.GetAddress()))
            {
                monitor.ShowRedFrame = true;

                monitor.VideoIp = 0;
                monitor.VideoPort = 0;
                
                monitor.DigitalAudioIp = 0;
                monitor.DigitalAudioIp = 0;

                monitor.UsbDestIp = 0;
                monitor.UsbDestPort = 0;
                
                monitor.AudioIp = 0;
                monitor.AudioPort = 0;
                
                monitor.MhElementNr = 0;
                monitor.MhMaxElements = 0;
                
                monitor.MhLayout = 0;
                monitor.MhUsbHost = 0;
                
                monitor.MhHostW = 0;
                monitor.MhHostH = 0;
                
                monitor.MhHostId = 0;

                // Clears bits 31 and 5 and keeps the rest. Example: 0x80000021 becomes 0x00000021,
                // then 0x00000001.
                monitor.Status &= ~(1u << 31);
                monitor.Status &= ~(1u << 5);
                // The window is marked INDEPENDENT, in line with the Mh fields zeroed above.
                monitor.DeviceType = (uint)MultihostMode.INDEPENDENT;

                // Each window is written with its own blocking send, in list order.
                SendVsfSetup(monitor);
            }
        }

        /// <summary>
        /// Updates the stored virtual monitor setup from a response of the extender.
        /// </summary>
        public bool HandleVsfSetupResponse(ScalableMonitor monitor)
        {
            // Passes the index set by the last GetAllVsfMonitors or RequestVsfMonitorForScenario
            // call, which decides the scenario the window is stored under.
            return ScalableConfigurationManager.UpdateVsfMonitorFromExtenderResponse(monitor, currentScenarioIndex);
        }
        #endregion

        /// <summary>
        /// 1 and 2 each report one link down, and 3 reports both links up again; other values are
        /// ignored. USB is moved only on a local unit.
        /// </summary>
        protected override void HandleLinkStatusChanged(uint actionParams)
        {
            switch (actionParams)
            {
                case 1:
                    Logger.Warn("Scalable " + Name + " lost redundancy! Link 1 down.");
                    if (!IsRemote)
                        DisconnectUsbOnCVideoSwap();
                    break;
                case 2:
                    Logger.Warn("Scalable " + Name + " lost redundancy! Link 0 down.");
                    if (!IsRemote)
                        DisconnectUsbOnCVideoSwap();
                    break;
                case 3:
                    Logger.Info("Scalable " + Name + " is now redundant!");
                    if (!IsRemote)
                        ReconnectUsbOnCVideoSwap();
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Acts only with compressed video swap. For each connected Scalable unit, the windows that
        /// show this local's groups are taken from that unit's last read configuration, with no new
        /// read, and their USB is pointed back at this local.
        /// </summary>
        private void ReconnectUsbOnCVideoSwap()
        {
            if (CompressedVideoSwap)
            {
                foreach (var remote in KvmProtocol.ExtenderManager.GetConnectedScalableExtenders(this))
                {
                    var scaMons = remote.ScalableConfigurationManager.ActualConfiguration.ScalableMonitors.Where(x => x.VideoIp == MulticastGroup?.GetAddress() || x.VideoIp == MulticastGroupVideo1?.GetAddress()).ToList();

                    if (scaMons != null)
                    {
                        for (int i = 0; i < scaMons.Count; i++)
                        {
                            // UsbStatus belongs to this extender, not to the window, so either all
                            // matching windows are rewritten or none are.
                            if (UsbStatus == 1)
                            {
                                scaMons[i].UsbDestIp = KvmProtocol.GetAddressfromID(ExtenderID);
                                scaMons[i].UsbDestPort = (uint)UDPPort.USBDat;
                                Logger.Info("Reconnected scalable usb to: " + scaMons[i].UsbDestIp);
                                remote.SendVsfSetup(scaMons[i]);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Counterpart of the reconnect: it clears the USB destination of the same windows, with no
        /// UsbStatus check.
        /// </summary>
        private void DisconnectUsbOnCVideoSwap()
        {
            if (CompressedVideoSwap)
            {
                foreach (var remote in KvmProtocol.ExtenderManager.GetConnectedScalableExtenders(this))
                {
                    var scaMons = remote.ScalableConfigurationManager.ActualConfiguration.ScalableMonitors.Where(x => x.VideoIp == MulticastGroup?.GetAddress() || x.VideoIp == MulticastGroupVideo1?.GetAddress()).ToList();

                    foreach (var scaMon in scaMons)
                    {
                        scaMon.UsbDestIp = 0;
                        scaMon.UsbDestPort = 0;
                        remote.SendVsfSetup(scaMon);
                    }
                }
            }
        }

        /// <summary>
        /// Requests the setups of the virtual monitors from the extender.
        /// </summary>
        public void RequestVsfMonitorForScenario(int scenarioIndex)
        {
            // Same as GetAllVsfMonitors, but responses are filed under scenarioIndex; this is how
            // a menu save stores the current windows.
            ScalableConfigurationManager.ActualConfiguration = new ScalableConfiguration();
            currentScenarioIndex = scenarioIndex;

            for (uint mindex = 0; mindex < 16; mindex++)
            {
                SendVsfMonitorRequest(mindex);
            }
        }

        /// <summary>
        /// Sent once, with no wait for a response and no retry.
        /// </summary>
        public void SendVsfSetupReset(uint windowIndex)
        {
            KvmProtocol.Send(ExtenderID, CommandFactory.MakeSetRequestVsfSetupResetCommand(windowIndex), UDPPort.CPU);
        }

        /// <summary>
        /// Sends a VsfSetupRequest for a Monitor.
        /// </summary>
        /// <param name="monitor"> The Monitor to which a VSF_SETUP_REQUEST will be send.</param>
        public bool SendVsfSetup(ScalableMonitor monitor)
        {
            // Blocks until no other SendVsfSetup on this extender is running; the mutex is
            // released in finally even when sending throws.
            mutexSetVSFSetup.WaitOne();
            int retryCounterEvenResponse = -1;

            const int MAX_RETRIES = 3; // set to 3, because of timeout watchdog 5 retry are to much 
            // Milliseconds per wait. The loop sends at most four times (counter 0 to 3) and stops
            // early on a response or when the extender turns inactive, so the worst case is about
            // 1.2 s.
            const int RESPONSE_TIMEOUT = 300;

            retryCounterEvenResponse = -1;

            try
            {
                //reset EventTrigger for VsfResponse
                ScalableConfigurationManager.SetVsfResponseHandledEvent.Reset(); 

                // The event is reset once, before the first send, so a signal left from an earlier
                // exchange does not end this wait at once; a late answer to an earlier retry still
                // counts.
                do
                {
                    KvmProtocol.Send(ExtenderID, CommandFactory.MakeSetRequestVsfSetupCommand(monitor), UDPPort.CPU);
                    retryCounterEvenResponse++;
                    if (retryCounterEvenResponse > 0)
                    {
                        Logger.Debug(ExtenderID.Value + " " + Name + " retry set vsf setup");
                    }
                }
                while ((ScalableConfigurationManager.SetVsfResponseHandledEvent.WaitOne(RESPONSE_TIMEOUT) == false) && (retryCounterEvenResponse < MAX_RETRIES) && Active);

                if (retryCounterEvenResponse >= MAX_RETRIES)
                {
                    Logger.Error(ExtenderID.Value + " " + Name + " Failed setting vsf setup");
                }
            }
            catch (Exception ex)
            {
                Logger.Error("Failed set vsf setup");
                Logger.Error(ex);
            }
            finally
            {
                mutexSetVSFSetup.ReleaseMutex();
            }

            // Returns true on every path; a failed exchange is only logged.
            return true;
        }

        protected override void EnsureMulticastGroupsExist()
        {
            base.EnsureMulticastGroupsExist();
            
            // This creates a Video1 group only for a local unit; remote units keep just the base
            // groups.
            if (MulticastGroupVideo1 == null && !IsRemote)
            {
                lock (addToMulticastGroup)
                {
                    MulticastGroupVideo1 = KvmProtocol.ExtenderManager.CreateMulticastGroup();
                }
                
                MulticastGroupVideo1.AddExtender(this);
                ConnectChannelTo(MulticastGroupVideo1.McAddress.ToUInt32(), DestinationChannel.VIDEO1);
                Logger.Info("ExtenderId -> " + ExtenderID + " ; New IP; MulticastGroupVideo1Id -> " + MulticastGroupVideo1.ID);
            }
        }

        /// <summary>
        /// The local switched its active port, and srcIp becomes the USB destination. On a local,
        /// the passive partners of the primary and Video1 groups that are not Scalable get their
        /// USB moved to srcIp, through their mouse glide configuration when one exists and by a
        /// direct USB channel otherwise.
        /// </summary>
        internal override void Handle_InformRequest_StatusChange(InformRequestStatusChangeCommand cmd, IPAddress srcIp)
        {
            Logger.Info(Name + " switched activ port of scalable local");

            // Status is requested again in every case, before the partners are updated.
            _statusChanged = true;
            RequestStatus();

            if (!IsRemote)
            {
                var remoteExtenderList = new List<IKvmExtender>();
                remoteExtenderList.AddRange(MulticastGroup.PassiveExtenders);
                // The Video1 partners are only added when the Video1 group exists.
                if (MulticastGroupVideo1 != null)
                    remoteExtenderList.AddRange(MulticastGroupVideo1.PassiveExtenders);

                foreach (var remote in remoteExtenderList)
                {
                    if (!(remote is SCKvmExtender))
                    {
                        // This cast requires every non-Scalable partner to implement
                        // IMouseGlideNSwitchExtender.
                        MgsConfig conf = KvmProtocol.MgsConfigManager.GetMGSConfigurationByExtender((IMouseGlideNSwitchExtender)remote);
                        if (conf != null)
                        {
                            // Only this partner's virtual monitor entry is changed before the
                            // configuration is saved.
                            conf.ConfiguredVirtualMonitors.FirstOrDefault(vm => vm.ExtenderId == remote.ExtenderID.Value).usb_dst_ip = (uint)srcIp.Address;

                            KvmProtocol.MgsConfigManager.UpdateMGSConfiguredMonitor(remote.ExtenderID.Value, conf, false, true);
                        }
                        else if (remote.AccessMode != AccessModes.VIEW_ONLY && CheckGroupAllowConnectUsb(remote))
                        {
                            // Reached when there is no mouse glide configuration and the partner
                            // may use USB: it is not view-only and CheckGroupAllowConnectUsb
                            // allows it.
                            remote.ConnectChannelTo(srcIp.ToUInt32(), DestinationChannel.USB);
                        }
                    }
                }
            }
            else
            {
                // Remote units use the base handling.
                base.Handle_InformRequest_StatusChange(cmd, srcIp);
            }
        }

        /// <summary>
        /// Sends a VsfSetupRequest for one Monitoer
        /// </summary>
        /// <param name="monitorIndex"> The Index of the Monitor which is being requested.</param>
        private bool SendVsfMonitorRequest(uint monitorIndex)
        {
            // Same send, wait and retry scheme as SendVsfSetup, with its own mutex and event; both
            // callers ignore the result.
            mutexVSFRequest.WaitOne();

            int retryCounterEvenResponse = -1;

            const int MAX_RETRIES = 3; // set to 3, because of timeout watchdog 5 retry are to much 
            const int RESPONSE_TIMEOUT = 300;

            retryCounterEvenResponse = -1;

            try
            {
                //reset EventTrigger for VsfResponse
                ScalableConfigurationManager.GetVsfMonitorResponseHandledEvent.Reset();

                do
                {
                    KvmProtocol.Send(ExtenderID, CommandFactory.MakeGetRequestVsfSetupCommand(monitorIndex), UDPPort.CPU);
                    retryCounterEvenResponse++;
                    if (retryCounterEvenResponse > 0)
                    {
                        Logger.Debug(ExtenderID.Value + " " + Name + " retry get vsf setup");
                    }
                }
                while ((ScalableConfigurationManager.GetVsfMonitorResponseHandledEvent.WaitOne(RESPONSE_TIMEOUT) == false) && (retryCounterEvenResponse < MAX_RETRIES) && Active);

                if (retryCounterEvenResponse >= MAX_RETRIES)
                {
                    Logger.Error(ExtenderID.Value + " " + Name + " Failed getting vsf setup");
                }
            }
            catch (Exception ex)
            {
                Logger.Error("Failed requesting vsf monitor");
                Logger.Error(ex);
            }
            finally
            {
                mutexVSFRequest.ReleaseMutex();
            }

            return true;
        }
        
        #region VSF requests of the menu

        /// <summary>
        /// The menu chose a local of the device list for one window: the window shows the
        /// local's video (its second video for video channel 1) and sends USB to the local; this
        /// extender receives from that multicast group.
        /// </summary>
        internal override void Handle_InformRequest_VsfSelect(InformRequestVsfSelectCommand cmd, IPAddress srcIp)
        {
            // A null source ends the handling, and nothing is sent.
            BaseKvmExtender local = MenuWindowSource(cmd.PageNo, cmd.DeviceIndex);
            if (local == null)
            {
                return;
            }
            // Video channel 1 uses the second video only when the local has one and falls back to
            // the primary group otherwise. Example: channel 1 on a local without a Video1 group
            // gives the primary group and port Video0.
            bool secondVideo = cmd.VideoChannel == 1 && local.MulticastGroupVideo1 != null;
            MulticastGroup group = secondVideo ? local.MulticastGroupVideo1 : local.MulticastGroup;
            group.AddExtender(this);

            ScalableMonitor window = cmd.ScalableMonitor;
            window.VideoIp = (uint)group.GetAddress();
            window.VideoPort = (ushort)(secondVideo ? UDPPort.Video1 : UDPPort.Video0);
            window.UsbDestIp = KvmProtocol.GetAddressfromID(local.ExtenderID);
            window.UsbDestPort = (uint)UDPPort.USBDat;
            // Runs on a background task because SendVsfSetup can block for about 1.2 s.
            Task.Run(() => SendVsfSetup(window));
        }

        /// <summary>
        /// The menu saves its windows as a scenario: they are read and stored under its index.
        /// </summary>
        internal override void Handle_InformRequest_VsfSaveScenario(InformRequestVsfSaveScenarioCommand cmd, IPAddress srcIp)
        {
            // Reading all 16 windows blocks, so it runs on a background task; the responses are
            // filed under the menu's scenario index.
            Task.Run(() => RequestVsfMonitorForScenario((int)cmd.ScenarioIndex));
        }

        /// <summary>
        /// The menu loads a stored scenario: its windows are sent to the extender.
        /// </summary>
        internal override void Handle_InformRequest_VsfLoadScenario(InformRequestVsfLoadScenarioCommand cmd, IPAddress srcIp)
        {
            // Looks up a stored configuration by its Index; a missing one is only logged.
            ScalableConfiguration scenario = ScalableConfigurationManager.Configurations.FirstOrDefault(x => x.Index == cmd.ScenarioIndex);
            if (scenario == null)
            {
                Logger.Info(Name + ": no VSF scenario " + cmd.ScenarioIndex + " stored");
                return;
            }
            // Windows are sent in ascending Index order from a snapshot list, one after another on
            // a single task, each through the mutex of SendVsfSetup.
            Task.Run(() => scenario.ScalableMonitors.OrderBy(x => x.Index).ToList().ForEach(window => SendVsfSetup(window)));
        }

        #endregion

        /// <summary>
        /// Null or empty names are ignored; other names are read through the shared MC/SC settings
        /// store.
        /// </summary>
        protected override void ReadChangedSetting(string setting)
        {
            if (!string.IsNullOrEmpty(setting))
                _mcscSettings.ReadRequestedSetting(setting);
        }

        /// <summary>
        /// Builds the menu entry for one device: 8 characters of type, 8 of state, up to 16 of
        /// name, then NUL characters up to DeviceListMaximumLengthOfNameField * 2. PadRight never
        /// shortens, so a longer type string widens the entry, and the extender must derive from
        /// BaseKvmExtender for the IsFlexline check.
        /// </summary>
        public Tuple<ExtenderId, string> CreateDeviceListEntryVsf(IKvmExtender extender, uint MulticastGroupLocal = 0)
        {
            if (extender == null)
            {
                return new Tuple<ExtenderId, string>(0, "".PadRight(17)); //16 nameField + 1 stateField
            }

            var sBuilder = new StringBuilder();
            if (((BaseKvmExtender)extender).IsFlexline)
            {
                sBuilder.Append("Flex".PadRight(8));
            }
            else
            {
                sBuilder.Append(extender.ExtenderObjectTypeString.PadRight(8));
            }

            #region State
            // A remote unit is shown as used when connected and free otherwise. A local is checked
            // in order: partner if it is connected and its group has address MulticastGroupLocal
            // or the same group ID as this extender's group, then used if it has a USB partner,
            // then ready if it is connected, else free.
            if (extender.IsRemote) // remote
            {
                if (extender.IsConnected)
                {
                    sBuilder.Append(C_DEVICE_LIST_ENTRY_STATE_TEXT_USED.PadRight(8)); //used by co-worker   
                }
                else
                {
                    sBuilder.Append(C_DEVICE_LIST_ENTRY_STATE_TEXT_FREE.PadRight(8)); //free
                }
            }
            else // local
            {
                //remote extender to list with same multicast address
                if (extender.IsConnected && ((extender.MulticastGroup != null && MulticastGroupLocal == extender.MulticastGroup.McAddress.Address) || (this.MulticastGroup != null && extender.MulticastGroup != null && this.MulticastGroup.ID == extender.MulticastGroup.ID))) // partner
                    sBuilder.Append(C_DEVICE_LIST_ENTRY_STATE_TEXT_PARTNER.PadRight(8)); // partner is currently remote

                else if (extender.IsConnected && extender.UsbPartnerID != 0)
                    sBuilder.Append(C_DEVICE_LIST_ENTRY_STATE_TEXT_USED.PadRight(8)); //used by co-worker

                else if (extender.IsConnected)
                    sBuilder.Append(C_DEVICE_LIST_ENTRY_STATE_TEXT_READY.PadRight(8)); // idle and free

                else
                    sBuilder.Append(C_DEVICE_LIST_ENTRY_STATE_TEXT_FREE.PadRight(8)); // idle and free
            }
            #endregion

            // A null name becomes empty, and a longer name is cut to 16 characters; a 20-character
            // name keeps its first 16.
            string name = extender.Name != null ? extender.Name : "";
            if (name.Length > 16)
                name = name.Substring(0, 16);

            sBuilder.Append(name);

            // Pads with (char)0, not spaces, up to the fixed field width, while the entry for a
            // null extender above uses 17 spaces.
            return new Tuple<ExtenderId, string>(extender.ExtenderID, sBuilder.ToString().PadRight(DeviceListMaximumLengthOfNameField * 2, (char)0));
        }
    }
}
