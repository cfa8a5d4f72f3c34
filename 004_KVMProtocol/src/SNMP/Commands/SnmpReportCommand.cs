using KVM.Utilities;
using System;
using System.Collections.Generic;

namespace KVM.Protocol.SNMP.Commands
{
    /// <summary>
    /// Report - Exposed by SNMP Agent Entity to SNMP Manager when an operational error has occured.
    /// Available TransceiveItems:
    ///     MAC ADDRESS (GUID)
    /// </summary>
    class SnmpReportCommand : SnmpBaseCommand
    {
        /// <summary>
        /// Always throws; only CommandType is usable.
        /// </summary>
        public override SnmpCommandType CommandType => SnmpCommandType.REPORT;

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
