using KVM.Utilities;
using System;
using System.Collections.Generic;

namespace KVM.Protocol.SNMP.Commands
{
    /// <summary>
    /// Get Bulk Request Command to retrieve snmp value of multiple OIDs.
    /// Available TransceiveItems:
    ///     MAC ADDRESS (GUID)
    /// </summary>

    class SnmpGetBulkRequestCommand : SnmpBaseCommand
    {
        /// <summary>
        /// Always throws; only CommandType is usable.
        /// </summary>
        public override SnmpCommandType CommandType => SnmpCommandType.GET_BULK_REQUEST;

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
