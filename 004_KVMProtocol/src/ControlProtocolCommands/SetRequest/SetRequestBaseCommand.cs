/*
 * Base for outgoing set requests. It fixes the command type to SET_REQUEST and refuses to parse,
 * so subclasses supply only a subcommand and GetBytes.
 */
using KVM.Protocol.Commands;
using System;
using System.Collections.Generic;

namespace KVM.Protocol.ControlProtocolCommands.SetRequest
{
	abstract class SetRequestBaseCommand : BaseControlProtocolCommand
	{
		public override CpuCommandType CpuCommand => CpuCommandType.SET_REQUEST;

		public override IEnumerable<byte> Deserialize(IEnumerable<byte> byt)
		{
			throw new NotSupportedException();
		}
	}
}
