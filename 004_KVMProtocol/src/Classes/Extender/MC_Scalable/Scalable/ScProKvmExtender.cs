/*
 * The Pro Scalable extender, recognised by hardware bits that include all of C_IS_BIG_FPGA_CODE.
 * Its video wiring ignores the partner type: the partner joins the Video1 group, or the primary
 * group when this extender has compressed video swap.
 */
using KVM.Protocol.Classes.Extender.MC_Scalable.MC;
using KVM.Protocol.EnumCollection;


namespace KVM.Protocol.Classes.Extender.MC_Scalable.Scalable
{
    public class SCProKvmExtender : SCKvmExtender
    {
        public SCProKvmExtender(ulong id) : base(id)
        {
        }
        public SCProKvmExtender(ulong id, bool initTTL = true) : base(id, initTTL)
        {
        }
        
        /// <summary>
        /// Same test as IsScBasicExtender, except the FPGA code must be fully present, so the two
        /// never both accept the same word.
        /// </summary>
        internal static bool IsScProExtender(uint hardwareBytes)
        {
            return ((hardwareBytes & 0x401) == 0x401) && ((hardwareBytes & 0x01) == 0x01) && ((hardwareBytes & C_IS_BIG_FPGA_CODE) == C_IS_BIG_FPGA_CODE);
        }
        protected override void ConnectExtenderSpecificVideo(IKvmExtender remotePartner)
        {
            if (ConnectChanelVideo && ((BaseKvmExtender)remotePartner).ConnectChanelVideo)
            {
                if (!CompressedVideoSwap)
                {
                    var ex1 = (BaseKvmExtender)remotePartner;
                    MulticastGroupVideo1.AddExtender(ex1);
                    ex1.MulticastGroup = MulticastGroupVideo1;
                    ex1.ConnectChannelTo(MulticastGroupVideo1.McAddress.ToUInt32(),DestinationChannel.ALL_PRIMARY_LOCAL_CONNECTONS);
                }
                else
                {
                    // With swap, every partner type, MC included, goes to the primary group with
                    // no DDC change, unlike the basic variant.
                    MulticastGroup.AddExtender(remotePartner);
                    remotePartner.MulticastGroup = MulticastGroup;
                    ((BaseKvmExtender)remotePartner).ConnectChannelTo(MulticastGroup.McAddress.ToUInt32(), DestinationChannel.ALL_PRIMARY_LOCAL_CONNECTONS);
                }
            }
        }
    }
}
