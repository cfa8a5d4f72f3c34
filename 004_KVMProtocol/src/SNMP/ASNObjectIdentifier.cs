using System;
using System.Collections.Generic;
using System.Text;

namespace KVM.Protocol.SNMP
{
    /// <summary>
    /// Object Identifier in SNMP.
    /// Object Identifier definition / encoding:
    /// http://oid-info.com/get/1.3.6
    /// NOTE: This is only a simple implementation.
    /// </summary>
    public class ASNObjectIdentifier
    {
        private readonly IEnumerable<byte> _byteValue;

        /// <summary>
        /// Keeps the reference as given. Sub-identifiers are not decoded, and ToString prints the
        /// raw bytes.
        /// </summary>
        public ASNObjectIdentifier(IEnumerable<byte> byteValue)
        {
            _byteValue = byteValue;
        }

        public override string ToString()
        {
            StringBuilder sb = new StringBuilder();
            foreach (byte valueByte in _byteValue)
            {
                sb.AppendFormat(" 0x{0:X}", valueByte);
            }

            return sb.ToString();
        }
    }
}
