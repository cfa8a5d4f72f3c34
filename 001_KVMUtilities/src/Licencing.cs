/*
 * Derives a licence string from a licence type and a count. A fixed key is multiplied by the count
 * and by a per-type constant. The MD5 hash of the product becomes 32 lowercase hex characters.
 */
using System;
using System.Text;
using log4net;
using System.Reflection;
using static System.Reflection.MethodBase;
using System.Security.Cryptography;

namespace KVM.Utilities
{
    public static class Licencing
    {
        public enum LicType
        {
            Smart = 0x00,
            Master = 0x01
        }

        const uint C_SMART_NO = 0x1AD9;
        const uint C_MASTER_NO = 0x1F31;
        const ulong _testMAC = 0x75BCD15;

        private static string GenerateLic(LicType LType, uint LicCount)
        {
            // The ulong product wraps silently on overflow, because the default context is
            // unchecked.
            ulong llKey = _testMAC * LicCount;
            switch (LType)
            {
                case LicType.Smart: llKey *= C_SMART_NO; break;
                case LicType.Master: llKey *= C_MASTER_NO; break;
                default: throw new InvalidOperationException("Unknowen LicType");
            }
            // BitConverter emits the key's 8 bytes in host byte order, so the resulting hash
            // depends on the host's endianness.
            byte[] hash = mD5.ComputeHash(BitConverter.GetBytes(llKey));
            StringBuilder sb = new StringBuilder();
            for (int i = 0; i < hash.Length; i++)
                sb.Append(hash[i].ToString("x2"));

            return sb.ToString();
        }

        private static MD5 mD5 = MD5.Create();
    }
}
