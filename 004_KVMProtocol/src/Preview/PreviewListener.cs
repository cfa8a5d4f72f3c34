/*
 * Receives UDP preview packets on the Preview port on all local addresses and passes each to the
 * global preview manager. StartListener binds the socket and starts one asynchronous receive, and
 * OnPacket handles the packet and starts the next, so only one receive is pending at a time. Any
 * receive error restarts the listener on a fresh cancellation token until StopListening disables
 * restarts.
 */
using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using System.Timers;
using KVM.Protocol.EnumCollection;
using KVM.Utilities;
using log4net;

namespace KVM.Protocol.Preview
{
    public class PreviewListener
    {
        protected static readonly ILog _logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        private IPAddress _ipAddress;

        private const int _listenPort = (int)UDPPort.Preview;
        private readonly BlockingCollection<Tuple<IPEndPoint, byte[]>> _rxQueue = new BlockingCollection<Tuple<IPEndPoint, byte[]>>();

        CancellationTokenSource tokenSource;
        CancellationToken ct;
        private UdpClient _udpClient;

        public bool UDPWraperForceClose = false;

        volatile private bool _stopListen;
        private bool _allowToRestart = true;
        /// <summary>
        /// Static, so it pauses handling for every listener. While it is true, packets are still
        /// received but dropped.
        /// </summary>
        public static bool RestartedPeer = false;

        /// <summary>
        /// With a null address nothing starts.
        /// </summary>
        public PreviewListener(IPAddress listenIP)
        {
            _ipAddress = listenIP;
            if (_ipAddress != null)
            {
                tokenSource = new CancellationTokenSource();
                ct = tokenSource.Token;
                RestartListener();
            }
        }

        public void StopListening()
        {
            _stopListen = true;
            _allowToRestart = false;
            if (_udpClient != null)
                _udpClient.Close();
            if(tokenSource != null)
                tokenSource.Cancel();
        }

        /// <summary>
        /// Binding is retried each second until it succeeds, the stop flag is set, or the token is
        /// cancelled; in the last two cases no receive is started.
        /// </summary>
        private void StartListener()
        {
            _stopListen = false;

            if (_udpClient != null)
                _udpClient.Close();

            bool hasError=false;
            do
            {
                try
                {
                    _udpClient = new UdpClient(new IPEndPoint(IPAddress.Any, _listenPort));

                    _udpClient.Client.ReceiveBufferSize = 1028000;
                    hasError = false;
                }
                catch (Exception)
                {
                    hasError = true;
                    // WaitOne returns true as soon as the token is cancelled, which cuts the
                    // one-second wait short.
                    if (_stopListen || ct.WaitHandle.WaitOne(1000))
                        break;
                }
            } while (hasError);

            if (hasError)
                return;

            _udpClient.BeginReceive(new AsyncCallback(OnPacket), _udpClient);
        }

        /// <summary>
        /// Cancelling the old token wakes a StartListener still waiting to retry. The new token
        /// governs the next start.
        /// </summary>
        private void RestartListener()
        {
            _stopListen = true;
            if (_udpClient != null)
                _udpClient.Close();

            tokenSource.Cancel();
            tokenSource = new CancellationTokenSource();
            ct = tokenSource.Token;

            Task.Run(() =>
            {
                StartListener();
            }, tokenSource.Token);
        }

        /// <summary>
        /// EndReceive fills ipEndPoint with the sender. Any exception, including the one raised
        /// once the socket is closed, restarts the listener unless StopListening ran.
        /// </summary>
        private void OnPacket(IAsyncResult res)
        {
            UdpClient udpClient = (UdpClient)res.AsyncState;
            IPEndPoint ipEndPoint = new IPEndPoint(IPAddress.Any, _listenPort);

            try
            {
                var data = udpClient.EndReceive(res, ref ipEndPoint);

                if (!RestartedPeer)
                {
                    KvmProtocol.PreviewManager.ProcessReceivedpacket(ipEndPoint, data, UDPPort.Preview);
                }

                udpClient.BeginReceive(new AsyncCallback(OnPacket), udpClient);
            }
            catch
            {
                if (_allowToRestart)
                    RestartListener();
            }
        }

        /// <summary>
        /// Rejects this listener's own address. When DhcpOnly is set, other senders must also be in
        /// a private IPv4 range.
        /// </summary>
        private bool CheckIfAddressIsValide(IPEndPoint senderAdress)
        {
            if (!senderAdress.Address.Equals(_ipAddress))
            {
                if (GlobalSettings.Current.DhcpOnly)
                {
                    if (IsDHCPAddress(senderAdress.Address.ToString()))
                        return true;
                    return false;
                }
                else
                    return true;
            }

            return false;
        }

        private bool IsDHCPAddress(string ipAddress)
        {
            int[] ip = ipAddress.Split(new string[] { "." }, StringSplitOptions.RemoveEmptyEntries).Select(s => int.Parse(s)).ToArray();

            if (ip[0] == 10 || (ip[0] == 192 && ip[1] == 168 || ip[0] == 172 && ip[1] >= 16 && ip[1] <= 31))
                return true;

            return false;
        }

        public static uint ConvertIPToUint(IPAddress ipAddress)
        {
            byte[] adressbytes = ipAddress.GetAddressBytes();

            return (((uint)(adressbytes[3])) << 24)
                  + (((uint)adressbytes[2]) << 16)
                  + (((uint)adressbytes[1]) << 8)
                  + (uint)adressbytes[0];
        }



    }
}
