/*
 * Drives a firmware update of one KVM extender over the local-update protocol as a background
 * worker. OnDoWork takes queued states one by one, and each state runs request/response exchanges
 * with the device. Every exchange builds a command, stores its packet id in _txPacketId, sends it
 * and blocks on an AutoResetEvent. Handle sets that event from the receiving side after copying
 * the response's header parameter into _returnedHdr. Data goes out in 64 KiB sectors; each is
 * erased, written in 512-byte blocks and confirmed by comparing an MD5 of the local sector image
 * with the device's digest. One of the Start methods must queue the states first, and the
 * exchanges share _returnedHdr and _txPacketId, so they run one after another.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Security.Cryptography;
using System.Threading;
using log4net;
using KVM.Utilities;
using KVM.Protocol.Classes.Extender;
using KVM.Protocol.Classes.Extender.FlexLine;
using KVM.Protocol.Classes.Extender.MC_Scalable.MC;
using KVM.Protocol.Classes.Extender.MC_Scalable.Scalable;
using KVM.Protocol.Classes.Extender.UVX;
using KVM.Protocol.Commands.UVX;
using KVM.Protocol.ControlProtocolCommands;
using KVM.Protocol.ControlProtocolCommands.InformRequest;
using KVM.Protocol.EnumCollection;

namespace KVM.Protocol.Update
{
    /// <summary>
    /// _nextStates, _update and _currentUpdateState are not declared here and come from
    /// BaseKvmUpdaterWorker; the methods below read and advance them.
    /// </summary>
    public class KvmLocalUpdater : BaseKvmUpdaterWorker
    {
        private static readonly ILog _logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        #region Constants

        /// <summary>
        /// Timeouts are in milliseconds, as passed to WaitOne and Thread.Sleep. c_WaitDiscoverTime
        /// bounds the packet wait after a reboot, and c_WaitCopyTime bounds the packet wait after a
        /// copy.
        /// </summary>
        private const int c_BeginResponseTimeout = 5000;
        private const int c_EraseResponseTimeout = 5000;
        private const int c_DataResponseTimeout = 5000;
        private const int c_ChecksumResponseTimeout = 5000;
        private const int c_RebootResponseTimeout = 5000;
        private const int c_WaitDiscoverTime = 90000;
        private const int c_WaitCopyTime = 60000;
        private const int c_VersionResponseTimeout = 15000;
        private const int c_CopyDataTimeout = 5000;
        /// <summary>
        /// Sets the attempts per exchange for erase, data, checksum, reboot and version requests,
        /// and the attempts per sector in SendData; BeginUpdate loops with &lt;= and so makes one
        /// more.
        /// </summary>
        private const int c_maxRetries = 3;
        /// <summary>
        /// Bytes per data request; sendBuffer has this length, so every request carries a full
        /// block.
        /// </summary>
        private const int c_BlockSize = 512;
        /// <summary>
        /// Flash sector size of 64 KiB: the unit that is erased, hashed, and stepped over by
        /// SendData and CheckAndRepairAll.
        /// </summary>
        private const uint c_SectorSize = 0x10000;
        private const uint UR_OK = 0;               //! Okay
        private const uint UR_ERR_IDLE = 1;         //! not in update
        private const uint UR_ERR_FLASH_OP = 2;     //! busy message
        private const uint UR_ERR_OFFSET_RANGE = 3; //! offset out of range
        private const uint UR_ERR_DATA_LEN = 4;     //! data to long (>512)
        private const uint UR_ERR_NOT_IN_APP = 5;   //! Flash actions are not allowed while executing from flash
        #endregion

        #region Fields

        /// <summary>
        /// Handle sets each event when a response of the matching header type arrives, and the
        /// method that sent the request waits on it. Auto-reset means one Set releases one wait and
        /// then clears.
        /// </summary>
        private readonly AutoResetEvent _beginResponseEvent;
        private readonly AutoResetEvent _eraseResponseEvent;
        private readonly AutoResetEvent _dataResponseEvent;
        private readonly AutoResetEvent _copyResponseEvent;
        private readonly AutoResetEvent _checksumResponseEvent;
        private readonly AutoResetEvent _rebootResponseEvent;
        /// <summary>
        /// SetGotPacket sets this event, not Handle. It marks that the device sent any packet and
        /// is used to see the device come back after a reboot or copy.
        /// </summary>
        private readonly AutoResetEvent _packetEvent;
        private readonly AutoResetEvent _versionResponseEvent;
        /// <summary>
        /// Header parameter of the last accepted response, written by Handle before the event is
        /// set. Its meaning depends on the request: a UR_ status for begin and reboot, the sector
        /// address for erase and checksum, and the next expected offset for data.
        /// </summary>
        private uint _returnedHdr;
        /// <summary>
        /// Digest bytes from the last checksum response, read by CheckChecksum after its wait
        /// returns.
        /// </summary>
        private System.Collections.Generic.ICollection<byte> _returnedData;
        /// <summary>
        /// Replaced per state and per part (bitstream, then firmware or software), so each SendData
        /// or CheckAndRepairAll call works on whatever was assigned last.
        /// </summary>
        private System.Collections.Generic.ICollection<byte> _updateData; //the data to send
        /// <summary>
        /// 64 KiB image of the current sector, filled with 0xFF before use, so a short last sector
        /// hashes the same in UpdateSector and in CheckAndRepairAll.
        /// </summary>
        private byte[] sectorBuffer = new byte[c_SectorSize];
        /// <summary>
        /// One block of a data request; padding with 0xFF means a final partial block is still sent
        /// as 512 bytes.
        /// </summary>
        private byte[] sendBuffer = new byte[c_BlockSize];
        /// <summary>
        /// One MD5 instance, reused for every sector hash on the worker thread.
        /// </summary>
        private MD5 _md5Hash;
        /// <summary>
        /// Packet id of the request now awaiting its reply; Handle drops responses with any other
        /// id, so a late reply to an earlier attempt is ignored when its id differs.
        /// </summary>
        private ushort _txPacketId;
        #endregion

        #region Constructor

        /// <summary>
        /// Creates all events unsignalled, so each wait blocks until a response for it arrives.
        /// </summary>
        public KvmLocalUpdater(BaseKvmExtender kvmExtender, BaseKvmUpdate update) : base(kvmExtender, update)
        {
            _beginResponseEvent = new AutoResetEvent(false);
            _eraseResponseEvent = new AutoResetEvent(false);
            _dataResponseEvent = new AutoResetEvent(false);
            _checksumResponseEvent = new AutoResetEvent(false);
            _rebootResponseEvent = new AutoResetEvent(false);
            _packetEvent = new AutoResetEvent(false);
            _versionResponseEvent = new AutoResetEvent(false);
            _copyResponseEvent = new AutoResetEvent(false);
            _md5Hash = MD5.Create();
        }

        #endregion

        #region Methods
        /// <summary>
        /// Receives incoming inform-request commands and accepts only local-update responses whose
        /// packet id matches _txPacketId. It stores HdrParam in _returnedHdr and wakes the waiting
        /// sender by setting the event for the header type. Erase progress messages are passed
        /// straight to ReportProgress instead. The result is false in every case, handled or not.
        /// </summary>
        internal bool Handle(InformRequestBaseCommand irCmd, ushort packetId)
        {
            if (!(irCmd is InformRequestLocalUpdate))
                return false;

            if (packetId != _txPacketId)
            {
                _logger.Warn("ignore packet with unexpected id");
                return false;
            }
            var lucmd = irCmd as InformRequestLocalUpdate;
            // Stored before the Set below, so the woken thread reads this response's value.
            _returnedHdr = lucmd.HdrParam;
            switch (lucmd.HdrType)
            {
                case UpdateHDRType.UPDATE_HDR_BEGIN_RESP:
                    //Begin_response
                    _beginResponseEvent.Set();
                    break;
                case UpdateHDRType.UPDATE_HDR_DATA_RESP:
                    //Data_response
                    _dataResponseEvent.Set();
                    break;
                case UpdateHDRType.UPDATE_HDR_ERASE_RESP:
                    //Erase_response
                    _eraseResponseEvent.Set();
                    break;
                case UpdateHDRType.UPDATE_HDR_REBOOT_RESP:
                    _rebootResponseEvent.Set();
                    break;
                case UpdateHDRType.UPDATE_HDR_VERSION_RESP:
                    _versionResponseEvent.Set();
                    break;
                case UpdateHDRType.UPDATE_HDR_ERASE_PROGRESS:
                    ReportProgress((int)lucmd.HdrParam);
                    break;
                case UpdateHDRType.UPDATE_HDR_CHECKSUM_RESP:
                    _returnedData = lucmd.DataBuffer;
                    _checksumResponseEvent.Set();
                    break;
                case UpdateHDRType.UPDATE_HDR_COPY_RESP:
                    _copyResponseEvent.Set();
                    break;
                default:
                    break;
            }

            return false;
        }
        /// <summary>
        /// Signals that the device sent a packet; waitForPacket and CopyData reset this event
        /// before waiting on it.
        /// </summary>
        internal void SetGotPacket()
        {
            _packetEvent.Set();
        }

        /// <summary>
        /// Runs on the worker thread, executing queued states until Done, an error or a cancel.
        /// Progress reads 5 after begin, 5–80 while writing, 80–90 while checking, 93 after reboot,
        /// 97 after the version check and 100 on success, then 0 after any ending.
        /// </summary>
        protected override void OnDoWork(DoWorkEventArgs e)
        {
            bool error = false;
            bool cancel = false;

            // read first state
            _currentUpdateState = _nextStates.Take();

            while (!error && !cancel && _currentUpdateState != UpdateState.Done)
            {
                switch (_currentUpdateState)
                {
                    case UpdateState.Initialize:
                        Extender.UpdateInfoMessage = "Init...";
                        UpdateManager.Register(this);

                        // Data is loaded only if a SendData state is queued; a LoadData failure
                        // then fails Initialize.
                        if ((_nextStates.Contains(UpdateState.SendData) && !_update.LoadData()) == true)
                        {
                            error = true;
                            break;
                        }

                        // Flex extenders pick their data inside SendData and CheckAll. The others
                        // need _updateData chosen here, because their SendData and CheckAll
                        // branches reuse it.
                        if (!(Extender is BaseFlexKvmExtender))
                        {
                            selectData();
                        }

                        // BeginUpdate must succeed before any erase or data request is sent.
                        if (!BeginUpdate())
                        {
                            error = true;
                            break;
                        }

                        ReportProgress(5);
                        break;

                    // Each branch picks _updateData before calling SendData; a failed part breaks
                    // out with error set, which also skips any later part.
                    case UpdateState.SendData:
                        Extender.UpdateInfoMessage = "Sending Bitstream...";
                        // Flex extenders get two passes: the bitstream from address 0, then the
                        // firmware. The remote and single flags choose which bitstream variant is
                        // sent.
                        if (Extender as BaseFlexKvmExtender != null)
                        {
                            var ext = (Extender as BaseFlexKvmExtender);
                            if (ext.IsRemote)
                            {
                                if (ext.IsSingle)
                                {
                                    _updateData = ((KvmFlexUpdate)_update).GetRemoteDataSingle();

                                }
                                else
                                {
                                    _updateData = _update.GetRemoteData();
                                }

                            }
                            else if (ext.IsSingle)
                            {
                                _updateData = ((KvmFlexUpdate)_update).GetLocalDataSingle();
                            }
                            else
                            { _updateData = _update.GetLocalData(); }

                            

                            if (!SendData())
                            {
                                error = true;
                                break;
                            }

                            _updateData = _update.GetFirmwareData();         //Set Data to send Firmware
                            Extender.UpdateInfoMessage = "Sending Firmware...";
                            ReportProgress(5);

                            // The firmware is written at flash addresses starting at 0x0012_8000,
                            // while its data index still starts at 0.
                            if (!SendData(0x0012_8000))
                            {
                                error = true;
                                break;
                            }
                        }
                        // SC-6 Update
                        else if (Extender as SCKvmExtender != null)
                        {
                            // SC extenders use the larger image variant when IsSCPro is set;
                            // IsRemote picks remote or local data.
                            var scKvmExt = (Extender as SCKvmExtender);
                            if (scKvmExt.IsRemote)
                            {
                                if (scKvmExt.IsSCPro)
                                {
                                    _updateData = ((KvmSCUpdate)(_update)).GetBigRemoteData();
                                }
                                else
                                {
                                    _updateData = _update.GetRemoteData();
                                }

                            }
                            else
                            {
                                if (scKvmExt.IsSCPro)
                                {
                                    _updateData = ((KvmSCUpdate)(_update)).GetBigLocalData();
                                }
                                else
                                {
                                    _updateData = _update.GetLocalData();
                                }
                            }

                            //First send the Bitstream
                            if (!SendData())
                            {
                                error = true;
                                break;
                            }

                            //if this was local no software update was available; skip sending software
                            if (scKvmExt.IsRemote)
                            {
                                _updateData = ((KvmSCUpdate)(_update)).GetSoftwareData();         //Set Data to send Software
                                Extender.UpdateInfoMessage = "Sending Firmware...";
                                ReportProgress(5);

                                if (!SendData(0x0080_0000))   //The flash of the SC-6 is 16 MB; the second bank starts at 8MB.
                                {
                                    error = true;
                                    break;
                                }
                            }
                        }
                        else
                        {
                            // Other extenders send the data chosen by selectData in Initialize;
                            // with none chosen, SendData returns false and the state fails.
                            if (!SendData())
                            {
                                error = true;
                                break;
                            }
                        }

                        // Check for a request to cancel the operation.
                        if (CancellationPending | e.Cancel)
                        {
                            _logger.Info("Update process has been cancelled!");
                            e.Cancel = true;
                            cancel = true;
                        }
                        else
                        {
                            // Builds a packed version from the update's dotted version text; for
                            // example, "1.2.3" gives (1<<24)+(2<<12)+(3<<1) = 16777216+8192+6 =
                            // 16785414.
                            if (Extender.IsFlexline)
                            {                     //Only the FlexLine is able to provide the firmware version in this way due to a fast flash in both flash modems (dual boot)
                                string[] ver = new string[3];
                                int verCounter = 0;
                                // Characters are appended to the current part until a dot moves on
                                // to the next part. Text with more than two dots indexes past
                                // ver[2] and throws; a missing part stays null, which
                                // Convert.ToUInt32 turns into 0.
                                for (int i = 0; i < ((KvmFlexUpdate)_update).Version.Length; i++)
                                {
                                    if (((KvmFlexUpdate)_update).Version[i] != '.')
                                    {
                                        ver[verCounter] += (char)((KvmFlexUpdate)_update).Version[i];
                                    }
                                    else
                                        verCounter++;

                                }

                                uint verFirstNumber = Convert.ToUInt32(ver[0]);
                                uint verSecondNumber = Convert.ToUInt32(ver[1]);
                                uint verMinorNumber = Convert.ToUInt32(ver[2]);

                                Extender.SavedVersion = (verFirstNumber << 24) + (verSecondNumber << 12) + (verMinorNumber << 1);
                            }
                        }

                        break;

                    case UpdateState.CopyData:
                        Extender.UpdateInfoMessage = "Copy Data...";

                        // CopyData fails only when the copy response times out.
                        if (!CopyData())
                            error = true;

                        break;
                    case UpdateState.CheckAll:
                        // CheckAll repeats the data choices of SendData, because _updateData still
                        // holds the last part sent and must be reset to each part before it is
                        // checked.
                        if (Extender as BaseFlexKvmExtender != null)
                        {
                            var flexExtender = (Extender as BaseFlexKvmExtender);

                            Extender.UpdateInfoMessage = "Check Bit Data...";
                            if (flexExtender.IsRemote)
                            {
                                if (flexExtender.IsSingle)
                                {
                                    _updateData = ((KvmFlexUpdate)_update).GetRemoteDataSingle();

                                }
                                else
                                {
                                    _updateData = _update.GetRemoteData();
                                }
                            }
                            else if (flexExtender.IsSingle)
                            {
                                _updateData = ((KvmFlexUpdate)_update).GetLocalDataSingle();
                            }
                            else
                            { _updateData = _update.GetLocalData(); }

                            

                            if (!CheckAndRepairAll())
                            {
                                error = true;
                                break;
                            }

                            _updateData = _update.GetFirmwareData();         //Set Data to send Firmware
                            Extender.UpdateInfoMessage = "Check Firmware...";
                            ReportProgress(5);

                            // The firmware part is checked at the same base address it was written
                            // to.
                            if (!CheckAndRepairAll(0x0012_8000))
                            {
                                error = true;
                                break;
                            }
                        }

                        else if (Extender as SCKvmExtender != null)
                        {
                            var scExtender = (Extender as SCKvmExtender);

                            Extender.UpdateInfoMessage = "Check Bit Data...";

                            if (scExtender.IsRemote)
                            {
                                if (scExtender.IsSCPro)
                                {
                                    _updateData = ((KvmSCUpdate)(_update)).GetBigRemoteData();
                                }
                                else
                                {
                                    _updateData = _update.GetRemoteData();
                                }

                            }
                            else
                            {
                                if (scExtender.IsSCPro)
                                {
                                    _updateData = ((KvmSCUpdate)(_update)).GetBigLocalData();
                                }
                                else
                                {
                                    _updateData = _update.GetLocalData();
                                }

                            }

                            //First check the Bitstream
                            if (!CheckAndRepairAll())
                            {
                                error = true;
                                break;
                            }

                            //If it was the local update, skip the Software Update
                            if (!scExtender.IsRemote)
                            {
                                // The local SC update has no software part, so checking stops
                                // after the bitstream; break leaves the switch with no error, and
                                // the next state follows.
                                break;
                            }

                            _updateData = ((KvmSCUpdate)(_update)).GetSoftwareData();         //Set Data to send Software
                            Extender.UpdateInfoMessage = "Check Firmware...";
                            ReportProgress(5);

                            if (!CheckAndRepairAll(0x0080_0000))
                            {
                                error = true;
                                break;
                            }
                        }

                        // This Extender doesn't need multiple Update steps, so just check the Data here!
                        else
                        {
                            // Other extenders check whatever _updateData holds, which is the data
                            // selected in Initialize and sent in SendData.
                            Extender.UpdateInfoMessage = "Check Data...";

                            if (!CheckAndRepairAll())
                            {
                                error = true;
                                break;
                            }
                        }

                        break;
                    case UpdateState.Reboot:
                        _logger.Info($"Rebooted {Extender.Name}");
                        Extender.UpdateInfoMessage = "Wait for Reboot...";

                        // Reboot also waits for the device to send a packet again before this
                        // state moves on.
                        if (!Reboot())
                        {
                            error = true;
                            break;
                        }

                        // Check for a request to cancel the operation.
                        if (CancellationPending | e.Cancel)
                        {
                            _logger.Info("Update process has been cancelled!");
                            e.Cancel = true;
                            cancel = true;
                        }
                        else
                            ReportProgress(93);

                        break;

                    case UpdateState.VerifyVersion:
                        Extender.UpdateInfoMessage = "Verify Version...";
                        if (!VerifyVersion())
                        {
                            error = true;
                            break;
                        }

                        // Check for a request to cancel the operation.
                        if (CancellationPending | e.Cancel)
                        {
                            _logger.Info("Update process has been cancelled!");
                            e.Cancel = true;
                            cancel = true;
                        }
                        else
                            ReportProgress(97);
                        break;

                    // Any state without a case here throws out of OnDoWork; Done never reaches the
                    // switch because of the loop condition.
                    default:
                        throw new ArgumentOutOfRangeException();
                }

                // The next state is taken only on success, which keeps the failed state for
                // OnUpdateError below.
                if (!error && !cancel)
                    _currentUpdateState = _nextStates.Take();
            }

            if (cancel)
            {
                Extender.OnUpdateCancelled();
                ReportProgress(0);
                return;
            }

            if (error)
            {
                Extender.OnUpdateError(_currentUpdateState);
                ReportProgress(0);
                return;
            }

            ReportProgress(100);

            Extender.OnUpdateFinished();

            // Holds the 100 report for eight seconds before progress resets to 0.
            Thread.Sleep(8000);

            ReportProgress(0);
        }
        /// <summary>
        /// Checks each 64 KiB sector of _updateData against the device by MD5 and rewrites any
        /// mismatched sector with UpdateSector. Returns true when there is no data, false as soon
        /// as a rewrite fails, and true after a pass completes. startsector is the flash address of
        /// data index 0.
        /// </summary>
        private bool CheckAndRepairAll(uint startsector = 0)
        {
            if (_updateData == null)
                return true;

            for (int reset = 0; reset < c_maxRetries; reset++)
            {
                bool anyErrors = false;
                // Sector addresses run from startsector in 0x10000 steps while below startsector
                // plus the data length. For example, 0x25000 bytes at 0 give sectors 0, 0x10000
                // and 0x20000, and the last holds 0x5000 bytes.
                for (var s = startsector; s < (_updateData.Count + startsector); s += c_SectorSize)
                {
                    clearBuffer(sectorBuffer);

                    // Skip uses the data index s - startsector, not the flash address.
                    var dataForSector = _updateData
                        .Skip((int)(s - startsector))
                        .Take((int)c_SectorSize);

                    int bufferPos = 0;

                    foreach (var b in dataForSector)
                        sectorBuffer[bufferPos++] = b;

                    // A false result covers both a wrong digest and a device that never gave a
                    // usable reply; both lead to a rewrite of the sector.
                    if (!CheckChecksum(s, _md5Hash.ComputeHash(sectorBuffer)))
                    {
                        _logger.Error(string.Format("Checksum Error in sector 0x{0:X8}. Writing again", s));
                        if (!UpdateSector(s, startsector))
                        {
                            //Update sector failed, abort whole write process with failure response
                            return false;
                        }
                    }
                    else
                    {
                        // Maps checked sectors onto 80–90; for example, sector 0x10000 of 0x20000
                        // bytes gives 80 + 655360/131072 = 85.
                        ReportProgress((int)(80 + (10 * (s - startsector)) / _updateData.Count));
                    }
                }
                if (anyErrors)
                {
                    continue;
                }
                return true;
            }
            return false;
        }


        #region private

        /// <summary>
        /// Sets _updateData by extender type and IsRemote; UVX extenders with FLASH256 density take
        /// the dedicated 256 images from KvmUVXUpdate. Any other extender type throws.
        /// </summary>
        private void selectData()
        {
            if (Extender as BaseUVXKvmExtender != null)
            {
                var uvxExtender = (Extender as BaseUVXKvmExtender);

                var uvxUpdate = _update as KvmUVXUpdate;

                if (uvxExtender.IsRemote)
                {
                    _updateData = uvxExtender.FlashDensity == UvxFlashDensity.FLASH256
                        ? uvxUpdate.RemoteData256
                        : _update.GetRemoteData();
                    return;

                }
                _updateData = uvxExtender.FlashDensity == UvxFlashDensity.FLASH256
                    ? uvxUpdate.LocalData256
                    : _update.GetLocalData();

                return;

            }
            if (Extender as MCKvmExtender != null)
            {
                if ((Extender as MCKvmExtender).IsRemote)
                {
                    _updateData = _update.GetRemoteData();
                    return;
                }
                _updateData = _update.GetLocalData();
                return;

            }
            if (Extender as SCKvmExtender != null)
            {
                if ((Extender as SCKvmExtender).IsRemote)
                {
                    _updateData = _update.GetRemoteData();
                    return;
                }
                _updateData = _update.GetLocalData();
                return;

            }
            if (Extender as BaseFlexKvmExtender != null)
            {
                if ((Extender as BaseFlexKvmExtender).IsRemote)
                {
                    _updateData = _update.GetRemoteData();
                    return;
                }
                _updateData = _update.GetLocalData();
                return;

            }
            throw new Exception("Unknown Extender Device");
        }

        /// <summary>
        /// Undoes the UpdateManager registration made in Initialize once the worker has finished,
        /// whatever the outcome.
        /// </summary>
        protected override void OnRunWorkerCompleted(RunWorkerCompletedEventArgs e)
        {
            base.OnRunWorkerCompleted(e);
            UpdateManager.UnRegister(this);
        }

        /// <summary>
        /// Sends a version request up to c_maxRetries times and succeeds on the first version
        /// response within 15 s; the response content is not inspected here.
        /// </summary>
        private bool VerifyVersion()
        {
            for (int counter = 0; counter < c_maxRetries; counter++)
            {
                ITransceiveable cmd = Extender.CommandFactory.MakeInformRequestLocalUpdateCommand(UpdateHDRType.UPDATE_HDR_VERSION_REQ, 0);
                // The id is stored before sending, so Handle accepts a reply that arrives
                // immediately; every request method keeps this order.
                _txPacketId = (cmd as UVXControlProtocolCommand).PacketId;
                KvmProtocol.Send(Extender.ExtenderID, cmd, UDPPort.CPU);

                if (_versionResponseEvent.WaitOne(c_VersionResponseTimeout))
                    return true;

                _logger.Error($"[{Extender.Id}] :: [{Extender.Name}] :: verify-version-request timed out");

            }

            _logger.Error($"[{Extender.Id}] :: [{Extender.Name}] :: Verify version failed!");

            ReportProgress(0);

            return false;
        }

        /// <summary>
        /// Requests a reboot up to c_maxRetries times; a UR_OK response then waits for the device's
        /// next packet and returns true whatever that wait yields. If every attempt fails, the
        /// method still waits for a packet and returns true if one arrives within 90 s.
        /// </summary>
        private bool Reboot()
        {
            for (int counter = 0; counter < c_maxRetries; counter++)
            {
                ITransceiveable cmd = Extender.CommandFactory.MakeInformRequestLocalUpdateCommand(UpdateHDRType.UPDATE_HDR_REBOOT_REQ, 0);
                _txPacketId = (cmd as UVXControlProtocolCommand).PacketId;
                KvmProtocol.Send(Extender.ExtenderID, cmd, UDPPort.CPU);

                if (_rebootResponseEvent.WaitOne(c_RebootResponseTimeout))
                {
                    if (_returnedHdr == UR_OK)
                    {
                        waitForPacket();
                        return true;
                    }

                    _logger.Error(
                        $"[{Extender.Id}] :: [{Extender.Name}] :: reboot error ({_returnedHdr})");
                }
                else
                {
                    _logger.Error($"[{Extender.Id}] :: [{Extender.Name}] :: reboot timed out");
                }
            }
            if (!waitForPacket())
            {
                _logger.Error($"[{Extender.Id}] :: [{Extender.Name}] :: Update Error when rebooting!");
                ReportProgress(0);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Reset first drops any packet signalled earlier, so only a packet arriving after this
        /// call counts; the wait lasts up to 90 s.
        /// </summary>
        private bool waitForPacket()
        {
            _packetEvent.Reset();
            bool gotPacket = _packetEvent.WaitOne(c_WaitDiscoverTime);
            if (!gotPacket)
            {
                _logger.Warn($"[{Extender.Id}] :: [{Extender.Name}] :: no discover within timeout");
            }
            return gotPacket;
        }

        /// <summary>
        /// Writes each 64 KiB sector of _updateData through UpdateSector, trying a sector up to
        /// c_maxRetries times before the whole send fails. Null data fails here, unlike in
        /// CheckAndRepairAll, where it passes. startsector is the flash address of data index 0.
        /// </summary>
        private bool SendData(uint startsector = 0)
        {
            if (_updateData == null)
                return false;

            for (var s = startsector; s < _updateData.Count + startsector; s += c_SectorSize)
            {
                var retryCounter = 0;
                bool success;

                // Each retry erases and rewrites the whole sector, since UpdateSector starts with
                // an erase.
                do
                {
                    if (retryCounter > 0)
                        _logger.Warn(
                            $"[{Extender.Id}] :: [{Extender.Name}] :: Retry sector {s:x8}");

                    success = UpdateSector(s, startsector);

                    retryCounter++;
                } while (!success && retryCounter < c_maxRetries);

                if (!success)
                {
                    _logger.Error(
                        $"[{Extender.Id}] :: [{Extender.Name}] :: Update failed at sector {s:x8}");
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Asks the device to copy with parameter 1, waits up to 5 s for the response, sleeps
        /// another 5 s, then waits up to 60 s for any packet. Only the response timeout fails the
        /// copy; a missing packet is logged and the call still returns true.
        /// </summary>
        private bool CopyData()
        {
            ITransceiveable cmd = Extender.CommandFactory.MakeInformRequestLocalUpdateCommand(UpdateHDRType.UPDATE_HDR_COPY_REQ, 1);
            _txPacketId = (cmd as UVXControlProtocolCommand).PacketId;
            KvmProtocol.Send(Extender.ExtenderID, cmd, UDPPort.CPU);

            if (!_copyResponseEvent.WaitOne(c_CopyDataTimeout))
            {
                _logger.Error("Data Copy Timeout");
                return false;
            }

            Thread.Sleep(c_CopyDataTimeout);
            // Reset drops packets signalled during the sleep, so the wait counts only later ones.
            _packetEvent.Reset();
            bool gotPacket = _packetEvent.WaitOne(c_WaitCopyTime);
            if (!gotPacket)
            {
                _logger.Warn($"[{Extender.Id}] :: [{Extender.Name}] :: no discover within timeout");
            }

            return true;
        }

        //! Send and save sector to 'sectorBuffer' and check checksums
        private bool UpdateSector(uint sector, uint offset = 0)
        {
            // Erases the sector, streams it in 512-byte blocks while rebuilding the sector image
            // in sectorBuffer, then compares the image's MD5 with the device's digest. offset is
            // the flash address of data index 0, so address dataoffset maps to data index
            // dataoffset - offset.
            if (!EraseSector(sector))
            {
                _logger.Error("Erase Error");
                return false;
            }

            // Bytes past the end of the data stay 0xFF, matching the padding CheckAndRepairAll
            // uses when it hashes the same sector.
            clearBuffer(sectorBuffer);

            // The loop stays inside the 64 KiB from the sector start, as CheckAndRepairAll hashes
            // it, and it stops there or at the end of the data (shifted by offset).
            for (uint dataoffset = sector; dataoffset < sector + c_SectorSize && dataoffset < _updateData.Count + offset; )
            {

                var dataForNextBlock = _updateData
                    .Skip((int)(dataoffset - offset))
                    .Take(c_BlockSize);

                // Cleared per block, so a short final block is padded with 0xFF rather than
                // keeping bytes from the previous block.
                clearBuffer(sendBuffer);

                int bufferPos = 0;

                foreach (var b in dataForNextBlock)
                {
                    sendBuffer[bufferPos] = b;

                    // The offset within the sector is dataoffset - sector, so the copy that gets
                    // hashed lines up with where the block lands in flash.
                    sectorBuffer[(dataoffset - sector) + bufferPos] = b;
                    bufferPos++;
                }

                // The device answers with the offset it expects next, and that value steers the
                // loop below.
                if (!SendRetryDataBlock(dataoffset, sendBuffer, out uint expectedOffset))
                {
                    return false;
                }
                else
                {
                    //In FlexLine, when uploading an invalid Firmware it won't store your data, but return invalid data index! with this we need to stop the writing process and throw back an error
                    if (expectedOffset % c_BlockSize != 0)
                    {
                        _logger.Error($"[{Extender.Id}] :: [{Extender.Name}] :: expected offset not mod blocksize (is {expectedOffset})");
                        return false;
                    }

                    // Maps the written amount onto 5–80; for example, expectedOffset - offset =
                    // 0x10000 with 0x20000 bytes gives 5 + 4915200/131072 = 5 + 37 = 42.
                    ReportProgress((int)(5 + (75 * (expectedOffset - offset)) / _updateData.Count));

                    // When the device expects another offset, writing resumes there instead of at
                    // the next block; the sector and data-end bounds of the loop still apply.
                    if (dataoffset != expectedOffset)
                    {
                        _logger.Warn($"[{Extender.Id}] :: [{Extender.Name}] :: adjusting dataoffset from {dataoffset} to {expectedOffset}");
                        dataoffset = expectedOffset;
                    }
                    else
                        dataoffset += c_BlockSize;

                }
            }

            var hash = _md5Hash.ComputeHash(sectorBuffer);

            if (!CheckChecksum(sector, hash))
            {
                _logger.Error("Checksum Error");
                return false;
            }
            return true;
        }

        /// <summary>
        /// Fills with 0xFF, the padding value for every unused byte that is sent or hashed.
        /// </summary>
        void clearBuffer(byte[] buf)
        {
            for (int i = 0; i < buf.Length; i++)
            {
                buf[i] = 0xFF;
            }
        }

        /// <summary>
        /// Sends one block at dataOffset up to c_maxRetries times. An offset-range or data-length
        /// status, or a timeout, uses up an attempt; any other header value ends the call with that
        /// value as expectedBlock. After every attempt fails, expectedBlock is 0 and progress
        /// resets.
        /// </summary>
        private bool SendRetryDataBlock(uint dataOffset,
            // ReSharper disable once ParameterTypeCanBeEnumerable.Local
            ICollection<byte> dataToSend, out uint expectedBlock)
        {
            for (int counter = 0; counter < c_maxRetries; counter++)
            {
                ITransceiveable cmd = Extender.CommandFactory.MakeInformRequestLocalUpdateCommand(UpdateHDRType.UPDATE_HDR_DATA_REQ, dataOffset, dataToSend);
                _txPacketId = (cmd as UVXControlProtocolCommand).PacketId;
                KvmProtocol.Send(Extender.ExtenderID, cmd, UDPPort.CPU);

                if (_dataResponseEvent.WaitOne(c_DataResponseTimeout))
                {
                    if (_returnedHdr == UR_ERR_OFFSET_RANGE)
                    {
                        _logger.Error(
                            $"[{Extender.Id}] :: [{Extender.Name}] :: data-response invalid offset");
                    }
                    else if (_returnedHdr == UR_ERR_DATA_LEN)
                    {
                        _logger.Error(
                            $"[{Extender.Id}] :: [{Extender.Name}] :: data-response invalid data-len");
                    }
                    else
                    {
                        expectedBlock = _returnedHdr;
                        return true;
                    }
                }
            }

            _logger.Error($"[{Extender.Id}] :: [{Extender.Name}] :: send-retry datablock failed");

            ReportProgress(0);
            expectedBlock = 0;
            return false;
        }

        /// <summary>
        /// An erase succeeds only when the response echoes the requested sector address; other
        /// values are logged and retried.
        /// </summary>
        private bool EraseSector(uint sector)
        {
            for (int counter = 0; counter < c_maxRetries; counter++)
            {
                ITransceiveable cmd = Extender.CommandFactory.MakeInformRequestLocalUpdateCommand(UpdateHDRType.UPDATE_HDR_ERASE_REQ, sector, null);
                _txPacketId = (cmd as UVXControlProtocolCommand).PacketId;
                KvmProtocol.Send(Extender.ExtenderID, cmd, UDPPort.CPU);

                if (_eraseResponseEvent.WaitOne(c_EraseResponseTimeout))
                {
                    if (_returnedHdr == sector)
                        return true;

                    _logger.Error(
                        $"[{Extender.Id}] :: [{Extender.Name}] ::  erase error ({_returnedHdr})");
                }
                else
                {
                    _logger.Error($"[{Extender.Id}] :: [{Extender.Name}] :: erase timed out");
                }
            }


            _logger.Error($"[{Extender.Id}] :: [{Extender.Name}] :: Update Error when erasing!");

            ReportProgress(0);

            return false;
        }

        /// <summary>
        /// Opens the update session. The loop runs with &lt;=, so it makes c_maxRetries + 1 = 4
        /// attempts, and each needs UR_OK in the begin response.
        /// </summary>
        private bool BeginUpdate()
        {
            for (int counter = 0; counter <= c_maxRetries; counter++)
            {
                ITransceiveable cmd = Extender.CommandFactory.MakeInformRequestLocalUpdateCommand(UpdateHDRType.UPDATE_HDR_BEGIN_REQ, 0);
                _txPacketId = (cmd as UVXControlProtocolCommand).PacketId;
                KvmProtocol.Send(Extender.ExtenderID, cmd, UDPPort.CPU);

                if (_beginResponseEvent.WaitOne(c_BeginResponseTimeout))
                {
                    if (_returnedHdr == UR_OK)
                    {
                        return true;
                    }

                    _logger.Error(
                        $"[{Extender.Id}] :: [{Extender.Name}] ::  begin error ({_returnedHdr})");
                }
                else
                {
                    _logger.Error($"[{Extender.Id}] :: [{Extender.Name}] :: begin-request timed out");
                }

                _logger.Info($"[{Extender.Id}] :: [{Extender.Name}] :: retry update: ({counter + 1})");
            }

            _logger.Error($"[{Extender.Id}] :: [{Extender.Name}] :: Update Error when begining!");

            ReportProgress(0);

            return false;
        }

        /// <summary>
        /// Asks the device for the digest of a sector and compares it byte by byte with
        /// expectedHash. A reply for another sector, or a timeout, is retried up to c_maxRetries
        /// times; a reply for this sector with a different digest fails at once without a retry.
        /// </summary>
        private bool CheckChecksum(uint sector, byte[] expectedHash)
        {
            for (int counter = 0; counter < c_maxRetries; counter++)
            {
                ITransceiveable cmd = Extender.CommandFactory.MakeInformRequestLocalUpdateCommand(UpdateHDRType.UPDATE_HDR_CHECKSUM_REQ, sector);
                _txPacketId = (cmd as UVXControlProtocolCommand).PacketId;
                KvmProtocol.Send(Extender.ExtenderID, cmd, UDPPort.CPU);

                if (_checksumResponseEvent.WaitOne(c_ChecksumResponseTimeout))
                {
                    if (_returnedHdr == sector)
                    {
                        if (_returnedData.SequenceEqual(expectedHash))
                        {
                            return true;
                        }

                        // Both digests are logged as colon-separated hex pairs for comparison.
                        var stringExpectedHash = string.Join(":", expectedHash.Select(x => $"{x:X2}"));
                        var stringReturnedHash = string.Join(":", _returnedData.Select(x => $"{x:X2}"));

                        _logger.Error(
                            $"[{Extender.Id}] :: [{Extender.Name}] :: checksum incorrect... (expected \"{stringExpectedHash}\", got \"{stringReturnedHash}\")");
                        return false;
                    }
                    else
                    {
                        _logger.Error(
                            $"[{Extender.Id}] :: [{Extender.Name}] :: checksum-response contains invalid sector ({_returnedHdr})");
                    }
                }
                else
                {
                    _logger.Error($"[{Extender.Id}] :: [{Extender.Name}] :: checksum-request timed out");
                }
            }

            _logger.Error($"[{Extender.Id}] :: [{Extender.Name}] :: checksum-failed too often");

            ReportProgress(0);

            return false;
        }

        #endregion

        #region Internal

        /// <summary>
        /// Queues the full sequence for UVX, MC and SC extenders: send, check, reboot, version
        /// check, done. Other extenders throw before anything is queued.
        /// </summary>
        internal void Start()
        {
            if (Extender as BaseUVXKvmExtender != null || Extender as MCKvmExtender != null || Extender as SCKvmExtender != null)
            {
                Extender.OnDoUpdateStarted();
                _nextStates.Add(UpdateState.SendData);
                _nextStates.Add(UpdateState.CheckAll);
                _nextStates.Add(UpdateState.Reboot);
                _nextStates.Add(UpdateState.VerifyVersion);
                _nextStates.Add(UpdateState.Done);
                return;
            }
            throw new Exception("Unknowen Extender");
        }

        /// <summary>
        /// Queues writing and checking only, with no reboot or version check.
        /// </summary>
        internal void StartSendData()
        {
            Extender.OnDoUpdateStarted();
            _nextStates.Add(UpdateState.SendData);
            _nextStates.Add(UpdateState.CheckAll);
            _nextStates.Add(UpdateState.Done);
        }
        /// <summary>
        /// Queues only the copy and the version check, without sending any data.
        /// </summary>
        internal void StartCopy()
        {
            Extender.OnDoUpdateStarted();
            _nextStates.Add(UpdateState.CopyData);
            _nextStates.Add(UpdateState.VerifyVersion);
            _nextStates.Add(UpdateState.Done);
        }
        /// <summary>
        /// Queues writing and checking, then the copy and version check, with no reboot.
        /// </summary>
        internal void StartSendAndUpdate()
        {
            Extender.OnDoUpdateStarted();
            _nextStates.Add(UpdateState.SendData);
            _nextStates.Add(UpdateState.CheckAll);
            _nextStates.Add(UpdateState.CopyData);
            _nextStates.Add(UpdateState.VerifyVersion);
            _nextStates.Add(UpdateState.Done);
        }


        #endregion

        #endregion
    }
}
