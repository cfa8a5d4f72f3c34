/*
 * Ushort codes for response sub-commands. 0x0007 and 0x0008 have no member, so GetRequestSetting
 * is 0x0009.
 */
namespace KVM.Protocol.EnumCollection
{
    public enum ResponseSubCommandType : ushort
    {
        Status = 0x0001,
        SettingsStatus = 0x0002,
        SetRequest = 0x0003,
        GetRequestDestination = 0x0004,
        GetRequestRegister = 0x0005,
        Login = 0x0006,
        GetRequestSetting = 0x0009,
        GetRequestMvcSetup = 0x000A,
        GetRequestMgsSetup = 0x000B,
        GetRequestPreview = 0x000C,
        GetResponseVsfSetup = 0x000D
    }
}
