/*
 * Exception that carries an extender's address and reported MX protocol version, which its
 * overridden Message formats as multi-line text.
 */
using System;

namespace KVM.Protocol.Classes.Exceptions
{
    public class InvalidMXProtocolVersionException : Exception
    {
        public readonly ulong SenderAddress;
        public uint ProtocolVersion { get; set; }

        public InvalidMXProtocolVersionException(uint protocolVersion, ulong sender)
        {
            this.ProtocolVersion = protocolVersion;
            this.SenderAddress = sender;
        }

        public override string Message
        {
            get
            {

                // The text is rebuilt on every read, so a later ProtocolVersion change through its
                // setter appears; the switching manager version is the constant 2.
                return "The current MX protocol version differs from the extender's protocol version!\n" +
                    $"Extender Address: {SenderAddress}\n" +
                    $"Extender Version: {ProtocolVersion}\n"+
                    $"SwitchingManager Version: {2u}";
            }
        }
    }
}
