using KVM.Protocol.EnumCollection;
using KVM.Utilities;
using System.Collections.Generic;

namespace KVM.Protocol.ControlProtocolCommands.InformRequest
{
    public class InformRequestGetShareListCommand : InformRequestBaseCommand
    {
        /// <summary>
        /// Gets or sets the page no.
        /// </summary>
        /// <value>
        /// The page no.
        /// </value>
        public uint PageNo { get; set; }

        /// <summary>
        /// Gets or sets the mode.
        /// </summary>
        /// <value>
        /// The mode.
        /// </value>
        public SharelistMode Mode { get; set; }

        public uint FilterLength { get; set; }
        public string FilterText { get; set; }

        public uint MulticastLocal { get; set; }

        public InformRequestGetShareListCommand() { }

        /// <summary>
        /// Gets the command type.
        /// </summary>
        /// <value>
        /// The command type.
        /// </value>
        public override ushort SubCommand => (ushort)InformRequestSubCommandType.GetShareList;

        /// <summary>
        /// Deserializes the specified remaining bytes.
        /// </summary>
        /// <param name="byt">The remaining bytes.</param>
        /// <returns></returns>
        public override IEnumerable<byte> Deserialize(IEnumerable<byte> byt)
        {
            var bytStream = new ByteStream(base.Deserialize(byt));

            PageNo = bytStream.ReadUInt32();
            // The mode arrives as a 32-bit word but is cast through ushort, so its high 16 bits
            // are dropped.
            Mode = (SharelistMode)(ushort)bytStream.ReadUInt32();

            try
            {
                FilterLength = bytStream.ReadUInt32();

                if (FilterLength > 0)
                {
                    FilterText = bytStream.ReadString((byte)FilterLength);
                }
                else
                    bytStream.Skip(4);
            }
            catch (System.Exception exc)
            {
                Logger.Error("Unexpected error when reading filter text!", exc);
            }

            // Read with reversed byte order. A zero value leaves MulticastLocal unchanged.
            uint temp = bytStream.ReadUInt32Reversed();
            if (temp > 0) MulticastLocal = temp;

            return null;
        }
    }
}
