/*
 * Parses a VSF save-scenario inform request: a 32-bit scenario index followed by sixteen fixed
 * records. Each record is 28 32-bit words, read into a VsfSetupInfo in the struct's declaration
 * order. The bytes come from the base Deserialize, and after a complete read VsfSetup holds
 * exactly sixteen entries.
 */
using KVM.Protocol.EnumCollection;
using System.Collections.Generic;
using KVM.Utilities;

namespace KVM.Protocol.ControlProtocolCommands.InformRequest
{
    /// <summary>
    /// One 112-byte record of the save-scenario message: 28 unsigned 32-bit fields, declared in the
    /// same order as they are read.
    /// </summary>
    public struct VsfSetupInfo
    {
        public uint VSFIndex { get; set; }
        public uint Frame { get; set; }
        public uint X { get; set; }
        public uint Y { get; set; }
        public uint Layer { get; set; }
        public uint OffX { get; set; }
        public uint OffY { get; set; }
        public uint Width { get; set; }
        public uint Height { get; set; }
        public uint VideoIp { get; set; }
        public uint VideoPort { get; set; }
        public uint DigitalAudioIp { get; set; }
        public uint DigitalAudioPort { get; set; }
        public uint AudioIp { get; set; }
        public uint AudioPort { get; set; }
        public uint UsbDestIp { get; set; }
        public uint UsbDestPort { get; set; }
        public uint Status { get; set; }
        public uint OrigW { get; set; }
        public uint OrigH { get; set; }
        public uint ID { get; set; }
        public uint MhElementNr { get; set; }
        public uint MhMaxElements { get; set; }
        public uint MhLayout { get; set; }
        public uint MhUsbHost { get; set; }
        public uint MhHostW { get; set; }
        public uint MhHostH { get; set; }
        public uint MhHostId { get; set; }
    }

    public class InformRequestVsfSaveScenarioCommand : InformRequestBaseCommand
    {
        public uint ScenarioIndex { get; set; }

        public List<VsfSetupInfo> VsfSetup { get; set; }

        public InformRequestVsfSaveScenarioCommand()
        {
        }

        public override ushort SubCommand => (ushort)InformRequestSubCommandType.VsfSaveScenario;

        public override IEnumerable<byte> Deserialize(IEnumerable<byte> byt)
        {
            // A fresh list on each call, so deserializing twice does not accumulate entries.
            VsfSetup = new List<VsfSetupInfo>();

            var stream = new ByteStream(base.Deserialize(byt));
            // The message is 4 + 16 × 112 = 1796 bytes when all sixteen records are present.
            ScenarioIndex = stream.ReadUInt32();
            // One struct is reused across iterations; VsfSetupInfo is a value type, so Add stores
            // a copy and every list entry keeps its own values.
            VsfSetupInfo info = new VsfSetupInfo();
            for (int i = 0; i < 16; i++)
            {
                // Every field is overwritten on each pass, so no value carries over from the
                // previous record.
                info.VSFIndex = stream.ReadUInt32();
                info.Frame = stream.ReadUInt32();
                info.X = stream.ReadUInt32();
                info.Y = stream.ReadUInt32();
                info.Layer = stream.ReadUInt32();
                info.OffX = stream.ReadUInt32();
                info.OffY = stream.ReadUInt32();
                info.Width = stream.ReadUInt32();
                info.Height = stream.ReadUInt32();
                info.VideoIp = stream.ReadUInt32();
                info.VideoPort = stream.ReadUInt32();
                info.DigitalAudioIp = stream.ReadUInt32();
                info.DigitalAudioPort = stream.ReadUInt32();
                info.AudioIp = stream.ReadUInt32();
                info.AudioPort = stream.ReadUInt32();
                info.UsbDestIp = stream.ReadUInt32();
                info.UsbDestPort = stream.ReadUInt32();
                info.Status = stream.ReadUInt32();
                info.OrigW = stream.ReadUInt32();
                info.OrigH = stream.ReadUInt32();
                info.ID = stream.ReadUInt32();
                info.MhElementNr = stream.ReadUInt32();
                info.MhMaxElements = stream.ReadUInt32();
                info.MhLayout = stream.ReadUInt32();
                info.MhUsbHost = stream.ReadUInt32();
                info.MhHostW = stream.ReadUInt32();
                info.MhHostH = stream.ReadUInt32();
                info.MhHostId = stream.ReadUInt32();
                VsfSetup.Add(info);
            }

            // Returns null, so bytes after the sixteenth record are not passed on.
            return null;
        }
    }
}
