/*
 * Parses a VSF-select inform request into a page number, a device index, a ScalableMonitor and a
 * video channel. These are read as 31 consecutive values from the bytes the base Deserialize
 * returns. The IP fields use ReadUInt32Reversed and the rest use ReadUInt32. Ten of the 32-bit
 * values are narrowed to 16 bits for the monitor's ushort properties.
 */
using KVM.Protocol.EnumCollection;
using System.Collections.Generic;
using KVM.Protocol.Classes.Features;
using KVM.Utilities;

namespace KVM.Protocol.ControlProtocolCommands.InformRequest
{
    public class InformRequestVsfSelectCommand : InformRequestBaseCommand
    {
        public uint PageNo { get; set; }
        public uint DeviceIndex { get; set; }
        public ScalableMonitor ScalableMonitor { get; set; }
        public uint VideoChannel { get; set; }
        public uint DeviceType { get; set; }

        public InformRequestVsfSelectCommand()
        {
            // Deserialize writes into this instance rather than creating one, so it must not be
            // null when Deserialize runs.
            ScalableMonitor = new ScalableMonitor();
        }

        public override ushort SubCommand => (ushort)InformRequestSubCommandType.VSFSelect;

        public override IEnumerable<byte> Deserialize(IEnumerable<byte> byt)
        {
            var stream = new ByteStream(base.Deserialize(byt));

            PageNo = stream.ReadUInt32();
            DeviceIndex = stream.ReadUInt32();
            ScalableMonitor.Index = stream.ReadUInt32();
            // Convert.ToBoolean gives true for any nonzero word.
            ScalableMonitor.ShowRedFrame = System.Convert.ToBoolean(stream.ReadUInt32());
            // Casting to ushort keeps the low 16 bits: a word of 70000 becomes 4464.
            ScalableMonitor.X = (ushort) stream.ReadUInt32();
            ScalableMonitor.Y = (ushort) stream.ReadUInt32();
            ScalableMonitor.Layer = (ushort) stream.ReadUInt32();
            ScalableMonitor.OffsetX = (ushort) stream.ReadUInt32();
            ScalableMonitor.OffsetY = (ushort) stream.ReadUInt32();
            ScalableMonitor.Width = (ushort) stream.ReadUInt32();
            ScalableMonitor.Height = (ushort) stream.ReadUInt32();
            ScalableMonitor.VideoIp = stream.ReadUInt32Reversed();
            ScalableMonitor.VideoPort = (ushort) stream.ReadUInt32();
            ScalableMonitor.DigitalAudioIp = stream.ReadUInt32Reversed();
            ScalableMonitor.DigitalAudioPort = (ushort) stream.ReadUInt32();
            ScalableMonitor.AudioIp = stream.ReadUInt32Reversed();
            ScalableMonitor.AudioPort = (ushort) stream.ReadUInt32();
            ScalableMonitor.UsbDestIp = stream.ReadUInt32Reversed();
            // Unlike the other ports, the USB port is kept as a full 32-bit value.
            ScalableMonitor.UsbDestPort = stream.ReadUInt32();
            ScalableMonitor.Status = stream.ReadUInt32();
            ScalableMonitor.OrigW = stream.ReadUInt32();
            ScalableMonitor.OrigH = stream.ReadUInt32();
            ScalableMonitor.ID = stream.ReadUInt32();
            // The video channel sits in the wire order between the monitor ID and the multihead
            // fields, so moving this read would shift every later field.
            VideoChannel = stream.ReadUInt32();
            ScalableMonitor.MhElementNr = stream.ReadUInt32();
            ScalableMonitor.MhMaxElements = stream.ReadUInt32();
            ScalableMonitor.MhLayout = stream.ReadUInt32();
            ScalableMonitor.MhUsbHost = stream.ReadUInt32();
            ScalableMonitor.MhHostW = stream.ReadUInt32();
            ScalableMonitor.MhHostH = stream.ReadUInt32();
            ScalableMonitor.MhHostId = stream.ReadUInt32();
            return null;
        }
    }
}
