/*
 * Parses a reply that reports a setup: after the shared header, an id word narrowed to a byte and
 * two byte-reversed addresses, and returns whatever follows them.
 */
using KVM.Protocol.EnumCollection;
using KVM.Utilities;
using System;
using System.Collections.Generic;

namespace KVM.Protocol.ControlProtocolCommands.Response
{
	public class ResponseGetRequestMvcSetup : ResponseBaseCommand
	{
		public override ushort SubCommand => (ushort)ResponseSubCommandType.GetRequestMvcSetup;

		public byte Id { get; private set; }
		public UInt32 VideoAdress { get; private set; }
		public UInt32 UsbDestinationAdress { get; private set; }

		public override IEnumerable<byte> Deserialize(IEnumerable<byte> byt)
		{
			var bytes = new ByteStream(base.Deserialize(byt));
			// The id fills a whole 32-bit slot, but only its low byte is kept, so a word of 0x1FF
			// becomes 0xFF.
			Id = (byte)bytes.ReadUInt32();
			// The addresses come in network order, as the set request writes them.
			VideoAdress = bytes.ReadUInt32Reversed();
			UsbDestinationAdress = bytes.ReadUInt32Reversed();
			return bytes.RemainingBytes();
		}

		public override ICollection<byte> GetBytes()
		{
			throw new NotImplementedException();
		}
	}
}
