/*
 * Copies an extender's application image into its factory slot as a background job in three
 * request/response steps: begin, copy, then reboot. The worker thread sends each request and
 * blocks on an AutoResetEvent. HandlePacket, called by the manager on the packet-receiving side,
 * sets the matching event when the extender answers with a zero status. The worker stays
 * registered with the static manager for the whole job so that replies reach it. Progress,
 * including erase progress sent by the extender, goes out through ReportProgress.
 */
using KVM.Protocol.Classes.Extender;
using KVM.Protocol.Commands;
using KVM.Protocol.ControlProtocolCommands;
using KVM.Protocol.ControlProtocolCommands.InformRequest;
using KVM.Utilities;
using log4net;
using System.Collections.Generic;
using System.ComponentModel;
using System.Reflection;
using System.Threading;

namespace KVM.Protocol.Update
{
    internal class KvmApp2FactWorker : BackgroundWorker
    {
        private static readonly ILog _logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        /// <summary>
        /// Shared by every worker and must be assigned before any worker runs, since OnDoWork uses
        /// it without a null check.
        /// </summary>
        internal static KvmApp2FactManager App2FactManager { get; set; }
        public BaseKvmExtender Extender { get; protected set; }
        /// <summary>
        /// There is one event per request type; a reply that arrives before the wait starts stays
        /// signalled and satisfies the next WaitOne on that event.
        /// </summary>
        private readonly AutoResetEvent _beginResponseEvent;
        private readonly AutoResetEvent _app2FactResponseEvent;
        private readonly AutoResetEvent _rebootResponseEvent;
        /// <summary>
        /// Per-attempt wait for the begin reply, in milliseconds; with six attempts the begin step
        /// gives up after about 30 seconds.
        /// </summary>
        private const int c_BeginResponseTimeout = 5000;
        /// <summary>
        /// Per-attempt wait for the copy reply is three minutes, and with three attempts the copy
        /// step can block for about nine minutes.
        /// </summary>
        private const int c_App2FactResponseTimeout = 180000;
        public KvmApp2FactWorker(BaseKvmExtender kvmExtender)
        {
            // Required because ReportProgress throws InvalidOperationException when the worker
            // does not report progress.
            WorkerReportsProgress = true;
            Extender = kvmExtender;
            _beginResponseEvent = new AutoResetEvent(false);
            _app2FactResponseEvent = new AutoResetEvent(false);
            _rebootResponseEvent = new AutoResetEvent(false);
        }
        protected override void OnDoWork(DoWorkEventArgs e)
        {
            // Registering first lets the manager deliver the begin reply, which may arrive as soon
            // as the first request is sent.
            App2FactManager.Register(this);
            bool anyError = false;
            anyError = !BeginApp2Fact();
            if (!anyError)
            {
                anyError = !DoApp2Fact();
            }
            if (!anyError)
            {
                // Reboot runs only after begin and copy have both succeeded; the closing progress
                // reset, the message and unregistering happen whatever the outcome.
                Reboot();
            }
            ReportProgress(0);
            Extender.UpdateInfoMessage = "Finished";
            App2FactManager.UnRegister(this);
        }
        /// <summary>
        /// Called by the manager for a packet from this worker's extender. Returns true for the
        /// four known header types, even when a non-zero status means no event is set, in which
        /// case the waiting step times out and resends.
        /// </summary>
        internal bool HandlePacket(CpuCommandType cmd, ICollection<byte> remainingBytes, ExtenderId srcId,
            ushort packetId)
        {
            if (cmd == CpuCommandType.INFORM_REQUEST)
            {
                var informReq = BaseControlProtocolCommand.Deserialize<InformRequestLocalUpdate>(srcId, remainingBytes);
                switch (informReq.HdrType)
                {
                    case EnumCollection.UpdateHDRType.UPDATE_HDR_APP2FACT_RESP:
                        if (informReq.HdrParam == 0)
                        {
                            _app2FactResponseEvent.Set();
                        }
                        break;
                    case EnumCollection.UpdateHDRType.UPDATE_HDR_REBOOT_RESP:
                        if (informReq.HdrParam == 0)
                        {
                            _rebootResponseEvent.Set();
                        }
                        break;
                    case EnumCollection.UpdateHDRType.UPDATE_HDR_BEGIN_RESP:
                        if (informReq.HdrParam == 0)
                        {
                            _beginResponseEvent.Set();
                        }
                        break;
                    case EnumCollection.UpdateHDRType.UPDATE_HDR_ERASE_PROGRESS:
                        // The header parameter is passed straight through as the progress
                        // percentage.
                        ReportProgress((int)informReq.HdrParam);
                        break;
                    default:
                        return false;
                }
                return true;
            }
            return false;
        }
        private bool BeginApp2Fact()
        {
            Extender.UpdateInfoMessage = "Copy Application to Factory...";
            int beginMessageTry = 0;
            bool error = false;
            do
            { 
                ITransceiveable cmdBegin = Extender.CommandFactory.MakeInformRequestLocalUpdateCommand(EnumCollection.UpdateHDRType.UPDATE_HDR_BEGIN_REQ,
                        0, null);
                KvmProtocol.Send(Extender.ExtenderID, cmdBegin, EnumCollection.UDPPort.CPU);
                // Each timeout resends the begin request; on the sixth timeout the count exceeds 5
                // and the loop ends with failure.
                if (!_beginResponseEvent.WaitOne(c_BeginResponseTimeout))
                {
                    beginMessageTry++;
                    if (beginMessageTry > 5)
                    {
                        error = true;
                        _logger.Error("Timeout while waiting for Begin RESPONSE!");
                    }
                }
                else
                {
                    return true;
                }
            }
            while (!error);
            if (error)
            {
                _logger.Error("Copy Error when begining!");
                ReportProgress(0);
                return false;
            }
            return false;
        }
        private bool DoApp2Fact()
        {
            int app2FactMessageTry = 0;
            bool error = false;
            do
            {
                ITransceiveable cmdApp2Fact = Extender.CommandFactory.MakeInformRequestLocalUpdateCommand(EnumCollection.UpdateHDRType.UPDATE_HDR_APP2FACT_REQ,
                    0, null);
                KvmProtocol.Send(Extender.ExtenderID, cmdApp2Fact, EnumCollection.UDPPort.CPU);

                if (!_app2FactResponseEvent.WaitOne(c_App2FactResponseTimeout))
                {
                    app2FactMessageTry++;
                    // Three attempts in total: the third timeout makes the count 3, which exceeds
                    // 2.
                    if (app2FactMessageTry > 2)
                    {
                        error = true;
                        _logger.Error("Timeout while waiting for Begin RESPONSE!");
                    }
                }
                else
                {
                    return true;
                }
            } while (!error);
            if (error)
            {
                _logger.Error("Copy Error when begining!");
                ReportProgress(0);
                return false;
            }
            return false;
        }

        private bool Reboot()
        {
            int rebootMessageTry = 0;
            bool error = false;
            do
            {
                ITransceiveable cmdReboot = Extender.CommandFactory.MakeInformRequestLocalUpdateCommand(EnumCollection.UpdateHDRType.UPDATE_HDR_REBOOT_REQ,
                    0, null);
                KvmProtocol.Send(Extender.ExtenderID, cmdReboot, EnumCollection.UDPPort.CPU);
                // Waits 15 seconds per attempt; the seventh timeout exceeds 6, so up to seven
                // reboot requests go out over about 105 seconds.
                if (!_rebootResponseEvent.WaitOne(15000))
                {
                    rebootMessageTry++;
                    if (rebootMessageTry > 6)
                    {
                        error = true;
                        _logger.Error("Timeout while waiting for REBOOT RESPONSE!");
                    }
                }
                else
                {
                    return true;
                }
            } while (!error);
            if (error)
            {
                _logger.Error("Update Error when rebooting!");
                ReportProgress(0);
                return false;
            }
            return false;
        }
    }
}
