/*
 * Parses a general-setting reply. It reads a key of length 28, an offset word that is read and
 * dropped, a type word, and then a value whose layout depends on that type. SettingType records
 * the type that was decoded, or zero when the type word is none of the four known cases.
 */
using KVM.Protocol.Classes.Extender.UVX;
using KVM.Protocol.EnumCollection;
using KVM.Utilities;
using System.Collections.Generic;
using System.Text;

namespace KVM.Protocol.ControlProtocolCommands.Response
{
	public class ResponseGetRequestSetting : ResponseBaseCommand
	{
		public override ushort SubCommand => (ushort)ResponseSubCommandType.GetRequestSetting;

		public string SettingKey { get; private set; }
		public UvxGeneralSettingsDataType SettingType { get; private set; }
		public object SettingValue { get; private set; }

		public override IEnumerable<byte> Deserialize(IEnumerable<byte> byt)
		{
			var bytes = new ByteStream(base.Deserialize(byt));
			SettingKey = bytes.ReadString(28);
			// The offset is read only to move the stream past it.
			var offset = bytes.ReadUInt32();
			uint dataType = bytes.ReadUInt32();
			switch (dataType)
			{
				case (uint)UvxGeneralSettingsDataType.BOOL:
					SettingValue = bytes.ReadUInt32() == 0 ? false : true;
					break;
				case (uint)UvxGeneralSettingsDataType.INT:
					SettingValue = bytes.ReadUInt32();
					break;
				case (uint)UvxGeneralSettingsDataType.STRING:
					// The capacity of 48 also serves as the length cap: reading stops at a zero
					// byte or once 48 printable characters have been collected.
					var sbString = new StringBuilder(48);
					char c = '\0';
					do
					{
						c = (char)bytes.ReadByte();
						// Bytes outside printable ASCII, including the terminating zero, are
						// consumed but not appended.
						if (c >= 32 && c < 127) sbString.Append(c);
					}
					while (c != 0 && sbString.Length < sbString.Capacity);
					SettingValue = sbString.ToString();
					break;
				case (uint)UvxGeneralSettingsDataType.ARRAY:
					uint arrayContentLength = bytes.ReadUInt32();
					var arrayContentBytes = new List<byte>();
					for (uint i = 0; i < arrayContentLength; ++i)
					{
						arrayContentBytes.Add(bytes.ReadByte());
					}

					// The rs232_settings key yields a byte array and every other array key yields
					// a List<byte>, so consumers must check the runtime type.
					if (SettingKey == "rs232_settings") SettingValue = arrayContentBytes.ToArray();
					else SettingValue = arrayContentBytes;

					break;
				default:
					// An unknown type reads no value bytes and leaves SettingValue untouched.
					dataType = 0;
					break;
			}
			SettingType = (UvxGeneralSettingsDataType)dataType;

			return bytes.RemainingBytes();
		}

		public override ICollection<byte> GetBytes()
		{
			throw new System.NotImplementedException();
		}
	}
}
