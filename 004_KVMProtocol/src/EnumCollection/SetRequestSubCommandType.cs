/*
 * Set-request sub-command codes 0x0002 to 0x000F. No member is 0x0001, and the trailing comments
 * give other names for 0x000A to 0x000E.
 */
namespace KVM.Protocol.EnumCollection
{
    public enum SetRequestSubCommandType : ushort
    {
        Destination = 0x0002,
        Register = 0x0003,
        DeviceList = 0x0004,
        Login = 0x0005,
        UserList = 0x0006,
        Message = 0x0007,
        ShareList = 0x0008,
        GeneralSetting = 0x0009,

        MvcSetup = 0x000A,      // SET_MVC_SETUP
        MgsSetup = 0x000B,      // SET_MGS_SETUP

        VsfSetup = 0x000C,      // SET_VSF_AREA
        Zoom = 0x000D,          // SET_ZOOM
        VsfReset = 0x000E,      // SET_VSF_RESET

        ExtenderMessage = 0x000F
    }
}
