/*
 * Field block ids for local updates, grouped by comments into generic, MVX and UVX, with
 * FID_INVALID at 0xFF.
 */
namespace KVM.Protocol.EnumCollection
{
    public enum LocalUpdateFieldBlockType
    {
        FID_VERSION = 0x16,
        FID_TAG = 0x17,
        FID_DATE = 0x19,
        FID_ABLOCK = 0x1B,

        // MVX addresses here
        FID_MC_R256 = 0x1C,
        FID_MC_L256 = 0x1D,
        FID_ME4K_SW_REM = 0x1E,
        FID_SC_BIG_R = 0x2C,
        FID_SC_BIG_L = 0x2D,

        // UVX addresses here
        FID_UVX_R128 = 0x18,
        FID_UVX_R256 = 0x28,
        FID_UVX_L128 = 0x1A,
        FID_UVX_L256 = 0x2A,
        FID_FLEX_C = 0x30,
        FID_FLEX_SL = 0x31,
        FID_FLEX_SR = 0x32,
        FID_FLEX_DL = 0x33,
        FID_FLEX_DR = 0x34,

        // generic
        FID_INVALID = 0xFF
    }
}
