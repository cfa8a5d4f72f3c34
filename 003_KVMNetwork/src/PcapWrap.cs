/*
 * Implements the network endpoint over pcap for MAC-addressed destinations. A static constructor
 * lists local capture devices that have an IPv4 address and a Windows network interface.
 * StartReceiving stops any earlier session, opens the named device and records its MAC in the
 * static Mac. Through Init it then creates a bounded queue shared by a new receiver and processor,
 * and starts both workers. RegisterProcessor adds to the current processor and enables matching
 * types in the current receiver, and Send builds raw Ethernet frames by hand with Mac as source.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Net.NetworkInformation;
using System.Reflection;
using KVM.Network.Classes.Extensions;
using KVM.Network.Packet;
using KVM.Utilities;
using log4net;
using PcapDotNet.Core;
using PcapDotNet.Core.Extensions;
using PcapDotNet.Packets;
using PcapDotNet.Packets.Ethernet;

namespace KVM.Network
{
  public class PcapWrap : INetwork<ulong>
  {
    #region Constants and Fields

    private static readonly ILog _logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

    private BlockingCollection<KvmPacket> _queue;

    private KvmPacketReceiver _packetReceiver;
    private KvmPacketProcessor  _packetProcessor;

    private NetworkInterface _selectedNetworkIf;
    private PacketCommunicator _packetCommunicator;

    private static readonly IList<KvmNetworkInterface> s_networkInterfaces;

    /// <summary>
    /// Payloads shorter than this are zero-padded, giving frames of at least 60 bytes with the
    /// 14-byte header.
    /// </summary>
    private const int MinPayloadLength = 46;
    #endregion

    #region Public Events

    public event Action NetworkAddressChanged;
    public event Action<ulong> FloodedPacketReceived;

    #endregion

    #region Constructors and Destructors

    public PcapWrap()
    {
      NetworkChange.NetworkAddressChanged += NetworkChange_NetworkAddressChanged;
    }

    public void NetworkChange_NetworkAddressChanged(object sender, EventArgs e)
    {
      _logger.Debug("NetworkAddressChanged: " + _selectedNetworkIf?.OperationalStatus);
      NetworkAddressChanged?.Invoke();
    }

    private void InvokeFloodedPacketReceived(ulong sender)
    {
      FloodedPacketReceived?.Invoke(sender);
    }

    #endregion

    #region Methods

    private void Init()
    {
      // Bounded at 8192 packets; when full, the receiver drops new packets instead of blocking.
      _queue = new BlockingCollection<KvmPacket>(8192);
      // Must run after _packetCommunicator is set, since the receiver keeps the communicator
      // passed here.
      _packetReceiver = new KvmPacketReceiver(_queue, _packetCommunicator, InvokeFloodedPacketReceived);
      _packetProcessor = new KvmPacketProcessor(_queue);
    }

    #endregion

    #region Public Properties

    /// <summary>
    /// Static, so all instances share it; the receiver drops frames sent from it and does not count
    /// frames to or from it as flooded.
    /// </summary>
    public static ulong Mac
    {
      get; private set;
    }

    public bool IsActive => _packetReceiver?.IsBusy == true && _packetCommunicator != null;

    #endregion

    #region Static methods

    static PcapWrap()
    {
      _logger.Info("PCAP: static pcapwrap...");
      s_networkInterfaces = new List<KvmNetworkInterface>();
      var devs = LivePacketDevice.AllLocalMachine;

      if (devs.Count == 0)
      {
        _logger.Fatal("PCAP: No interfaces found! Make sure WinPcap is installed.");
        return;
      }
      // Only devices with an IPv4 address are kept, using the first such address; devices without
      // a Windows interface are skipped.
      foreach (var d in devs.Where(x => x.Addresses.Any(y => y.Address.Family.Equals(SocketAddressFamily.Internet))))
      {
        var addr = d.Addresses.First(y => y.Address.Family.Equals(SocketAddressFamily.Internet));
        _logger.Info("PCAP: adding interface: " + d.Name + $"  ,  \"{addr.Address}\"");
        var nif = d.GetNetworkInterface();
        if (nif != null)
        {
          _logger.Info("Network device properties: " + nif.Id + "  , " + nif.Name);
          s_networkInterfaces.Add(
          new KvmNetworkInterface()
          {
            Name = d.Name,
            WindowsName = nif.Name,
            Address = addr.Address.ToString(),
            Device = d
          });
        }
      }
    }

    #endregion
    
    public void RegisterProcessor(IKvmPacketProcessor processor)
    {
      if (processor == null)
        return;

      // Needs Init from an earlier StartReceiving; each later StartReceiving replaces the
      // processor and receiver, so registrations apply to the current session.
      _packetProcessor.AddProcessor(processor);

      // Enables in the receiver every known type this processor can handle; frames of other types
      // are dropped there.
      KvmBasePacketType.GetAllPacketTypes().Where(t => processor.CanHandle(t)).ToList().ForEach(x => _packetReceiver.EnablePacketType(x));
    }

    public static IList<KvmNetworkInterface> GetAllNetworkInterfaces()
    {
      return s_networkInterfaces;
    }

    public string GetNetworkInterfaceByIPAddress(string ip)
    {
      try
      {
        return s_networkInterfaces.FirstOrDefault(x => x.Address.Contains(ip)).Name;
      }
      catch (Exception)
      {
        return null;
      }
    }

    private bool Open(String interfaceName, bool openPromiscous)
    {
      _logger.Debug("Open called...");
      var networkInterface = s_networkInterfaces.FirstOrDefault(ni => ni.Name == interfaceName);

      if (networkInterface == null)
      {
        _logger.Warn("Invalid Network Interface Name!");
        return false;
      }

      var nif = networkInterface.Device.GetNetworkInterface();

      if (nif.OperationalStatus == OperationalStatus.Down)
      {
        _logger.Warn("Network Interface is down!");
        return false;
      }

      _selectedNetworkIf = nif;
      PcapDotNet.Core.PacketDeviceOpenAttributes flags = PacketDeviceOpenAttributes.NoCaptureLocal;
      if (openPromiscous)
      {
        flags |= PacketDeviceOpenAttributes.Promiscuous;
      }

      // A 1 ms timeout makes ReceivePacket return Timeout often, so the receiver checks
      // cancellation promptly.
      const int PcapReadTimeoutMs = 1;
      const int PcapSnapLen       = 1514;

      // Snap length 1514 takes a full-size frame: the 14 header bytes and a 1500-byte payload.
      _packetCommunicator = networkInterface.Device.Open(PcapSnapLen, flags, PcapReadTimeoutMs);
      _packetCommunicator.SetKernelBufferSize(50 * 1024 * 1024);

      var mac = networkInterface.Device.GetMacAddress();
      Mac = mac.ToValue();

      Init();
      _logger.Info("Opened network interface " + networkInterface.Name);
      return true;
    }

    public bool StartReceiving(String networkInterfaceName, RunWorkerCompletedEventHandler packetReceiverWorkerCompletedEventHandler, bool enablePromiscousMode)
    {
      _logger.Debug("Start receive called...");
      if (string.IsNullOrEmpty(networkInterfaceName))
      {
        _logger.Error("Network Interface must be selected first!");
        return false;
      }

      // Tears down any running session before a new one is opened.
      StopReceiving();
      var success = Open(networkInterfaceName, enablePromiscousMode);

      // The receiver just created by Init is not busy, so after a successful Open both workers
      // start.
      if (success && !IsActive)
      {
        _packetReceiver.Start(packetReceiverWorkerCompletedEventHandler);
        _packetProcessor.RunWorkerAsync();
      }
      return success;
    }

    public void StopReceiving()
    {
      _logger.Info("PCAP: stop receive called...");
      if (_packetCommunicator != null)
      {
        // Calls Break on the communicator before it is disposed below; the processor ends through
        // CompleteAdding, not by cancellation.
        _packetReceiver.Stop();
        _packetCommunicator.Dispose();
        _packetCommunicator = null;
        // Wakes the processor's Take before the queue goes; a Take waiting on a disposed queue
        // never returns.
        _queue.CompleteAdding();
        _queue.Dispose();
        _queue = null;
      }
    }

    public void Send(ulong targetMac, ICollection<byte> bytes)
    {
      ByteStream stream = new ByteStream();

      // Destination MAC as its upper 16 and lower 32 bits, e.g. 0x001122334455 gives 0x0011 then
      // 0x22334455; the source MAC follows the same way.
      stream.WriteUInt16((UInt16)((targetMac >> 32) & 0xFFFF));
      stream.WriteUInt32((UInt32)((targetMac >> 00) & 0xFFFFFFFF));

      stream.WriteUInt16((UInt16)((Mac >> 32) & 0xFFFF));
      stream.WriteUInt32((UInt32)((Mac >> 00) & 0xFFFFFFFF));
      // The two-byte field after the MACs holds the unpadded payload length.
      stream.WriteUInt16((UInt16)(bytes.Count));

      var bs = new List<byte>();

      bs.AddRange(stream.GetBytes());
      bs.AddRange(bytes);
      // E.g. a 10-byte payload gets 36 zero bytes, making 46; longer payloads get none.
      bs.AddRange(new byte[Math.Max(0, MinPayloadLength - bytes.Count)]);

      _logger.Debug($"pcapwrap: sending packet to ${targetMac:X6}: {string.Join(" ", bs.Select(x => $"0x{x:X2}"))}");
      
      PcapDotNet.Packets.Packet packet = new PcapDotNet.Packets.Packet(bs.ToArray(), DateTime.UtcNow, DataLinkKind.Ethernet);
      _packetCommunicator.SendPacket(packet);
    }

    public void Send(ulong dest, ITransmittable packet)
    {
      Send(dest, packet.GetBytes());
    }
  }
}
