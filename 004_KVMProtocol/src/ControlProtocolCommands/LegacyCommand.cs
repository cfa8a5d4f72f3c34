/*
 * Wraps a legacy subcommand so it can be sent as a LEGACY_CMD command; its payload comes straight
 * from the wrapped object.
 */
using KVM.Protocol.Commands;
using KVM.Protocol.Commands.MVX;
using System.Collections.Generic;

namespace KVM.Protocol.ControlProtocolCommands
{
	public class LegacyCommand : BaseControlProtocolCommand
	{
		private LegacyControlProtocolCommand _subcmd;

		public override CpuCommandType CpuCommand => CpuCommandType.LEGACY_CMD;

		/// <summary>
		/// The command type is cast to byte before widening, so only its low eight bits reach
		/// SubCommand.
		/// </summary>
		public override ushort SubCommand => (byte)_subcmd.CommandType;

		public LegacyCommand(LegacyControlProtocolCommand sub_cmd)
		{
			_subcmd = sub_cmd;
		}

		public override IEnumerable<byte> Deserialize(IEnumerable<byte> byt)
		{
			return null;
		}

		public override ICollection<byte> GetBytes()
		{
			return _subcmd.GetBytes();
		}
	}
}
