/*
 * Base for the two KVM packet kinds: it holds source and destination MACs, a packet number, a
 * packet type and a byte payload, leaves wire serialization to subclasses and formats packets for
 * logs.
 */
using System.Collections.Generic;
using KVM.Network.Packet;
using KVM.Utilities;

namespace KVM.Network
{
  public abstract class KvmPacket : ITransmittable
  {
    #region Constructors and Destructors

    protected KvmPacket()
    {
      // Starts with an empty list so CreatePacket can append a command's bytes.
      Payload = new List<byte>();
    }

    #endregion

    #region Public Properties

    public ulong Source { get; internal set; }

    public ulong Destination { get; internal set; }

    public byte PacketNum { get; internal set; }

    public KvmBasePacketType Type { get; internal set; }

    public List<byte> Payload { get; internal set; }

    #endregion

    #region Public Methods

    public abstract ICollection<byte> GetBytes();

    public override string ToString()
    {
      return $"Type={Type}, Sender: {$"{Source:X}"}, Destination: {$"{Destination:X}"}";
    }

    public string ToLongString()
    {
      return $"Type={Type}, Sender: {$"{Source:X}"}, Destination: {$"{Destination:X}"}, Payload:{string.Join(" ", Payload.ToArray())}";
    }

    #endregion
  }
}
