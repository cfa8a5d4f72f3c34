using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;

namespace KVM.Protocol
{
    /// <summary>
    /// The start's host for the background services Backup and ClearUpdateFiles.
    /// </summary>
    public static class HostedServices
    {
        /// <summary>
        /// Builds a Microsoft.Extensions.Hosting host with both services and starts it; the caller
        /// stops and disposes it on exit. Call it after KvmProtocol.Init, since ClearUpdateFiles
        /// reads the extender manager.
        /// </summary>
        public static IHost Start()
        {
            IHost host = new HostBuilder()
                .ConfigureServices(services =>
                {
                    services.AddHostedService<Backup>();
                    services.AddHostedService<ClearUpdateFiles>();
                })
                .Build();
            host.Start();
            return host;
        }
    }
}
