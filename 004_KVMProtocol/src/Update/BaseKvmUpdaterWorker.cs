using KVM.Protocol.Commands;
using KVM.Protocol.Update;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;

namespace KVM.Protocol.Update
{
	/// <summary>
	/// Abstract class for an kvm update, which will run inside of an BackgroundWorker.
	/// </summary>
	public abstract class BaseKvmUpdaterWorker : System.ComponentModel.BackgroundWorker
	{
		#region Fields

		/// <summary>
		/// Current state of Update.
		/// </summary>
		protected UpdateState _currentUpdateState;

		/// <summary>
		/// The current blocking queue of n next states.
		/// </summary>
		protected readonly BlockingCollection<UpdateState> _nextStates;

		/// <summary>
		/// Internal Field for UpdateManager
		/// </summary>
		protected BaseKvmUpdate _update;

		#endregion Fields

		#region Properties

		/// <summary>
		/// Gets or sets an instance of the KvmUpdateManager
		/// </summary>
		internal static KvmUpdateManager UpdateManager { get; set; }

		/// <summary>
		/// Gets or sets the KVM extender.
		/// </summary>
		/// <value>
		/// The KVM extender.
		/// </value>
		public Classes.Extender.BaseKvmExtender Extender { get; protected set; }

		#endregion Properties

		#region Constructors

		/// <summary>
		/// Initializes a new instance of the <see cref="BaseKvmUpdaterWorker" /> class.
		/// </summary>
		/// <param name="kvmExtender">The KVM extender.</param>
		public BaseKvmUpdaterWorker(Classes.Extender.BaseKvmExtender kvmExtender, BaseKvmUpdate update)
		{
			Extender = kvmExtender;
			_update = update;
			// Clears any info message left over from an earlier update before this one starts.
			Extender.UpdateInfoMessage = null;

			// BackgroundWorker throws on CancelAsync and ReportProgress unless these flags are
			// set.
			WorkerSupportsCancellation = true;
			WorkerReportsProgress = true;

			// The default backing store is a FIFO queue, so Initialize is always the first state
			// taken and later states run in the order they are added.
			_nextStates = new BlockingCollection<UpdateState> { UpdateState.Initialize };
		}

		#endregion Constructors

		#region Enums
		/// <summary> Enum containing all states, that this Update can have in its work. </summary>
		public enum UpdateState
		{
			Initialize,
			SendUpdate,
			DoUpdate,
			Done,
			Update,
			CopyData,
			SendData,
			CheckAll,
			Reboot,
			VerifyVersion
		}

		#endregion Enums

		#region Methods

		/// <summary>
		/// Returns true only when the packet was consumed; unknown or unhandled commands return
		/// false.
		/// </summary>
		internal bool HandlePacket(CpuCommandType cmd, ICollection<byte> remainingBytes, Classes.Extender.ExtenderId srcId, ushort packetId)
		{
			switch (cmd)
			{
				case CpuCommandType.LEGACY_CMD:
					// A legacy packet carries its real command in the first two bytes; that
					// command replaces cmd, and the rest becomes the payload.
					var stream = new Utilities.ByteStream(remainingBytes);
					var cmdType = (byte)stream.ReadUInt16();
					if (!Enum.IsDefined(typeof(CpuCommandType), cmdType))
						return false;
					cmd = (CpuCommandType)cmdType;
					remainingBytes = stream.RemainingBytes();

					switch (cmd)
					{
						// Legacy update commands are expected only on a KvmUpdater; the cast
						// throws for any other worker.
						case CpuCommandType.COPY_BITMAP_DATA_CMD:
							((KvmUpdater)this).Handle(Commands.MVX.LegacyControlProtocolCommand.Deserialize<Commands.MVX.Update.GetBitmapCaptDataCommand>(remainingBytes)); // Dirty but working
							return true;
						case CpuCommandType.UPDATE_CONTROL_CMD:
							((KvmUpdater)this).Handle(Commands.MVX.LegacyControlProtocolCommand.Deserialize<Commands.MVX.Update.UpdateControlCommand>(remainingBytes));
							return true;
						case CpuCommandType.COPY_SPI_BLOCK_CMD:
							((KvmUpdater)this).Handle(Commands.MVX.LegacyControlProtocolCommand.Deserialize<Commands.MVX.Update.CopySpiBlockSwitchingCommand>(remainingBytes));
							return true;
						default:
							return false;
					}

				default:
					// Non-legacy packets are handled only by a KvmLocalUpdater.
					var localUpdater = this as KvmLocalUpdater;
					if (localUpdater == null) return false;
					// Runs before dispatch, so any packet from the extender counts as received,
					// even one whose command is not handled below.
					localUpdater.SetGotPacket();

					switch (cmd)
					{
						case CpuCommandType.INFORM_REQUEST:
							return localUpdater.Handle(ControlProtocolCommands.BaseControlProtocolCommand.Deserialize<ControlProtocolCommands.InformRequest.InformRequestLocalUpdate>(srcId, remainingBytes), packetId);
					}
					break;
			}

			return false;
		}
		#endregion Methods
	}
}
