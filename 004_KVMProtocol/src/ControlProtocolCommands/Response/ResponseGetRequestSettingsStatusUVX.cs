/*
 * Parses the settings-status response variant that starts with a 64-bit DeviceID, followed by a
 * 16-long name, a temperature word, and a device-type word.
 */
using KVM.Protocol.EnumCollection;
using KVM.Protocol.Interfaces;
using KVM.Utilities;
using System.Collections.Generic;

namespace KVM.Protocol.ControlProtocolCommands.Response
{
    class ResponseGetRequestSettingsStatusUVX: ResponseBaseCommand, ISettingsStatus
    {
        private const int c_DDCMonitorNameLength = 16;

        public uint ExtenderTemperature { get; set; }
        public uint DeviceType { get; set; }
        public string MyName { get; set; }

        public ResponseGetRequestSettingsStatusUVX()
        {}

        public override ushort SubCommand => (ushort)ResponseSubCommandType.SettingsStatus;

        public override IEnumerable<byte> Deserialize(IEnumerable<byte> byt)
        {
            var bytStream = new ByteStream(base.Deserialize(byt));

            // Writes into the inherited DeviceID property before the name, so the name field
            // starts after eight bytes of the payload.
            DeviceID = bytStream.ReadUInt64();
            MyName = bytStream.ReadString(c_DDCMonitorNameLength);
            ExtenderTemperature = bytStream.ReadUInt32();
            DeviceType = bytStream.ReadUInt32();

            return null;
        }
    }
}
