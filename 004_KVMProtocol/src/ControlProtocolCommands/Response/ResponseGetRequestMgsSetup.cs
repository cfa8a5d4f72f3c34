/*
 * Parses a reply that describes one virtual monitor. After the shared header come an index and
 * then eight 32-bit words, each narrowed to the VirtualMonitor field it fills; the two address
 * words are read byte-reversed.
 */
using KVM.Protocol.Classes.Features;
using KVM.Protocol.EnumCollection;
using KVM.Utilities;
using System;
using System.Collections.Generic;

namespace KVM.Protocol.ControlProtocolCommands.Response
{
	public class ResponseGetRequestMgsSetup : ResponseBaseCommand
	{
		public override ushort SubCommand => (ushort)ResponseSubCommandType.GetRequestMgsSetup;
		public uint Index { get; set; }
		public VirtualMonitor VirtualMonitor { get; set; }

		public override IEnumerable<byte> Deserialize(IEnumerable<byte> byt)
		{
			var bytes = new ByteStream(base.Deserialize(byt));
			Index = bytes.ReadUInt32();
			VirtualMonitor = new VirtualMonitor();
			// Each field takes a full 32-bit slot on the wire even though it is stored in a
			// narrower type. The casts keep only the low bits, so a word of 0x10001 read into X
			// becomes 1.
			VirtualMonitor.active = (byte)bytes.ReadUInt32();
			VirtualMonitor.X = (UInt16)bytes.ReadUInt32();
			VirtualMonitor.Y = (UInt16)bytes.ReadUInt32();
			VirtualMonitor.W = (UInt16)bytes.ReadUInt32();
			VirtualMonitor.H = (UInt16)bytes.ReadUInt32();
			// The addresses come in network order, as the set request writes them.
			VirtualMonitor.monitor_mac = bytes.ReadUInt32Reversed();
			VirtualMonitor.usb_dst_ip = bytes.ReadUInt32Reversed();
			VirtualMonitor.id = (byte)bytes.ReadUInt32();
			// Returns any bytes after the id word.
			return bytes.RemainingBytes();
		}

		public override ICollection<byte> GetBytes()
		{
			throw new NotImplementedException();
		}
	}
}
