using KVM.Utilities;
using System;
using System.Collections.Generic;

namespace KVM.Protocol.SNMP.Commands
{
    /// <summary>
    /// Trap - Exposed by SNMP Agent Entity to SNMP Manager when an notification occurs.
    /// Available TransceiveItems:
    ///     MAC ADDRESS (GUID)
    /// </summary>
    class SnmpTrapCommand : SnmpBaseCommand
    {
        /// <summary>
        /// Always throws; only CommandType is usable.
        /// </summary>
        public override SnmpCommandType CommandType => SnmpCommandType.TRAPv2;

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
