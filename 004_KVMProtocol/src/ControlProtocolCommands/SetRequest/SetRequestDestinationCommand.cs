/*
 * Builds a set request that points a device at a partner: the channel, then the partner address
 * written with the true flag, then the port, which defaults to 0.
 */
using KVM.Protocol.EnumCollection;
using KVM.Utilities;
using System.Collections.Generic;

namespace KVM.Protocol.ControlProtocolCommands.SetRequest
{
	class SetRequestDestinationCommand : SetRequestBaseCommand
	{
		uint _partnerMac;
		uint _destinationChannel;
		uint _port;

		public override ushort SubCommand => (ushort)SetRequestSubCommandType.Destination;

		public SetRequestDestinationCommand(uint PartnerMac, uint channels, uint port = 0)
		{
			_partnerMac = PartnerMac;
			_destinationChannel = channels;
			_port = port;
		}

		public override ICollection<byte> GetBytes()
		{
			ByteStream bytes = new ByteStream();
			bytes.WriteUInt32(_destinationChannel);
			// Only the address gets the true flag; the channel and port are written plainly.
			bytes.WriteUInt32(_partnerMac, true);
			bytes.WriteUInt32(_port);
			return bytes.GetBytes();
		}
	}
}
