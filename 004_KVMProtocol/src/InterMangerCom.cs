using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Threading;
using KVM.Protocol.EnumCollection;
using KVM.Protocol.PermissionSystem;
using log4net;

namespace KVM.Protocol
{
    /// <summary>
    /// Talks to the failover peer manager (GlobalSettings.FailoverPeer, an IP address), under the
    /// redundancy licence. A manager whose link comes back asks the peer with the inform request
    /// ActiveManagerRunning whether it is the active manager; an active manager answers in kind.
    /// </summary>
    internal static class InterMangerCom
    {
        private static readonly ILog _logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        private const int C_ANSWER_TIMEOUT_MS = 2000;
        private const int C_ASK_AGAIN_MS = 5000;

        /// <summary>
        /// Called by the link watch while received traffic is still paused (UDPWraper.RestartedPeer):
        /// as long as the peer answers that it is the active manager, this manager stays paused and
        /// asks again; when the peer is silent this manager is master, and the link watch resumes it.
        /// </summary>
        internal static void CheckForMaster()
        {
            if (!Licensing.RedundantSWMEnabled)
            {
                _logger.Info("No redundancy licence, failover peer " + GlobalSettings.Current.FailoverPeer + " not asked");
                return;
            }
            if (!IPAddress.TryParse(GlobalSettings.Current.FailoverPeer, out IPAddress peer))
            {
                _logger.Warn("Failover peer " + GlobalSettings.Current.FailoverPeer + " is no IP address, not asked");
                return;
            }

            byte[] question = KvmProtocol.S_UVXCommandFactory.MakeInformRequestActiveManagerRunningCommand().GetBytes().ToArray();
            IPAddress local = UDPWraper.GetIPFromInterface(GlobalSettings.Current.NetworkInterfaceName) ?? IPAddress.Any;
            using (var client = new UdpClient(new IPEndPoint(local, 0)))
            {
                client.Client.ReceiveTimeout = C_ANSWER_TIMEOUT_MS;
                while (true)
                {
                    client.Send(question, question.Length, new IPEndPoint(peer, (int)UDPPort.CPU));
                    try
                    {
                        IPEndPoint from;
                        do
                        {
                            from = new IPEndPoint(IPAddress.Any, 0);
                            client.Receive(ref from);
                        } while (!from.Address.Equals(peer));
                    }
                    catch (SocketException)
                    {
                        _logger.Info("Failover peer " + peer + " does not answer, this manager is master");
                        return;
                    }
                    _logger.Info("Failover peer " + peer + " is the active manager, this manager stays paused");
                    Thread.Sleep(C_ASK_AGAIN_MS);
                }
            }
        }

        /// <summary>
        /// The peer's question reached this manager, which is active since it receives: it answers
        /// with its own ActiveManagerRunning.
        /// </summary>
        internal static void AnswerPeer(IPAddress srcAddress, UDPPort port)
        {
            if (!Licensing.RedundantSWMEnabled || !IPAddress.TryParse(GlobalSettings.Current.FailoverPeer, out IPAddress peer) || !peer.Equals(srcAddress))
            {
                return;
            }
            byte[] answer = KvmProtocol.S_UVXCommandFactory.MakeInformRequestActiveManagerRunningCommand().GetBytes().ToArray();
            KvmProtocol.Sender?.SendbyAddress(new IPEndPoint(srcAddress, (int)port), answer);
        }
    }
}
