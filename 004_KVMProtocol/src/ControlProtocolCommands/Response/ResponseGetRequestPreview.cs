/*
 * Parses a preview reply into public fields.
 */
using KVM.Protocol.EnumCollection;
using KVM.Utilities;
using System.Collections.Generic;

namespace KVM.Protocol.ControlProtocolCommands.Response
{
	public class ResponseGetRequestPreview : ResponseBaseCommand
	{
		public override ushort SubCommand => (ushort)ResponseSubCommandType.GetRequestPreview;
		public uint RequestedWidth;
		public uint RequestedHeigth;
		public uint Width;
		public uint Heigth;
		public uint Scale;

		public override IEnumerable<byte> Deserialize(IEnumerable<byte> byt)
		{
			var bytes = new ByteStream(base.Deserialize(byt));
			// The wire order interleaves the sizes: requested width, width, requested height,
			// height, each a 16-bit value widened to uint, then a 32-bit scale. Reordering these
			// reads would swap fields without any error.
			RequestedWidth = bytes.ReadUInt16();
			Width = bytes.ReadUInt16();
			RequestedHeigth = bytes.ReadUInt16();
			Heigth = bytes.ReadUInt16();
			Scale = bytes.ReadUInt32();
			return bytes.RemainingBytes();
		}
		public override System.Collections.Generic.ICollection<byte> GetBytes()
		{
			throw new System.NotImplementedException();
		}

	}
}
