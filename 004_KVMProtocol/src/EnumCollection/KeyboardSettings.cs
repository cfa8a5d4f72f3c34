/*
 * Keyboard layout codes 0 to 2 as ushort; DE is 0, the default.
 */
namespace KVM.Protocol.EnumCollection
{
    public enum KeyboardSettings : ushort
    {
        DE = 0x0000,
        EN = 0x0001,
        FR = 0x0002
    }
}
