using System;
using System.Net;

namespace KVM.Protocol.Classes
{
    public static class IpAddressArithmetics
    {
        private static uint ConvertToUInt(IPAddress ipAddress)
        {
            // Reads the first four address bytes and swaps them to host order.
            return (uint)(IPAddress.NetworkToHostOrder(BitConverter.ToInt32(ipAddress.GetAddressBytes(), 0)));
        }

        public static uint ToUInt32(this IPAddress ipAddress)
        {
            return BitConverter.ToUInt32(ipAddress.GetAddressBytes(), 0);
        }

        public static IPAddress Extract(this int addressAsInt)
        {
            return new IPAddress(BitConverter.GetBytes(addressAsInt));
        }

        public static IPAddress Add(this IPAddress ipAddress, long offset)
        {
            return new IPAddress(BitConverter.GetBytes((IPAddress.HostToNetworkOrder((int)(ConvertToUInt(ipAddress) + (uint)offset)))));
        }

        public static uint Add(this IPAddress ipAddressFirst, IPAddress ipAddressSecond)
        {
            return ConvertToUInt(ipAddressFirst) + ConvertToUInt(ipAddressSecond);
        }

        public static IPAddress Subtract(this IPAddress ipAddress, long offset)
        {
            return new IPAddress(BitConverter.GetBytes((IPAddress.HostToNetworkOrder((int)(ConvertToUInt(ipAddress) - (uint)offset)))));
        }

        public static uint Subtract(this IPAddress ipAddressFirst, IPAddress ipAddressSecond)
        {
            return ConvertToUInt(ipAddressFirst) - ConvertToUInt(ipAddressSecond);
        }
    }
}
