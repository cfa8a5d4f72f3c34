/*
 * Ushort display-state codes, the type of Register_DisplayState. They are neither sequential nor
 * single bits, and DVI (0x0100) sits just below VGA (0x0101).
 */
namespace KVM.Protocol.EnumCollection
{
    public enum DisplayState : ushort
    {
        NONE = 0x0000,
        DVI_NOTIFY_ON = 0x0001,
        DVI_NOTIFY_OFF = 0x0003,
        DVI_INI_CHIP = 0x0004,
        VGA_INI_CHIP = 0x0005,
        DVI_CHECK = 0x0009,
        VGA_NOTIFY_ON = 0x000D,
        VGA_NOTIFY_OFF = 0x000E,
        VGA_CHECK = 0x000F,
        LOOKUP_TABLE = 0x0010,
        FINETUNE = 0x0012,
        VGA = 0x0101,
        DVI = 0x0100
    };
}
