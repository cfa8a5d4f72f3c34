using System;
using System.Linq;
using System.Net;

namespace KVM.Protocol.Classes.Features
{
    /// <summary>
    /// The multicast addresses of the mouse glide and switch configurations. They come from the
    /// top of the multicast range the video groups use (the video groups count up from its
    /// bottom); an address taken here is kept from the video groups.
    /// </summary>
    public static class MgsMulticastService
    {
        private static readonly object s_lock = new object();

        /// <summary>
        /// True when an MGS configuration or a video group already uses the address; the
        /// configuration with the ID given (one being built again with its own address) does not
        /// count.
        /// </summary>
        public static bool CheckIfGroupAlreadyExists(uint address, Guid exceptConfigId = default)
        {
            return (KvmProtocol.MgsConfigManager?.MgsConfigurations.Any(c => c.MgsMulticastAddress == address && c.ID != exceptConfigId) ?? false)
                || (KvmProtocol.ExtenderManager?.GetMCGroup().Any(g => g.GetAddress() == address) ?? false);
        }

        /// <summary>
        /// True when the address lies outside the configured multicast range.
        /// </summary>
        public static bool AddressOutOfRange(uint address)
        {
            EnsureLimits();
            return new IPAddress(address).Subtract(MulticastGroup.McgStartAddress) > (uint)MulticastGroup.IdMax;
        }

        /// <summary>
        /// The highest free address of the range (0 when none is left).
        /// </summary>
        public static uint CreateNewMgsMulticastAddress()
        {
            EnsureLimits();
            lock (s_lock)
            {
                for (uint id = (uint)MulticastGroup.IdMax; id > 0; id--)
                {
                    uint address = MulticastGroup.McgStartAddress.Add(id).ToUInt32();
                    if (!MulticastGroup.ForbiddedIds.Contains(id) && !CheckIfGroupAlreadyExists(address))
                    {
                        MulticastGroup.ForbiddedIds.Add(id);
                        return address;
                    }
                }
            }
            return 0;
        }

        private static void EnsureLimits()
        {
            if (MulticastGroup.McgStartAddress == null)
            {
                MulticastGroup.LoadMCGAddressLimits();
            }
        }
    }
}
