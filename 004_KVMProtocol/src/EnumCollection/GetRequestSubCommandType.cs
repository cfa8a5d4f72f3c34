/*
 * Ushort sub-command codes 0x0001 to 0x0009 for get requests. The trailing comments give other
 * names for 0x0006, 0x0007 and 0x0008.
 */
namespace KVM.Protocol.EnumCollection
{
    public enum GetRequestSubCommandType : ushort
    {
        Status = 0x0001,

        Destination = 0x0002,
        Register = 0x0003,

        Preview = 0x0004,
        Setting = 0x0005,

        MvcSetup = 0x0006,      // GET_MVC_SETUP
        MgsSetup = 0x0007,      // GET_MGS_SETUP

        VsfSetup = 0x0008,      // GET_VSF_AREA

        SettingStatus = 0x0009
    }
}
