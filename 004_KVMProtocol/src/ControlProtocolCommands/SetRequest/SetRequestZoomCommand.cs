/*
 * Builds a zoom request from a video address, a width and a height, written as three plain 32-bit
 * words in that order.
 */
using KVM.Protocol.EnumCollection;
using KVM.Utilities;
using System.Collections.Generic;

namespace KVM.Protocol.ControlProtocolCommands.SetRequest
{
	class SetRequestZoomCommand : SetRequestBaseCommand
	{
		private uint _videoAddress;
		private uint _width;
		private uint _height;

		public override ushort SubCommand => (ushort)SetRequestSubCommandType.Zoom;

		public SetRequestZoomCommand(uint videoAddress, uint width, uint height)
		{
			_videoAddress = videoAddress;
			_width = width;
			_height = height;
		}

		public override ICollection<byte> GetBytes()
		{
			var bytes = new ByteStream();
			// Unlike the addresses in the setup request, this address is written without the true
			// flag.
			bytes.WriteUInt32(_videoAddress);
			bytes.WriteUInt32(_width);
			bytes.WriteUInt32(_height);
			return bytes.GetBytes();
		}
	}
}
