using KVM.Protocol.EnumCollection;
using KVM.Utilities;
using System.Collections.Generic;

namespace KVM.Protocol.ControlProtocolCommands.InformRequest
{
    /// <summary>
    /// Informs a extender about a request to give the device list.
    /// </summary>
    public class InformRequestGetDeviceListCommand : InformRequestBaseCommand
    {
        /// <summary>
        /// Gets or sets the page no.
        /// </summary>
        /// <value>
        /// The page no.
        /// </value>
        public uint PageNo { get; set; }
        public uint FilterLength { get; set; }
        public string FilterText { get; set; }

        public InformRequestGetDeviceListCommand() { }

        /// <summary>
        /// Gets the command type.
        /// </summary>
        /// <value>
        /// The command type.
        /// </value>
        public override ushort SubCommand => (ushort)InformRequestSubCommandType.GetDeviceList;

        /// <summary>
        /// Deserializes the specified remaining bytes.
        /// </summary>
        /// <param name="byt">The remaining bytes.</param>
        /// <returns>Remaining bytes</returns>
        public override IEnumerable<byte> Deserialize(IEnumerable<byte> byt)
        {
            var bytStream = new ByteStream(base.Deserialize(byt));

            PageNo = bytStream.ReadUInt32();

            // The filter is optional. When fewer than 4 bytes follow the page number, it is
            // skipped and FilterLength keeps its previous value.
            try
            {
                var remainingBytes = bytStream.RemainingBytes();

                if (remainingBytes != null && remainingBytes.Count >= 4)
                {
                    var filterStream = new ByteStream(remainingBytes);

                    FilterLength = filterStream.ReadUInt32();

                    if (FilterLength > 0)
                    {
                        // The cast to byte limits the read to 255 characters. For example, a
                        // length of 300 reads 44.
                        FilterText = filterStream.ReadString((byte)FilterLength);
                    }
                }
            }
            catch (System.Exception exc)
            {
                Logger.Error("Unexpected error when reading filter text!", exc);
            }
            return null;
        }
    }
}
