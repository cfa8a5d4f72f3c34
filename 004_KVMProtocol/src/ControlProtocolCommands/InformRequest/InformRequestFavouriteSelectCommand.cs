/*
 * Parses a favourite-select inform request made of four 32-bit words after the sub-command. FavNo
 * keeps the full value, while the other three are narrowed to bytes.
 */
using KVM.Protocol.EnumCollection;
using KVM.Utilities;
using System.Collections.Generic;

namespace KVM.Protocol.ControlProtocolCommands.InformRequest
{
    public class InformRequestFavouriteSelectCommand : InformRequestBaseCommand
    {
        public uint FavNo { get; set; }
        public byte MGSIndex { get; set; }
        public byte ConType { get; set; }
        public byte FavMode { get; set; }

        public InformRequestFavouriteSelectCommand() { }

        public override ushort SubCommand => (ushort)InformRequestSubCommandType.FavouriteSelect;

        public override IEnumerable<byte> Deserialize(IEnumerable<byte> byt)
        {
            var bytStream = new ByteStream(base.Deserialize(byt));
            FavNo = bytStream.ReadUInt32();
            // The cast keeps only the low 8 bits, so a word of 0x00000102 gives 2.
            MGSIndex = (byte)bytStream.ReadUInt32();
            ConType = (byte)bytStream.ReadUInt32();
            FavMode = (byte)bytStream.ReadUInt32();
            return null;
        }
    }
}
