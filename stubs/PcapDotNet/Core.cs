// Stand-in for PcapDotNet.Core and PcapDotNet.Core.Extensions (PcapDotNet is not served here and needs
// WinPcap). Only the types and members that 003_KVMNetwork calls, handing the work on to SharpPcap 6.3.1 over
// libpcap: list the capture devices, open one, and receive and send raw frames on it.
using System;
using System.Collections.Concurrent;
using System.Collections.ObjectModel;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using PcapDotNet.Packets;
using PcapDotNet.Packets.Ethernet;
using SharpPcap;
using SharpPcap.LibPcap;

namespace PcapDotNet.Core
{
    /// <summary>
    /// Values are those of System.Net.Sockets.AddressFamily.
    /// </summary>
    public enum SocketAddressFamily
    {
        Internet = 2
    }

    public sealed class SocketAddress
    {
        private readonly IPAddress _address;

        internal SocketAddress(IPAddress address)
        {
            _address = address;
        }

        public SocketAddressFamily Family => (SocketAddressFamily)(int)_address.AddressFamily;

        /// <summary>
        /// As PcapDotNet writes it: the family, a space, the address ("Internet 127.0.0.1").
        /// </summary>
        public override string ToString()
        {
            return Family + " " + _address;
        }
    }

    public sealed class DeviceAddress
    {
        internal DeviceAddress(IPAddress address)
        {
            Address = new SocketAddress(address);
        }

        public SocketAddress Address { get; }
    }

    [Flags]
    public enum PacketDeviceOpenAttributes
    {
        Promiscuous = 1,
        NoCaptureLocal = 8
    }

    public enum PacketCommunicatorReceiveResult
    {
        None,
        Ok,
        Timeout,
        BreakLoop
    }

    /// <summary>
    /// A capture device of this machine, as libpcap lists it.
    /// </summary>
    public sealed class LivePacketDevice
    {
        private readonly PcapInterface _interface;

        private LivePacketDevice(PcapInterface pcapInterface)
        {
            _interface = pcapInterface;
        }

        /// <summary>
        /// Asks libpcap anew on each call.
        /// </summary>
        public static ReadOnlyCollection<LivePacketDevice> AllLocalMachine =>
            PcapInterface.GetAllPcapInterfaces().Select(i => new LivePacketDevice(i)).ToList().AsReadOnly();

        public string Name => _interface.Name;

        /// <summary>
        /// The IP addresses of the device (libpcap also lists hardware addresses; PcapDotNet does not).
        /// </summary>
        public ReadOnlyCollection<DeviceAddress> Addresses =>
            _interface.Addresses.Where(a => a.Addr?.ipAddress != null).Select(a => new DeviceAddress(a.Addr.ipAddress)).ToList().AsReadOnly();

        internal PhysicalAddress PhysicalAddress => _interface.MacAddress;

        /// <summary>
        /// Each call opens its own libpcap handle, so one device can be opened more than once.
        /// </summary>
        public PacketCommunicator Open(int snapshotLength, PacketDeviceOpenAttributes attributes, int readTimeout)
        {
            return new PacketCommunicator(new LibPcapLiveDevice(_interface), snapshotLength, attributes, readTimeout, PhysicalAddress);
        }
    }

    /// <summary>
    /// An open device. SharpPcap's capture thread queues the frames that ReceivePacket hands out; its own
    /// blocking read waits half a second whatever the read timeout, too long for Break to be seen.
    /// </summary>
    public sealed class PacketCommunicator : IDisposable
    {
        private readonly LibPcapLiveDevice _device;
        private readonly DeviceConfiguration _configuration;
        private readonly string _filter;
        private readonly int _readTimeout;
        private readonly BlockingCollection<Packet> _received = new BlockingCollection<Packet>();
        private volatile bool _break;

        internal PacketCommunicator(LibPcapLiveDevice device, int snapshotLength, PacketDeviceOpenAttributes attributes, int readTimeout, PhysicalAddress mac)
        {
            _device = device;
            _readTimeout = readTimeout;
            _configuration = new DeviceConfiguration
            {
                Snaplen = snapshotLength,
                ReadTimeout = readTimeout,
                Mode = attributes.HasFlag(PacketDeviceOpenAttributes.Promiscuous) ? DeviceModes.Promiscuous : DeviceModes.None
            };
            // libpcap on Linux has no such mode; a filter on the device's own source MAC keeps its frames out.
            if (attributes.HasFlag(PacketDeviceOpenAttributes.NoCaptureLocal) && mac != null)
                _filter = "not ether src " + string.Join(":", mac.GetAddressBytes().Select(b => b.ToString("x2")));
            Activate();
        }

        /// <summary>
        /// Opens the device and starts capturing; Close drops the OnPacketArrival handlers, so they are set here.
        /// </summary>
        private void Activate()
        {
            _device.Open(_configuration);
            if (_filter != null)
                _device.Filter = _filter;
            _device.OnPacketArrival -= Arrived;
            _device.OnPacketArrival += Arrived;
            _device.StartCapture();
        }

        private void Arrived(object sender, PacketCapture capture)
        {
            _received.Add(new Packet(capture.Data.ToArray(), capture.Header.Timeval.Date, (DataLinkKind)(int)_device.LinkType));
        }

        /// <summary>
        /// Ok with the next frame, Timeout when none came within the read timeout, BreakLoop once after Break.
        /// </summary>
        public PacketCommunicatorReceiveResult ReceivePacket(out Packet packet)
        {
            packet = null;
            if (_break)
            {
                _break = false;
                return PacketCommunicatorReceiveResult.BreakLoop;
            }
            return _received.TryTake(out packet, _readTimeout) ? PacketCommunicatorReceiveResult.Ok : PacketCommunicatorReceiveResult.Timeout;
        }

        public void SendPacket(Packet packet)
        {
            _device.SendPacket(packet.Buffer);
        }

        public void Break()
        {
            _break = true;
        }

        /// <summary>
        /// libpcap takes a buffer size only before a capture starts, so the device is opened again with it.
        /// </summary>
        public void SetKernelBufferSize(int size)
        {
            _configuration.BufferSize = size;
            _device.Close();
            Activate();
        }

        public void Dispose()
        {
            _device.Close();
        }
    }
}

namespace PcapDotNet.Core.Extensions
{
    public static class LivePacketDeviceExtensions
    {
        /// <summary>
        /// On Linux a network interface is named as its capture device (lo, eth0).
        /// </summary>
        public static NetworkInterface GetNetworkInterface(this LivePacketDevice device)
        {
            return NetworkInterface.GetAllNetworkInterfaces().FirstOrDefault(n => n.Name == device.Name);
        }

        public static MacAddress GetMacAddress(this LivePacketDevice device)
        {
            var bytes = device.PhysicalAddress?.GetAddressBytes();
            if (bytes == null || bytes.Length != 6)
                throw new InvalidOperationException("Device " + device.Name + " has no MAC address.");
            return MacAddress.Read(bytes, 0);
        }
    }
}
