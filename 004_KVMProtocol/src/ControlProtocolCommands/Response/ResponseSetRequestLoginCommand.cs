using KVM.Protocol.EnumCollection;
using KVM.Utilities;
using System.Collections.Generic;

namespace KVM.Protocol.ControlProtocolCommands.Response
{
    /// <summary>
    /// Represents the response command for the login process to a extender
    /// </summary>
    public class ResponseSetRequestLoginCommand : ResponseBaseCommand
    {
        /// <summary>
        /// Gets or sets the username.
        /// </summary>
        /// <value>
        /// The username.
        /// </value>
        public string User { get; set; }

        /// <summary>
        /// Gets or sets the hashed password.
        /// </summary>
        /// <value>
        /// The hashed password.
        /// </value>
        public string HashedPassword { get; set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="ResponseSetRequestLoginCommand"/> class.
        /// </summary>
        public ResponseSetRequestLoginCommand() { }

        /// <summary>
        /// Gets the sub command.
        /// </summary>
        /// <value>
        /// The command type.
        /// </value>
        public override ushort SubCommand { get => (ushort)ResponseSubCommandType.Login; }

        /// <summary>
        /// Deserializes the specified remaining bytes.
        /// </summary>
        /// <param name="byt">The remaining bytes.</param>
        /// <returns></returns>
        public override IEnumerable<byte> Deserialize(IEnumerable<byte> byt)
        {
            // The user name and the hashed password each take a fixed 16-byte field in this order.
            // The password is read through its own hashed-password reader, not as plain text.
            var bytStream = new ByteStream(base.Deserialize(byt));

            User = bytStream.ReadString(16);

            HashedPassword = bytStream.ReadHashedPassword(16);
            
            // Returns null, so any bytes after the 32-byte body are ignored.
            return null;
        }
    }
}
