/*
 * Builds one page of a share list, laid out like the device list: page number, page count, length
 * and names. The names may be followed by a run of raw access-mode bytes.
 */
using KVM.Protocol.EnumCollection;
using KVM.Utilities;
using System.Collections.Generic;

namespace KVM.Protocol.ControlProtocolCommands.SetRequest
{
	class SetRequestShareListCommand : SetRequestBaseCommand
	{
		readonly uint _pageNo;
		readonly uint _pageMax;
		readonly uint _length;
		readonly string[] _names;
		readonly int _maxNameLength;
		readonly byte[] _accessModeOfName;

		public override ushort SubCommand => (ushort)SetRequestSubCommandType.ShareList;

		public SetRequestShareListCommand(uint PageNo, uint PageMax, uint Length, string[] Names, int maxNameLength, byte[] accessModeOfName = null)
		{
			_pageNo = PageNo;
			_pageMax = PageMax;
			_length = Length;
			_names = Names;
			_maxNameLength = maxNameLength;
			// accessModeOfName defaults to null, and in that case nothing follows the names.
			_accessModeOfName = accessModeOfName;
		}

		public override ICollection<byte> GetBytes()
		{
			var bytes = new ByteStream();
			bytes.WriteUInt32(_pageNo);
			bytes.WriteUInt32(_pageMax);
			bytes.WriteUInt32(_length);
			foreach (var s in _names) bytes.WriteString(s, _maxNameLength);
			if (_accessModeOfName != null)
				foreach (var d in _accessModeOfName) bytes.WriteByte(d);
			return bytes.GetBytes();
		}
	}
}
