/*
 * Send-only legacy command of type VERSION_TRANSFERRED_CMD. Its payload is the PC MAC as 64 bits,
 * then the version as a UInt32, both fixed at construction, and Deserialize throws
 * NotSupportedException.
 */
using System;
using System.Collections.Generic;

namespace KVM.Protocol.Commands.MVX.Update
{
    using Factory;
    using Utilities;

    internal class VersionTransferredCommand : LegacyControlProtocolCommand
    {
        private readonly ulong _pcmac;
        private readonly uint _version;

        /// <summary>
        /// The MAC goes to the base class and is also kept here to lead the payload.
        /// </summary>
        public VersionTransferredCommand(KvmCommandFactoryType factoryType, uint version, ulong pcmac) : base(factoryType, pcmac)
        {
            this._version = version;
            this._pcmac = pcmac;
        }

        public override CpuCommandType CommandType
        {
            get { return CpuCommandType.VERSION_TRANSFERRED_CMD; }
        }

        public override IEnumerable<byte> Deserialize(IEnumerable<byte> byt)
        {
            throw new NotSupportedException();
        }

        protected override ICollection<byte> GetPayload()
        {
            var stream = new ByteStream();
            stream.WriteUInt64(_pcmac);
            stream.WriteUInt32(_version, false);
            return stream.GetBytes();
        }
    }
}
