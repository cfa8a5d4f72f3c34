/*
 * Numeric header codes for a local update exchange: request and response pairs for data, erase,
 * reboot, version, sector erase and checksum, plus erase progress and an app-to-factory request.
 */
namespace KVM.Protocol.EnumCollection
{
    using KVM.Utilities;

    public enum LocalUpdateHDRType : uint
    {
        LU_HDR_NONE = 0,
        LU_HDR_DATA_REQ = 1,
        LU_HDR_DATA_RESP = 2,
        LU_HDR_ERASE_REQ = 3,
        LU_HDR_ERASE_RESP = 4,
        LU_HDR_REBOOT_REQ = 5,
        LU_HDR_REBOOT_RESP = 6,
        LU_HDR_VERSION_REQ = 7,
        LU_HDR_VERSION_RESP = 8,
        LU_HDR_ERASE_PROGRESS = 10,
        UPDATE_HDR_APP2FACT_REQ = 0xD,
        LU_HDR_ERASE_SECTOR_REQ = 0x22,
        LU_HDR_ERASE_SECTOR_RESP = 0x23,
        LU_HDR_CHECKSUM_REQ = 0x24,
        LU_HDR_CHECKSUM_RESP = 0x25
    }

}
