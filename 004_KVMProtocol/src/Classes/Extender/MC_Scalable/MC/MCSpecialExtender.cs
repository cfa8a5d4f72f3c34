/*
 * An MC extender variant chosen from hardware bits; it adds no behaviour of its own.
 */
namespace KVM.Protocol.Classes.Extender.MC_Scalable.MC
{
    public class MCSpecialExtender : MCKvmExtender
    {
        public MCSpecialExtender() : base()
        {
        }
        public MCSpecialExtender(bool initTTL = true) : base(initTTL)
        {
        }
        /// <summary>
        /// The hardware word must set 0x400, clear bit 0 and contain all C_IS_ME_SPECIAL_CODE bits;
        /// IsMcBasicExtender accepts the remaining MC words.
        /// </summary>
        internal static bool IsMcSpecialExtender(uint hardwareBytes)
        {
            return ((hardwareBytes & 0x400) == 0x400) && ((hardwareBytes & 0x01) == 0x00) && ((hardwareBytes & C_IS_ME_SPECIAL_CODE) == C_IS_ME_SPECIAL_CODE);
        }
    }
}
