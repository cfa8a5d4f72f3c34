/*
 * Parses a setting-changed inform request into the setting's name. The name is read as a 32-bit
 * length followed by a string of that length, from what the base Deserialize returns.
 */
using KVM.Protocol.EnumCollection;
using System.Collections.Generic;
using KVM.Utilities;

namespace KVM.Protocol.ControlProtocolCommands.InformRequest
{
    internal class InformRequestSettingChangedCommand : InformRequestBaseCommand
    {
        public string SettingsName { get; set; }

        public InformRequestSettingChangedCommand()
        {
        }

        public override ushort SubCommand => (ushort)InformRequestSubCommandType.SettingChange;

        public override IEnumerable<byte> Deserialize(IEnumerable<byte> byt)
        {
            var stream = new ByteStream(base.Deserialize(byt));
            var msgLength = stream.ReadUInt32();
            SettingsName = stream.ReadString((byte) msgLength);
            return null;
        }
    }
}
