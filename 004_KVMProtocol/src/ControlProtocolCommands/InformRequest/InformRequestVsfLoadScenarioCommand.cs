/*
 * Parses a VSF load-scenario inform request whose only field is a 32-bit scenario index, read from
 * the bytes the base Deserialize returns; any bytes after it are not handed back.
 */
using KVM.Protocol.EnumCollection;
using System.Collections.Generic;
using KVM.Utilities;

namespace KVM.Protocol.ControlProtocolCommands.InformRequest
{
    public class InformRequestVsfLoadScenarioCommand : InformRequestBaseCommand
    {
        public uint ScenarioIndex { get; set; }

        public InformRequestVsfLoadScenarioCommand()
        {
        }

        public override ushort SubCommand => (ushort)InformRequestSubCommandType.VsfLoadScenario;

        public override IEnumerable<byte> Deserialize(IEnumerable<byte> byt)
        {
            var stream = new ByteStream(base.Deserialize(byt));
            ScenarioIndex = stream.ReadUInt32();

            return null;
        }
    }
}
