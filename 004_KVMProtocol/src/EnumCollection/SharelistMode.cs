/*
 * Share-list modes as ushort bits from 0x0001 to 0x0080, plus one value of 0.
 */
namespace KVM.Protocol.EnumCollection
{
    public enum SharelistMode : ushort
    {
        /// <summary>
        /// This value is 0, so a bitwise AND with it always yields 0; it matches only by equality.
        /// </summary>
        SHARE_LIST_MODE_ALLOWED_CONNECTED_REMOTE = 0x0000,
        SHARE_LIST_MODE_ALLOWED_NOT_CONNECTED_REMOTE = 0x0001,
        SHARE_LIST_MODE_ALLOWED_REMOTE = 0x0002,
        SHARE_LIST_MODE_ALLOWED_PASSIVE_SHARE_REMOTE = 0x0004,
        SHARE_LIST_MODE_ALLOWED_CONNECTED_LOCAL = 0x0008,
        SHARE_LIST_MODE_ALLOWED_NOT_CONNECTED_LOCAL = 0x0010,
        SHARE_LIST_MODE_ALLOWED_LOCAL = 0x0020,
        SHARE_LIST_MODE_VSF = 0x0040,
        SHARE_LIST_MODE_ALLOWED_SCENARIOS = 0x0080
    }
}
