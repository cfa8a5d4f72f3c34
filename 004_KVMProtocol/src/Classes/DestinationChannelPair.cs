/*
 * Pairs a MAC value with a destination channel; the constructor casts the raw uint to
 * DestinationChannel without checking that it is a defined enum value.
 */
using KVM.Protocol.EnumCollection;

namespace KVM.Protocol.Classes
{
    internal class DestinationChannelPair
    {
        public DestinationChannel Channel { get; set; }
        public ulong MAC { get; set; }
        public DestinationChannelPair(ulong mac, uint channel)
        {
            MAC = mac;
            Channel = (DestinationChannel)channel;
        }
    }
}
