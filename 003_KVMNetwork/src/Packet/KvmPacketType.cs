/*
 * Defines the packet types for the two KVM frame kinds, UVX and MVX, each a fixed set of static
 * instances with a numeric ID and a name. A lazily built list gathers every instance, and lookups
 * filter it by subclass so that equal IDs in both kinds, such as 0x90, stay apart. Each type
 * builds outgoing packets from a command's bytes. It also builds received packets from parsed
 * header fields, always producing the packet class of its own kind.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using KVM.Utilities;

namespace KVM.Network.Packet
{
  public interface IPacketTypeAwareCommand
  {
    #region Public Properties

    KvmBasePacketType PacketType { get; }

    #endregion
  }

  public abstract class KvmBasePacketType
  {
    #region Constants and Fields
    /// <summary>
    /// Built on first call to GetAllPacketTypes and then reused.
    /// </summary>
    private static IList<KvmBasePacketType> s_AllPacketTypesList;

    #endregion

    #region Constructors and Destructors

    static KvmBasePacketType()
    {
    }
    public KvmBasePacketType(ulong id, string name)
    {
      ID = id;
      Name = name;
    }

    #endregion

    #region Public Properties

    public ulong ID { get; set; }

    public string Name { get; set; }

    #endregion

    #region Public Methods

    public static IList<KvmBasePacketType> GetAllPacketTypes()
    {
      // Lists the eight UVX types first, then the five MVX types.
      if (s_AllPacketTypesList == null)
      {
        s_AllPacketTypesList = new List<KvmBasePacketType>();
        s_AllPacketTypesList.Add(KvmUVXPacketType.VIDEO);
        s_AllPacketTypesList.Add(KvmUVXPacketType.AUDIO);
        s_AllPacketTypesList.Add(KvmUVXPacketType.RS232);
        s_AllPacketTypesList.Add(KvmUVXPacketType.CPU);
        s_AllPacketTypesList.Add(KvmUVXPacketType.USB_DAT);
        s_AllPacketTypesList.Add(KvmUVXPacketType.USB_AUX);
        s_AllPacketTypesList.Add(KvmUVXPacketType.TEST);
        s_AllPacketTypesList.Add(KvmUVXPacketType.PREVIEW_DATA);

        s_AllPacketTypesList.Add(KvmMVXPacketType.INVALID);
        s_AllPacketTypesList.Add(KvmMVXPacketType.VIDEO);
        s_AllPacketTypesList.Add(KvmMVXPacketType.CPU_DATA);
        s_AllPacketTypesList.Add(KvmMVXPacketType.PREVIEW_DATA);
        s_AllPacketTypesList.Add(KvmMVXPacketType.SNMP_DATA);
      } 
      
      return s_AllPacketTypesList;
    }

    public static KvmBasePacketType GetPacketType<T>(ulong id) where T : KvmBasePacketType
    {
      // Returns null when no type of that kind has the ID, e.g. MVX 0x01; SingleOrDefault throws
      // if two of one kind share an ID.
      return GetAllPacketTypes().OfType<T>().SingleOrDefault(p => p.ID == id);
    }

    public override string ToString()
    {
      // E.g. "4-RS232" for the UVX RS232 type.
      return ID + "-" + Name;
    }

    #endregion

    #region Public Methods
    /// <summary>
    /// Builds an outgoing packet whose payload is the command's bytes.
    /// </summary>
    public abstract KvmPacket CreatePacket(ITransceiveable command);

    /// <summary>
    /// Builds a received packet from header fields already split out by the receiver.
    /// </summary>
    internal abstract KvmPacket ParsePacket(UInt64 sourceMac, UInt64 destMac, Byte packetNum, ICollection<Byte> payload);

    #endregion
  }

  public class KvmMVXPacketType : KvmBasePacketType
  {
    #region Constructors and Destructors

    public KvmMVXPacketType(ulong id, string name = null) : base(id, name)
    {
    }

    #endregion

    #region Public Methods

    public override KvmPacket CreatePacket(ITransceiveable command)
    {
      // Source and Destination stay 0; Send takes the target MAC separately.
      KvmMVXPacket p = new KvmMVXPacket();

      // MVX GetBytes writes this number as the second byte on the wire.
      p.PacketNum = 0x55; // bogus default value
      p.Type      = this;

      p.Payload.AddRange(command.GetBytes());
      return p;
    }

    internal override KvmPacket ParsePacket(ulong sourceMac, ulong destMac, byte packetNum, ICollection<byte> payload)
    {
      KvmMVXPacket p = new KvmMVXPacket();

      p.Source      = sourceMac;
      p.Destination = destMac;
      p.PacketNum   = packetNum;
      p.Type        = this;
      // Copies the payload into a new list.
      p.Payload     = payload.ToList();

      return p;
    }

    #endregion

    #region Constants and Fields

    /// <summary>
    /// IDs fit one byte, since MVX GetBytes writes the ID cast to byte and the receiver reads the
    /// type from one byte.
    /// </summary>
    public static KvmBasePacketType INVALID = new KvmMVXPacketType(0x00, "INVALID");
    public static KvmBasePacketType VIDEO = new KvmMVXPacketType(0xA5, "VIDEO");
    public static KvmBasePacketType CPU_DATA = new KvmMVXPacketType(0x95, "CPU Data");
    public static KvmBasePacketType PREVIEW_DATA = new KvmMVXPacketType(0x90, "Video Preview Data");
    public static KvmBasePacketType SNMP_DATA = new KvmMVXPacketType(0xE9, "SNMP Data");

    #endregion
  }

  public class KvmUVXPacketType : KvmBasePacketType
  {
    #region Constructors and Destructors

    public KvmUVXPacketType(ulong id, string name = null) : base(id, name)
    {
    }

    #endregion

    #region Public Methods

    public override KvmPacket CreatePacket(ITransceiveable command)
    {
      KvmUVXPacket p = new KvmUVXPacket();

      // UVX GetBytes does not write PacketNum, so this value stays local.
      p.PacketNum = 0x55; // bogus default value
      p.Type      = this;

      p.Payload.AddRange(command.GetBytes());
      return p;
    }

    internal override KvmPacket ParsePacket(ulong sourceMac, ulong destMac, byte packetNum, ICollection<byte> payload)
    {
      KvmUVXPacket p = new KvmUVXPacket();

      p.Source      = sourceMac;
      p.Destination = destMac;
      p.PacketNum   = packetNum;
      p.Type        = this;
      p.Payload     = payload.ToList();

      return p;
    }

    #endregion

    #region Constants and Fields

    /// <summary>
    /// IDs 0x01 to 0x40 are single bits; PREVIEW_DATA's 0x90 matches the MVX preview ID but
    /// resolves separately through GetPacketType.
    /// </summary>
    public static KvmBasePacketType VIDEO = new KvmUVXPacketType(0x01, "VIDEO");
    public static KvmBasePacketType AUDIO = new KvmUVXPacketType(0x02, "AUDIO");
    public static KvmBasePacketType RS232 = new KvmUVXPacketType(0x04, "RS232");
    public static KvmBasePacketType CPU = new KvmUVXPacketType(0x08, "CPU");
    public static KvmBasePacketType USB_DAT = new KvmUVXPacketType(0x10, "USB Data");
    public static KvmBasePacketType USB_AUX = new KvmUVXPacketType(0x20, "USB Aux");
    public static KvmBasePacketType TEST = new KvmUVXPacketType(0x40, "Test");
    public static KvmBasePacketType PREVIEW_DATA = new KvmUVXPacketType(0x90, "PREVIEW DATA");

    #endregion
  }
}
