/*
 * Adds the writing side of ByteStream. A stream built with the parameterless constructor appends
 * values to its list in big-endian order. GetBytes returns that list itself, not a copy, so later
 * writes show up in it.
 */
using System;
using System.Linq;
using System.Text;
using System.Collections.Generic;

namespace KVM.Utilities
{
    public partial class ByteStream
    {
        //constructor
        public ByteStream()
        {
            _bytes = new List<byte>();
        }

        //methods
        public void WriteByte(byte b)
        {
            _bytes.Add(b);
        }

        /// <summary>
        /// Writing multiple bytes
        /// </summary>
        /// <param name="b"></param>
        public void WriteBytes(IEnumerable<byte> b)
        {
            _bytes.AddRange(b);
        }

        public void WriteUInt16(UInt16 i)
        {
            // BitConverter gives host byte order, and reversing it on little-endian hosts yields
            // big-endian: 0x1234 is written as 12 34.
            if (BitConverter.IsLittleEndian)
                _bytes.AddRange(BitConverter.GetBytes(i).Reverse());
            else
                _bytes.AddRange(BitConverter.GetBytes(i));
        }

        public void WriteUInt32(UInt32 i, bool isAlreadyBigEndian = false)
        {
            // With isAlreadyBigEndian set, the bytes go out in host order without reversal:
            // 0x12345678 on a little-endian host becomes 78 56 34 12.
            if (BitConverter.IsLittleEndian && !isAlreadyBigEndian)
                _bytes.AddRange(BitConverter.GetBytes(i).Reverse());
            else
                _bytes.AddRange(BitConverter.GetBytes(i));
        }

        public void WriteUInt64(UInt64 i)
        {
            if (BitConverter.IsLittleEndian)
                _bytes.AddRange(BitConverter.GetBytes(i).Reverse());
            else
                _bytes.AddRange(BitConverter.GetBytes(i));
        }

        public void WriteString(string str, int length)
        {
            // Short strings are padded with NULs up to length, but longer ones are not cut. ASCII
            // encoding turns non-ASCII characters into '?'.
            _bytes.AddRange(Encoding.ASCII.GetBytes(str.PadRight(length, '\0')));
        }

        /// <summary>
        /// Writes exactly length characters, one byte each as 8-bit (Latin-1) text: a shorter
        /// string is padded with NULs, a longer one is cut. ReadString reads it back.
        /// </summary>
        public void WriteBigAscii(string str, int length)
        {
            _bytes.AddRange(Encoding.Latin1.GetBytes(str.PadRight(length, '\0').Substring(0, length)));
        }

        public void Write(byte b)
        {
            WriteByte(b);
        }

        public void Write(ushort i)
        {
            WriteUInt16(i);
        }

        public void Write(uint i)
        {
            WriteUInt32(i);
        }

        public void Write(ulong l)
        {
            WriteUInt64(l);
        }

        public void Write(string s, int length = 0)
        {
            // A length of zero or less writes the string at its own length, with no padding.
            WriteString(s, length > 0 ? length : s.Length);
        }

        public ICollection<byte> GetBytes()
        {
            return _bytes;
        }
    }
}
