using KVM.Protocol.Commands;
using KVM.Protocol.EnumCollection;
using KVM.Utilities;
using System.Collections.Generic;

namespace KVM.Protocol.ControlProtocolCommands.InformRequest
{
    public class InformRequestDeviceSelectCommand : InformRequestBaseCommand
    {
        /// <summary>
        /// Gets or sets the page no.
        /// </summary>
        /// <value>
        /// The page no.
        /// </value>
        public uint PageNo { get; set; }

        /// <summary>
        /// Gets or sets the device index.
        /// </summary>
        /// <value>
        /// The device index.
        /// </value>
        public uint DeviceIndex { get; set; }

        /// <summary>
        /// Index of MGS in dual mode
        /// </summary>
        public byte MGSIndex { get; set; }

        public InformRequestDeviceSelectCommand() { }

        /// <summary>
        /// Gets the command type.
        /// </summary>
        /// <value>
        /// The command type.
        /// </value>
        public override ushort SubCommand => (ushort)InformRequestSubCommandType.DeviceSelect;

        /// <summary>
        /// Deserializes the specified remaining bytes.
        /// </summary>
        /// <param name="byt">The remaining bytes.</param>
        /// <returns></returns>
        public override IEnumerable<byte> Deserialize(IEnumerable<byte> byt)
        {
            var bytStream = new ByteStream(base.Deserialize(byt));
            PageNo = bytStream.ReadUInt32();
            DeviceIndex = bytStream.ReadUInt32();

            // The MGS index is optional. If fewer than 4 bytes remain, it keeps its previous
            // value.
            if (bytStream.RemainingBytes().Count >= 4)
            {
                MGSIndex = (byte)bytStream.ReadUInt32();
            }

            return null;
        }
    }
}
