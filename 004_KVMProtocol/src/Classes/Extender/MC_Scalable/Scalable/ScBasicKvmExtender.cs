/*
 * The basic Scalable extender, recognised by hardware bits that lack the full C_IS_BIG_FPGA_CODE,
 * with its own rule for how partners receive its video. Every branch of
 * ConnectExtenderSpecificVideo adds the partner to one group, makes that group the partner's
 * MulticastGroup and points the partner's primary channels at its address, so the branches differ
 * only in which group they pick.
 */
using KVM.Protocol.Classes.Extender.MC_Scalable.MC;
using KVM.Protocol.EnumCollection;


namespace KVM.Protocol.Classes.Extender.MC_Scalable.Scalable
{
    public class SCBasicKvmExtender : SCKvmExtender
    {
        public SCBasicKvmExtender(ulong id)
            : base(id)
        {
        }
        public SCBasicKvmExtender(ulong id, bool initTTL = true)
            : base(id, initTTL)
        {
        }
        
        /// <summary>
        /// Requires 0x401 fully set and C_IS_BIG_FPGA_CODE not fully set. Example: 0x400 fails at
        /// the first test because bit 0 is clear.
        /// </summary>
        internal static bool IsScBasicExtender(uint hardwareBytes)
        {
            return ((hardwareBytes & 0x401) == 0x401) && ((hardwareBytes & 0x01) == 0x01) && ((hardwareBytes & C_IS_BIG_FPGA_CODE) != C_IS_BIG_FPGA_CODE);
        }
        protected override void ConnectExtenderSpecificVideo(IKvmExtender remotePartner)
        {
            if (ConnectChanelVideo && ((BaseKvmExtender)remotePartner).ConnectChanelVideo)
            {
                // Without swap, MC partners take the primary group and every other partner takes
                // the Video1 group.
                if (!CompressedVideoSwap)
                {
                    if (remotePartner is MCKvmExtender)
                    {
                        MulticastGroup.AddExtender(remotePartner);
                        remotePartner.MulticastGroup = MulticastGroup;
                        ((BaseKvmExtender)remotePartner).ConnectChannelTo(MulticastGroup.McAddress.ToUInt32(), DestinationChannel.ALL_PRIMARY_LOCAL_CONNECTONS);
                    }
                    else
                    {
                        var ex1 = (BaseKvmExtender)remotePartner;
                        MulticastGroupVideo1.AddExtender(ex1);
                        ex1.MulticastGroup = MulticastGroupVideo1;
                        ex1.ConnectChannelTo(MulticastGroupVideo1.McAddress.ToUInt32(), DestinationChannel.ALL_PRIMARY_LOCAL_CONNECTONS);
                    }
                }
                else if (remotePartner is MCKvmExtender)
                {
                    // With swap, an MC partner also gets its DDC fixed at 1920x1080; other
                    // partners join the primary group with no change.
                    remotePartner.DDC = DDCSetting.FIX1920x1080;
                    MulticastGroup.AddExtender(remotePartner);
                    remotePartner.MulticastGroup = MulticastGroup;
                    ((BaseKvmExtender)remotePartner).ConnectChannelTo(MulticastGroup.McAddress.ToUInt32(), DestinationChannel.ALL_PRIMARY_LOCAL_CONNECTONS);
                }
                else
                {
                    MulticastGroup.AddExtender(remotePartner);
                    remotePartner.MulticastGroup = MulticastGroup;
                    ((BaseKvmExtender)remotePartner).ConnectChannelTo(MulticastGroup.McAddress.ToUInt32(), DestinationChannel.ALL_PRIMARY_LOCAL_CONNECTONS);
                }
            }
        }
    }
}
