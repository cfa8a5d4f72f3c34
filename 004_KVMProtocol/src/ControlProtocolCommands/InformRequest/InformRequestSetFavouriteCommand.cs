/*
 * Parses a set-favourite inform request as four 32-bit words: favourite number, page number,
 * device index and mode. The words are read from the bytes the base Deserialize returns.
 */
using KVM.Protocol.EnumCollection;
using System.Collections.Generic;
using KVM.Utilities;


namespace KVM.Protocol.ControlProtocolCommands.InformRequest
{
    public class InformRequestSetFavouriteCommand : InformRequestBaseCommand
    {
        public uint FavNo { get; set; }


        public uint PageNo { get; set; }
        public uint DevIdx { get; set; }

        public byte FavMode { get; set; }

        public InformRequestSetFavouriteCommand()
        {
        }

        public override ushort SubCommand => (ushort)InformRequestSubCommandType.SetFavourite;

        public override IEnumerable<byte> Deserialize(IEnumerable<byte> byt)
        {
            ByteStream stream = new ByteStream(base.Deserialize(byt));
            FavNo = stream.ReadUInt32();
            PageNo = stream.ReadUInt32();
            DevIdx = stream.ReadUInt32();
            // Only the low byte of the fourth word is kept: a word of 258 gives mode 2.
            FavMode = (byte) stream.ReadUInt32();
            return null;
        }
    }
}
