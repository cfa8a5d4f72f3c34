/*
 * Reads the reply to a destination query: after the shared header, a channel word read in stream
 * order and an address read with ReadUInt32Reversed.
 */
using KVM.Protocol.EnumCollection;
using KVM.Utilities;
using System.Collections.Generic;

namespace KVM.Protocol.ControlProtocolCommands.Response
{
	public class ResponseGetRequestDestinationCommand : ResponseBaseCommand
	{
		public override ushort SubCommand => (ushort)ResponseSubCommandType.GetRequestDestination;

		public uint DestinationChannel { get; set; }
		public uint DestinationAdress { get; set; }

		public override IEnumerable<byte> Deserialize(IEnumerable<byte> byt)
		{
			var bytes = new ByteStream(base.Deserialize(byt));
			DestinationChannel = bytes.ReadUInt32();
			DestinationAdress = bytes.ReadUInt32Reversed();
			// Returns null, so nothing after the two fields is passed on to the caller.
			return null;
		}
	}
}
