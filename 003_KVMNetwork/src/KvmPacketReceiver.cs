/*
 * Captures frames from a pcap communicator on a background worker and turns the accepted ones into
 * KVM packets in the shared queue. Handler drops and reports frames that look flooded. It then
 * tells UVX frames, marked by zero header bytes and an eight-byte type, apart from MVX frames,
 * marked by a type byte of at least 0x1F. Only types enabled through EnablePacketType pass. When
 * the receive loop ends, the queue is marked complete, which stops the processor reading it.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using KVM.Network.Classes.Extensions;
using KVM.Network.Packet;
using log4net;
using PcapDotNet.Base;
using PcapDotNet.Core;
using PcapDotNet.Packets;
using PcapDotNet.Packets.Arp;

namespace KVM.Network
{
  /// <summary>
  /// The PacketReceiver class captures, filters and parses incoming pcap Ethernet network packets
  /// and enqueues them.
  /// </summary>
  [DesignerCategory("Code")]
  internal class KvmPacketReceiver
  {
    #region Constants and Fields

    private static readonly ILog _logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

    /// <summary>
    /// Called with the source MAC of each flooded frame; when null, the flood check is skipped.
    /// </summary>
    private readonly Action<ulong>             _onFloodedPacket;
    /// <summary>
    /// Types Handler lets through; filled by EnablePacketType, compared by reference.
    /// </summary>
    private readonly List<KvmBasePacketType>   _enabledTypes;
    private readonly BlockingCollection<KvmPacket> _queue;

    private BackgroundWorker    _bw;
    private PacketCommunicator _comm;

    #endregion

    #region Constructors and Destructors

    internal KvmPacketReceiver(BlockingCollection<KvmPacket> queue, PacketCommunicator comm, Action<ulong> onFloodedPacket)
    {
      _queue = queue;

      _comm            = comm;
      _onFloodedPacket = onFloodedPacket;

      _enabledTypes = new List<KvmBasePacketType>();
      _bw           = new BackgroundWorker {WorkerSupportsCancellation = true};
      _bw.DoWork += _bw_DoWork;
    }

    #endregion

    #region Public Properties

    public bool IsBusy => _bw?.IsBusy == true;

    #endregion

    #region Public Methods

    /// <summary>
    /// Each call adds the handler to the same worker again.
    /// </summary>
    public void Start(RunWorkerCompletedEventHandler workerCompletedEventHandler)
    {
      if (workerCompletedEventHandler != null)
        _bw.RunWorkerCompleted += workerCompletedEventHandler;

      _bw.RunWorkerAsync();
    }

    /// <summary>
    /// Break makes a pending ReceivePacket return BreakLoop, ending the loop; the caller gets
    /// control back at the await, before the worker has stopped.
    /// </summary>
    public async void Stop()
    {
      _comm.Break();
      await Task.Run(() =>
      {
        _bw.CancelAsync();
        while (_bw.IsBusy)
          Thread.Sleep(100);
      });
    }

    #endregion

    #region Methods

    private void _bw_DoWork(object sender, DoWorkEventArgs e)
    {
      if (_queue == null)
      {
        _logger.Fatal("Specify a queue for the packet handler before starting it.");
        return;
      }

      try
      {
        var pcapRet = PacketCommunicatorReceiveResult.None;
        // Timeout results loop again, so cancellation is checked after every read; only Ok frames
        // reach Handler.
        while (!_bw.CancellationPending && pcapRet != PacketCommunicatorReceiveResult.BreakLoop)
        {
          PcapDotNet.Packets.Packet packet;
          pcapRet = _comm.ReceivePacket(out packet);
          if (pcapRet == PacketCommunicatorReceiveResult.Ok)
            Handler(packet);
        }
        e.Cancel = _bw.CancellationPending;
      }
      catch (InvalidOperationException ex)
      {
        // Also raised by TryAdd in Handler if the queue was marked complete from another thread.
        _logger.Error("KvmPacketReceiver", ex);
      }
      catch (Exception ex)
      {
        _logger.Error("KvmPacketReceiver General Exception...", ex);
      }
      finally
      {
        // Runs on every exit from the try, waking a processor blocked in Take.
        _queue.CompleteAdding();
      }

      _logger.Info("PacketReceiver finished...");
    }

    internal void Handler(PcapDotNet.Packets.Packet p)
    {
      if (p.DataLink.Kind != DataLinkKind.Ethernet)
        return;

      var sourceMac = (ulong)p.Ethernet.Source.ToValue();
      var destMac = (ulong)p.Ethernet.Destination.ToValue();

      if (_onFloodedPacket != null && IsRoguePacket(sourceMac, destMac))
      {
        _onFloodedPacket.Invoke(sourceMac);
        _logger.Debug("Dropping flooded packet...");
        return;
      }

      Datagram ether = p.Ethernet.Payload;
      // At least four bytes are needed for the header checks below.
      if (ether == null || ether.Length < 4)
      {
        _logger.Debug("Dropping packet because it is too short! - SenderMAC=" + $"{sourceMac:X}"
                      + "DestinationMAC=" + $"{destMac:X}");
        return;
      }
      var subseg = ether.Subsegment(0, 4);

      var moduleType = subseg.ElementAt(2);
      KvmBasePacketType packetType = null;
      byte packetNum = 0;
      ICollection<byte> payload = null;
      ulong ptype = 0;

      // UVX: bytes 0, 2 and 3 are zero (byte 1 is not checked); its type needs eight more bytes,
      // so 12 in all.
      if (subseg.ElementAt(0) == 0 && subseg.ElementAt(2) == 0 && subseg.ElementAt(3) == 0)
      {
        if (ether.Length < 12)
        {
          _logger.Debug("Dropping packet because it is too short! - SenderMAC=" + $"{sourceMac:X}"
                        + "DestinationMAC=" + $"{destMac:X}");
          return;
        }
        // Bytes 4 to 11 are reversed before BitConverter, so on a little-endian host they read
        // big-endian: 00 00 00 00 00 00 00 04 gives 4, RS232.
        ptype = BitConverter.ToUInt64(ether.Subsegment(4, 8).ToList().ToArray().Reverse().ToArray(), 0);
        packetType = KvmBasePacketType.GetPacketType<KvmUVXPacketType>(ptype);
        payload = ether.Skip(12).ToList();
      }
      else if (moduleType >= 0x1F)
      {
        // MVX: byte 1 is the packet number, byte 2 the type, e.g. 0xA5 gives MVX VIDEO; a byte 2
        // below 0x1F outside the UVX case is dropped below.
        packetNum = ether.Skip(1).First();
        ptype = ether.Skip(2).First();
        packetType = KvmBasePacketType.GetPacketType<KvmMVXPacketType>(ptype);
        payload = ether.Skip(3).ToList();
      }
      else
      {
        _logger.Debug("Dropping packet because its type is unknown! - SenderMAC=" + $"{sourceMac:X}"
                      + "DestinationMAC=" + $"{destMac:X}"
                      + " , Payload= "
                      + ether.ToHexString(" ", 32));
        return;
      }
      // Null covers an ID with no matching type of that kind, e.g. MVX 0x20.
      if (packetType == null || !_enabledTypes.Any(x => x.Equals(packetType)))
      {
        _logger.Debug($"Dropping packet because its type is not enabled ({ptype})");
        return;
      }

      if (sourceMac == PcapWrap.Mac)
      {
        return;
      }

      // UVX packets get packet number 0. TryAdd does not wait: a full queue drops the packet.
      var kvmPacket = packetType.ParsePacket(sourceMac, destMac, packetNum, payload);
      if (!_queue.TryAdd(kvmPacket))
        _logger.Warn("Dropping packet because queue is full. (Type: "+kvmPacket.Type+")");
    }

    /// <summary>
    /// Tests bit 40 of the 48-bit value; e.g. FF:FF:FF:FF:FF:FF has it set.
    /// </summary>
    private static bool IsBroadcast(ulong dst)
    {
      return ((dst & 0x010000000000) != 0);
    }

    /// <summary>
    /// True only when the frame is neither from nor to the local MAC and IsBroadcast is false.
    /// </summary>
    private static bool IsRoguePacket(ulong src, ulong dst)
    {
      if (src == PcapWrap.Mac || dst == PcapWrap.Mac || IsBroadcast(dst))
        return false;
      return true;
    }

    #endregion

    #region Methods

    internal void EnablePacketType(KvmBasePacketType type)
    {
      if (_enabledTypes.All(x => x != type))
        _enabledTypes.Add(type);
    }

    #endregion
  }
}
