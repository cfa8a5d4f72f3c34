/*
 * Serializes an MVX packet into its wire bytes.
 */
using System.Collections.Generic;
using KVM.Utilities;
using log4net;

namespace KVM.Network
{
  public class KvmMVXPacket : KvmPacket
  {
    #region Public Methods

    public KvmMVXPacket()
    {
    }

    public override ICollection<byte> GetBytes()
    {
      var stream = new ByteStream();
      // Layout: a zero byte, the packet number, the type ID cut to one byte, then the payload.
      stream.WriteByte(0);
      stream.WriteByte(PacketNum);
      stream.WriteByte((byte) Type.ID);
      stream.WriteBytes(Payload);
      return stream.GetBytes();
    }

    #endregion
  }
}
