/*
 * Indexes into an extender register table. The values follow the trailing comments: 0 to 40 in
 * order, then 43 to 72, then 100. Some settings fill several adjacent slots.
 */
namespace KVM.Protocol.EnumCollection
{
    public enum RegPos
    {
        i_VTOTAL, //0
        i_HDISP, //1
        i_HFP, //2
        i_HSY, //3
        i_HBP, //4
        i_HTOTAL, //5
        i_VDISP, //6
        i_VFP, //7
        i_VSY, //8
        i_VBP, //9
        i_PIXFRQ, //10
        i_DISPLAY_STATE, //11
        i_HDE_DEL, //12
        i_HDE_LEN, //13
        i_VDE_DEL, //14
        i_VDE_LEN, //15
        i_MAGIC_NUMBER, //16
        i_OPTIONS, //17
        i_sync_enable, //18
        i_DDC_OPTION, //19
        i_usb_low_speed, //20
        i_ID_LOW, //21
        i_ID_HIGH, //22
        i_other_settings, //23
        i_Backlight, //24
        i_VGA_DVI_Prio, //25
        i_ADC_vco_range, //26
        i_ADCgain, //27
        i_ADC_Pixel_Phase, //28
        i_HPHASE, //29
        i_VPHASE, //30
        i_LAST_ACTIVE_VIDEO, //31
        /// <summary>
        /// The name fills eight slots, 32 to 39.
        /// </summary>
        i_NAME_0, //32
        i_NAME_1, //33
        i_NAME_2, //34
        i_NAME_3, //35
        i_NAME_4, //36
        i_NAME_5, //37
        i_NAME_6, //38
        i_NAME_7, //39
        i_AUDIO_IN_GAIN, //40
        /// <summary>
        /// The explicit 43 leaves 41 and 42 without a member, and the entries after it go on from
        /// 44.
        /// </summary>
        i_NS_GROUP = 43, //43
        i_Baudrate, //44
        i_SAVED_FW, //45
        i_LAST_PARTNER_LOW, //46
        i_LAST_PARTNER_HIGH, //47
        i_TASTATUR, //48
        i_MHS, //49
        i_FW_CHECKSUM, //50
        i_MULTICAST_GROUP_ID, //51
        i_HOTKEY_MAIN, //52
        i_HOTKEY_SWITCHLIST, //53
        i_HOTKEY_CONNOVER, //54
        i_HOTKEY_DISCON, //55
        i_HOTKEY_FAVOUR, //56
        /// <summary>
        /// Eight slots, 57 to 64.
        /// </summary>
        i_MENU_PASSWORD_0, //57
        i_MENU_PASSWORD_1, //58
        i_MENU_PASSWORD_2, //59
        i_MENU_PASSWORD_3, //60
        i_MENU_PASSWORD_4, //61
        i_MENU_PASSWORD_5, //62
        i_MENU_PASSWORD_6, //63
        i_MENU_PASSWORD_7, //64
        i_OTHER_SETTINGS_2, //65
        i_LVDSMODE_VCLKDELAY_6BITMODE_SDRAMPHASE, //66
        i_AUDIO_OUT_GAIN, //67
        i_POINT_TO_POINT_MODE, //68
        /// <summary>
        /// LOW comes just before HIGH, as with the ID (21, 22) and LAST_PARTNER (46, 47) pairs.
        /// </summary>
        i_STATIC_PARTNER_MAC_LOW,//69
        i_STATIC_PARTNER_MAC_HIGH,//70
        i_OTHER_SETTINGS_3,//71
        i_MGS_MOUSESPEED,//72
        /// <summary>
        /// Set apart at 100, well past the last indexed register, 72.
        /// </summary>
        i_REBOOT_DEVICE_FLAG = 100
    }
}
