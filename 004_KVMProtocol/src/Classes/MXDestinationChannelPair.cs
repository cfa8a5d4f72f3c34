/*
 * Holds a MAC value together with its destination channel flags.
 */
using KVM.Protocol.EnumCollection;

namespace KVM.Protocol.Classes
{
	class MXDestinationChannelPair
	{
		public MXDestinationChannel Channel { get; set; }
		public ulong MAC { get; set; }

		public MXDestinationChannelPair(ulong mac, uint channel)
		{
			this.MAC = mac;
			// The cast does not check bits, so 3 becomes VIDEO | USB.
			this.Channel = (MXDestinationChannel)channel;
		}
	}
}
