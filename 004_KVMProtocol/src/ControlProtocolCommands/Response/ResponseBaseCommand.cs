/*
 * Parses the header that every response shares: the first two bytes give the subcommand, and the
 * rest is handed back for a subclass to parse.
 */
using KVM.Protocol.Commands;
using KVM.Utilities;
using System;
using System.Collections.Generic;

namespace KVM.Protocol.ControlProtocolCommands.Response
{
	public class ResponseBaseCommand : BaseControlProtocolCommand
	{
		private ushort _subCommand;

		public override CpuCommandType CpuCommand => CpuCommandType.RESPONSE;
		public override ushort SubCommand => _subCommand;

		public override IEnumerable<byte> Deserialize(IEnumerable<byte> byt)
		{
			var bytes = new ByteStream(byt);
			_subCommand = bytes.ReadUInt16();
			return bytes.RemainingBytes();
		}

		public override ICollection<byte> GetBytes()
		{
			// Responses are only parsed here, so GetBytes throws.
			throw new NotSupportedException();
		}
	}
}
