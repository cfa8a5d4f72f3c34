/*
 * Holds one parsed BER field (its type, length bytes and raw value) as a node in a tree. A
 * constructed field keeps the fields nested in it as children, and each child points back to its
 * parent. ASNParser builds the tree, FindField searches it depth first, and the value getters turn
 * primitive values into text or small integers. ASNObjectIdentifierField adds the identifier and
 * the value bound to it.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text;
using KVM.Utilities;

namespace KVM.Protocol.SNMP
{
    /// <summary>
    /// Extracted BER (Basic Encoding Rules) informations based on ASN definition.
    /// Data Format described below:
    /// https://docs.oracle.com/cd/E19683-01/816-1618/chapter5-83214/index.html
    /// </summary>
    public class ASNField
    {
        /// <summary>
        /// Created on the first AddChildField, so a leaf never allocates a list.
        /// </summary>
        private List<ASNField> _children = null;

        public ASNField ParentConstructedASNField { get; set; }
        public ASNDataType DataType { get; set; }

        public int Length { get; set; }
        public byte[] LengthBytes { get; set; }

        public byte[] ValueBytes { get; set; }

        /// <summary>
        /// For a primitive field, or one with no children yet, this returns a new empty list, so
        /// adding to it changes nothing; use AddChildField instead.
        /// </summary>
        public IList<ASNField> ChildrenFields => AreChildrenAllowed() ? (this._children ?? new List<ASNField>()) : new List<ASNField>();

        public bool AreChildrenAllowed()
        {
            return DataType != null && DataType.EncodingForm == ASNDataType.EncodingFormType.Constructed;
        }

        /// <summary>
        /// Returns false and ignores the child when this field is not constructed.
        /// </summary>
        public bool AddChildField(ASNField child)
        {
            if (!AreChildrenAllowed()) { return false; }

            if (_children == null)
            {
                _children = new List<ASNField>();
            }

            _children.Add(child);

            return true;
        }

        /// <summary>
        /// Only OCTET STRING values become text, decoded with the platform default encoding; every
        /// other type gives null.
        /// </summary>
        public string GetValueFormatted()
        {
            if (DataType is ASNDataType.OctetString)
            {
                return Encoding.Default.GetString(this.ValueBytes);
            }

            return null;
        }

        /// <summary>
        /// Only a one-byte INTEGER is read, as an unsigned value 0..255. Longer integers, and other
        /// types, give null.
        /// </summary>
        public int? GetValueAsInteger()
        {
            if (DataType is ASNDataType.Integer && ValueBytes.Length == 1)
            {
                return this.ValueBytes[0];
            }

            return null;
        }

        /// <summary>
        /// Each level is indented by three dashes; for example, depth 2 starts with "------".
        /// </summary>
        public string PrintTree(int treeIndent)
        {
            StringBuilder sb = new StringBuilder();

            string indent = "".PadRight(treeIndent * 3, '-');
            sb.Append(indent);
            sb.AppendLine(this.ToString());

            if (ChildrenFields.Count == 0)
            {
                return sb.ToString();
            }

            treeIndent++;

            foreach (ASNField child in ChildrenFields)
            {
                // The child's text already ends in a newline, and AppendLine adds one more after
                // each child.
                sb.AppendLine(child.PrintTree(treeIndent));
            }

            return sb.ToString();
        }

        public override string ToString()
        {
            StringBuilder sb = new StringBuilder();
            sb.AppendFormat("0x{0:X} ({1}):", this.DataType.TagValue, this.DataType.TypeName);

            // Only primitive fields list their value bytes; a constructed field shows its tag and
            // name only.
            if (this.DataType.EncodingForm == ASNDataType.EncodingFormType.Primitive)
            {
                foreach (byte valueByte in this.ValueBytes)
                {
                    sb.AppendFormat(" 0x{0:X}", valueByte);
                }
            }

            return sb.ToString();
        }

        /// <summary>
        /// Pre-order search: this field is checked first, then the children in order, and the first
        /// match wins.
        /// </summary>
        internal ASNField FindField<T>() where T : ASNDataType
        {
            if (DataType is T)
            {
                return this;
            }

            foreach (ASNField child in ChildrenFields)
            {
                var result = child.FindField<T>();
                if (result != null)
                {
                    return result;
                }
            }

            return null;
        }
    }

    /// <summary>
    /// Field for an OBJECT IDENTIFIER together with the typed value that follows it.
    /// </summary>
    public class ASNObjectIdentifierField : ASNField
    {
        public ASNObjectIdentifier OID { get; set; }
        /// <summary>
        /// Null when the value's tag byte is not one ASNDataType.Parse knows.
        /// </summary>
        public ASNDataType OIDValueDataType { get; set; }
        public int OIDValueLength { get; set; }
        public byte[] OIDValueBytes { get; set; }

        public override string ToString()
        {
            StringBuilder sb = new StringBuilder(base.ToString());

            sb.AppendFormat(", OID: {0} - {1} ({2})", this.OID.ToString(), OIDValueDataType.TagValue, OIDValueDataType.TypeName);

            return sb.ToString();
        }
    }
}
