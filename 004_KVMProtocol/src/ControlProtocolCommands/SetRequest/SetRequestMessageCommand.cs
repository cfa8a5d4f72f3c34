/*
 * Builds a message set request: the message type, the display timeout and the text length as
 * 32-bit words, then the text written with that length.
 */
using KVM.Protocol.EnumCollection;
using KVM.Utilities;
using System;
using System.Collections.Generic;

namespace KVM.Protocol.ControlProtocolCommands.SetRequest
{
	class SetRequestMessageCommand : SetRequestBaseCommand
	{
		readonly SetRequestMessageType _msgType;
		readonly uint _displayTimeout;
		readonly string _message;
		readonly int _msgLength;
		readonly short _msgCommandWordLength;

		public override ushort SubCommand => (ushort)SetRequestSubCommandType.Message;

		public SetRequestMessageCommand(SetRequestMessageType msgType, string msgText, uint displayTimeout)
		{
			_msgType = msgType;
			_displayTimeout = displayTimeout;
			_message = msgText;
			// The length counts characters, and a null text throws here.
			_msgLength = _message.Length;
			decimal roundWordLength = Decimal.Divide(_msgLength, 4);
			_msgCommandWordLength = (short)Math.Ceiling(roundWordLength);
		}

		public override ICollection<byte> GetBytes()
		{
			var bytes = new ByteStream();
			// Three 32-bit header words come before the text, so the text starts at byte 12 of the
			// payload.
			bytes.WriteUInt32((uint)_msgType);
			bytes.WriteUInt32(_displayTimeout);
			bytes.WriteUInt32((UInt32)_msgLength);
			bytes.WriteString(_message, _msgLength);
			return bytes.GetBytes();
		}
	}
}
