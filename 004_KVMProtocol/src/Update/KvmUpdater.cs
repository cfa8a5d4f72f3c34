/*
 * Drives a firmware update of one extender on a background worker that moves through states taken
 * from _nextStates, which SendUpdate, ExecuteUpdate and Finish fill. The SendUpdate state runs
 * CopyData as a numbered step machine from 0 to 10. That machine announces the transfer, writes
 * the remote, local and firmware images to fixed flash addresses in 256-byte checksummed blocks,
 * and then stops the transfer. The DoUpdate state runs UpdateExtender from 10 to 100, which
 * launches the update and asks the extender to copy images into place and reboot. Replies arrive
 * through the Handle methods, which store the reply data under a lock and signal the
 * AutoResetEvent that the matching send loop is waiting on. The result is reported to the extender
 * as finished, cancelled or failed.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;
using KVM.Protocol.Classes.Extender;
using KVM.Protocol.Commands.MVX;
using KVM.Protocol.Commands.MVX.Update;
using KVM.Protocol.EnumCollection;
using KVM.Utilities;
using log4net;

namespace KVM.Protocol.Update
{
    public class KvmUpdater : BaseKvmUpdaterWorker
    {
        private static readonly ILog _logger = log4net.LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Set by Handle(UpdateControlCommand) on UPDATE_ACK. It releases the TRANSFER, STOP and
        /// LAUNCH retry loops.
        /// </summary>
        private readonly AutoResetEvent _ackEvent;

        /// <summary>
        /// Set by Handle(GetBitmapCaptDataCommand) after _checkSum has been written.
        /// SendDataToTarget waits on it after sending each block.
        /// </summary>
        private readonly AutoResetEvent _checkSumEvent;

        private readonly ReaderWriterLockSlim _checkSumRwLock;

        private const ushort UNKNOWN_SWITCHING_VERSION = 4120;

        private const ushort UNKNOWN_NORMAL_VERSION = 1001;

        private const ushort MINIMUM_CRC_CHECK_VERSION = 4242;

        private CopySpiBlockSwitchingCommand _copySpiReply;

        private const ushort FW_MIN_UPDATE_MANAGER = 4170;

        /// <summary>
        /// Set by Handle(CopySpiBlockSwitchingCommand) once _copySpiReply has been stored.
        /// SendAndCheckCopyCmd waits on it.
        /// </summary>
        private readonly AutoResetEvent _replyDestEvent;
        private readonly ReaderWriterLockSlim _replyDestRwLock;

        /// <summary>
        /// The checksum echoed by the extender for the last data block. It is written under
        /// _checkSumRwLock by the reply handler and compared by SendDataToTarget.
        /// </summary>
        private uint _checkSum;
        public KvmUpdater(BaseKvmExtender kvmExtender, KvmUpdate update = null) : base(kvmExtender, update)
        {
            _ackEvent = new AutoResetEvent(false);
            _checkSumEvent = new AutoResetEvent(false);
            _checkSumRwLock = new ReaderWriterLockSlim();

            _replyDestEvent = new AutoResetEvent(false);
            _replyDestRwLock = new ReaderWriterLockSlim();
        }

        public KvmUpdate KvmMXUpdate => (KvmUpdate) _update;

        /// <summary>
        /// Runs one step of the transfer sequence and moves dlNwState on by reference. The caller
        /// repeats the call until the state reaches 10. A false result means the step failed after
        /// logging and resetting progress to 0.
        /// </summary>
        private bool CopyData(ref int dlNwState)
        {
            LegacyControlProtocolCommand controlCommand;

            // number of retries while waiting for an acknowledge
            var retries = 0;
            // status if updated was terminated with error
            var updateError = false;
            switch (dlNwState)
            {
                    //init state: load the update data
                case 0:
                    _update.LoadData();
                    dlNwState++; //inc to 1
                    break;

                case 1:
                    dlNwState = 2;
                    break;

                    //Send a UpdateControlCommand-UPDATE_TRANSFER and wait until ack received
                case 2:

                    // Resends the command each second until an ACK arrives. After 7 unanswered
                    // sends, about 7 seconds, updateError ends the loop and the step fails.
                    do
                    {
                        controlCommand =
                            new UpdateControlCommand(Extender.CommandFactory.FactoryType,
                                (ulong)GlobalSettings.Current.PCIPAdress)
                            {
                                Type = UpdateType.UPDATE_TRANSFER,
                                Pcmac = GlobalSettings.Current.PCIPAdress
                            };
                        KvmProtocol.Send(Extender.ExtenderID, Extender.CommandFactory.MakeLegacyCommand(controlCommand), UDPPort.CPU);
                        if (_ackEvent.WaitOne(1000))
                        {
                            break; //got ack while command was waiting in queue, success
                        }
                        retries++;
                        if (retries > 6)
                        {
                            updateError = true;
                            _logger.Error("Timeout when sending UpdateControlCommand-UPDATE_TRANSFER!");
                        }
                    } while (!updateError);

                    if (updateError)
                    {
                        _logger.Error("Update Error! dlNwState = " + dlNwState);
                        ReportProgress(0);
                        return false;
                    }
                    dlNwState = 3;
                    ReportProgress(5);

                    break;

                // Each image has its own flash region: remote data at 0x100000, local data at
                // 0x200000 and firmware at 0x400000. The last two numbers passed are the progress
                // range for the step, here 5 to 25 percent.
                case 3:
                    //Transfer remote firmware data to 1048576
                    uint updateDestAdress = 0x100000; //1048576
                    if (!SendDataToTarget(Extender,
                            _update.GetRemoteData(),
                            updateDestAdress, 5, 25))
                    {
                            _logger.Error("Update Error! dlNwState = " + dlNwState);
                            ReportProgress(0);
                            return false;
                    }
                    dlNwState = 4; //inc to 4
                    ReportProgress(25);
                    break;

                case 4:
                    //Transfer local firmware data to 2048k
                    updateDestAdress = 0x200000; //2048k
                    if (!SendDataToTarget(Extender,
                            _update.GetLocalData(),
                            updateDestAdress, 25, 45))
                    {
                        _logger.Error("Update Error! dlNwState = " + dlNwState);
                        ReportProgress(0);
                        return false;
                    }
                    dlNwState = 5; //inc to 5
                    ReportProgress(45);
                    break;

                case 5:
                    //Transfer firmware to 4096k
                    updateDestAdress = 0x400000; //4096k
                    if (!SendDataToTarget(Extender,
                        _update.GetFirmwareData(),
                        updateDestAdress, 45, 65))
                    {
                        _logger.Error("Update Error! dlNwState = " + dlNwState);
                        ReportProgress(0);
                        return false;
                    }
                    dlNwState = 6; //inc to 6
                    ReportProgress(65);
                    break;

                case 6:
                    dlNwState = 7;
                    ReportProgress(80);
                    break;

                    //Send VersionTransferredCommand command to Extender
                case 7:

                    _logger.Info($"-----> VersionTransferredComand: Version {KvmMXUpdate.Version}");
                    var versionTransferred = new VersionTransferredCommand(Extender.CommandFactory.FactoryType, KvmMXUpdate.Version, GlobalSettings.Current.PCIPAdress);
                    KvmProtocol.Send(Extender.ExtenderID, Extender.CommandFactory.MakeLegacyCommand(versionTransferred), UDPPort.CPU);
                    // No reply is awaited for the version command. The fixed 3-second pause gives
                    // the extender time before the stop command.
                    Thread.Sleep(3000);
                    ReportProgress(90);
                    dlNwState = 8;
                    break;

                    //Send UpdateControlCommand-UPDATE_STOP and wait until ack received
                case 8:
                    // Same ACK retry scheme as the transfer command. Reaching state 10 ends the
                    // CopyData loop in OnDoWork and is also the first state of UpdateExtender.
                    retries = 0;
                    do
                    {
                        controlCommand =
                            new UpdateControlCommand(Extender.CommandFactory.FactoryType,
                                (ulong)GlobalSettings.Current.PCIPAdress)
                            {
                                Type = UpdateType.UPDATE_STOP,
                                Pcmac = GlobalSettings.Current.PCIPAdress
                            };
                        KvmProtocol.Send(Extender.ExtenderID, Extender.CommandFactory.MakeLegacyCommand(controlCommand), UDPPort.CPU);

                        ReportProgress(92);
                        if (_ackEvent.WaitOne(1000))
                        {
                            break; //got ack while command was waiting in queue, success
                        }
                        retries++;
                        if (retries > 6)
                        {
                            updateError = true;
                            _logger.Error("Timeout when sending UpdateControlCommand-UPDATE_STOP!");
                        }
                    } while (!updateError);

                    if (updateError)
                    {
                        _logger.Error("Update Error! dlNwState = " + dlNwState);
                        ReportProgress(0);
                        return false;
                    }
                    ReportProgress(95);
                    dlNwState = 10;
                    break;
            }
            return true;
        }

        /// <summary>
        /// Second phase. State 10 launches the update, and state 11 issues the flash copy commands,
        /// after which the state becomes 100 and ends the DoUpdate loop.
        /// </summary>
        private bool UpdateExtender(ref int dlNwState)
        {
            LegacyControlProtocolCommand controlCommand;

            // number of retries while waiting for an acknowledge
            var retries = 0;
            // status if updated was terminated with error
            var updateError = false;

            switch (dlNwState)
            {

                    //Send a UpdateControlCommand-UPDATE_LAUNCH
                case 10:
                    retries = 0;
                    do
                    {
                        controlCommand = new UpdateControlCommand(Extender.CommandFactory.FactoryType, (ulong)GlobalSettings.Current.PCIPAdress)
                        {
                            Type = UpdateType.UPDATE_LAUNCH,
                            Pcmac = GlobalSettings.Current.PCIPAdress
                        };
                        KvmProtocol.Send(Extender.ExtenderID, Extender.CommandFactory.MakeLegacyCommand(controlCommand), UDPPort.CPU);

                        if (_ackEvent.WaitOne(1000))
                        {
                            break; //got ack while command was waiting in queue, success
                        }
                        retries++;
                        if (retries > 6)
                        {
                            updateError = true;
                            _logger.Error("Timeout when sending UpdateControlCommand-UPDATE_LAUNCH!");
                        }
                    } while (!updateError);

                    if (updateError)
                    {
                        _logger.Error("Update Error! dlNwState = " + dlNwState);
                        ReportProgress(0);
                        return false;
                    }

                    dlNwState = 11;
                    ReportProgress(25);
                    break;

                // The extender copies its own image, remote or local, from the region it was
                // written to in CopyData to address 0, in blocks of 0x1000.
                case 11:
                    //Copy the normal image to address 0
                    var copySpiBlockSwitching = new CopySpiBlockSwitchingCommand(Extender.CommandFactory.FactoryType, (ulong)GlobalSettings.Current.PCIPAdress);
                    copySpiBlockSwitching.Pcmac = GlobalSettings.Current.PCIPAdress;
                    copySpiBlockSwitching.Dest = 0x000000;
                    copySpiBlockSwitching.Src = (uint)(Extender.IsRemote ? 0x100000 : 0x200000);//is remote ? 1048576 : 2097152;
                    copySpiBlockSwitching.Block = 0x001000;
                    copySpiBlockSwitching.Reboot = 0x000000;
                    SendAndCheckCopyCmd(copySpiBlockSwitching);

                    //Copy 4194304->3145728 the switching image and reboot
                    ReportProgress(50);
                    // The same command object is reused with new fields. It copies the firmware
                    // from 0x400000 to 0x300000 and sets Reboot to 1. The timeout is 5 seconds
                    // instead of 40, since the extender may restart before it replies.
                    copySpiBlockSwitching.Pcmac = GlobalSettings.Current.PCIPAdress;
                    copySpiBlockSwitching.Dest = 0x300000;
                    copySpiBlockSwitching.Src = 0x400000;
                    copySpiBlockSwitching.Block = 0x001000;
                    copySpiBlockSwitching.Reboot = 0x000001;
                    SendAndCheckCopyCmd(copySpiBlockSwitching, 5);

                    //Wait To Ensure all data is really send
                    System.Threading.Thread.Sleep(10000);

                    ReportProgress(75);
                    dlNwState = 100;
                    break;
            }
            return true;
        }

        /// <summary>
        /// Sends the copy command and waits up to timeout seconds for a reply whose Dest and Block
        /// match the request. The check counter++ &lt; 3 allows at most 4 sends. Nothing is
        /// returned, so the caller continues whether or not a matching reply came.
        /// </summary>
        private void SendAndCheckCopyCmd(CopySpiBlockSwitchingCommand copyCmd, int timeout = 40)
        {
            var counter = 0;
            var replyOK = false;
            do
            {
                KvmProtocol.Send(Extender.ExtenderID, Extender.CommandFactory.MakeLegacyCommand(copyCmd), UDPPort.CPU);

                if (_replyDestEvent.WaitOne(TimeSpan.FromSeconds(timeout)))
                {
                    _replyDestRwLock.EnterReadLock();
                    replyOK = _copySpiReply.Dest == copyCmd.Dest && _copySpiReply.Block == copyCmd.Block;
                    _replyDestRwLock.ExitReadLock();
                }
                if (!replyOK)
                {
                    _logger.Info("Retrying sendandcheckcopycmd");
                }

                if (replyOK) break;
            } while (counter++ < 3);
        }

        /// <summary>
        /// Sends only whole 256-byte blocks, because the count is divided as an integer. For
        /// example, 1000 bytes give 3 blocks, which is 768 bytes, sent to destAdress, destAdress +
        /// 0x100 and destAdress + 0x200. Each block is resent until the extender echoes its
        /// checksum. It returns false once one block has been sent 10 times without a matching
        /// echo.
        /// </summary>
        private bool SendDataToTarget(BaseKvmExtender target, ICollection<byte> updateData, uint destAdress, int startPercent, int endPercent)
        {
            ByteStream updatePtr = new ByteStream(updateData);
            int lastProgress = -1;
            ReportProgress(startPercent);
            for (var i = 0; i < updateData.Count/256; i++)
            {
                uint calcCheckSum = 0;
                uint dataItem = 0;
                ByteStream olink = new ByteStream();
                
                // Packs the 256 bytes as 64 32-bit words and sums them into the checksum the
                // extender has to echo back.
                for (var j = 0; j < 256 / 4; j++)
                {
                    dataItem = updatePtr.ReadUInt32();
                    olink.WriteUInt32(dataItem,false);
                    calcCheckSum += dataItem;
                }
                olink.WriteUInt32(0x00,false);//end mark 0x0
                GetBitmapCaptDataCommand captDataCommand = new GetBitmapCaptDataCommand(Extender.CommandFactory.FactoryType, (ulong)GlobalSettings.Current.PCIPAdress);
                captDataCommand.Checksumm = calcCheckSum;
                captDataCommand.Dest = destAdress;
                captDataCommand.Olink = olink;
                // 64 data words plus the end mark make 65 words, and adding 2 gives a length of
                // 67.
                captDataCommand.Lenght = (ushort)(captDataCommand.Olink.RemainingBytes().Count() / 4 + 2);

                // Cleared so that a block is never accepted on the previous block's echoed value
                // unless that reply is signalled again.
                _checkSum = 0;
                var attempts = 0;
                var checkSummOK = false;

                int checksumRetry = 0;
                do
                {
                    KvmProtocol.Send(target.ExtenderID, Extender.CommandFactory.MakeLegacyCommand(captDataCommand), UDPPort.CPU);

                    checksumRetry++;
                    // Each send waits at most 500 ms. A wrong echo counts as a failed try just
                    // like a missing reply.
                    if (_checkSumEvent.WaitOne(500))
                    {
                        _checkSumRwLock.EnterReadLock();
                        checkSummOK = _checkSum == calcCheckSum;
                        _checkSumRwLock.ExitReadLock();
                        attempts++;
                    }
                    if ((!checkSummOK) && (checksumRetry >= 10))
                    {
                        _logger.Warn("SendDataToTarget timed out after 10 retries!");
                        return false;
                    }
                } while (!checkSummOK);
                destAdress += 0x100; //inc current address with 256 byte
                // set new progress value
                var relProgress = i /(updateData.Count / 256.0f);
                int newProgress = (int)(startPercent + (endPercent - startPercent) * relProgress);
                if (lastProgress != newProgress)
                {
                    lastProgress = newProgress;
                    ReportProgress(lastProgress);
                }
            }
            ReportProgress(endPercent);
            return true;
        }

        internal void Handle(GetBitmapCaptDataCommand cmd)
        {
            _checkSumRwLock.EnterWriteLock();
            _checkSum = cmd.Checksumm;
            _checkSumRwLock.ExitWriteLock();
            _checkSumEvent.Set();
        }

        /// <summary>
        /// Only UPDATE_ACK wakes a waiting loop. The other known types are ignored, and any other
        /// value throws.
        /// </summary>
        internal void Handle(UpdateControlCommand cmd)
        {
            _logger.Info($"Updater ({this.Extender.Name}) received: {cmd.Type}");
            switch (cmd.Type)
            {
                case UpdateType.UPDATE_ACK:
                    _ackEvent.Set();
                    break;

                case UpdateType.UPDATE_NULL:
                case UpdateType.UPDATE_BAD:
                case UpdateType.UPDATE_STOP:
                case UpdateType.UPDATE_ALL:
                case UpdateType.UPDATE_BITMAP:
                case UpdateType.UPDATE_TRANSFER:
                case UpdateType.UPDATE_LAUNCH:
                case UpdateType.UPDATE_AUTO:
                    break;

                default:
                    throw new ArgumentOutOfRangeException();
            }
        }

        internal void Handle(CopySpiBlockSwitchingCommand cmd)
        {
            _replyDestRwLock.EnterWriteLock();
            _copySpiReply = cmd;
            _replyDestRwLock.ExitWriteLock();

            _replyDestEvent.Set();

            _logger.Info("CopySPIBlock replyDest: " + cmd.Dest);
        }
        /// <summary>
        /// The first state is taken before the loop. A state that fails sets done and one that is
        /// cancelled sets cancelRequest, and both stop further states from being taken.
        /// lastValidState records how far the step machine got, and it is passed to OnUpdateError.
        /// </summary>
        protected override void OnDoWork(System.ComponentModel.DoWorkEventArgs e)
        {
            int lastValidState = 0;
            bool done = false;
            bool cancelRequest = false;
            _currentUpdateState = _nextStates.Take();
            while (!done && !cancelRequest && _currentUpdateState != UpdateState.Done)
            {
                switch (_currentUpdateState)
                {
                    case UpdateState.Initialize:
                        // Registration is undone in OnRunWorkerCompleted, so it lasts for the
                        // worker's whole run.
                        UpdateManager.Register(this);
                        break;

                    case UpdateState.SendUpdate:
                        if (_update != null)
                        {
                            // forward firmware to extender
                            var dlNwState = 0;
                            do
                            {
                                if (CopyData(ref dlNwState) == false)
                                {
                                    done = true;
                                    break;
                                }

                                // Cancellation is checked only between CopyData steps. During
                                // DoUpdate it is not checked at all, which CanBeCancelled
                                // reflects.
                                if (CancellationPending || e.Cancel)
                                {
                                    _logger.Info("Update process has been cancelled!");
                                    e.Cancel = true;
                                    cancelRequest = true;
                                    break;
                                }
                            } while (dlNwState < 10);
                            lastValidState = dlNwState;
                        }
                        else
                        {
                            _logger.Warn("No updatefile specified. Doing nothing!");
                        }

                        break;

                    case UpdateState.DoUpdate:
                        // Waits a fixed 20 seconds before launching the update.
                        Thread.Sleep(20000);
                        var updateState = 10;
                        Extender.OnDoUpdateStarted();
                        do
                        {
                            if (UpdateExtender(ref updateState) == false)
                            {
                                done = true;
                                break;
                            }
                        } while (updateState < 100);
                        lastValidState = updateState;
                        break;

                    case UpdateState.Update:
                        break;

                    default:
                        throw new ArgumentOutOfRangeException();
                }

                if (!done && !cancelRequest)
                {
                    _currentUpdateState = _nextStates.Take();
                }
            }

            if (cancelRequest)
            {
                Extender.OnUpdateCancelled();
                ReportProgress(0);
                return;
            }
            if (done)
            {
                Extender.OnUpdateError(_currentUpdateState, lastValidState);
                ReportProgress(0);
                return;
            }
            // Shows 100 percent for 8 seconds before reporting success, then resets progress to 0.
            ReportProgress(100);
            Thread.Sleep(8000);

            Extender.OnUpdateFinished();
            ReportProgress(0);
        }

        protected override void OnRunWorkerCompleted(System.ComponentModel.RunWorkerCompletedEventArgs e)
        {
            base.OnRunWorkerCompleted(e);
            UpdateManager.UnRegister(this);
        }

        internal void SendUpdate()
        {
            _nextStates.Add(UpdateState.SendUpdate);

        }

        internal void ExecuteUpdate()
        {
            _nextStates.Add(UpdateState.DoUpdate);
        }

        internal void Finish()
        {
            _nextStates.Add(UpdateState.Done);

        }

        /// <summary>
        /// Cancelling is refused while the flash copy phase runs or once a cancel is already
        /// pending.
        /// </summary>
        internal bool CanBeCancelled()
        {
            return _currentUpdateState != UpdateState.DoUpdate && !CancellationPending;
        }
    }
}
