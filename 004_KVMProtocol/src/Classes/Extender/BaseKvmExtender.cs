/*
 * Base class for KVM extenders: it sends setting and status requests over the KVM protocol, tracks
 * whether the extender is still alive with a repeating timer, and raises property change
 * notifications. SetSetting maps the generic value type to a settings data type, sends a set
 * command on SettingsPort, then waits briefly on a shared handled-packet event. InitTTLTimer must
 * run before StopTTlTimer; each tick may send a performance command, then marks the extender
 * inactive once pings have stopped for too long, clears its user, and updates the MGS
 * configuration or multihead group. A nested background worker requests the MGS setup of every
 * monitor slot in turn.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Text.RegularExpressions;
using System.Timers;
using System.Xml.Serialization;
using KVM.Protocol.Classes.Extender.UVX;
using KVM.Protocol.Classes.Features;
using KVM.Protocol.ControlProtocolCommands.Response;
using KVM.Protocol.EnumCollection;
using KVM.Protocol.Interfaces;
using KVM.Protocol.Interfaces.Update;
using log4net;
using Newtonsoft.Json;

namespace KVM.Protocol.Classes.Extender
{
    public abstract partial class BaseKvmExtender : IKvmExtender
	{
		#region Protected

		/// <summary>
		/// One logger shared by all extender instances, named after the declaring type.
		/// </summary>
		protected static readonly ILog Logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        /// <summary>
        /// Static, so the same lock object is shared by every extender instance.
        /// </summary>
        protected static readonly object addToMulticastGroup = new object();


        /// <summary>
        /// True when any virtual monitor in configuration m is driven by this extender and has USB.
        /// </summary>
        bool HasUsbMonitorInConfig(MgsConfig m)
        {
            return m.ConfiguredVirtualMonitors.Any(x => x.Extender == this && x.HasUsb);
        }

        #endregion Protected

        /// <summary>
        /// Stores id as the video partner; each Assign method below writes only its own partner
        /// property, and none of them reads ip.
        /// </summary>
        private void AssignVideoPartnerId(uint ip, ExtenderId id)
        {
            VideoPartnerID = id;
        }

        private void AssignVideo1PartnerId(uint ip, ExtenderId id)
        {
            Video1PartnerID = id;
        }

        private void AssignUVideoPartnerId(uint ip, ExtenderId id)
        {
            UVideoPartnerID = id;
        }

        private void AssignUVideo1PartnerId(uint ip, ExtenderId id)
        {
            UVideo1PartnerID = id;
        }

        private void AssignUsbPartnerId(uint ip, ExtenderId id)
        {
            UsbPartnerID = id;
        }

        private void AssignAudioPartnerId(uint ip, ExtenderId id)
        {
            AudioPartnerID = id;
        }

        private void AssignRs232PartnerId(uint ip, ExtenderId id)
        {
            Rs232PartnerID = id;
        }

        private void AssignPreviewPartnerId(uint ip, ExtenderId id)
        {
            PreviewPartnerID = id;
        }

        /// <summary>
        /// Worker that reads the MGS setup for every monitor slot; RunWorkerAsync must be given the
        /// extender as its argument.
        /// </summary>
        private class ReadMgsSetupTask : BackgroundWorker
        {
            /// <summary>
            /// Restarts this Task!
            /// </summary>
            public void Restart()
            {
            }

            /// <summary>
            /// Do Work...
            /// </summary>
            /// <param name="e"></param>
            protected override void OnDoWork(DoWorkEventArgs e)
            {
                // A non-extender argument makes this cast throw InvalidCastException, which the
                // catch below logs.
                var ext = (BaseKvmExtender)e.Argument;
                try
                {
                    for (byte monId = 0; monId < KvmProtocol.MgsConfigManager.C_MAX_MONITORS_PER_CONFIGURATION; monId++)
                    {
                        ext.SendGetRequestMgsSetup(monId);
                        // Waits up to 10 s per slot for the setup response event; a timeout is
                        // only logged and the loop moves on, so the worst case is 10 s times the
                        // slot count.
                        if (ext.MgsSetupResponseEvent.WaitOne(10000))
                        {
                            Logger.Debug(string.Format("ReadMultiviewSetupTask: MGS Setup Response (index={0}) received!", monId));
                        }
                        else
                        {
                            Logger.Warn("ReadMultiviewSetupTask: NO Response Received to Get MVC Setup command!");
                        }
                    }
                }
                catch (Exception exc) { Logger.Error("Unhandled Error occured in ReadMultiviewSetupTask!", exc); }
            }
        }

		/// <summary>
		/// The get request always goes to the CPU port; this method does not wait for a reply.
		/// </summary>
		internal void RequestSetting(string key)
		{
			KvmProtocol.Send(ExtenderID,CommandFactory.MakeGetRequestSettingCommand(key), UDPPort.CPU);
        }

        /// <summary>
        /// Port used only by SetSetting; it defaults to CPU.
        /// </summary>
        private UDPPort SettingsPort { get; set; } = UDPPort.CPU;

		internal void SetSetting<T>(string key, T newValue)
		{
			UvxGeneralSettingsDataType settingsType;
			{
				// Both int and uint map to INT, so SetSetting("x", 5u) sends an INT setting.
				if (typeof(T) == typeof(int) || typeof(T) == typeof(uint))
				{
					settingsType = UvxGeneralSettingsDataType.INT;
				}
				else if (typeof(T) == typeof(bool))
				{
					settingsType = UvxGeneralSettingsDataType.BOOL;
				}
				else if (typeof(T) == typeof(string))
				{
					settingsType = UvxGeneralSettingsDataType.STRING;
				}
				else if (typeof(T) == typeof(byte[]))
				{
					settingsType = UvxGeneralSettingsDataType.ARRAY;
				}
				else
				{
					// Any other type, such as long or byte, throws here before anything is sent.
					throw new ArgumentOutOfRangeException("typeof(T) must be int, bool or string...");
				}
			}

			// While StopSendSettings is true the method sends nothing and does not wait.
			if (!StopSendSettings)
			{
				KvmProtocol.Send(ExtenderID, CommandFactory.MakeSetRequestSettingCommand(key, settingsType, newValue), SettingsPort);

				// Clears the handled signal and then waits up to 300 ms; a timeout is only logged,
				// and the caller gets no result either way.
				_packetHandledEvent.Reset();
				if (!_packetHandledEvent.WaitOne(300))
				{
					Logger.Debug("Timeout for Extender " + Name + ":" + ExtenderID.Value.ToString() + " Responce for Settings:" + key);
				}
			}
		}

		/// <summary>
		/// Hook for subclasses; the base implementation does nothing with the response.
		/// </summary>
		internal virtual void HandleResponse(ResponseGetRequestSetting grsCmd)
		{
		}

		internal virtual void HandleResponse(ISettingsStatus cmd) { }

		#region Ping

		/// <summary>
		/// Stops the ticks by disposing the timer created in InitTTLTimer.
		/// </summary>
		public void StopTTlTimer()
		{
			_TTLTimer.Dispose();
		}

		internal void InitTTLTimer(bool enabled)
		{
			// The interval setting is in seconds, so a value of 10 gives a 10000 ms timer.
			_TTLTimer = new Timer(GlobalSettings.Current.ExtenderTTLTimerIntervall * 1000);
			_TTLTimer.Elapsed += TTLTimerEvent;
			// AutoReset makes the timer fire repeatedly; enabled decides whether it starts ticking
			// now.
			_TTLTimer.AutoReset = true;
			_TTLTimer.Enabled = enabled;
		}

		private void TTLTimerEvent(object source, ElapsedEventArgs e)
		{
			// Splits into two cases: at least one ping has been seen, or none has been seen at
			// all.
			if (LastPingReceived != null)
			{
				if (GlobalSettings.Current.EnablePerformanceLogging)
				{
					var cmd = CommandFactory.MakePerformanceCommand(false);
					KvmProtocol.Send(ExtenderID, cmd, UDPPort.CPU);
                }
				// An ExtenderTTL of 0 turns the timeout check off, but status requests below still
				// go out.
				if (GlobalSettings.Current.ExtenderTTL != 0)
				{
					// If the last ping came at time t and ExtenderTTL is 30, the extender is
					// dropped on the first tick after t plus 30 s.
					if (LastPingReceived.Value.AddSeconds(GlobalSettings.Current.ExtenderTTL) < DateTime.UtcNow)
					{
						Active = false;
						CheckFiberLinkStatus = true;
						// The session is closed with the inactive-extender reason and then
						// forgotten, together with the user.
						CurrentSession?.CloseSession(Session.SessionCloseReasonType.EXTENDER_INACTIVE);
						CurrentSession = null;
						CurrentUser = null;
                        Logger.Warn("Missing Extender:" + Name + " ID:" + ExtenderID.ToString() + " LastStatusRec: " + LastPingReceived.ToString() + "   LastStatusSent: " + LastStatusRequest.ToString());

                        // For a local extender, its video partner is disconnected from this
                        // extender's multihead group, but only when the partner is a configured
                        // virtual monitor.
                        if (!IsRemote)
                        {
                            if (KvmProtocol.MgsConfigManager.IsExtenderInConfig(VideoPartner))
                            {
                                if (KvmProtocol.MgsConfigManager.GetMGSConfigurationByExtender((IMouseGlideNSwitchExtender)VideoPartner).ConfiguredVirtualMonitors
                                    .FirstOrDefault(x => x.ExtenderId == VideoPartner.ExtenderID.Value) != null)
                                {
                                    if (VideoPartner != null && MultiheadGroup != null)
                                    {
                                        MultiheadGroup.Disconnect(true, (BaseKvmExtender)VideoPartner);
                                    }
                                }
                            }
                        }

                        // For a remote extender that is a configured virtual monitor, multihead
                        // sizes are recalculated against the master's virtual monitor, and its USB
                        // destination is cleared.
                        if (IsRemote)
                        {
                            if (KvmProtocol.MgsConfigManager.IsExtenderInConfig(this))
                            {
                                var mgsC = KvmProtocol.MgsConfigManager.GetMGSConfigurationByExtender((IMouseGlideNSwitchExtender)this);
                                var vm = mgsC.ConfiguredVirtualMonitors.FirstOrDefault(x => x.ExtenderId == ExtenderID.Value);
                                if (vm != null)
                                {
                                    if (VideoPartner != null && VideoPartner.MultiheadGroup != null)
                                    {
                                        var master = VideoPartner.MultiheadGroup.GetMaster();
                                        if (master != null && master.VideoPartner != null)
                                        {
                                            byte vmid = mgsC.GetVMonByExtender((IMouseGlideNSwitchExtender)master.VideoPartner).id;
                                            mgsC.CalculateMultiheadVirtualMonitorSizes(ExtenderID.Value, vmid);
                                        }
                                    }
                                    // Zeroing usb_dst_ip removes the USB destination before the
                                    // updated configuration is pushed.
                                    vm.usb_dst_ip = 0;
                                    KvmProtocol.MgsConfigManager.UpdateMGSConfiguredMonitor(ExtenderID.Value, mgsC, false, true);
                                }
                            }
                        }

                    }
				}
			}
			else
			{
				// With no ping ever received, ticks are counted; the fifth one marks the extender
				// inactive, for example after 50 s with a 10 s interval.
				_ttlTimerTimeoutCounter++;
				if (_ttlTimerTimeoutCounter >= 5)
				{
                    Logger.Warn("Setting extender " + ExtenderID.ToString() + " to inactive, due to global timeout.");

                    Active = false;
					CheckFiberLinkStatus = true;

                    // Remote cleanup here only clears the USB destination; unlike the TTL path, it
                    // does not recalculate multihead sizes or close the session.
                    if (IsRemote)
                    {
                        if (KvmProtocol.MgsConfigManager.IsExtenderInConfig(this))
                        {
                            var mgsC = KvmProtocol.MgsConfigManager.GetMGSConfigurationByExtender((IMouseGlideNSwitchExtender)this);

                            var vm = mgsC.ConfiguredVirtualMonitors.FirstOrDefault(x => x.ExtenderId == ExtenderID.Value);
                            if (vm != null)
                            {
                                vm.usb_dst_ip = 0;
                                KvmProtocol.MgsConfigManager.UpdateMGSConfiguredMonitor(ExtenderID.Value, mgsC, false, true);
                            }
                        }
                    }

                    if (!IsRemote)
                    {
                        if (VideoPartner != null)
                        {
                            if (KvmProtocol.MgsConfigManager.IsExtenderInConfig(VideoPartner))
                            {
                                if (KvmProtocol.MgsConfigManager.GetMGSConfigurationByExtender((IMouseGlideNSwitchExtender)VideoPartner).ConfiguredVirtualMonitors
                                    .FirstOrDefault(x => x.ExtenderId == VideoPartner.ExtenderID.Value) != null)
                                {
                                    if (VideoPartner != null && MultiheadGroup != null)
                                    {
                                        MultiheadGroup.Disconnect(true, (BaseKvmExtender)VideoPartner);
                                    }                                    
                                }
                            }
                        }
                    }
                    // The counter is reset, so five more silent ticks are needed before the next
                    // inactive transition.
                    _ttlTimerTimeoutCounter = 0;
					CurrentUser = null;
                }
            }
			// Active may have just been set to false above, in which case no status request is
			// sent this tick.
			if (Active)
			{
				RequestStatus();
			}
		}

		#endregion

		
		/// <summary>
		/// Assigns the value and raises PropertyChanged only when the value differs; a null old
		/// value always counts as a change, even if val is null too. It returns true on change so
		/// callers can notify dependent properties.
		/// </summary>
		protected bool SetProperty<T>(ref T old, T val, [CallerMemberName] string propName = null)
		{
			if (old == null || !old.Equals(val))
			{
				old = val;
				OnPropertyChanged(propName);
				return true;
			}
			return false;
		}

		public virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
		{
			PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
		}


        #region ISplitheadParticipant

        [XmlIgnore]
        [JsonIgnore]
        public SplitHeadGroup SplitheadGroup { get; set; }
        /// <summary>
        /// A changed index also raises a notification for SplitheadGroup.
        /// </summary>
        public int SplitheadGroupIndex { get => _splitheadGroupIndex; set { if (SetProperty(ref _splitheadGroupIndex, value)) { OnPropertyChanged(nameof(SplitheadGroup)); } } }
        #endregion

        #region IKvmUpdateProvider

        [XmlIgnore]
        public DateTime? LastRequestStatusSentDateTime { get; protected set; }

        [XmlIgnore]
        [JsonIgnore]
        public virtual bool USBHIDMode
        {
            // Both accessors throw in the base class, so only subclasses that override this
            // property support it.
            get => throw new NotSupportedException();
            set => throw new NotSupportedException();
        }
        #endregion

        protected string PropNameToSettingKey(string setting)
        {
            // Inserts an underscore before each capital letter or digit that is not at a word
            // start, then lowercases: "VideoMode1" becomes "video_mode_1" and "USBMode" becomes
            // "u_s_b_mode".
            return Regex.Replace(setting, @"(\B[A-Z0-9])", "_$1").ToLower();
        }
    }
}
