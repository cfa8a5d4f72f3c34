/*
 * Multicast group kinds 0 to 3; Video is 0 and so the default.
 */
namespace KVM.Protocol.EnumCollection
{
    public enum MultiCastGroupTypes
    {
        Video = 0x00,
        Video1 = 0x01,
        Audio = 0x02,
        UVideo1 = 0x03
    }
}
