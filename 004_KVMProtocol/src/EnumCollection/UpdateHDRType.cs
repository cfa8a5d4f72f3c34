/*
 * Numbers the header kinds of an update exchange, mostly as request/response pairs, counting from
 * 0 in declaration order.
 */
namespace KVM.Protocol.EnumCollection
{
    public enum UpdateHDRType : uint
    {
        UPDATE_HDR_NONE,
        UPDATE_HDR_BEGIN_REQ,
        UPDATE_HDR_BEGIN_RESP,
        UPDATE_HDR_DATA_REQ,
        UPDATE_HDR_DATA_RESP,
        UPDATE_HDR_ERASE_REQ,
        UPDATE_HDR_ERASE_RESP,
        UPDATE_HDR_REBOOT_REQ,
        UPDATE_HDR_REBOOT_RESP,
        UPDATE_HDR_VERSION_REQ,
        UPDATE_HDR_VERSION_RESP,
        UPDATE_HDR_CHECKSUM_REQ,
        UPDATE_HDR_CHECKSUM_RESP,
        UPDATE_HDR_APP2FACT_REQ,
        UPDATE_HDR_APP2FACT_RESP,
        /// <summary>
        /// Only member without a request/response partner; its value is 15.
        /// </summary>
        UPDATE_HDR_ERASE_PROGRESS,
        UPDATE_HDR_COPY_REQ,
        UPDATE_HDR_COPY_RESP,
    }
}
