// Stand-in for the packet types of PcapDotNet (PcapDotNet.Packets, .Packets.Ethernet, .Packets.Arp and
// PcapDotNet.Base), which is not served here. Only the types and members that 003_KVMNetwork calls, written
// from those calls: a frame as bytes, its Ethernet header and payload, and 48-bit MAC values.
using System;
using System.Collections;
using System.Collections.Generic;

namespace PcapDotNet.Base
{
    /// <summary>
    /// An unsigned 48-bit number, such as a MAC address.
    /// </summary>
    public struct UInt48
    {
        private readonly ulong _value;

        internal UInt48(ulong value)
        {
            _value = value & 0xFFFFFFFFFFFF;
        }

        public static implicit operator ulong(UInt48 value)
        {
            return value._value;
        }
    }
}

namespace PcapDotNet.Packets
{
    /// <summary>
    /// The link layer of a capture. Values are the libpcap DLT numbers, so other link types keep their own
    /// number.
    /// </summary>
    public enum DataLinkKind
    {
        Ethernet = 1
    }

    public struct DataLink
    {
        internal DataLink(DataLinkKind kind)
        {
            Kind = kind;
        }

        public DataLinkKind Kind { get; }
    }

    /// <summary>
    /// A window on a byte buffer.
    /// </summary>
    public class DataSegment : IEnumerable<byte>
    {
        private readonly byte[] _buffer;
        private readonly int _offset;

        internal DataSegment(byte[] buffer, int offset, int length)
        {
            _buffer = buffer;
            _offset = offset;
            Length = length;
        }

        public int Length { get; }

        public DataSegment Subsegment(int offset, int length)
        {
            if (offset < 0 || length < 0 || offset + length > Length)
                throw new ArgumentOutOfRangeException(nameof(offset));
            return new DataSegment(_buffer, _offset + offset, length);
        }

        public IEnumerator<byte> GetEnumerator()
        {
            for (var i = 0; i < Length; i++)
                yield return _buffer[_offset + i];
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }

    public class Datagram : DataSegment
    {
        internal Datagram(byte[] buffer, int offset, int length) : base(buffer, offset, length)
        {
        }
    }

    /// <summary>
    /// A captured or outgoing frame. The timestamp is not kept, since nothing reads it.
    /// </summary>
    public sealed class Packet
    {
        public Packet(byte[] data, DateTime timestamp, DataLinkKind dataLink)
        {
            Buffer = data;
            DataLink = new DataLink(dataLink);
        }

        internal byte[] Buffer { get; }

        public DataLink DataLink { get; }

        public Ethernet.EthernetDatagram Ethernet => new Ethernet.EthernetDatagram(Buffer);
    }
}

namespace PcapDotNet.Packets.Ethernet
{
    using PcapDotNet.Base;

    public struct MacAddress
    {
        private readonly UInt48 _value;

        internal MacAddress(ulong value)
        {
            _value = new UInt48(value);
        }

        /// <summary>
        /// Reads six bytes big-endian, as they stand on the wire.
        /// </summary>
        internal static MacAddress Read(byte[] bytes, int offset)
        {
            ulong value = 0;
            for (var i = 0; i < 6; i++)
                value = (value << 8) | bytes[offset + i];
            return new MacAddress(value);
        }

        public UInt48 ToValue()
        {
            return _value;
        }
    }

    /// <summary>
    /// An Ethernet frame: destination at bytes 0-5, source at 6-11, two type/length bytes, then the payload
    /// (everything after the 14-byte header, padding included).
    /// </summary>
    public sealed class EthernetDatagram : Datagram
    {
        private const int HeaderLength = 14;

        internal EthernetDatagram(byte[] frame) : base(frame, 0, frame.Length)
        {
            Destination = MacAddress.Read(frame, 0);
            Source = MacAddress.Read(frame, 6);
            Payload = new Datagram(frame, HeaderLength, Math.Max(0, frame.Length - HeaderLength));
        }

        public MacAddress Destination { get; }

        public MacAddress Source { get; }

        public Datagram Payload { get; }
    }
}

namespace PcapDotNet.Packets.Arp
{
    // 003 only names this namespace in a using; a namespace needs a type to be seen by other assemblies.
    internal static class ArpNamespace
    {
    }
}
