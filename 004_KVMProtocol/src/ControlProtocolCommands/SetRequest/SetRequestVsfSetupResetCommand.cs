/*
 * Builds a request to reset one window of the setup; the payload is only the window index, as a
 * single 32-bit word.
 */
using KVM.Protocol.EnumCollection;
using KVM.Utilities;
using System.Collections.Generic;

namespace KVM.Protocol.ControlProtocolCommands.SetRequest
{
	class SetRequestVsfSetupResetCommand : SetRequestBaseCommand
	{
		private uint _windowIndexToReset;

		public override ushort SubCommand => (ushort)SetRequestSubCommandType.VsfReset;

		public SetRequestVsfSetupResetCommand(uint windowIndexToReset)
		{
			_windowIndexToReset = windowIndexToReset;
		}

		public override ICollection<byte> GetBytes()
		{
			var bytes = new ByteStream();
			bytes.WriteUInt32(_windowIndexToReset);
			return bytes.GetBytes();
		}
	}
}
