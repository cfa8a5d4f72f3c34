/*
 * Names byte-sized update codes with explicit values, so member order sets nothing.
 */
namespace KVM.Protocol.EnumCollection
{
    public enum UpdateType : byte
    {
        UPDATE_BAD = 1,

        UPDATE_STOP = 2,

        UPDATE_ALL = 3,

        UPDATE_BITMAP = 4,

        UPDATE_TRANSFER = 5,

        UPDATE_LAUNCH = 6,

        UPDATE_ACK = 7,

        UPDATE_AUTO = 8,

        /// <summary>
        /// Listed last, yet holds 0, the default value.
        /// </summary>
        UPDATE_NULL = 0,
    }
}
