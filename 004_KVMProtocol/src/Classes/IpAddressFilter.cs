using System.Net;

namespace KVM.Protocol.Classes
{
    public static class IpAddressFilter
    {
        public static bool IsBroadcast(this IPAddress ipAddress)
        {
            var addressBytes = ipAddress.GetAddressBytes();

            // Only the last byte is checked, so any address ending in .0 or .255 counts, whatever
            // the subnet mask.
            if (addressBytes[addressBytes.Length - 1] == 0 | addressBytes[addressBytes.Length - 1] == 255)
            {
                return true;
            }
            else
            {
                return false;
            }
        }
    }
}
