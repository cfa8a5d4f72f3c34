/*
 * Base for SNMP commands. It holds the message's version and community, the PDU header fields and
 * the variable bindings, and fills the PDU part from a parsed PDU field. Subclasses supply the
 * command type and their own serialisation and deserialisation for ITransceiveable.
 */
using KVM.Utilities;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace KVM.Protocol.SNMP.Commands
{
    public abstract class SnmpBaseCommand : Utilities.ITransceiveable
    {
        /// <summary>
        /// The version field is 1 for SNMPv2c.
        /// </summary>
        protected const uint c_SNMPv2_Identifier = 1;

        public const string c_SNMP_Community = @"northwind-av";

        /// <summary>
        /// Available TransceiveItems:
        ///     MAC ADDRESS (GUID)
        /// </summary>
        public ulong SenderMac
        {
            get;
            set;
        }

        public string SNMPCommunity { get; set; }

        public uint SNMPVersion { get; set; }

        /// <summary>
        /// Each byte-valued header field is widened to uint and written with
        /// ByteStream.WriteUInt32, in the order type, request id, error status, error index.
        /// </summary>
        public virtual ICollection<byte> PDUContentComplete
        {
            get
            {
                var bs = new ByteStream();
                bs.WriteUInt32(PDUType);
                bs.WriteUInt32(PDURequestID);
                bs.WriteUInt32(PDUErrorStatus);
                bs.WriteUInt32(PDUErrorIndex);
                return bs.GetBytes();
            }
        }

        public virtual byte PDUType
        {
            get;
            set;
        }

        public virtual byte PDURequestID
        {
            get;
            set;
        }

        public virtual byte PDUErrorStatus
        {
            get;
            set;
        }

        public virtual byte PDUErrorIndex
        {
            get;
            set;
        }

        public virtual string VariableBindings
        {
            get;
            set;
        }

        public abstract SnmpCommandType CommandType { get; }

        /// <summary>
        /// The PDU needs at least three one-byte INTEGER children. Otherwise First throws
        /// InvalidOperationException, or .Value does when an integer is longer than one byte.
        /// </summary>
        public void InitFromPDUField(ASNField snmpPDUField)
        {
            // Integer fields: 
            IList<ASNField> childrenPDUFields = snmpPDUField.ChildrenFields;
            // The query is evaluated again for each of the three reads below; the three integers
            // are taken in document order.
            var integerFieldsOnlyLinqQuery = childrenPDUFields.Where(c => c.DataType is ASNDataType.Integer);
            var requestIDField = integerFieldsOnlyLinqQuery.Take(1).First();
            var errorStatus = integerFieldsOnlyLinqQuery.Skip(1).Take(1).First();
            var errorIndex = integerFieldsOnlyLinqQuery.Skip(2).Take(1).First();
            // The values are already 0..255, so the byte casts do not truncate.
            this.PDURequestID = (byte)requestIDField.GetValueAsInteger().Value;
            this.PDUErrorStatus = (byte)errorStatus.GetValueAsInteger().Value;
            this.PDUErrorIndex = (byte)errorIndex.GetValueAsInteger().Value;

            // variable bindings => should be last child
            var variableBindings = childrenPDUFields.Last();
            // The last child's raw value bytes are stored as text in the platform default
            // encoding, not as parsed bindings.
            this.VariableBindings = Encoding.Default.GetString(variableBindings.ValueBytes);
        }

        public abstract IEnumerable<byte> Deserialize(IEnumerable<byte> byt);
        public abstract ICollection<byte> GetBytes();
    }
}
