using KVM.Network.Packet;
using KVM.Utilities;

namespace KVM.Network
{
  /// <summary>
  /// A handler that PcapWrap.RegisterProcessor takes: asked CanHandle per packet type, then given each
  /// received packet of the types it accepts.
  /// </summary>
  public interface IKvmPacketProcessor : IProcessor<KvmBasePacketType, KvmPacket>
  {
  }
}
