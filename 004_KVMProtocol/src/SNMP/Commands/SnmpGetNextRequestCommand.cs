using KVM.Utilities;
using System;
using System.Collections.Generic;

namespace KVM.Protocol.SNMP.Commands
{
    /// <summary>
    /// Get Next Request Command -> to retrieve next snmp OID reference.
    /// Available TransceiveItems:
    ///     MAC ADDRESS (GUID)
    /// </summary>
    class SnmpGetNextRequestCommand : SnmpBaseCommand
    {
        /// <summary>
        /// Always throws; only CommandType is usable.
        /// </summary>
        public override SnmpCommandType CommandType => SnmpCommandType.GET_NEXT_REQUEST;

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
