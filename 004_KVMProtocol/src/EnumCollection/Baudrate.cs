/*
 * Serial baud rates whose values equal the rate itself, so a cast yields the number.
 */
namespace KVM.Protocol.EnumCollection
{
    public enum Baudrate
    {
        E_RS_4800 = 4800,
        E_RS_9600 = 9600,
        E_RS_19200 = 19200,
        E_RS_38400 = 38400,
        E_RS_57600 = 57600,
        E_RS_115200 = 115200,
        E_RS_230400 = 230400
    }
}
