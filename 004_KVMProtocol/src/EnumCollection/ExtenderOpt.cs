/*
 * Extender option bits. OPTION_MEMORY alone sets two bits, 0x8000 and 0x0001, and OPTIONS_ALL ORs
 * all five values to 0x801F.
 */
namespace KVM.Protocol.EnumCollection
{
    public enum ExtenderOpt : ushort
    {
        OPTION_MEMORY = 0x8001,
        OPTION_RS232 = 0x0002,
        OPTION_VGA = 0x0004,
        OPTION_SOUND = 0x0008,
        OPTION_SWITCHING = 0x0010,
        OPTIONS_ALL = OPTION_MEMORY | OPTION_RS232 | OPTION_VGA | OPTION_SOUND | OPTION_SWITCHING
    }
}
