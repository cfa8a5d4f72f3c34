using KVM.Protocol.Classes.Extender;
using KVM.Utilities;
using System;
using System.Collections.Generic;

namespace KVM.Protocol.SNMP.Commands
{
    /// <summary>
    /// Response for a SNMP GET command - when responding with requested data - so most used for SNMP v2 actually.
    /// Available TransceiveItems:
    ///     MAC ADDRESS (GUID)
    /// </summary>
    public class SnmpResponseMessage : SnmpBaseCommand
    {
        #region Declarations
        public override SnmpCommandType CommandType => SnmpCommandType.RESPONSE;
        #endregion

        #region Methods
        /// <summary>
        /// Parses the whole message, which throws a FormatException on bad input, and always
        /// returns null.
        /// </summary>
        public override IEnumerable<byte> Deserialize(IEnumerable<byte> byt)
        {
            new ASNParser(byt);

            return null;
        }

        public override ICollection<byte> GetBytes()
        {
            throw new NotImplementedException();
        }
        #endregion
    }
}
