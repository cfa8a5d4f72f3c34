using KVM.Protocol.EnumCollection;
using KVM.Utilities;
using System;
using System.Collections.Generic;

namespace KVM.Protocol.ControlProtocolCommands.InformRequest
{
    /// <summary>
    /// Parses like the device list request: a page number, then an optional length-prefixed filter.
    /// </summary>
    class InformRequestGetVirtualMachineListCommand : InformRequestBaseCommand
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

        public InformRequestGetVirtualMachineListCommand() { }

        /// <summary>
        /// Gets the command type.
        /// </summary>
        /// <value>
        /// The command type.
        /// </value>
        public override ushort SubCommand => (ushort)InformRequestSubCommandType.GetVirtualMachineList;

        /// <summary>
        /// Deserializes the specified remaining bytes.
        /// </summary>
        /// <param name="byt">The remaining bytes.</param>
        /// <returns></returns>
        public override IEnumerable<byte> Deserialize(IEnumerable<byte> byt)
        {
            var bytStream = new ByteStream(base.Deserialize(byt));

            PageNo = bytStream.ReadUInt32();

            try
            {
                var remainingBytes = bytStream.RemainingBytes();

                if (remainingBytes != null && remainingBytes.Count >= 4)
                {
                    var filterStream = new ByteStream(remainingBytes);

                    FilterLength = filterStream.ReadUInt32();

                    if (FilterLength > 0)
                    {
                        // The byte cast means a length of 256 or more wraps. For example, 260
                        // reads 4 characters.
                        FilterText = filterStream.ReadString((byte)FilterLength);
                    }
                }
            }
            catch (Exception exc)
            {
                Logger.Error("Unexpected error when reading filter text!", exc);
            }

            return null;
        }
    }
}
