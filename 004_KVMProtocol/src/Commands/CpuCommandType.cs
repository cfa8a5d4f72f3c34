/*
 * Byte codes for extender CPU commands. The values are explicit, so their order in the source does
 * not matter. The blocks run from 0x11 to 0x68, then a 0x80 to 0x83 block and one value at 0xFD.
 */
namespace KVM.Protocol.Commands
{
    /// <summary>
    /// The backing type is byte, so every code fits in one byte, 0x00 to 0xFF.
    /// </summary>
    public enum CpuCommandType : byte
    {
        IP_CMD = 0x11,
        USBRST_CMD = 0x20,
        USBDIS_CMD = 0x21,
        MSGCMD = 0x22,
        VID_CMD = 0x23,
        SND_DDC_CMD = 0x24,
        START_BITMAP_CAPT_CMD = 0x25,
        GET_BITMAP_CAPT_DATA_CMD = 0x26,
        INIT_BITMAP_CAPT_SENDER = 0x27,
        COMM_TEST_CMD = 0x28,
        GET_FW_VER_CMD = 0x29,
        GET_VID_CMD = 0x2A,
        FW_UPD_CMD = 0x2B,
        DISP_CHKSUM_CMD = 0x2C,
        /// <summary>
        /// Listed before CHECK_CRC_BLOCK (0x2D) but valued 0x2E; only the numbers count.
        /// </summary>
        DBG_ON_CMD = 0x2E,
        CHECK_CRC_BLOCK = 0x2D,
        DO_REBOOT_CMD = 0x2F,
        SEND_BUT_CMD = 0x30,
        SEND_STAT_CMD = 0x31,
        USB_SPD_CMD = 0x32,
        PREPARE_DWNL_CMD = 0x33,
        /// <summary>
        /// 0x34 to 0x37 are unassigned, so the sequence jumps from 0x33 to 0x38.
        /// </summary>
        TRN_NETWORK_SETTINGS_CMD = 0x38,
        RQS_NETWORK_SETTINGS_CMD = 0x39,
        GET_FRAMERATE_CMD = 0x3A,
        GET_PERFORMANCE_CMD = 0x3B,
        USB_SOF_RST_CMD = 0x3C,
        CPU_ALIVE_CMD = 0x3D,
        TRN_SETUP_CMD = 0x3E,
        CPU_DUMMY_CMD = 0x3F,
        COPY_BITMAP_DATA_CMD = 0x40,
        COPY_SPI_BLOCK_CMD = 0x41,
        SEND_DUMP_CMD = 0x42,
        BLANK_SCREEN_CMD = 0x43,
        VGA_PARA_CMD = 0x44,
        DBGMUX_CMD = 0x45,
        GET_MAC_CMD = 0x46,

        // RVM Commands
        PING_FROM_LOCAL = 0x47,
        /// <summary>
        /// This block runs without gaps from 0x47 to 0x56.
        /// </summary>
        CONNECT_REQ_CMD = 0x48,
        CONNECT_RESP_CMD = 0x49,
        DO_CONNECT_CMD = 0x4A,
        DISCONNECT_CMD = 0x4B,
        ACK_CMD = 0x4C,
        SET_NAME_CMD = 0x4D,
        BROADCAST_INIT_CMD = 0x4E,
        START_BROADCAST_CMD = 0x4F,
        STOP_BROADCAST_CMD = 0x50,
        PING_FROM_REMOTE = 0x51,
        KEEP_ALIVE = 0x52,
        SET_GROUP_CMD = 0x53,
        USB_STATUS_CMD = 0x54,
        LED_IDENTIFY_CMD = 0x55,
        REMOTE_CONNECT_CMD = 0x56,

        // AutoUpdater
        SET_AUTOUPDATE_CMD = 0x57,
        /// <summary>
        /// The AutoUpdater block covers 0x57 to 0x59; 0x5A to 0x5F have no member.
        /// </summary>
        VERSION_TRANSFERRED_CMD = 0x58,
        UPDATE_CONTROL_CMD = 0x59,

        NEW_KEYBOARD_CMD = 0x60,

        START_STOP_MULTICAST_CMD = 0x61,

        INVITE_MULTICAST_CMD = 0x62,

        MULTICAST_INFO_CMD = 0x63,

        /// <summary>
        /// 0x64 to 0x67 are unassigned.
        /// </summary>
        KVM_REG_RQST_CMD = 0x68,

        // Remote control commands (V 2.00)
        GET_REQUEST = 0x80,
        /// <summary>
        /// GET_REQUEST, SET_REQUEST, INFORM_REQUEST and RESPONSE share their names with the
        /// GetRequest, SetRequest, InformRequest and Response sub-command enums.
        /// </summary>
        SET_REQUEST = 0x81,
        INFORM_REQUEST = 0x82,
        RESPONSE = 0x83,

        LEGACY_CMD = 0xFD
    }
}
