using KVM.Utilities;
using System;
using System.Collections.Generic;

namespace KVM.Protocol.ControlProtocolCommands.InformRequest
{
    /// <summary>
    /// Base command for all commands requesting information from extenders.
    /// </summary>
    public class InformRequestBaseCommand : BaseControlProtocolCommand
    {
        /// <summary>
        /// Set only by Deserialize. Subclasses override SubCommand with a fixed value instead.
        /// </summary>
        private ushort _subCommand;

        /// <summary>
        /// Gets the cpu command code.
        /// </summary>
        /// <value>
        /// The command type.
        /// </value>
        public override KVM.Protocol.Commands.CpuCommandType CpuCommand => KVM.Protocol.Commands.CpuCommandType.INFORM_REQUEST;

        /// <summary>
        /// Gets the sub command code.
        /// </summary>
        /// <value>
        /// The sub command type.
        /// </value>
        public override ushort SubCommand => _subCommand;

        /// <summary>
        /// Deserializes the specified remaining bytes.
        /// </summary>
        /// <param name="byt">The remaining bytes.</param>
        /// <returns></returns>
        public override IEnumerable<byte> Deserialize(IEnumerable<byte> byt)
        {
            var byteStream = new ByteStream(byt);
            _subCommand = byteStream.ReadUInt16();
            return byteStream.RemainingBytes();
        }

        /// <summary>
        /// Returns a byte array containing all payload data for this command. Since this
        /// is a Request command from Device to Extender there is no need to implement 
        /// this method.
        /// </summary>
        /// <returns>
        /// List of bytes the represent the command in binary form.
        /// </returns>
        /// <exception cref="NotSupportedException"></exception>
        public override ICollection<byte> GetBytes()
        {
            throw new NotSupportedException();
        }
    }
}
