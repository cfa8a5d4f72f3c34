/*
 * Action notify ids; 0x07 and 0x08 have no member, so VSF_SCENARIO_CHANGED is 0x09.
 */
namespace KVM.Protocol.EnumCollection
{
    public enum InformRequestActionNotifyIDType
    {
        SERIAL_RXD_CTS_CHANGED = 0x01,
        USB_SHARING = 0x02,
        HID_MODE = 0x03,
        READY_TO_CONNECT = 0x04,
        REDUNDANCY_CHANGED = 0x05,

        MVC_ZOOM = 0x06,

        VSF_SCENARIO_CHANGED = 0x09
    }
}
