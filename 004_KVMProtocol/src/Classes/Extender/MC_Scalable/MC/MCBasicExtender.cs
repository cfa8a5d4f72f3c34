/*
 * An MC extender variant that never connects an audio channel, chosen from hardware bits that lack
 * the special code.
 */
using KVM.Protocol.EnumCollection;

namespace KVM.Protocol.Classes.Extender.MC_Scalable.MC
{
    public class MCBasicExtender : MCKvmExtender
    {
        public MCBasicExtender() : base()
        {
        }
        public MCBasicExtender(bool initTTL = true) : base(initTTL)
        {
        }
        /// <summary>
        /// Reads as false in every case, and any assignment is discarded.
        /// </summary>
        public override bool ConnectChanelAudio
        {
            get => false;
            set { }
        }

        internal static bool IsMcBasicExtender(uint hardwareBytes)
        {
            return ((hardwareBytes & 0x400) == 0x400) && ((hardwareBytes & 0x01) == 0x00) && ((hardwareBytes & C_IS_ME_SPECIAL_CODE) != C_IS_ME_SPECIAL_CODE);
        }
    }
}
