/*
 * Legacy command of type COPY_BITMAP_DATA_CMD that carries a destination, a checksum and a block
 * of data. Parsing keeps the stream itself, so the unread data becomes the tail of the payload
 * when the command is written again.
 */
using System.Collections.Generic;
using KVM.Protocol.Commands.Factory;
using KVM.Utilities;

namespace KVM.Protocol.Commands.MVX.Update
{
    internal class GetBitmapCaptDataCommand : LegacyControlProtocolCommand
    {
        uint dest;
        uint checksumm;
        ByteStream olink;

        public uint Checksumm
        {
            get { return checksumm; }
            set { checksumm = value; }
        }
        public uint Dest
        {
            get { return dest; }
            set { dest = value; }
        }
        public ByteStream Olink
        {
            get { return olink; }
            set { olink = value; }
        }
        ushort lenght;

        public ushort Lenght
        {
            get { return lenght; }
            set { lenght = value; }
        }

        public override CpuCommandType CommandType
        {
            get { return CpuCommandType.COPY_BITMAP_DATA_CMD; }
        }

        public GetBitmapCaptDataCommand() { }
        public GetBitmapCaptDataCommand(KvmCommandFactoryType factoryType, ulong pcMac)
            : base(factoryType, pcMac)
        {
        }

        public override IEnumerable<byte> Deserialize(IEnumerable<byte> byt)
        {
            // Reads directly from the given bytes without calling base.Deserialize: dest and
            // checksum come first, and the stream, now positioned after them, is stored as Olink.
            var stream = new ByteStream(byt);
            dest = stream.ReadUInt32();
            checksumm = stream.ReadUInt32();

            olink = stream;
            return null;
        }

        /// <summary>
        /// Olink must be set before this runs, since its remaining bytes follow dest and checksum.
        /// </summary>
        protected override ICollection<byte> GetPayload()
        {
            var stream = new ByteStream();
            stream.WriteUInt32(dest, false);
            stream.WriteUInt32(checksumm, false);
            stream.WriteBytes(olink.RemainingBytes());

            return stream.GetBytes();
        }
    }
}
