/*
 * Carries a 64-byte device ping record: a sender MAC, a 16-byte name, status, user and hardware
 * words, version and group, multihead and saved-version words, two zero-filled words and a partner
 * MAC. Deserialize fills the properties from that layout and GetBytes writes them back in the same
 * order. The flag properties only test single bits of Status and Hardware. ToString builds a
 * framed text block from Name and, when bit 0 of Status is set, PartnerMac.
 */
using System;
using System.Collections.Generic;
using System.Text;
using KVM.Utilities;

namespace KVM.Protocol.Commands.MVX
{
    public class CpuPingCommand : MVXCpuCommand
    {
        public string Name { get; set; }

        public uint Status { get; set; }

        /// <summary>
        /// Bit 0 of Status; ToString uses it to choose between the partner line and the
        /// not-connected line.
        /// </summary>
        public bool IsConnected => (Status & 0x00000001) != 0;

        public bool IsUsb => (Status & 0x00000004) != 0;

        public uint User { get; set; }

        public uint Hardware { get; set; }

        public bool IsRemote => (Hardware & 0x00000040) != 0;

        public ushort Version { get; set; }

        public ushort Group { get; set; }

        public uint Reserved { get; set; }

        public uint Multihead { get; set; }

        public uint SavedVersion { get; set; }

        public UInt64 SenderMac { get; set; }

        public UInt64 PartnerMac { get; set; }


        public override CpuCommandType CommandType => CpuCommandType.PING_FROM_LOCAL;

        public override string ToString()
        {
            StringBuilder builder = new StringBuilder();
            builder.AppendFormat("=== {0} ==={1}", Name, Environment.NewLine);
            // PartnerMac is printed in hex with at least six digits, so a value of 0xAB prints as
            // 0000AB.
            if (IsConnected)
                builder.AppendFormat("+   Partner: {0:X6}    +{1}", PartnerMac, Environment.NewLine);
            else builder.AppendLine("+   <Not Connected>    +");

            // The rule is 8 + Name.Length characters long to match the header, since "=== " and "
            // ===" add four each: for Name "PC1" both are 11 characters. Name must be set before
            // calling, because Name.Length is read here.
            builder.AppendLine(new string('=', 8 + Name.Length));
            return builder.ToString();
        }

        #region Overrides of BaseMVXCpuCommand

        /// <summary>
        /// Reads the MAC words, the fields and the skipped words in the order GetBytes writes them,
        /// and returns null, so no trailing bytes are handed back to the caller.
        /// </summary>
        public override IEnumerable<byte> Deserialize(IEnumerable<byte> byt)
        {
            var stream = new ByteStream(byt);

            var high   = stream.ReadUInt32();
			var low   = stream.ReadUInt32();
			// Only the low 16 bits of the first word belong to the 48-bit MAC: with high
			// 0x12345678 and low 0x9ABCDEF0 the result is 0x56789ABCDEF0.
			high &= 0xFFFF;
			SenderMac = high;
			SenderMac <<= 32;
			SenderMac |= low;



			Name = stream.ReadString(16);
            Status = stream.ReadUInt32();
            User = stream.ReadUInt32();
            Hardware = stream.ReadUInt32();

            Version = stream.ReadUInt16();
            Group = stream.ReadUInt16();
            // The word at offset +40 is read and discarded.
            stream.ReadUInt32();
            Multihead = stream.ReadUInt32();
            SavedVersion = stream.ReadUInt32();
            // Skips the word at +52 so the partner MAC is read from +56.
            stream.ReadUInt32();

            // Same 16-bit masking as for the sender MAC.
            high = stream.ReadUInt32();
			low  = stream.ReadUInt32();
			high &= 0xFFFF;
			PartnerMac = high;
			PartnerMac <<= 32;
			PartnerMac |= low;

			return null;
        }

        public override ICollection<byte> GetBytes()
        {
            ByteStream stream = new ByteStream();
            /*
        Index:+0= Sender Ethernet-Address    DEVICE_MAC
        Index:+8= ASCII Device Name
        Index:+24= Status                    DEVICE_STATUS       uint32_t
        Index:+28= User                      DEVICE_USER         uint32_t
        Hardware:+32= Hardware               DEVICE_HARDWARE     uint32_t

        Index:+36= Version                   DEVICE_VERSION      uint16_t
        Index:+38= Group                     DEVICE_GROUP        uint16_t
        Index:+40= Features                                        uint32_t

        Index:+44= Multihead
        Index:+48= CPU Version
        
        Index:+52= unused
        Index:+56= Connected Partner-Address HOST_MAC
        */

            stream.WriteUInt64(SenderMac);
            stream.WriteString(Name, 16);
            stream.WriteUInt32(Status);
            stream.WriteUInt32(User);
            stream.WriteUInt32(Hardware);
            stream.WriteUInt16(Version);
            stream.WriteUInt16(Group);
            // Offsets +40 and +52 are written as zero words.
            stream.WriteUInt32(0);
            stream.WriteUInt32(Multihead);
            stream.WriteUInt32(SavedVersion);
            stream.WriteUInt32(0);
            stream.WriteUInt64(PartnerMac);


            return stream.GetBytes();
        }

        #endregion
    }

    internal class LocalPingCommand : CpuPingCommand
    {
        public override CpuCommandType CommandType => CpuCommandType.PING_FROM_LOCAL;
    }

    internal class RemotePingCommand : CpuPingCommand
    {
        public override CpuCommandType CommandType => CpuCommandType.PING_FROM_LOCAL;
    }
}
