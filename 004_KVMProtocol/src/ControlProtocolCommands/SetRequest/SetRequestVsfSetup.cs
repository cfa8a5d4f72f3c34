/*
 * Serialises a ScalableMonitor into a set request made of 29 consecutive 32-bit words, one for
 * each monitor field. The four address fields are written with the true flag, and the port that
 * follows each address is written plainly.
 */
using KVM.Protocol.Classes.Features;
using KVM.Protocol.EnumCollection;
using KVM.Utilities;
using System;
using System.Collections.Generic;

namespace KVM.Protocol.ControlProtocolCommands.SetRequest
{
	class SetRequestVsfSetup : SetRequestBaseCommand
	{
		private ScalableMonitor monitor;

		public override ushort SubCommand => (ushort)SetRequestSubCommandType.VsfSetup;

		public SetRequestVsfSetup(ScalableMonitor monitor)
		{
			this.monitor = monitor;
		}

		/// <summary>
		/// The field order is the wire layout and must match the device exactly.
		/// </summary>
		public override ICollection<byte> GetBytes()
		{
			var bytes = new ByteStream();
			bytes.WriteUInt32(monitor.Index);

			// Convert.ToInt32 turns the flag into a number before the cast; a bool gives 1 or 0.
			bytes.WriteUInt32((uint)Convert.ToInt32(monitor.ShowRedFrame));
			bytes.WriteUInt32(monitor.X);
			bytes.WriteUInt32(monitor.Y);
			bytes.WriteUInt32(monitor.Layer);
			bytes.WriteUInt32(monitor.OffsetX);
			bytes.WriteUInt32(monitor.OffsetY);
			bytes.WriteUInt32(monitor.Width);
			bytes.WriteUInt32(monitor.Height);

			// Each address uses the true flag, while the port right after it does not; swapping
			// the pattern would garble both.
			bytes.WriteUInt32(monitor.VideoIp, true);
			bytes.WriteUInt32(monitor.VideoPort);

			bytes.WriteUInt32(monitor.DigitalAudioIp, true);
			bytes.WriteUInt32(monitor.DigitalAudioPort);

			bytes.WriteUInt32(monitor.AudioIp, true);
			bytes.WriteUInt32(monitor.AudioPort);

			bytes.WriteUInt32(monitor.UsbDestIp, true);
			bytes.WriteUInt32(monitor.UsbDestPort);

			bytes.WriteUInt32(monitor.Status);
			bytes.WriteUInt32(monitor.OrigW);
			bytes.WriteUInt32(monitor.OrigH);
			bytes.WriteUInt32(monitor.ID);

			// The Mh fields and DeviceType close the payload. Inserting a field anywhere earlier
			// would shift every later word the device reads.
			bytes.WriteUInt32(monitor.MhElementNr);
			bytes.WriteUInt32(monitor.MhMaxElements);
			bytes.WriteUInt32(monitor.MhLayout);
			bytes.WriteUInt32(monitor.MhUsbHost);
			bytes.WriteUInt32(monitor.MhHostW);
			bytes.WriteUInt32(monitor.MhHostH);
			bytes.WriteUInt32(monitor.MhHostId);
			bytes.WriteUInt32(monitor.DeviceType);

			return bytes.GetBytes();
		}
	}
}
