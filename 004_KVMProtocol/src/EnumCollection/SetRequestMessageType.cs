/*
 * Message kinds as single bits from 0x0001 to 0x0020, with NONE as 0.
 */
namespace KVM.Protocol.EnumCollection
{
    public enum SetRequestMessageType
    {
        NONE = 0x0000,
        CHAT_SEND = 0x0001,
        CHAT_RECEIVE = 0x0002,
        INFO = 0x0004,
        ERROR = 0x0008,
        TRANSMIT_SUCCESS = 0x0010,
        TRANSMIT_FAIL = 0x0020,

        /// <summary>
        /// CHAT ORs the send and receive bits, giving 0x0003.
        /// </summary>
        CHAT = CHAT_SEND | CHAT_RECEIVE
    }
}
