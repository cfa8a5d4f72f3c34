/*
 * Reads big-endian values from a private copy of the input bytes. An enumerator kept one step
 * ahead holds the next unread byte in Current, and _idx holds that byte's index. Each Read method
 * takes Current, advances, and returns the assembled value. RemainingBytes slices the list from
 * _idx.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace KVM.Utilities
{
    public sealed partial class ByteStream : IDisposable
    {
        readonly List<byte> _bytes;
        IEnumerator<byte> _pos;
        int _idx;
        bool _invalid;

        /// <summary>
        /// Advancing here puts the first byte in Current and leaves _idx at 0.
        /// </summary>
        public ByteStream(IEnumerable<byte> bytes)
        {
            _bytes = bytes.ToList();
            _pos = _bytes.GetEnumerator();
            _idx = -1;
            MoveAndCheck();
        }

        public ICollection<byte> Skip(int count)
        {
            for (int i = 0; i < count; i++)
            {
                ReadByte();
            }

            return RemainingBytes();
        }

        public byte ReadByte()
        {
            byte ret = _pos.Current;
            MoveNext();

            return ret;
        }

        public ushort ReadUInt16()
        {
            byte first = _pos.Current;
            MoveAndCheck();
            // Big-endian: the bytes 0x12, 0x34 give 0x1234.
            ushort ret = (ushort)((first << 8) | _pos.Current);
            MoveNext();

            return ret;
        }

        public uint ReadUInt32()
        {
            int b1 = _pos.Current;
            MoveAndCheck();
            // The bytes 12 34 56 78 build up 0x12345678. The int shift may set the sign bit, but
            // the final cast to uint keeps the bits.
            int b2 = (b1 << 8) | _pos.Current;
            MoveAndCheck();
            int b3 = (b2 << 8) | _pos.Current;
            MoveAndCheck();
            int b4 = (b3 << 8) | _pos.Current;
            MoveNext();

            return (uint)b4;
        }

        public ulong ReadUInt64()
        {
            ulong ul1 = ReadUInt32();
            ulong ul2 = ReadUInt32();

            return (ul1 << 32) | ul2;
        }

        public uint ReadUInt32Reversed()
        {
            byte[] b = BitConverter.GetBytes(ReadUInt32());
            // Reversing swaps the byte order on any host, so the bytes 12 34 56 78 give
            // 0x78563412.
            byte[] br = b.Reverse().ToArray();
            return BitConverter.ToUInt32(br, 0);
        }

        public string ReadHashedPassword(int length)
        {
            byte[] pw = new byte[length];
            for (int i = 0; i < length; i++)
            {
                pw[i] = ReadByte();
            }
            // Produces uppercase hex without separators: the bytes 0xAB, 0x01 give "AB01".
            return BitConverter.ToString(pw).Replace("-", "");
        }

        public UInt64 ReadMACAddress()
        {
            uint highWord = ReadUInt32();
            // Reads 8 bytes and drops the first two: 00 00 AA BB CC DD EE FF gives 0xAABBCCDDEEFF.
            return ((ulong)(highWord & 0xffff) << 32) | ReadUInt32();
        }

        public string ReadString(byte length)
        {
            var sb = new StringBuilder();

            bool afterNul = false;

            // Exactly length bytes are consumed even after a NUL, so reading stays aligned with
            // the fixed-size field.
            for (byte i = 0; i < length; i++)
            {
                CheckValid();

                if (_pos.Current == '\0')
                    afterNul = true;

                if (!afterNul) //nach \0 kommen noch Zeichen, die nicht wirklich zum PW zählen
                    sb.Append(Convert.ToChar(_pos.Current));

                MoveNext();
            }

            return sb.Replace("\0", string.Empty).ToString();
        }

        /// <summary>
        /// The slice includes the current, unread byte, because _idx points at it.
        /// </summary>
        public ICollection<byte> RemainingBytes()
        {
            return _bytes.Skip(_idx).ToList(); //Wenn keine ungültigen Bytes folgen, sind alle übrigen valid
        }
        void CheckValid()
        {
        }

        /// <summary>
        /// _idx and the enumerator must move together, or RemainingBytes returns the wrong slice.
        /// </summary>
        void MoveNext()
        {
            _idx++;
            _invalid = !_pos.MoveNext();
        }

        void MoveAndCheck()
        {
            MoveNext();
            CheckValid();
        }
    }
}
