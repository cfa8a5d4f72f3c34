/*
 * Four single-bit flags, 0x0001 to 0x0008, in a ushort that can be combined with bitwise OR.
 */
using System;

namespace KVM.Protocol.EnumCollection
{
    [Flags]
    public enum OtherSettings3Bitpos : ushort
    {
        HIDE_STATUS = 0x0001,
        HL_ON_MOUSEMOVE = 0x0002,
        HL_ON_VIEWCHANGE = 0x0004,
        SHOW_BORDER = 0x0008
    }
}
