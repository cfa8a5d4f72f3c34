/*
 * Parses a register-read reply: an acknowledge word, a start address, a count, and then that many
 * 32-bit values.
 */
using KVM.Protocol.EnumCollection;
using KVM.Utilities;
using System.Collections.Generic;

namespace KVM.Protocol.ControlProtocolCommands.Response
{
	public class ResponseGetRequestRegisterCommand : ResponseBaseCommand
	{
		public bool ACK { get; set; }
		public uint Start { get; set; }
		public uint Length { get; set; }
		public uint[] Data { get; set; }

		public override ushort SubCommand => (ushort)ResponseSubCommandType.GetRequestRegister;

		public override IEnumerable<byte> Deserialize(IEnumerable<byte> byt)
		{
			var bytes = new ByteStream(base.Deserialize(byt));

			// Only bit 0 of the first word sets ACK, so a word of 2 reads as false.
			ACK = (bytes.ReadUInt32() & 1U) != 0;
			Start = bytes.ReadUInt32();
			Length = bytes.ReadUInt32();
			var data = new List<uint>();

			// A long counter covers every possible uint Length, so the loop cannot wrap.
			for (long i = 0; i < Length; i++)
			{
				data.Add(bytes.ReadUInt32());
			}
			Data = data.ToArray();
			// Returns null, so no trailing bytes are passed back.
			return null;
		}
	}
}
