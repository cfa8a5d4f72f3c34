using System;

namespace KVM.Protocol.EnumCollection
{
    /// <summary>
    /// The channels a destination request routes. Where the names match, the bits are those of
    /// MXDestinationChannel; UVIDEO0, UVIDEO1, MGS and DUMMY take the next free bits.
    /// </summary>
    [Flags]
    public enum DestinationChannel : uint
    {
        VIDEO = 1,
        USB = 2,
        AUDIO = 4,
        RS232 = 8,
        PREVIEW = 16,
        DIGITALAUDIO = 32,
        VIDEO1 = 64,
        UVIDEO0 = 512,
        UVIDEO1 = 1024,
        MGS = 2048,
        DUMMY = 4096,

        ME4K_V0_AND_UV0 = VIDEO | UVIDEO0,
        ALL_WITHOUT_PREVIEW = VIDEO | USB | AUDIO | RS232 | DIGITALAUDIO | VIDEO1,
        ALL_PRIMARY_LOCAL_CONNECTONS = VIDEO | DIGITALAUDIO,
        ALL = ALL_WITHOUT_PREVIEW | PREVIEW,
    }
}
