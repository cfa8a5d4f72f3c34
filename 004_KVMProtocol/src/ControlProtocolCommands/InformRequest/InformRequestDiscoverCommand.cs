/*
 * Parses a discover inform request: after the sub-command, it reads two values with the same
 * ReadMACAddress reader, first into Mac and then into IP, ignoring any later bytes.
 */
using KVM.Protocol.Commands;
using KVM.Protocol.EnumCollection;
using KVM.Utilities;
using System.Collections.Generic;

namespace KVM.Protocol.ControlProtocolCommands.InformRequest
{
    class InformRequestDiscoverCommand : InformRequestBaseCommand
    {
        public InformRequestDiscoverCommand() { }

        public override ushort SubCommand => (ushort)InformRequestSubCommandType.Discover;

        public ulong Mac { get; set; }
        public ulong IP { get; set; }

        public override IEnumerable<byte> Deserialize(IEnumerable<byte> byt)
        {
            var bytStream = new ByteStream(base.Deserialize(byt));
            Mac = bytStream.ReadMACAddress();
            // IP uses the MAC reader as well, so both fields take one wire width.
            IP = bytStream.ReadMACAddress();
            return null;
        }
    }
}
