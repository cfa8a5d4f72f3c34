using KVM.Protocol.EnumCollection;
using KVM.Utilities;
using System.Collections.Generic;

namespace KVM.Protocol.ControlProtocolCommands.InformRequest
{
    /// <summary>
    /// With this command the device can receive the user list of AnyView manager.
    /// </summary>
    public class InformRequestGetUserListCommand : InformRequestBaseCommand
    {
        /// <summary>
        /// Gets or sets the page no.
        /// </summary>
        /// <value>
        /// The page no.
        /// </value>
        public uint PageNo { get; set; }

        public InformRequestGetUserListCommand() { }

        /// <summary>
        /// Gets the command type.
        /// </summary>
        /// <value>
        /// The command type.
        /// </value>
        public override ushort SubCommand => (ushort)InformRequestSubCommandType.GetUserList;

        /// <summary>
        /// Deserializes the specified remaining bytes.
        /// </summary>
        /// <param name="byt">The remaining bytes.</param>
        /// <returns></returns>
        public override IEnumerable<byte> Deserialize(IEnumerable<byte> byt)
        {
            // The whole payload is a single 32-bit page number. Any extra bytes are ignored.
            var bytStream = new ByteStream(base.Deserialize(byt));

            PageNo = bytStream.ReadUInt32();

            return null;
        }
    }
}
