/*
 * Carries a local update exchange made of an update header type, a 32-bit header parameter, and an
 * optional data buffer. Unlike the base, GetBytes is overridden, so this command can be
 * serialized: it writes the type and parameter as 32-bit words, then the buffer bytes. Deserialize
 * reads the same two words after the base has consumed the sub-command. Only a checksum response
 * fills DataBuffer from the payload. Every other type, listed or not, leaves DataBuffer as it was,
 * so a reused instance keeps its previous buffer.
 */
using KVM.Protocol.EnumCollection;
using KVM.Utilities;
using System.Collections.Generic;
using System.Linq;

namespace KVM.Protocol.ControlProtocolCommands.InformRequest
{
    public class InformRequestLocalUpdate : InformRequestBaseCommand
    {
        /// <summary>
        /// Gets or sets the HDR type.
        /// </summary>
        /// <value>
        /// The type of the HDR.
        /// </value>
        public UpdateHDRType HdrType { get; set; }

        /// <summary>
        /// Gets or sets the HDR parameter.
        /// </summary>
        /// <value>
        /// The HDR param.
        /// </value>
        public uint HdrParam { get; set; }

        /// <summary>
        /// Gets or sets the data buffer.
        /// </summary>
        /// <value>
        /// The data buffer.
        /// </value>
        public ICollection<byte> DataBuffer { get; set; }

        public InformRequestLocalUpdate() { }
        /// <summary>
        /// Stores the given collection reference itself, so later changes to it show up in
        /// GetBytes.
        /// </summary>
        public InformRequestLocalUpdate(UpdateHDRType hdrType, uint hdrParam, ICollection<byte> dataBuffer)
        {
            HdrType = hdrType;
            HdrParam = hdrParam;
            DataBuffer = dataBuffer;
        }

        public override ushort SubCommand => (ushort)InformRequestSubCommandType.LOCAL_UPDATE;

        public override ICollection<byte> GetBytes()
        {
            ByteStream bytStream = new ByteStream();
            bytStream.WriteUInt32((uint)HdrType, false);
            bytStream.WriteUInt32(HdrParam, false);
            // With a null buffer, only the two header words are written.
            if (DataBuffer != null)
            {
                foreach (var buffer in DataBuffer)
                {
                    bytStream.Write(buffer);
                }
            }
            return bytStream.GetBytes();
        }

        public override IEnumerable<byte> Deserialize(IEnumerable<byte> byt)
        {
            var bytStream = new ByteStream(base.Deserialize(byt));

            HdrType = (UpdateHDRType)bytStream.ReadUInt32();
            HdrParam = bytStream.ReadUInt32();

            // Only UPDATE_HDR_CHECKSUM_RESP reads beyond the header; the other cases are no-ops.
            switch (HdrType)
            {
                case UpdateHDRType.UPDATE_HDR_CHECKSUM_RESP:
                    // Takes at most 16 bytes; a shorter remainder gives a shorter buffer instead
                    // of an error.
                    DataBuffer = new List<byte>(bytStream.RemainingBytes().Take(16));
                    break;
                case UpdateHDRType.UPDATE_HDR_DATA_RESP:
                    break;
                case UpdateHDRType.UPDATE_HDR_ERASE_PROGRESS:
                    break;
                case UpdateHDRType.UPDATE_HDR_ERASE_REQ:
                    break;
                case UpdateHDRType.UPDATE_HDR_ERASE_RESP:
                    break;
                case UpdateHDRType.UPDATE_HDR_REBOOT_REQ:
                    break;
                case UpdateHDRType.UPDATE_HDR_REBOOT_RESP:
                    break;
                case UpdateHDRType.UPDATE_HDR_VERSION_REQ:
                    break;
                case UpdateHDRType.UPDATE_HDR_VERSION_RESP:
                    break;
                case UpdateHDRType.UPDATE_HDR_CHECKSUM_REQ:
                    break;
            }

            return null;
        }
    }
}
