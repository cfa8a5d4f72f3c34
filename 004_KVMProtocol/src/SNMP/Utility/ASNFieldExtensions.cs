/*
 * Casts a field's data type to the SNMP PDU base type, giving null for any other type.
 */
namespace KVM.Protocol.SNMP.Utility
{
    public static class ASNFieldExtensions
    {
        public static ASNDataType.SnmpProtocolDataUnit AsSnmpProtocolDataUnit(this ASNField field)
        {
            return (field.DataType as ASNDataType.SnmpProtocolDataUnit);
        }
    }
}
