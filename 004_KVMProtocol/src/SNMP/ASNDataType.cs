/*
 * Describes the BER tag types an SNMP message can contain. A tag byte maps to a type object that
 * reports its name, whether it is primitive or constructed, and its tag byte. Parse is called by
 * ASNParser for each tag it reads and returns null for any tag not listed. The PDU types are
 * constructed, and each can create the command object for its PDU kind.
 * SnmpBaseCommand.InitFromPDUField then fills that object from the parsed field.
 */
using System;
using System.Linq;

namespace KVM.Protocol.SNMP
{
    /// <summary>
    /// Implementation for ASN data type encoding (rfc3417).
    /// </summary>
    public abstract class ASNDataType
    {
        /// <summary>
        /// Returns a new instance on every call, so other code checks types with "is" instead of
        /// comparing instances. For example, 0x30 gives a Sequence, while 0xA4 or any other
        /// unlisted byte gives null.
        /// </summary>
        public static ASNDataType Parse(byte type)
        {
            switch (type)
            {
                case Integer.C_TagValue:
                    return new Integer();
                case Null.C_TagValue:
                    return new Null();
                case ObjectIdentifier.C_TagValue:
                    return new ObjectIdentifier();
                case OctetString.C_TagValue:
                    return new OctetString();
                case Sequence.C_TagValue:
                    return new Sequence();
                case SnmpGetRequestPDU.C_TagValue:
                    return new SnmpGetRequestPDU();
                case SnmpGetNextRequestPDU.C_TagValue:
                    return new SnmpGetNextRequestPDU();
                case SnmpResponsePDU.C_TagValue:
                    return new SnmpResponsePDU();
                case SnmpSetRequestPDU.C_TagValue:
                    return new SnmpSetRequestPDU();
                case SnmpGetBulkRequestPDU.C_TagValue:
                    return new SnmpGetBulkRequestPDU();
                case SnmpInformRequestPDU.C_TagValue:
                    return new SnmpInformRequestPDU();
                case SnmpTrapV2PDU.C_TagValue:
                    return new SnmpTrapV2PDU();
                case SnmpReportPDU.C_TagValue:
                    return new SnmpReportPDU();
                //NOTE: 0xA4 -> SNMPv1 Trap-PDU
                default:
                    return null;
            }
        }

        public abstract String TypeName
        {
            get;
        }

        /// <summary>
        /// For Constructed types ASNParser parses the content as nested fields instead of skipping
        /// it, and only these types accept children in ASNField.
        /// </summary>
        public abstract EncodingFormType EncodingForm
        {
            get;
        }

        public abstract byte TagValue
        {
            get;
        }

        /// <summary>
        /// In BER this is the 0x20 bit of the tag byte: it is set for Sequence (0x30) and for the
        /// PDU tags 0xA0–0xA8.
        /// </summary>
        public enum EncodingFormType
        {
            Primitive,
            Constructed
        }

        /// <summary>
        /// Universal INTEGER tag. ASNField.GetValueAsInteger only reads values of this type.
        /// </summary>
        public class Integer : ASNDataType
        {
            public const byte C_TagValue = 0x02;

            public override String TypeName
            {
                get { return "INTEGER"; }
            }

            public override EncodingFormType EncodingForm
            {
                get { return EncodingFormType.Primitive; }
            }

            public override byte TagValue
            {
                get { return C_TagValue; }
            }
        }

        /// <summary>
        /// Universal NULL tag; its length byte is normally 0, so no value bytes follow.
        /// </summary>
        public class Null : ASNDataType
        {
            public const byte C_TagValue = 0x05;

            public override String TypeName
            {
                get { return "NULL"; }
            }

            public override EncodingFormType EncodingForm
            {
                get { return EncodingFormType.Primitive; }
            }

            public override byte TagValue
            {
                get { return C_TagValue; }
            }
        }

        /// <summary>
        /// ASNParser reads this tag together with the value that follows the identifier and stores
        /// both in one ASNObjectIdentifierField.
        /// </summary>
        public class ObjectIdentifier : ASNDataType
        {
            public const byte C_TagValue = 0x06;

            public override String TypeName
            {
                get { return "OBJECT IDENTIFIER"; }
            }

            public override EncodingFormType EncodingForm
            {
                get { return EncodingFormType.Primitive; }
            }

            public override byte TagValue
            {
                get { return C_TagValue; }
            }
        }

        /// <summary>
        /// ASNField.GetValueFormatted turns only this type into text, and
        /// ASNParser.GetSNMPCommunityField looks for the first such child of the root.
        /// </summary>
        public class OctetString : ASNDataType
        {
            public const byte C_TagValue = 0x04;

            public override String TypeName
            {
                get { return "OCTET STRING"; }
            }

            public override EncodingFormType EncodingForm
            {
                get { return EncodingFormType.Primitive; }
            }

            public override byte TagValue
            {
                get { return C_TagValue; }
            }
        }

        /// <summary>
        /// 0x30 is the universal SEQUENCE number 0x10 with the constructed bit 0x20 set.
        /// </summary>
        public class Sequence : ASNDataType
        {
            public const byte C_TagValue = 0x30;

            public override String TypeName
            {
                get { return "SEQUENCE"; }
            }

            public override EncodingFormType EncodingForm
            {
                get { return EncodingFormType.Constructed; }
            }

            public override byte TagValue
            {
                get { return C_TagValue; }
            }
        }

        /// <summary>
        /// Shared base of the SNMP PDU types. The tag byte comes from the subclass constructor, and
        /// 0xA0–0xA8 combine the context-specific class (0x80), the constructed bit (0x20) and the
        /// PDU number in the low bits.
        /// </summary>
        public abstract class SnmpProtocolDataUnit : ASNDataType
        {
            private byte _tagValue;

            public SnmpProtocolDataUnit(byte tagValue) : base()
            {
                _tagValue = tagValue;
            }

            public override String TypeName
            {
                get { return "TODO: read from command"; }
            }

            public override EncodingFormType EncodingForm
            {
                get { return EncodingFormType.Constructed; }
            }

            public override byte TagValue
            {
                get { return _tagValue; }
            }

            /// <summary>
            /// Each subclass returns a new command object of the matching kind; the caller fills it
            /// afterwards, for example through InitFromPDUField.
            /// </summary>
            public abstract Protocol.SNMP.Commands.SnmpBaseCommand CreateSnmpCommand();
        }

        public class SnmpGetRequestPDU : SnmpProtocolDataUnit
        {
            public const byte C_TagValue = 0xA0;

            public SnmpGetRequestPDU() : base(C_TagValue)
            {
            }

            public override string TypeName
            {
                get { return "GetRequest-PDU"; }
            }

            public override Protocol.SNMP.Commands.SnmpBaseCommand CreateSnmpCommand()
            {
                return new Protocol.SNMP.Commands.SnmpGetRequestCommand();
            }
        }

        public class SnmpGetNextRequestPDU : SnmpProtocolDataUnit
        {
            public const byte C_TagValue = 0xA1;

            public SnmpGetNextRequestPDU() : base(C_TagValue)
            {
            }

            public override string TypeName
            {
                get { return "GetNextRequest-PDU"; }
            }

            public override Protocol.SNMP.Commands.SnmpBaseCommand CreateSnmpCommand()
            {
                return new Protocol.SNMP.Commands.SnmpGetNextRequestCommand();
            }
        }

        /// <summary>
        /// The reply PDU. Its command type, SnmpResponseMessage, runs ASNParser over the bytes in
        /// Deserialize.
        /// </summary>
        public class SnmpResponsePDU : SnmpProtocolDataUnit
        {
            public const byte C_TagValue = 0xA2;

            public SnmpResponsePDU() : base(C_TagValue)
            {
            }

            public override string TypeName
            {
                get { return "Response-PDU"; }
            }

            public override Protocol.SNMP.Commands.SnmpBaseCommand CreateSnmpCommand()
            {
                return new Protocol.SNMP.Commands.SnmpResponseMessage();
            }
        }

        public class SnmpSetRequestPDU : SnmpProtocolDataUnit
        {
            public const byte C_TagValue = 0xA3;

            public SnmpSetRequestPDU() : base(C_TagValue)
            {
            }

            public override string TypeName
            {
                get { return "SetRequest-PDU"; }
            }

            public override Protocol.SNMP.Commands.SnmpBaseCommand CreateSnmpCommand()
            {
                return new Protocol.SNMP.Commands.SnmpSetRequestCommand();
            }
        }

        public class SnmpGetBulkRequestPDU : SnmpProtocolDataUnit
        {
            public const byte C_TagValue = 0xA5;

            public SnmpGetBulkRequestPDU() : base(C_TagValue)
            {
            }

            public override string TypeName
            {
                get { return "GetBulkRequest-PDU"; }
            }

            public override Protocol.SNMP.Commands.SnmpBaseCommand CreateSnmpCommand()
            {
                return new Protocol.SNMP.Commands.SnmpGetBulkRequestCommand();
            }
        }

        public class SnmpInformRequestPDU : SnmpProtocolDataUnit
        {
            public const byte C_TagValue = 0xA6;

            public SnmpInformRequestPDU() : base(C_TagValue)
            {
            }

            public override string TypeName
            {
                get { return "InformRequest-PDU"; }
            }

            public override Protocol.SNMP.Commands.SnmpBaseCommand CreateSnmpCommand()
            {
                return new Protocol.SNMP.Commands.SnmpInformRequestCommand();
            }
        }

        /// <summary>
        /// Maps to SnmpTrapCommand, whose CommandType is TRAPv2.
        /// </summary>
        public class SnmpTrapV2PDU : SnmpProtocolDataUnit
        {
            public const byte C_TagValue = 0xA7;

            public SnmpTrapV2PDU() : base(C_TagValue)
            {
            }

            public override string TypeName
            {
                get { return "TrapV2-PDU"; }
            }

            public override Protocol.SNMP.Commands.SnmpBaseCommand CreateSnmpCommand()
            {
                return new Protocol.SNMP.Commands.SnmpTrapCommand();
            }
        }

        public class SnmpReportPDU : SnmpProtocolDataUnit
        {
            public const byte C_TagValue = 0xA8;

            public SnmpReportPDU() : base(C_TagValue)
            {
            }

            public override string TypeName
            {
                get { return "Report-PDU"; }
            }

            public override Protocol.SNMP.Commands.SnmpBaseCommand CreateSnmpCommand()
            {
                return new Protocol.SNMP.Commands.SnmpReportCommand();
            }
        }
    }
}
