/*
 * Serializes a UVX packet: four zero bytes, the eight-byte type ID, then the payload; the packet
 * number is not written.
 */
using System.Collections.Generic;
using KVM.Utilities;
using log4net;

namespace KVM.Network
{
  public class KvmUVXPacket : KvmPacket
  {
    #region Public Methods

    public KvmUVXPacket()
    {
    }

    public override ICollection<byte> GetBytes()
    {
      var stream = new ByteStream();

      stream.WriteUInt32(0);
      stream.WriteUInt64(Type.ID);
      stream.WriteBytes(Payload);
      
      return stream.GetBytes();
    }

    #endregion
  }
}
