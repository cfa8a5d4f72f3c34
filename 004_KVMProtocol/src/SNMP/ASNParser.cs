/*
 * Turns the bytes of an SNMP message into a tree of ASNField nodes while it is being constructed.
 * Parse walks the bytes once, reading a tag byte, a one-byte length and the value. It skips past a
 * primitive value, but parses a constructed field's content next and attaches it below that field.
 * The first field read becomes CurrentField, the root from which the Get… methods find the
 * version, community and PDU fields.
 */
using KVM.Protocol.SNMP.Commands;
using KVM.Utilities;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace KVM.Protocol.SNMP
{
    /// <summary>
    /// DER (Distinguished encoding rule) parser for SNMP messages.
    /// </summary>
    public class ASNParser
    {
        /// <summary>
        /// Set once the first OBJECT IDENTIFIER has been read and never reset.
        /// </summary>
        private bool _isParsingVariableBindings = false;
        private readonly IEnumerable<byte> _snmpOriginalPacketContent;

        public IList<ASNField> FieldList { get; set; }
        public ASNField CurrentField { get; set; }

        public bool IsParsingVariableBindings => _isParsingVariableBindings;

        public ASNParser(IEnumerable<byte> snmpPacketContent)
        {
            _snmpOriginalPacketContent = snmpPacketContent;
            FieldList = new List<ASNField>();
            _isParsingVariableBindings = false;
            // All parsing happens here: a malformed packet throws FormatException out of the
            // constructor.
            Parse(snmpPacketContent, null);
        }

        /// <summary>
        /// Example: 30 05 02 01 01 05 00 gives a SEQUENCE of length 5 with the children INTEGER
        /// [01] and NULL. The SEQUENCE content is not skipped, so the INTEGER is read right after
        /// the SEQUENCE length byte.
        /// </summary>
        private bool Parse(IEnumerable<byte> packetContent, ASNField parentASNField)
        {
            byte[] content = packetContent.ToArray();
            int idx = 0;
            ASNField firstField = null;

            while (idx < content.Length)
            {
                ASNField currentField = null;
                ASNDataType currentType = ASNDataType.Parse(content[idx]); // 0x02: INTEGER (rfc3417), 0x30: SEQUENCE, 0x04: OCTET STRING, 0x05 NULL, 0x06: OBJECT IDENTIFIER
                // An unknown tag stops parsing, because without its type the parser cannot tell
                // whether to skip the content or descend into it.
                if (currentType == null)
                {
                    throw new FormatException(string.Format("Unsupported ASN tag 0x{0:X} at offset {1}.", content[idx], idx));
                }
                idx += 1;
                // A byte, so a field's value length is 0..255.
                byte valueLength = 0x00;

                // Example: 06 02 AA BB 02 01 07 gives OID bytes AA BB, value type 0x02, value
                // length 1 and value [07]. The whole group becomes one field.
                if (currentType is ASNDataType.ObjectIdentifier) // NOTE: parsing the objectId
                {
                    this._isParsingVariableBindings = true;

                    // The identifier's own length, separate from the length of the value that
                    // follows it.
                    byte len = ReadByte(content, idx);
                    idx += 1;

                    byte[] inRangeBytes = Slice(content, idx, len);
                    idx += len;

                    // parse object id value
                    var oidValueTypeByte = ReadByte(content, idx);
                    idx += 1;

                    byte oidValueLen = ReadByte(content, idx);
                    idx += 1;

                    // idx is not advanced here; it moves forward later by oidValueLen, through
                    // valueLength.
                    byte[] oidValue = Slice(content, idx, oidValueLen);

                    ASNObjectIdentifierField objectIdentifierField = new ASNObjectIdentifierField();
                    objectIdentifierField.DataType = currentType;
                    objectIdentifierField.LengthBytes = new[] { len };
                    objectIdentifierField.Length = len;
                    objectIdentifierField.ValueBytes = inRangeBytes.ToArray();
                    objectIdentifierField.ParentConstructedASNField = parentASNField;
                    objectIdentifierField.OID = new ASNObjectIdentifier(inRangeBytes);
                    // Stored as parsed; an unknown value tag leaves this null instead of throwing.
                    objectIdentifierField.OIDValueDataType = ASNDataType.Parse(oidValueTypeByte);
                    objectIdentifierField.OIDValueLength = oidValueLen;
                    objectIdentifierField.OIDValueBytes = oidValue;

                    currentField = objectIdentifierField;

                    // The value is stepped over through the common advance at the end of the loop
                    // body.
                    valueLength = oidValueLen;
                }
                else
                {
                    // Only the one-byte length form is read: the byte itself is used as the
                    // length.
                    valueLength = ReadByte(content, idx);
                    idx += 1;

                    // Slice tolerates a length that runs past the end, so a short value gives
                    // fewer bytes instead of an error.
                    byte[] inRangeBytes = Slice(content, idx, valueLength);

                    ASNField commonField = new ASNField();
                    commonField.DataType = currentType;
                    commonField.LengthBytes = new[] { valueLength };
                    commonField.Length = valueLength;
                    commonField.ValueBytes = inRangeBytes;
                    commonField.ParentConstructedASNField = parentASNField;

                    currentField = commonField;
                }

                // The parent only moves downward: every field read after a constructed field is
                // attached below the most recently read constructed field, including a field that
                // follows it at the same level.
                if (parentASNField != null && parentASNField.AreChildrenAllowed())
                {
                    // NOTE: add children
                    parentASNField.AddChildField(currentField);
                }

                // The first field read, normally the outer SEQUENCE, becomes the root.
                if (firstField == null)
                {
                    firstField = currentField;
                }

                // Nested content follows at idx, so idx is left in place and later fields become
                // children of this one.
                if (currentField.DataType.EncodingForm == ASNDataType.EncodingFormType.Constructed)
                {
                    // nested content follows directly and belongs to the constructed field
                    parentASNField = currentField;
                }
                else
                {
                    idx += valueLength;
                }
            }

            // On empty content nothing is read and CurrentField stays null.
            if (firstField != null)
            {
                this.CurrentField = firstField;
            }
            // The result is always false, and the constructor ignores it.
            return false;
        }

        /// <summary>
        /// A missing tag or length byte raises FormatException with the offset.
        /// </summary>
        private static byte ReadByte(byte[] content, int offset)
        {
            if (offset < 0 || offset >= content.Length)
            {
                throw new FormatException(string.Format("SNMP packet truncated at offset {0}.", offset));
            }
            return content[offset];
        }

        /// <summary>
        /// Clamps instead of throwing. For example, with 10 bytes, offset 8 and length 5 it returns
        /// 2 bytes; an offset past the end returns none.
        /// </summary>
        private static byte[] Slice(byte[] content, int offset, int length)
        {
            int start = Math.Min(Math.Max(offset, 0), content.Length);
            int count = Math.Min(length, content.Length - start);
            byte[] result = new byte[count];
            Array.Copy(content, start, result, 0, count);
            return result;
        }

        /// <summary>
        /// Returns the first INTEGER found in a pre-order search from the root, which in an SNMP
        /// message is the version number, read before the PDU's integers.
        /// </summary>
        public ASNField GetSNMPVersionField()
        {
            return this.FindField<ASNDataType.Integer>();
        }

        /// <summary>
        /// Returns the first field whose type derives from SnmpProtocolDataUnit, whatever its tag.
        /// </summary>
        public ASNField GetSNMPPDUField()
        {
            return this.FindField<ASNDataType.SnmpProtocolDataUnit>();
        }

        /// <summary>
        /// Looks only at the root's direct children, not deeper.
        /// </summary>
        public ASNField GetSNMPCommunityField()
        {
            return this.CurrentField.ChildrenFields.FirstOrDefault(c => c.DataType is ASNDataType.OctetString);
        }

        private ASNField FindField<T>() where T : ASNDataType
        {
            return this.CurrentField.FindField<T>();
        }

        public string PrintFieldTree(int treeIndent)
        {
            StringBuilder sb = new StringBuilder();

            // Throws if nothing was parsed, because CurrentField is then null.
            sb.AppendLine(this.CurrentField.PrintTree(treeIndent));

            return sb.ToString();
        }
    }
}
