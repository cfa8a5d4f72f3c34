/*
 * Shared base for MC extenders: it recognises them from hardware bits, keeps DhcpOnly in an
 * MCSettings store, creates MC firmware update objects and wires video multicast groups.
 * EnsureMulticastGroupsExist gives this extender a Video1 group and an uncompressed Video1 group
 * on top of the base groups, joining each itself and pointing its own channels at them.
 * ConnectExtenderSpecificVideo then places a partner into one of these groups, picked by partner
 * type and the compressed-video swap flags, and points the partner's channels at that group's
 * address. The primary and uncompressed groups are skipped there while they are null.
 */
using KVM.Protocol.EnumCollection;
using KVM.Protocol.Update;
using System.Xml.Serialization;

namespace KVM.Protocol.Classes.Extender.MC_Scalable.MC
{
    public abstract class MCKvmExtender : BaseMCSCKvmExtender
    {
        #region Member variables
        /// <summary>
        /// Hardware bit read by IsHdrUnlocked; any nonzero result of the mask counts as unlocked.
        /// </summary>
        internal const int C_IS_HDR_ENABLED_CODE = 0x20000;

        /// <summary>
        /// Settings store bound to this extender; both constructors assign it, so DhcpOnly always
        /// has a store to use.
        /// </summary>
        private readonly MCSettings _settings;
        #endregion

        #region Init
        public override string ExtenderObjectTypeString => "MC";

        public MCKvmExtender()
        {
            _settings = new MCSettings(this);
        }

        public MCKvmExtender(bool initTTL = true) : base(initTTL)
        {
            _settings = new MCSettings(this);
        }
        #endregion

        /// <summary>
        /// Bit 0x400 set and bit 0 clear. Example: 0x400 and 0x402 pass, while 0x401 fails because
        /// bit 0 is set, which is what the SC checks require.
        /// </summary>
        internal static bool IsMcExtender(uint hardwareBytes)
        {
            return ((hardwareBytes & 0x400) == 0x400) && ((hardwareBytes & 0x01) == 0x00);
        }

        /// <summary>
        /// Acts only when both sides allow video, and the partner must derive from BaseKvmExtender
        /// because the cast throws otherwise. MC partners are handled first, then two FlexLine
        /// cases; any other partner type is left unconnected here.
        /// </summary>
        protected override void ConnectExtenderSpecificVideo(IKvmExtender remotePartner)
        {
            if(ConnectChanelVideo && ((BaseKvmExtender)remotePartner).ConnectChanelVideo)
            {

                MCKvmExtender remote = remotePartner as MCKvmExtender;
                if (remote != null)
                {
                    // For an MC partner, uncompressed video 0 always follows this extender's
                    // primary group when that group exists; the compressed stream then depends on
                    // the swap flag.
                    if (MulticastGroup != null)
                    {
                        remote.ConnectChannelTo(MulticastGroup.McAddress.ToUInt32(), DestinationChannel.UVIDEO0);

                        // The swap choice uses the partner's flag; the partner joins the
                        // Video1 group's address and is placed in the Video1 group.
                        if (remote.CompressedVideoSwap)
                        {
                            remote.ConnectChannelTo(MulticastGroupVideo1.McAddress.ToUInt32(), DestinationChannel.VIDEO1);
                            MulticastGroupVideo1.AddExtender(remote);
                            remote.MulticastGroup = MulticastGroupVideo1;
                        }
                        else
                        {
                            remote.ConnectChannelTo(MulticastGroup.McAddress.ToUInt32(), DestinationChannel.ALL_PRIMARY_LOCAL_CONNECTONS);
                            MulticastGroup.AddExtender(remote);
                            remote.MulticastGroup = MulticastGroup;
                        }

                    }

                    // The uncompressed Video1 group is joined independently of the swap choice and
                    // is skipped while it is null.
                    if (MulticastGroupUncompVideo1 != null)
                    {
                        remote.ConnectChannelTo(MulticastGroupUncompVideo1.McAddress.ToUInt32(), DestinationChannel.UVIDEO1);
                        MulticastGroupUncompVideo1.AddExtender(remote);
                        remote.MulticastGroupUncompVideo1 = MulticastGroupUncompVideo1;
                    }
                }
                else if (remotePartner is Extender.FlexLine.BaseFlexKvmExtender && IsSimultaneousDownscalingUnlocked && !CompressedVideoSwap)
                {
                    // FlexLine partner without swap on this side: this needs the downscaling
                    // unlock and a Video1 group, otherwise nothing is connected for it.
                    if (MulticastGroupVideo1 != null)
                    {
                        // Marks this extender's secondary stream as low bandwidth. The FlexLine
                        // partner's DDC is fixed at 1920x1080 before its video is pointed at the
                        // Video1 group and its digital audio at address 0.
                        LowBandwithSecondary = true;

                        var flexRemote = (Extender.FlexLine.BaseFlexKvmExtender)remotePartner;

                        flexRemote.DDC = DDCSetting.FIX1920x1080;
                        ((BaseKvmExtender)remotePartner).ConnectChannelTo(MulticastGroupVideo1.McAddress.ToUInt32(), DestinationChannel.VIDEO);
                        ((BaseKvmExtender)remotePartner).ConnectChannelTo(0, DestinationChannel.DIGITALAUDIO);
                        MulticastGroupVideo1.AddExtender(remotePartner);
                        remotePartner.MulticastGroup = MulticastGroupVideo1;
                    }
                }
                else if (remotePartner is Extender.FlexLine.BaseFlexKvmExtender && CompressedVideoSwap && MulticastGroup != null)
                {
                    // FlexLine partner with swap on this side: this extender, not the partner, is
                    // marked low bandwidth on its primary stream and gets a fixed 3840x2160 DDC,
                    // while the partner joins the primary group.
                    LowBandwithPrimary = true;

                    DDC = DDCSetting.FIX3840x2160;
                    
                    ((BaseKvmExtender)remotePartner).ConnectChannelTo(MulticastGroup.McAddress.ToUInt32(), DestinationChannel.ALL_PRIMARY_LOCAL_CONNECTONS);
                    MulticastGroup.AddExtender(remotePartner);
                    remotePartner.MulticastGroup = MulticastGroup;
                }
            }
        }

        protected override void EnsureMulticastGroupsExist()
        {
            // Base groups come first. The extra groups below are created only while still null, so
            // repeated calls leave existing groups in place.
            base.EnsureMulticastGroupsExist();

            if (MulticastGroupVideo1 == null)
            {
                // Only group creation is inside the lock; joining the group and channel setup run
                // after it is released.
                lock (addToMulticastGroup)
                {
                    MulticastGroupVideo1 = KvmProtocol.ExtenderManager.CreateMulticastGroup();
                }
                
                // This extender joins its own new group and points its VIDEO1 channel at the
                // group's address.
                MulticastGroupVideo1.AddExtender(this);
                ConnectChannelTo(MulticastGroupVideo1.McAddress.ToUInt32(), DestinationChannel.VIDEO1);
                Logger.Info("ExtenderId -> " + ExtenderID + " ; New IP; MulticastGroupVideo1Id -> " + MulticastGroupVideo1.ID);
            }

            // Same pattern for the uncompressed group, checked independently of the Video1 branch
            // above.
            if (MulticastGroupUncompVideo1 == null)
            {
                lock (addToMulticastGroup)
                {
                    MulticastGroupUncompVideo1 = KvmProtocol.ExtenderManager.CreateMulticastGroup();
                }
                
                MulticastGroupUncompVideo1.AddExtender(this);
                // The uncompressed group is connected on the UVIDEO1 channel.
                ConnectChannelTo(MulticastGroupUncompVideo1.McAddress.ToUInt32(), DestinationChannel.UVIDEO1);
                Logger.Info("ExtenderId -> " + ExtenderID + " ; New IP; MulticastGroupVideo1Id -> " + MulticastGroupUncompVideo1.ID);
            }
        }


        /// <summary>
        /// Returns a bool value indicating whether or not the HDR is unlocked
        /// </summary>
        public bool IsHdrUnlocked => (Hardware & C_IS_HDR_ENABLED_CODE) != 0;

        /// <summary>
        /// <para>Gets / sets wheter the extender uses DHCP only. Default: true</para>
        /// </summary>
        [XmlIgnore]
        public override bool DhcpOnly
        {
            get
            {
                // Read and written through the MCSettings store rather than a field of this class.
                return _settings.DhcpOnly;
            }
            set
            {
                _settings.DhcpOnly = value;
            }
        }

        /// <summary>
        /// Creates a KvmMCUpdate
        /// </summary>
        /// <returns>KvmMCUpdate</returns>
        public override BaseKvmUpdate CreateKvmUpdate()
        {
            // Both overloads return an MC-specific update object; the overload with a filename
            // passes the path through.
            return new KvmMCUpdate();
        }

        /// <summary>
        /// Creates a KvmMCUpdate with a given fileName
        /// </summary>
        /// <param name="filename">Path and name of the firmware update file</param>
        /// <returns>KvmMCUpdate</returns>
        public override BaseKvmUpdate CreateKvmUpdate(string filename)
        {
            return new KvmMCUpdate(filename);
        }
    }
}
