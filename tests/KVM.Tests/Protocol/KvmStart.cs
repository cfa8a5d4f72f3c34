using System;
using System.Collections.Generic;
using Database;
using KVM.Protocol;
using KVM.Protocol.Classes.Extender;
using KVM.Stubs;
using KVM.Protocol.PermissionSystem;
using Xunit;

namespace KVM.Tests.Protocol
{
    /// <summary>
    /// The start's calls below the GUI, once for the collection: settings (in the tests' HOME), the
    /// database, the licences, the extender manager, KvmProtocol.Init and the UDP transport on lo
    /// (127.0.0.1:50000). A short TTL lets inactive extenders show within seconds.
    /// </summary>
    public sealed class KvmStart
    {
        public const int TtlSeconds = 3;

        public KvmExtenderManager Manager { get; }

        public KvmStart()
        {
            GlobalSettings.Load();
            GlobalSettings.Current.NetworkInterfaceName = "lo";
            GlobalSettings.Current.ExtenderTTL = TtlSeconds;
            GlobalSettings.Current.ExtenderTTLTimerIntervall = 1;

            using (var db = new SwitchingManagerContext())
            {
                db.Database.EnsureCreated();
            }
            using (var db = new LoggerContext())
            {
                db.Database.EnsureCreated();
            }
            Licensing.InitLicensing(GlobalSettings.Current.RedundancyLicense, GlobalSettings.Current.NotifyLicense,
                GlobalSettings.Current.HealthStateLicense, GlobalSettings.Current.AllowedEndpointsLicense,
                GlobalSettings.Current.APITokenLicense, GlobalSettings.Current.AllowedAdminsLicense,
                GlobalSettings.Current.SwitchingManagerLicense);
            User.InitDefaultUsersAndGroups();

            Manager = new KvmExtenderManager();
            KvmProtocol.Init(Manager);
            KvmProtocol.SetLocalizationProvider(null);
            KvmProtocol.InitUDPWraper();
            KvmProtocol.InitPreviewManager();
        }
    }

    [CollectionDefinition("Network")]
    public class NetworkCollection : ICollectionFixture<KvmStart>
    {
    }

    /// <summary>
    /// Base of the tests that play their own extenders with stubs/KvmDevice (each its own
    /// 127.0.0.N): they are found through the shared manager, which forgets them after the test.
    /// </summary>
    public abstract class NetworkTest : IDisposable
    {
        protected const int Wait = 15000;

        protected readonly KvmExtenderManager _manager;
        protected readonly List<BaseKvmExtender> _found = new List<BaseKvmExtender>();

        protected NetworkTest(KvmStart start)
        {
            _manager = start.Manager;
        }

        public void Dispose()
        {
            foreach (BaseKvmExtender ext in _found)
                _manager.Remove(ext);
        }

        /// <summary>
        /// Starts the device, searches, and waits until each played extender is active and named.
        /// </summary>
        protected List<BaseKvmExtender> Discover(KvmDevice device)
        {
            device.Start();
            _manager.BroadcastStatusRequest();
            var found = new List<BaseKvmExtender>();
            foreach (PlayedExtender played in device.Extenders)
            {
                Assert.True(ExtenderTests.WaitFor(() => _manager.GetAssociatedExtender(played.Id) is BaseKvmExtender e && e.Active && e.Name == played.Name, Wait),
                    "not found: " + played.Name);
                found.Add(_manager.GetAssociatedExtender(played.Id));
            }
            _found.AddRange(found);
            return found;
        }
    }
}
