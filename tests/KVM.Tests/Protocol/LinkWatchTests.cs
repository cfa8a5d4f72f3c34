/*
 * Checks how the protocol reacts when the configured network interface disappears and comes back.
 * An extender played by KvmDevice is found first. The shared fixture's interface name is then
 * switched to one that does not exist. The test waits for NetworkInterfaceStatusChanged and
 * expects UDPWraper.RestartedPeer and every associated extender to be inactive. It then restores
 * "lo" and expects the link-up event, the flag cleared and the extender active again.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using KVM.Protocol;
using KVM.Protocol.Classes.Extender;
using KVM.Protocol.EnumCollection;
using KVM.Stubs;
using Xunit;
using static KVM.Tests.Protocol.ExtenderTests;

namespace KVM.Tests.Protocol
{
    /// <summary>
    /// The link watch that InitUDPWraper starts (it polls every 200 ms): the fixture's interface
    /// name is changed to one that is missing and back to "lo".
    /// </summary>
    [Collection("Network")]
    public class LinkWatchTests
    {
        private readonly KvmExtenderManager _manager;

        public LinkWatchTests(KvmStart start)
        {
            _manager = start.Manager;
        }

        [Fact]
        public void MissingInterfaceMarksTheExtendersInactiveUntilTheLinkIsBack()
        {
            using var device = new KvmDevice();
            PlayedExtender played = device.Add(new PlayedExtender(60, ExtenderFamily.Mc, false, "Link"));
            device.Start();
            _manager.BroadcastStatusRequest();
            Assert.True(WaitFor(() => _manager.GetAssociatedExtender(played.Id) is BaseKvmExtender e && e.Active, 5000));
            BaseKvmExtender ext = _manager.GetAssociatedExtender(played.Id);
            // Bound before FailoverPeer points at it, so any datagram sent to the peer would queue
            // here and show in Available.
            using var peer = new UdpClient(new IPEndPoint(IPAddress.Parse("127.0.0.250"), (int)UDPPort.CPU));
            GlobalSettings.Current.FailoverPeer = "127.0.0.250";
            var changed = new SemaphoreSlim(0);
            EventHandler onChange = (s, e) => changed.Release();
            KvmProtocol.NetworkInterfaceStatusChanged += onChange;
            // The finally block restores "lo" and the empty peer even when an assertion fails,
            // because these settings belong to the collection's shared fixture and later tests
            // need the working interface.
            try
            {
                GlobalSettings.Current.NetworkInterfaceName = "kvmtest-missing";
                Assert.True(changed.Wait(2000), "no link down");
                Assert.True(UDPWraper.RestartedPeer);
                Assert.All(_manager.AssociatedExtenders, e => Assert.False(e.Active));
            }
            finally
            {
                GlobalSettings.Current.NetworkInterfaceName = "lo";
                // The same semaphore is released again by the link-up event, so it is waited on
                // before the handler is unsubscribed; the assert that follows comes only after the
                // settings are restored.
                bool up = changed.Wait(2000) && WaitFor(() => !UDPWraper.RestartedPeer, 2000);
                KvmProtocol.NetworkInterfaceStatusChanged -= onChange;
                GlobalSettings.Current.FailoverPeer = "";
                Assert.True(up, "no link up");
            }

            // Once the link is back the extender has to be found again by a new search and
            // reported active.
            Assert.True(WaitFor(() => ext.Active, 5000), "not searched again");
            // Without the redundancy licence the failover peer is not asked who is master.
            Assert.Equal(0, peer.Available);
            _manager.Remove(ext);
        }
    }
}
