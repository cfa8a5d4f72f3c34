/*
 * Routes incoming CPU inform-request packets to the app-to-factory worker that serves the packet's
 * source extender. Workers register when their job starts and unregister when it ends, so a packet
 * only reaches a worker while its job runs. Handle picks the worker by extender ID and passes the
 * packet on.
 */
using KVM.Protocol.Commands;
using KVM.Protocol.Interfaces;
using log4net;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Reflection;

namespace KVM.Protocol.Update
{
    internal class KvmApp2FactManager: ICpuCommandHandler
    {
        private static readonly ILog _logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        /// <summary>
        /// Register keeps duplicates, and UnRegister removes only the first matching entry.
        /// </summary>
        public readonly List<KvmApp2FactWorker> App2FactWorker = new List<KvmApp2FactWorker>();
        public void Register(KvmApp2FactWorker kvmUpdater)
        {
            App2FactWorker.Add(kvmUpdater);
        }
        public void UnRegister(KvmApp2FactWorker kvmUpdater)
        {
            App2FactWorker.Remove(kvmUpdater);
        }

        #region ICpuCommandHandler Implemetation
        public bool CanHandle(CpuCommandType type)
        {
            if (type == CpuCommandType.INFORM_REQUEST)
            {
                return true;
            }
            return false;
        }

        public bool Handle(CpuCommandType cmd, ushort length, ICollection<byte> remainingBytes, IPAddress srcAddress,
            Classes.Extender.ExtenderId srcId, ushort packetId, EnumCollection.UDPPort port)
        {
            // Any exception from matching or from the worker is logged, and the packet is reported
            // as not handled.
            try
            {
                // Takes the first worker whose extender ID equals the source ID; a worker with no
                // extender gives null on the left and never matches.
                var appUpdater = App2FactWorker.FirstOrDefault(x => (ulong?)x.Extender?.ExtenderID
                                                                     == (ulong) srcId);
                if (appUpdater == null) return false;
                return appUpdater.HandlePacket(cmd, remainingBytes, srcId, packetId);                
            }
            catch (Exception e)
            {
                _logger.Error($"Error while handle CPU command {cmd}", e);
            }
            return false;
        }
        #endregion ICpuCommandHandler Implemetation
    }
}
