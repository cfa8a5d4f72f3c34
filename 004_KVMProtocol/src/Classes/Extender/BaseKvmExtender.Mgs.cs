using System.Linq;
using System.Threading;
using KVM.Protocol.Classes.Features;
using KVM.Protocol.EnumCollection;

namespace KVM.Protocol.Classes.Extender
{
    /// <summary>
    /// Mouse glide and switch: the virtual monitors of a configuration sent to the extender, the
    /// MGS multicast channel, and reading the setup back.
    /// </summary>
    public abstract partial class BaseKvmExtender
    {
        private ReadMgsSetupTask _readMgsSetupTask;

        /// <summary>
        /// Set by each MGS setup reply; the reading task waits on it.
        /// </summary>
        internal AutoResetEvent MgsSetupResponseEvent { get; } = new AutoResetEvent(false);

        public virtual void SetMgsDependantExtenderSettings(uint mouseSpeed, bool showRedFrame)
        {
            MouseSpeed = mouseSpeed;
            MGSEnableRedFrame = showRedFrame;
        }

        /// <summary>
        /// Reads every virtual monitor of the extender's MGS setup in the background.
        /// </summary>
        public virtual void StartReadMgsSetupFromExtender(bool restartAtIndex0WhenRunning = false)
        {
            if (_readMgsSetupTask != null && _readMgsSetupTask.IsBusy)
            {
                if (restartAtIndex0WhenRunning)
                {
                    _readMgsSetupTask.Restart();
                }
                return;
            }
            _readMgsSetupTask = new ReadMgsSetupTask();
            _readMgsSetupTask.RunWorkerAsync(this);
        }

        /// <summary>
        /// Sends every virtual monitor slot of the configuration (slots it does not configure as
        /// inactive, so an empty configuration clears the extender's setup) and joins the
        /// configuration's MGS multicast channel. With ensureUsbHidModeForLocals, the local at
        /// the USB end of a monitor with USB is put into USB HID mode.
        /// </summary>
        public virtual void SendMgsConfigurationToExtender(MgsConfig conf, bool ensureUsbHidModeForLocals)
        {
            for (byte index = 0; index < KvmProtocol.MgsConfigManager.C_MAX_MONITORS_PER_CONFIGURATION; index++)
            {
                VirtualMonitor vmon = conf.ConfiguredVirtualMonitors.FirstOrDefault(x => x.id == index) ?? new VirtualMonitor { id = index, active = 0 };
                SendMgsSetupForVirtualMonitor(index, vmon);
            }
            ConnectChannelTo(conf.MgsMulticastAddress, DestinationChannel.MGS);

            if (ensureUsbHidModeForLocals)
            {
                CheckLocalExtenderUsbHidMode(conf);
            }
        }

        public virtual bool SendMgsSetupForVirtualMonitor(uint index, VirtualMonitor vmon, bool save = true)
        {
            return KvmProtocol.Send(ExtenderID, CommandFactory.MakeSetRequestMGSSetupCommand(index, vmon, save), UDPPort.CPU);
        }

        /// <summary>
        /// Puts the local at this extender's USB end into USB HID mode when one of this
        /// extender's monitors in its MGS configuration has USB; mouse glide needs it.
        /// </summary>
        public virtual void CheckLocalExtenderUsbHidMode()
        {
            if (this is IMouseGlideNSwitchExtender mgs)
            {
                MgsConfig conf = KvmProtocol.MgsConfigManager?.GetMGSConfigurationByExtender(mgs);
                if (conf != null)
                {
                    CheckLocalExtenderUsbHidMode(conf);
                }
            }
        }

        private void CheckLocalExtenderUsbHidMode(MgsConfig conf)
        {
            if (HasUsbMonitorInConfig(conf) && UsbPartner is IMouseGlideNSwitchExtender local && !local.IsRemote && !local.UsbHidMode)
            {
                local.UsbHidMode = true;
            }
        }

        internal void SendGetRequestMgsSetup(byte index)
        {
            MgsSetupResponseEvent.Reset();
            KvmProtocol.Send(ExtenderID, CommandFactory.MakeGetRequestMGSSetupCommand(index), UDPPort.CPU);
        }
    }
}
