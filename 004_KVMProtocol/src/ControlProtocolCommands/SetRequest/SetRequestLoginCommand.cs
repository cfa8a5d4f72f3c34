/*
 * Builds a login-state request: a word of 1 when logged in and 0 otherwise, followed by the user
 * name written with a length of 16.
 */
using KVM.Protocol.EnumCollection;
using KVM.Utilities;
using System.Collections.Generic;

namespace KVM.Protocol.ControlProtocolCommands.SetRequest
{
	class SetRequestLoginCommand : SetRequestBaseCommand
	{
		readonly bool _isLoggedIn;
		readonly string _userName;

		public override ushort SubCommand => (ushort)SetRequestSubCommandType.Login;

		public SetRequestLoginCommand(bool IsLoggedIn, string UserName)
		{
			_isLoggedIn = IsLoggedIn;
			_userName = UserName;
		}

		public override ICollection<byte> GetBytes()
		{
			var bytes = new ByteStream();
			// The literal 1 converts to uint to match 0U, so the conditional yields a uint.
			bytes.WriteUInt32(_isLoggedIn ? 1 : 0U);
			bytes.WriteString(_userName, 16);
			return bytes.GetBytes();
		}
	}
}
