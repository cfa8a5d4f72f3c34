/*
 * Checks that ByteStream writes values big-endian and reads them back in the same order, and that
 * reads past the end return zero instead of throwing.
 */
using System.Linq;
using KVM.Utilities;
using Xunit;

namespace KVM.Tests.Utilities
{
    public class ByteStreamTests
    {
        [Fact]
        public void ValuesWrittenBigEndianAreReadBack()
        {
            var w = new ByteStream();
            w.WriteUInt16(0x1234);
            w.WriteUInt32(0xA1B2C3D4);
            w.WriteUInt64(0x0102030405060708);
            // With the flag set, the value is written in reversed byte order: 0x0100007F comes out
            // as 7F 00 00 01.
            w.WriteUInt32(0x0100007F, true);
            // "ab" is padded with zero bytes to a fixed length of 4.
            w.WriteString("ab", 4);
            w.WriteUInt64(0x0000AABBCCDDEEFF);

            Assert.Equal(new byte[] { 0x12, 0x34, 0xA1, 0xB2, 0xC3, 0xD4 }, w.GetBytes().Take(6));
            // Offset 14 is 2 + 4 + 8 bytes, the length of the first three values.
            Assert.Equal(new byte[] { 0x7F, 0x00, 0x00, 0x01, 0x61, 0x62, 0x00, 0x00 }, w.GetBytes().Skip(14).Take(8));

            var r = new ByteStream(w.GetBytes());
            Assert.Equal(0x1234, r.ReadUInt16());
            Assert.Equal(0xA1B2C3D4, r.ReadUInt32());
            Assert.Equal(0x0102030405060708UL, r.ReadUInt64());
            Assert.Equal(0x0100007FU, r.ReadUInt32Reversed());
            Assert.Equal("ab", r.ReadString(4));
            // ReadMACAddress consumes the 8 bytes written by WriteUInt64, so nothing is left after
            // it.
            Assert.Equal(0xAABBCCDDEEFFUL, r.ReadMACAddress());
            Assert.Empty(r.RemainingBytes());
        }

        [Fact]
        public void ReadPastTheEndGivesZeroAndDoesNotThrow()
        {
            var r = new ByteStream(new byte[] { 0xAB, 0x01 });
            // Two bytes come back as uppercase hex with no separator.
            Assert.Equal("AB01", r.ReadHashedPassword(2));
            // Both bytes are already consumed, so this read and the next run past the end and give
            // 0.
            Assert.Equal(0U, r.ReadUInt32());
            Assert.Equal(0, r.ReadByte());
        }
    }
}
