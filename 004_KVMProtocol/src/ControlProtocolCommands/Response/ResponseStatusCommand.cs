using KVM.Protocol.Commands.MVX;
using KVM.Protocol.EnumCollection;
using System.Collections.Generic;

namespace KVM.Protocol.ControlProtocolCommands.Response
{
	/// <summary>
	/// Status reply (sub command 0x1) to a status request. After the sub command it carries the
	/// device record of CpuPingCommand: sender address, 16-char name, status, user and hardware
	/// words, version, group, features, multihead, saved version, a reserved word and the partner
	/// address.
	/// </summary>
	public class ResponseStatusCommand : ResponseBaseCommand
	{
		public CpuPingCommand Record { get; } = new CpuPingCommand();

		public override ushort SubCommand => (ushort)ResponseSubCommandType.Status;

		public override IEnumerable<byte> Deserialize(IEnumerable<byte> byt)
		{
			return Record.Deserialize(base.Deserialize(byt));
		}
	}
}
