/*
 * Holds one saved link between a local extender and a remote, by id, with optional share ids and a
 * multiview monitor id. These are public fields, which XmlSerializer writes and reads. The
 * constructor that takes extenders is used when capturing the network, and the parameterless one
 * is used for deserialization. Connect resolves both ids again and rebuilds the link.
 */
using KVM.Protocol.Classes.Extender;
using System.Collections.Generic;
using System.Threading;
using KVM.Protocol.Classes.Features;
using KVM.Protocol.EnumCollection;

namespace KVM.Protocol
{
    public class ExtenderConnection
    {
        public ExtenderId _local;
        public ExtenderId _localPhysicalAddress;
        public ExtenderId _remote;
        public List<ExtenderId> _shares;
        public byte? _mvid;

        public ExtenderConnection()
        {
        }

        public ExtenderConnection(BaseKvmExtender local, BaseKvmExtender remote)
        {
            // A null extender is stored as id 0.
            _local = local?.ExtenderID ?? 0ul;
            _remote = remote?.ExtenderID ?? 0ul;
            // When the remote runs multiview, the id of the monitor on it whose partner is the
            // local address is kept. _localPhysicalAddress replaces _local only when it is
            // nonzero.
            if (remote != null && remote.IsMultiviewEnabled && remote is IMultiviewExtender mvExt)
            {
                ExtenderId localAddress = _local;
                if (_localPhysicalAddress != 0ul)
                {
                    localAddress = _localPhysicalAddress;
                }
                MvMonitor monitor = mvExt.GetMultiviewMonitor(partnerAddress: localAddress);
                if (monitor != null)
                    _mvid = monitor.ID;
            }
        }

        public void AddShare(BaseKvmExtender ext)
        {
            if (_shares == null)
                _shares = new List<ExtenderId>();
            _shares.Add(ext?.ExtenderID ?? 0ul);
        }

        /// <summary>
        /// Both properties look the id up on each access, so they follow the current associated
        /// extenders rather than the objects the connection was built from.
        /// </summary>
        public BaseKvmExtender Remote => KvmProtocol.ExtenderManager.GetAssociatedExtender(_remote);
        public BaseKvmExtender Local => KvmProtocol.ExtenderManager.GetAssociatedExtender(_local);

        public void Connect()
        {
            var remote = Remote;
            var local = Local;
            if (remote != null && local != null)
            {
                // With a monitor id, the link is made through that multiview monitor and stored
                // shares are not applied. Otherwise multiview is turned off on the remote and a
                // direct full-access connection is made.
                if (_mvid != null)
                {
                    remote.IsMultiviewEnabled = true;
                    if (remote is IMultiviewExtender mvext)
                    {
                        mvext.CurrentMvMonitorId = (byte)_mvid;
                        local.DoConnect(mvext, AccessModes.FULL_ACCESS);
                    }
                }
                else
                {
                    remote.IsMultiviewEnabled = false;
                    local.DoConnect(Remote, AccessModes.FULL_ACCESS);
                    if (_shares != null)
                    {
                        // Shares are added 100 ms after the connect, one for each id that still
                        // resolves; ids that no longer resolve are skipped.
                        Thread.Sleep(100);
                        foreach (ExtenderId share in _shares)
                        {
                            var shareExt = KvmProtocol.ExtenderManager.GetAssociatedExtender(share);
                            if (shareExt != null)
                            {
                                local.Share(shareExt);
                            }
                        }
                    }
                }
            }
        }
    }
}
