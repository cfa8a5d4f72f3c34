/*
 * Legacy command of type COPY_SPI_BLOCK_CMD. GetPayload writes the PC MAC, destination, source,
 * block and reboot values for sending, and Deserialize reads destination, source and block back
 * from the bytes the base class leaves after its own header.
 */
using System.Collections.Generic;
using KVM.Protocol.Commands.Factory;
using KVM.Utilities;

namespace KVM.Protocol.Commands.MVX.Update
{
    internal class CopySpiBlockSwitchingCommand : LegacyControlProtocolCommand
    {
        ulong pcmac;

        uint dest;
        uint src;
        uint block;
        uint reboot = 0;

        public ulong Pcmac
        {
            get { return pcmac; }
            set { pcmac = value; }
        }
        public uint Dest
        {
            get { return dest; }
            set { dest = value; }
        }
        public uint Src
        {
            get { return src; }
            set { src = value; }
        }
        public uint Block
        {
            get { return block; }
            set { block = value; }
        }
        public uint Reboot
        {
            get { return reboot; }
            set { reboot = value; }
        }

        public override CpuCommandType CommandType
        {
            get { return CpuCommandType.COPY_SPI_BLOCK_CMD; }
        }

        /// <summary>
        /// Keeps its own copy of the MAC because GetPayload writes it at the start of the payload;
        /// reboot stays 0 unless it is set.
        /// </summary>
        public CopySpiBlockSwitchingCommand(KvmCommandFactoryType factoryType, ulong pcMac)
            : base(factoryType, pcMac)
        {
            pcmac = pcMac;
        }

        /// <summary>
        /// Lets the object be created empty before Deserialize fills it.
        /// </summary>
        public CopySpiBlockSwitchingCommand()
        {
        }

        public override IEnumerable<byte> Deserialize(IEnumerable<byte> byt)
        {
            // Only dest, src and block are read, so pcmac and reboot keep whatever they held; null
            // is returned, leaving no bytes for the caller.
            var stream = new ByteStream(base.Deserialize(byt));

            dest = stream.ReadUInt32();
            src = stream.ReadUInt32();
            block = stream.ReadUInt32();
            return null;
        }

        /// <summary>
        /// A 64-bit MAC is followed by six UInt32 values, the fourth and sixth always zero; for
        /// example, reboot = 1 lands in the fifth.
        /// </summary>
        protected override ICollection<byte> GetPayload()
        {
            var stream = new ByteStream();
            stream.WriteUInt64(pcmac);
            stream.WriteUInt32(dest, false);
            stream.WriteUInt32(src, false);
            stream.WriteUInt32(block, false);
            stream.WriteUInt32(0, false);
            stream.WriteUInt32(reboot, false);
            stream.WriteUInt32(0, false);
            return stream.GetBytes();
        }
    }
}
