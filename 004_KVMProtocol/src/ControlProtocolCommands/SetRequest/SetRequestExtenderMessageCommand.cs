/*
 * Builds a set request that carries a text message: its character count as a 32-bit word, then the
 * text written through WriteBigAscii with that same count.
 */
using KVM.Protocol.EnumCollection;
using KVM.Utilities;
using System.Collections.Generic;

namespace KVM.Protocol.ControlProtocolCommands.SetRequest
{
	class SetRequestExtenderMessageCommand : SetRequestBaseCommand
	{
		private readonly string _message;
		private readonly int _msgLength;

		public override ushort SubCommand => (ushort)SetRequestSubCommandType.ExtenderMessage;

		public SetRequestExtenderMessageCommand(string msgText)
		{
			_message = msgText;
			// The length is fixed here from the string's character count, and a null message
			// throws at this point.
			_msgLength = _message.Length;
		}

		public override ICollection<byte> GetBytes()
		{
			var bytes = new ByteStream();
			bytes.WriteUInt32((uint)_msgLength);
			bytes.WriteBigAscii(_message, _msgLength);
			return bytes.GetBytes();
		}
	}
}
