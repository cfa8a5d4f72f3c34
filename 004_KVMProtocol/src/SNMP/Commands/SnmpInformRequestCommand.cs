using KVM.Utilities;
using System;
using System.Collections.Generic;

namespace KVM.Protocol.SNMP.Commands
{
    /// <summary>
    /// Inform Request Command -> Notification for various operation.
    /// Available TransceiveItems:
    ///     MAC ADDRESS (GUID)
    /// </summary>
    class SnmpInformRequestCommand : SnmpBaseCommand
    {
        /// <summary>
        /// Always throws; only CommandType is usable.
        /// </summary>
        public override SnmpCommandType CommandType => SnmpCommandType.INFORM_REQUEST;

        public override IEnumerable<byte> Deserialize(IEnumerable<byte> byt)
        {
            throw new NotImplementedException();
        }

        public override ICollection<byte> GetBytes()
        {
            throw new NotImplementedException();
        }
    }
}
