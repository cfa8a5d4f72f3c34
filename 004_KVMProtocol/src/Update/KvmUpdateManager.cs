/*
 * Routes incoming update-related CPU commands to the registered updater worker for the sending
 * extender. CanHandle accepts a fixed set of command types. Handle picks the first registered
 * worker whose extender ID equals the source ID and returns that worker's result. If no worker
 * matches or the worker throws, Handle returns false, and a thrown error is logged.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using log4net;
using KVM.Protocol.Classes.Extender;
using KVM.Protocol.Commands;
using KVM.Protocol.EnumCollection;
using KVM.Protocol.Interfaces;

namespace KVM.Protocol.Update
{
    internal class KvmUpdateManager : ICpuCommandHandler
    {
        public readonly List<BaseKvmUpdaterWorker> Updaters = new List<BaseKvmUpdaterWorker>();

        private static readonly ILog _logger = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Duplicates are not checked; Remove in UnRegister takes out only the first occurrence.
        /// </summary>
        public void Register(BaseKvmUpdaterWorker kvmUpdater)
        {
            Updaters.Add(kvmUpdater);
        }

        public void UnRegister(BaseKvmUpdaterWorker kvmUpdater)
        {
            Updaters.Remove(kvmUpdater);
        }

        #region ICpuCommandHandler Members

        public bool CanHandle(CpuCommandType type)
        {
            switch (type)
            {
                case CpuCommandType.CHECK_CRC_BLOCK:
                case CpuCommandType.COPY_BITMAP_DATA_CMD:
                case CpuCommandType.COPY_SPI_BLOCK_CMD:
                case CpuCommandType.UPDATE_CONTROL_CMD:
                case CpuCommandType.INFORM_REQUEST:
                case CpuCommandType.LEGACY_CMD:
                    return true;
                default:
                    return false;
            }
        }

        public bool Handle(CpuCommandType cmd, ushort length, ICollection<byte> remainingBytes,
                           IPAddress srcAddress, ExtenderId srcId, UInt16 packetId, UDPPort port)
        {
            try
            {
                // Workers without an extender never match because the null-conditional comparison
                // is false; if several workers match, the first one registered handles the packet.
                var updater = Updaters.FirstOrDefault(x => x.Extender?.ExtenderID.Value == (ulong)srcId);

                if (updater != null)
                    return updater.HandlePacket(cmd, remainingBytes, srcId, packetId);
            }
            catch (Exception e)
            {
                _logger.Error($"Error while handle CPU Update command {cmd}", e);
            }

            return false;
        }

        #endregion
    }
}
