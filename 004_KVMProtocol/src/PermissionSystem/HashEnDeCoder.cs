using System;
using System.Security.Cryptography;
using System.Text;

namespace KVM.Protocol.PermissionSystem
{
	/// <summary>
	/// MD5 of a string's UTF-8 bytes as lower-case hex, the form licence keys and passwords are
	/// stored in.
	/// </summary>
	public static class HashEnDeCoder
	{
		public static string EncodeString(string raw)
		{
			return Convert.ToHexStringLower(MD5.HashData(Encoding.UTF8.GetBytes(raw)));
		}
	}
}
