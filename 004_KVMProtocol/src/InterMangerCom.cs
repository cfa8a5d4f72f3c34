using System.Reflection;
using KVM.Protocol.PermissionSystem;
using log4net;

namespace KVM.Protocol
{
    /// <summary>
    /// Talks to the failover peer manager (GlobalSettings.FailoverPeer), under the redundancy
    /// licence. Only the check the link watcher makes when the link comes back exists so far; the
    /// peer protocol belongs to the redundancy feature.
    /// </summary>
    internal static class InterMangerCom
    {
        private static readonly ILog _logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Would ask the peer which manager is master; logs that the question cannot be asked.
        /// </summary>
        internal static void CheckForMaster()
        {
            if (!Licensing.RedundantSWMEnabled)
            {
                _logger.Info("No redundancy licence, failover peer " + GlobalSettings.Current.FailoverPeer + " not asked");
                return;
            }
            _logger.Warn("Master check with failover peer " + GlobalSettings.Current.FailoverPeer + " is not available");
        }
    }
}
