/*
 * Builds one page of a user list with the same layout as the device list: three 32-bit words for
 * page number, page count and length, then each name written with _maxNameLength.
 */
using KVM.Protocol.EnumCollection;
using KVM.Utilities;
using System.Collections.Generic;

namespace KVM.Protocol.ControlProtocolCommands.SetRequest
{
	class SetRequestUserListCommand : SetRequestBaseCommand
	{
		readonly uint _pageNo;
		readonly uint _pageMax;
		readonly uint _length;
		readonly string[] _names;
		readonly int _maxNameLength;

		public override ushort SubCommand => (ushort)SetRequestSubCommandType.UserList;

		public SetRequestUserListCommand(uint PageNo, uint PageMax, uint Length, string[] Names, int maxNameLength)
		{
			_pageNo = PageNo;
			_pageMax = PageMax;
			// Length is sent as given and is not checked against how many names Names holds.
			_length = Length;
			_names = Names;
			_maxNameLength = maxNameLength;
		}

		public override ICollection<byte> GetBytes()
		{
			var bytes = new ByteStream();
			bytes.WriteUInt32(_pageNo);
			bytes.WriteUInt32(_pageMax);
			bytes.WriteUInt32(_length);
			foreach (var name in _names)
				bytes.WriteString(name, _maxNameLength);
			return bytes.GetBytes();
		}
	}
}
