/*
 * Builds a general-setting write that mirrors the layout the setting reply parses: the key written
 * with length 28, a zero offset word, the type word, and then a value encoded according to that
 * type.
 */
using KVM.Protocol.Classes.Extender.UVX;
using KVM.Protocol.EnumCollection;
using KVM.Utilities;
using System;
using System.Collections.Generic;

namespace KVM.Protocol.ControlProtocolCommands.SetRequest
{
	class SetRequestSettingCommand : SetRequestBaseCommand
	{
		const int c_MaxGeneralSettingsKeyLength = 28;

		readonly string _key;
		readonly UvxGeneralSettingsDataType _dataType;
		readonly object _value;

		public override ushort SubCommand => (ushort)SetRequestSubCommandType.GeneralSetting;

		public SetRequestSettingCommand(string key, UvxGeneralSettingsDataType dataType, object value)
		{
			_key = key;
			_dataType = dataType;
			_value = value;
		}

		public override ICollection<byte> GetBytes()
		{
			var bytes = new ByteStream();
			bytes.WriteString(_key, c_MaxGeneralSettingsKeyLength);
			bytes.WriteUInt32(0); // byte offset inside the current key. not used.
			bytes.WriteUInt32((UInt32)_dataType);
			switch (_dataType)
			{
				case UvxGeneralSettingsDataType.BOOL:
					// BOOL expects a boxed bool; any other type makes this cast throw
					// InvalidCastException.
					bytes.WriteUInt32((bool)_value ? 1U : 0U);
					break;
				case UvxGeneralSettingsDataType.INT:
					// INT accepts anything Convert.ToUInt32 can handle, so negative or too-large
					// numbers throw OverflowException.
					bytes.WriteUInt32(Convert.ToUInt32(_value));
					break;
				case UvxGeneralSettingsDataType.STRING:
					// The length passed is one more than the text, so "abc" is written with length
					// 4.
					bytes.WriteString(_value.ToString(), _value.ToString().Length + 1);
					break;
				case UvxGeneralSettingsDataType.ARRAY:
					// Only a byte[] is accepted. A List<byte>, which the reply yields for most
					// array keys, ends in NotImplementedException.
					var arrayBytes = _value as byte[];
					if (arrayBytes == null)
						throw new NotImplementedException();

					bytes.WriteUInt32((UInt32)arrayBytes.Length);
					bytes.WriteBytes(arrayBytes);
					break;
				default:
					// Any type outside the four cases throws before the payload is returned.
					throw new ArgumentOutOfRangeException(String.Format("Invalid dataType specified ({0})", _dataType));
			}
			return bytes.GetBytes();
		}
	}
}
