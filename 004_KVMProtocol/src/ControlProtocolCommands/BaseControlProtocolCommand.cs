/*
 * Defines what every control-protocol command shares: a command type and subcommand that identify
 * it, a payload that subclasses either write with GetBytes or parse with Deserialize, and the id
 * of the device it belongs to. The generic Deserialize helper turns a received payload into a
 * typed command.
 */
using KVM.Protocol.Classes.Extender;
using KVM.Protocol.Commands;
using log4net;
using System;
using System.Collections.Generic;
using System.Reflection;

namespace KVM.Protocol.ControlProtocolCommands
{
	public abstract class BaseControlProtocolCommand
	{
		protected static readonly ILog Logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

		public abstract CpuCommandType CpuCommand { get; }
		public abstract ushort SubCommand { get; }
		public ushort ProtocolVersion { get; protected set; }
		public virtual ulong DeviceID { get; set; }

		public abstract IEnumerable<byte> Deserialize(IEnumerable<byte> byt);
		public abstract ICollection<byte> GetBytes();

		internal static T Deserialize<T>(ExtenderId srcId, IEnumerable<byte> remainingBytes) where T : BaseControlProtocolCommand
		{
			// T must have a public parameterless constructor, or Activator.CreateInstance throws.
			// DeviceID is set only after parsing, so it always overrides whatever Deserialize left
			// there.
			var instance = (T)Activator.CreateInstance(typeof(T));
			instance.Deserialize(remainingBytes);
			instance.DeviceID = srcId;
			return instance;
		}
	}
}
