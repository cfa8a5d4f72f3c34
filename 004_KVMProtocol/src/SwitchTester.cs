/*
 * Tests whether the network switch handles IGMP multicast correctly. It counts UDP datagrams
 * arriving on the analog-audio port while joining and then leaving one extender's audio multicast
 * group. InitSwitchTester binds a UdpClient to the manager's interface and starts an asynchronous
 * receive loop, in which MsgReceived increments a static counter for each datagram and starts the
 * next receive. StartSwitchTest must run after initialization. It resets the counter, picks a
 * group, checks that no traffic arrives before joining, joins briefly and leaves. It then checks
 * that datagrams arrived while joined and stopped after leaving, and returns a message for the
 * first failed step or for success.
 */
using System;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using log4net;
using KVM.Protocol.Classes.Extender.FlexLine;
using KVM.Protocol.EnumCollection;

namespace KVM.Protocol
{
    public static class SwitchTester
    {
        private static readonly ILog _logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        private static UDPWraper listener;
        private static UdpClient _udpClient;
        private static IPAddress managerIP;
        /// <summary>
        /// Binding to the analog-audio port means the audio multicast datagrams are delivered to
        /// this socket once the group is joined.
        /// </summary>
        private const int _listenPort = (int)UDPPort.AnalogAudio;
        /// <summary>
        /// Incremented in MsgReceived on the receive callback; StartSwitchTest resets it and reads
        /// it between its sleeps.
        /// </summary>
        private static uint packetCounter = 0;
        public static void InitSwitchTester()
        {
            try
            {
                managerIP = UDPWraper.GetIPFromInterface(GlobalSettings.Current.NetworkInterfaceName);
                IPEndPoint ep = new IPEndPoint(managerIP, _listenPort);
                _udpClient = new UdpClient(ep);
                // Only the first receive is started here; each completion in MsgReceived starts
                // the next one.
                Task.Run(() => _udpClient.BeginReceive(MsgReceived, _udpClient));

            }
            catch (Exception ex)
            {
                // Failures are logged and swallowed, so the caller gets no sign that
                // initialization failed.
                _logger.Error(ex);
            }
        }

        private static void MsgReceived(IAsyncResult res)
        {
            // EndReceive fills this endpoint with the sender, but neither the sender nor the
            // datagram is used; each datagram only raises the count.
            IPEndPoint RemoteIpEndPoint = new IPEndPoint(IPAddress.Any, 0);
            try
            {
                _udpClient.EndReceive(res, ref RemoteIpEndPoint);
                packetCounter++;
            }
            catch (SocketException ex)
            {
                // A socket error on one receive is logged, and the loop still starts the next
                // receive below.
                _logger.Warn(ex);
            }
            catch (ObjectDisposedException)
            {
                // A disposed client means the socket was closed, so the loop ends without starting
                // another receive.
                return;
            }
            try
            {
                _udpClient.BeginReceive(MsgReceived, _udpClient);
            }
            catch (ObjectDisposedException)
            {
            }
            catch (SocketException ex)
            {
                _logger.Error(ex);
            }
        }

        public static string StartSwitchTest()
        {
            string result = String.Empty;
            // The counter is reset before the 100 ms pause, so any traffic that arrives without a
            // join shows up in the check further down.
            packetCounter = 0;
            //Wait a bit 
            Thread.Sleep(100);

            //Filter Extenders, so there are not any virtual ones and use a Flexline extender -> support for IP 4.3
            IPAddress ActiveMc = KvmProtocol.ExtenderManager.AssociatedExtenders.FirstOrDefault(ext =>
            {
                // Picks the first extender that has an audio multicast group and is not a Smart,
                // USB or Eco Flex variant; that extender's group address is the one tested.
                if (ext.MulticastGroupAudio != null)
                {
                    BaseFlexKvmExtender f = ext as BaseFlexKvmExtender;
                    if (f != null && (f.IsSmartFlexExtender || f.IsUSBFlexExtender || f.IsEcoFlexExtender))
                        return false;
                    return true;
                }
                return false;
            })?.MulticastGroupAudio.McAddress;

            // ActiveMc is null when no extender passes the filter, or when the list is empty.
            if (ActiveMc == null)
            {
                result = "You have no Device or none that supports Audio";
                _logger.Error(result);
                return result;
            }
            //Try to "Join" while listen is already running, we should see some multicastdataglam
            if (packetCounter != 0)
            {
                // Datagrams counted before any join mean the multicast traffic reaches this port
                // without a membership request.
                result = "It seems that IGMP is not configured at all";
                _logger.Error(result);
                return result;
            }

            // The group is joined on the manager interface, whose address is resolved again from
            // the settings on each use.
            _udpClient.JoinMulticastGroup(ActiveMc, UDPWraper.GetIPFromInterface(GlobalSettings.Current.NetworkInterfaceName));
            _logger.Info("Switchtest joined Multicast: " + ActiveMc);
            Thread.Sleep(100); //Higher delay -> better capture if IGMP Fast Leave is implemented
            // Leaves the group through DropMembership on the underlying socket, using the same
            // group and interface as the join.
            _udpClient.Client.SetSocketOption(SocketOptionLevel.IP, SocketOptionName.DropMembership,
                new MulticastOption(ActiveMc, UDPWraper.GetIPFromInterface(GlobalSettings.Current.NetworkInterfaceName)));
            _logger.Info("Switchtest has left Multicast: " + ActiveMc);
            Thread.Sleep(500);
            // Datagrams received during the 100 ms join window and the following 500 ms are
            // counted here; a count of zero means the join brought in no traffic.
            if (packetCounter == 0)
            {
                result = "Packetcounter is still 0, seems like IGMP is not correctly configured!";
                _logger.Error(result);
                return result;
            }
            else
                _logger.Info("Packetcounter: " + packetCounter);

            //now test "Fast Leave"
            uint savedPacketCounter = packetCounter;
            Thread.Sleep(500);
            // Any increase over a further 500 ms after leaving means traffic kept flowing. For
            // example, a count of 40 that becomes 52 reports packetdifference =12.
            if (savedPacketCounter != packetCounter)
            {
                result = "Check if Fast Leave is configured \n " +
                    "packetdifference =" + (packetCounter - savedPacketCounter);
                _logger.Error(result);
                return result;
            }

            result = "Switch Test successfull, tests seem fine";
            _logger.Info(result);
            return result;
        }
    }
}
