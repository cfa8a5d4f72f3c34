/*
 * Ushort sub-command codes for inform requests, grouped by the blank lines rather than by number.
 * The values have gaps, with none at 0x000E, 0x0018, 0x0029 to 0x0035 or 0x0038.
 */
namespace KVM.Protocol.EnumCollection
{
    public enum InformRequestSubCommandType : ushort
    {
        Discover = 0x0001,
        GetDeviceList = 0x0002,  //Request__Set_Device_List
        FavouriteSelect = 0x0003,
        DeviceSelect = 0x0004,
        StatusChange = 0x0005,
        RegisterChange = 0x0006,

        NetworkRefresh = 0x0007,

        SetFavourite = 0x0008,
        Logout = 0x0009,

        EDID = 0x000a,
        USB = 0x000b,
        CONN = 0x000c,
        RES_CHANGED = 0x000d,
        /// <summary>
        /// LOCAL_UPDATE is 0x000F, not 0x000E.
        /// </summary>
        LOCAL_UPDATE = 0x000F,
        /// <summary>
        /// CHAT_PARTNER_SHARE is 0x0019, declared before the 0x0010 to 0x0017 group.
        /// </summary>
        CHAT_PARTNER_SHARE = 0x0019,

        GetUserList = 0x0010,
        UserSellected = 0x0011,
        SendMessage = 0x0012,

        GetShareList = 0x0013,   //Response_Set_DeviceList
        ShareSelect = 0x0014,

        DDC_CI = 0x0015,
        ACTION_NOTIFY = 0x0016,

        HEARTBEAT = 0x0017,

        /// <summary>
        /// After HEARTBEAT (0x0017) the next code is 0x0023.
        /// </summary>
        VSFSelect = 0x0023,

        GetVirtualMachineList = 0x0024,
        ShareVMSelect = 0x0025,

        VMConnectionStatus = 0x0026,

        VsfSaveScenario = 0x0027,
        VsfLoadScenario = 0x0028,

        /// <summary>
        /// The last three codes are 0x0036, 0x0037 and 0x0039.
        /// </summary>
        SettingChange = 0x0036,
        ActiveManagerRunning = 0x0037,
        MessageFromExtender = 0x0039
    }
}
