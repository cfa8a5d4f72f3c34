/*
 * Keeps the process-wide KVM protocol state in static members: the extender service, the update
 * and App2Fact managers, the UDP sender and the preview manager. Init must run before
 * InitUDPWraper, which builds the sender on the configured interface's IP, registers the CPU
 * command handlers with it, and then starts a polling loop on the thread pool that watches the
 * interface's link state. Link changes mark extenders inactive, raise the redundancy and interface
 * events, and trigger a status broadcast. The send helpers turn each command into bytes and report
 * failure as false instead of throwing. Signaller is a small wrapper over Monitor for waking
 * waiting threads.
 */
using KVM.Protocol.Classes;
using KVM.Protocol.Classes.Extender;
using KVM.Protocol.Commands;
using KVM.Protocol.Commands.Factory;
using KVM.Protocol.EnumCollection;
using KVM.Protocol.EventArguments;
using KVM.Protocol.Interfaces;
using KVM.Protocol.PermissionSystem;
using KVM.Protocol.Preview;
using KVM.Protocol.Processors;
using KVM.Protocol.Update;
using KVM.Utilities;
using KVM.Utilities.Localization;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using log4net;

namespace KVM.Protocol
{
    public static class KvmProtocol
    {
        private static readonly ILog _logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        public static event EventHandler ClearMutlicastGroups;

        private static Task _networkChangedTask = null;

        public static ICommandFactory S_UVXCommandFactory;

        public static IExtenderService ExtenderManager { get; private set; }

        public static MgsConfigManager MgsConfigManager { get; private set; }

        public static ILocalizationProvider LocalizationProvider { get; private set; }

        internal static FloodSenderHandler FloodSenderHandler { get; private set; }

        public static UDPWraper Sender;
        

        public static PreviewManager PreviewManager;

        private static bool WatchInterfacesRunning = false;

        #region Send - functions

        /// <summary>
        /// Serializes Send and SendbyAddress, so only one thread at a time hands bytes to the
        /// sender.
        /// </summary>
        private static readonly object SendLock = new object();

        /// <summary>
        /// One logged request: the command type and sub-command sent, and when it was sent.
        /// </summary>
        public class RequestInfo
        {
            public DateTime Timestamp { get; set; }

            public CpuCommandType CpuCommandType { get; set; }

            public uint SubCommandType { get; set; }

            public bool ResponseReceived { get; set; }

            public RequestInfo()
            {
                // Stamped in UTC when the object is created.
                Timestamp = DateTime.UtcNow;
            }

            public override string ToString()
            {
                // Prints the UTC time without converting it to local time. The sub-command is
                // printed as at least two hex digits, so 10 becomes "0A".
                return $"{Timestamp.ToLongTimeString()}: {Enum.GetName(typeof(CpuCommandType), CpuCommandType)} {SubCommandType:X2}";
            }
        }

        public static Dictionary<ulong, List<RequestInfo>> RequestDictionary { get; } = new Dictionary<ulong, List<RequestInfo>>();

        #endregion

        static KvmProtocol()
        {
            // Runs the first time the class is touched, so GetCommandFactory works even before
            // Init is called.
            KvmProtocol.S_UVXCommandFactory = new UVXCommandFactory();
        }

        public static void Init(IExtenderService extenderManager)
        {
            KvmProtocol.ExtenderManager = extenderManager;
            KvmProtocol.MgsConfigManager = new MgsConfigManager();

            BaseKvmUpdaterWorker.UpdateManager = new KvmUpdateManager();
            KvmApp2FactWorker.App2FactManager = new KvmApp2FactManager();

            // The flood handler gets the same extender service that was stored above.
            KvmProtocol.FloodSenderHandler = new FloodSenderHandler(extenderManager);
        }

        public static void InitUDPWraper()
        {
            // Returns null when the named interface has no usable address; this is checked below.
            var interfaceIp = UDPWraper.GetIPFromInterface(KVM.Protocol.GlobalSettings.Current.NetworkInterfaceName);
            KvmProtocol.Sender = new UDPWraper(interfaceIp);
            // The cast throws if the extender service does not also implement ICpuCommandHandler.
            // The update and App2Fact managers registered next come from Init, so Init must have
            // run first.
            KvmProtocol.Sender.AddCPUHandler((ICpuCommandHandler)ExtenderManager);

            KvmProtocol.Sender.AddCPUHandler(BaseKvmUpdaterWorker.UpdateManager);
            KvmProtocol.Sender.AddCPUHandler(KvmApp2FactWorker.App2FactManager);

            // With an interface name set but no IP yet, this call blocks until the address appears
            // or the setting is cleared.
            if (interfaceIp == null && GlobalSettings.Current.NetworkInterfaceName != "")
            {
                WaitForMissingNetworkInterface();
            }

            // The watcher loops forever, so it is started on the thread pool and never awaited.
            Task.Run(() => WatchNetworkInterface());
        }

        /// <summary>
        /// Starts the preview manager and its listener on UDP port 53255 (UDPPort.Preview), where
        /// the extenders send the pixels of a preview.
        /// </summary>
        public static void InitPreviewManager()
        {
            KvmProtocol.PreviewManager = new PreviewManager();
        }

        public static ICommandFactory GetCommandFactory(ushort protoVersion = 0)
        {
            // Protocol versions 0 and 16 share the single UVX factory; any other version gives
            // null, which callers must handle.
            switch (protoVersion)
            {
                case 0:
                    return KvmProtocol.S_UVXCommandFactory;
                case 16:
                    return KvmProtocol.S_UVXCommandFactory;
                default:
                    return null;
            }
        }

        public static void SetLocalizationProvider(ILocalizationProvider localizationProvider)
        {
            LocalizationProvider = localizationProvider;
        }

        public static event EventHandler<ApiRedundancyChangedEventArgs> RedundancyStatusChanged;

        private static void OnApiRedundancyChanged(ApiRedundancyChangedEventArgs args)
        {
            // A new object is passed as the sender, so handlers never receive null there.
            RedundancyStatusChanged?.Invoke(new object(), args);
        }

        public static event EventHandler NetworkInterfaceStatusChanged;

        public static void WatchNetworkInterface()
        {
            // The flag only keeps a second call from starting another loop; the running loop never
            // returns.
            if (WatchInterfacesRunning)
            {
                return;
            }

            WatchInterfacesRunning = true;

            // Starts as true, so if the interface is already down on the first poll, the loop
            // reports a down transition.
            var linkUp = true;

            while (true)
            {
                // Only an interface that is Up and whose Id equals the configured name counts as
                // present.
                var selectedNetworkInterface = NetworkInterface.GetAllNetworkInterfaces()
                    .FirstOrDefault(x =>
                        x.OperationalStatus == OperationalStatus.Up &&
                        x.Id == KVM.Protocol.GlobalSettings.Current.NetworkInterfaceName);

                // With an empty interface name, neither branch ever fires: the first needs a name,
                // and linkUp stays true, so the second is never reached.
                if (selectedNetworkInterface == null && linkUp == true && GlobalSettings.Current.NetworkInterfaceName != "")
                {
                    linkUp = false;
                    // Stays true for the whole outage and is cleared again only in the link-up
                    // branch.
                    UDPWraper.RestartedPeer = true;

                    _logger.Info("link changed to down");
                    OnApiRedundancyChanged(new ApiRedundancyChangedEventArgs(true));
                    Console.WriteLine();
                    _logger.Error("MANAGER HAD LOST NETWORK CONNECTION, PAUSING NETWORK TRAFFIC");

                    // Property pattern: runs only when the service exists and its extender list is
                    // not null.
                    if (ExtenderManager is { AssociatedExtenders: { } })
                    {
                        foreach (var extender in ExtenderManager.AssociatedExtenders)
                        {
                            extender.Active = false;
                        }
                    }

                    NetworkInterfaceStatusChanged?.Invoke(new object(), new EventArgs());
                }
                else if ((!linkUp) & (selectedNetworkInterface != null))
                {
                    _logger.Debug("link changed to up");
                    linkUp = true;
                    _logger.Error("MANAGER FOUND THE NETWORK CONNECTION, RESTABLISHING NETWORK TRAFFIC");

                    NetworkInterfaceStatusChanged?.Invoke(new object(), new EventArgs());

                    // A master check happens only when a failover peer is configured.
                    if (GlobalSettings.Current.FailoverPeer != "")
                    {
                        InterMangerCom.CheckForMaster();
                    }

                    UDPWraper.RestartedPeer = false;
                    OnApiRedundancyChanged(new ApiRedundancyChangedEventArgs(false));

                    if (ExtenderManager != null)
                    {
                        _logger.Debug("Searching for Extenders in watching network interface");
                        ExtenderManager.BroadcastStatusRequest();
                    }
                }

                // A 200 ms poll means a link change is noticed within about a fifth of a second.
                Thread.Sleep(200);
            }
        }

        private static void WaitForMissingNetworkInterface()
        {
            _logger.Error("started without connected network interface");

            // If the configured interface no longer exists at all, the name is cleared and saved.
            // The method returns without waiting, and the sender keeps its null IP.
            if (NetworkInterface.GetAllNetworkInterfaces()
                .Any(netInterface => netInterface.Id == KVM.Protocol.GlobalSettings.Current.NetworkInterfaceName) ==
                false)
            {
                GlobalSettings.Current.NetworkInterfaceName = "";
                GlobalSettings.Save();
                return;
            }

            _logger.Info("If you want to change the currently selected network interface");
            _logger.Info("Reset it and restart the Manager");

            _logger.Info(
                "You can Reset it by pressing Windows key + r and typing %localappdata%, here go to Switching Manager/data");
            _logger.Info(
                "Open the settings.xml file and delete the entry between the 'NetworkInterfaceName' - Tags");

            // Polls every 5 seconds and blocks the caller until the interface has an address.
            while (UDPWraper.GetIPFromInterface(KVM.Protocol.GlobalSettings.Current.NetworkInterfaceName) == null)
            {
                Thread.Sleep(5000);
            }

            // Licensing is set up here, once the interface is present, before the new sender is
            // built.
            Licensing.InitLicensing(GlobalSettings.Current.RedundancyLicense,
                GlobalSettings.Current.NotifyLicense,
                GlobalSettings.Current.HealthStateLicense,
                GlobalSettings.Current.AllowedEndpointsLicense,
                GlobalSettings.Current.APITokenLicense,
                GlobalSettings.Current.AllowedAdminsLicense,
                GlobalSettings.Current.SwitchingManagerLicense);


            // Replaces the sender that InitUDPWraper built with a null IP, so the handlers must be
            // registered again on the new instance.
            KvmProtocol.Sender 
                = new UDPWraper(UDPWraper.GetIPFromInterface(KVM.Protocol.GlobalSettings.Current.NetworkInterfaceName));
            KvmProtocol.Sender.AddCPUHandler((ICpuCommandHandler)ExtenderManager);

            KvmProtocol.Sender.AddCPUHandler(BaseKvmUpdaterWorker.UpdateManager);
            KvmProtocol.Sender.AddCPUHandler(KvmApp2FactWorker.App2FactManager);

            _logger.Debug("broadcast network interface connected");
            // The status request is broadcast twice, 2 seconds apart, once the interface is ready.
            ExtenderManager.BroadcastStatusRequest();
            Thread.Sleep(2000);
            _logger.Debug("broadcast after network interface connected after sleep");
            ExtenderManager.BroadcastStatusRequest();
        }
        
        private static void INetwork_NetworkAddressChangedEventHandler()
        {
            // Only one retry task runs at a time; a call made while it is still running is
            // ignored.
            if (_networkChangedTask == null || _networkChangedTask.IsCompleted)
            {
                _networkChangedTask = Task.Run(() =>
                {
                    // Six broadcasts, 10 seconds apart, spread the retries over about a minute.
                    for (int i = 0; i < 6; i++)
                    {
                        Thread.Sleep(10000);
                        ExtenderManager.BroadcastStatusRequest();
                    }
                });
            }
        }

        public static uint GetAddressfromID(ExtenderId id)
        {
            try
            {
                if (KvmProtocol.Sender.GetIPfromID(id) != null)
                {
                    return BitConverter.ToUInt32(KvmProtocol.Sender.GetIPfromID(id).GetAddressBytes(), 0);
                }
                else
                {
                    return 0;
                }
            }
            catch (Exception)
            {
                return 0;
            }
        }

        public static ExtenderId GetExtenderIdfromIP(uint ip)
        {
            if (ip != 0)
                return KvmProtocol.Sender.GetIDformIP(new IPAddress(ip));
            else
                return new ExtenderId();
        }

        public static ExtenderId GetExtenderIdfromIP(IPAddress ip)
        {
            return KvmProtocol.Sender.GetIDformIP(ip);
        }

        public static bool IsIpPartOfSubnet(IPAddress ip)
        {
            return KvmProtocol.Sender.IsIpPartoffSubnet(ip);
        }

        public static bool Send(ExtenderId destinationIPAddress, ITransmittable cmd, UDPPort port = UDPPort.CPU)
        {
            lock (SendLock)
            {
                try
                {
                    // If Sender is null, the null-conditional call is skipped and true is still
                    // returned; any exception from the send or from GetBytes gives false.
                    Sender?.Send(destinationIPAddress, cmd.GetBytes().ToArray(), port);
                    return true;
                }
                catch
                {
                    return false;
                }
            }
        }

        public static bool SendbyAddress(IPAddress destinationIPAddress, ITransmittable cmd)
        {
            lock (SendLock)
            {
                try
                {
                    // Always sends to the CPU port of the given address and does not look up an
                    // extender ID.
                    KvmProtocol.Sender.SendbyAddress(new IPEndPoint(destinationIPAddress, (int)UDPPort.CPU), cmd.GetBytes().ToArray());
                    return true;
                }
                catch (Exception)
                {
                    return false;
                }
            }
        }

        internal static bool Broadcast(ITransmittable cmd)
        {
            try
            {
                // Uses the sender's broadcast and does not take SendLock.
                KvmProtocol.Sender.Broadcast(cmd.GetBytes().ToArray());
                return true;
            }
            catch (Exception)
            {
                return false;
            }

        }
    }

    /// <summary>
    /// Threads block in Wait until another thread calls Pulse or PulseAll on the same instance.
    /// </summary>
    public sealed class Signaller
    {
        private readonly object _lock = new object();

        public void PulseAll()
        {
            lock (_lock)
            {
                // PulseAll wakes every thread waiting now; a pulse with no waiter is lost and is
                // not stored.
                Monitor.PulseAll(_lock);
            }
        }

        public void Pulse()
        {
            lock (_lock)
            {
                // Wakes a single waiting thread, if there is one.
                Monitor.Pulse(_lock);
            }
        }

        public void Wait()
        {
            Wait(Timeout.Infinite);
        }

        public bool Wait(int timeoutMilliseconds)
        {
            lock (_lock)
            {
                // Returns false when the timeout passes without a pulse; Timeout.Infinite waits
                // with no limit.
                return Monitor.Wait(_lock, timeoutMilliseconds);
            }
        }
    }
}
