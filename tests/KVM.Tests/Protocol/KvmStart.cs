using Database;
using KVM.Protocol;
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
            User.InitDefaultUsersAndGroups();
            Licensing.InitLicensing(GlobalSettings.Current.RedundancyLicense, GlobalSettings.Current.NotifyLicense,
                GlobalSettings.Current.HealthStateLicense, GlobalSettings.Current.AllowedEndpointsLicense,
                GlobalSettings.Current.APITokenLicense, GlobalSettings.Current.AllowedAdminsLicense,
                GlobalSettings.Current.SwitchingManagerLicense);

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
}
