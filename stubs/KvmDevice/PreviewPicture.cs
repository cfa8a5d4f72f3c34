// Stand-in for the KVM extender hardware, used over loopback: the preview of its video that an extender sends,
// from a picture it computes, in the layouts below (written here, not taken from KVM.Protocol).
using System;
using System.Diagnostics;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using KVM.Utilities;

namespace KVM.Stubs
{
	/// <summary>
	/// The preview of a played extender. The manager asks with GET_REQUEST 4
	/// [u32 requestNr][u32 rowCount][u32 y][u16 width][u16 height][u32 interPacketGap in µs]; the extender answers
	/// RESPONSE 12 [u16 requested width][u16 width][u16 requested height][u16 height][u32 scale] and sends the
	/// pixels of the rows y .. y + rowCount - 1 (at most up to row height - 1) to the manager's UDP port 53255.
	///
	/// The pixel packet, the layout PreviewManager.ProcessReceivedpacket and KvmPreviewImage.AppendBytestream read:
	///   [u16 width][u16 height][u16 row][u16 packet number][up to 160 pixels of 3 bytes]
	/// - width, height: the whole image as requested; row: the y of the packet's pixels (the manager skips it).
	/// - Each row is cut into packets of 160 pixels, the last of a row shorter when the width is no multiple of
	///   160; a packet never spans two rows (KvmPreviewImage fills one row after the other).
	/// - packet number = y * packetsPerRow + k, counted from the image's first row, in 16 bits (PreviewManager.AddPixel
	///   puts packet n at pixel n * 160, the same place for widths that are multiples of 160).
	/// - The pixels in the family's encoding: Y, U, V for MX, R, G, B for the others; in either encoding the three
	///   bytes are Pixel(x, y, width, height).
	/// The packets go out one after the other, interPacketGap µs apart, from a socket at the extender's address
	/// (the manager knows the sender by its address).
	/// </summary>
	public static class PreviewPicture
	{
		public const int Port = 53255;
		public const int PixelsPerPacket = 160;

		/// <summary>The width of the video a played extender shows (its settings status says 1920x1080).</summary>
		private const int VideoWidth = 1920;

		/// <summary>
		/// The picture: the first byte grows from left to right, the second from top to bottom, the third along
		/// the diagonal.
		/// </summary>
		public static byte[] Pixel(int x, int y, int width, int height)
		{
			return new[] { (byte)(x * 256 / width), (byte)(y * 256 / height), (byte)((x + y) * 256 / (width + height)) };
		}

		/// <summary>RESPONSE 12: the image is sent in the size asked for, scaled down from the video.</summary>
		internal static ByteStream Reply(byte[] request)
		{
			var input = new ByteStream(request);
			input.Skip(12);
			ushort width = input.ReadUInt16();
			ushort height = input.ReadUInt16();
			var output = new ByteStream();
			output.WriteUInt16(width);
			output.WriteUInt16(width);
			output.WriteUInt16(height);
			output.WriteUInt16(height);
			output.WriteUInt32((uint)Math.Max(1, VideoWidth / Math.Max(1, (int)width)));
			return output;
		}

		/// <summary>Sends the rows a preview request asks for to the manager that asked.</summary>
		internal static void SendRows(PlayedExtender extender, byte[] request, IPEndPoint manager, Action<string> report)
		{
			var input = new ByteStream(request);
			input.ReadUInt32(); // request number
			uint rowCount = input.ReadUInt32();
			uint firstRow = input.ReadUInt32();
			int width = input.ReadUInt16();
			int height = input.ReadUInt16();
			uint gap = input.ReadUInt32();
			var to = new IPEndPoint(manager.Address, Port);
			if (!IPAddress.IsLoopback(to.Address))
			{
				report($"{extender.Address} refuses to send preview rows to {to}: not loopback");
				return;
			}
			int packetsPerRow = (width + PixelsPerPacket - 1) / PixelsPerPacket;
			long endRow = Math.Min((long)firstRow + rowCount, height);
			int sent = 0;
			using (var socket = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp))
			{
				socket.Bind(new IPEndPoint(extender.Address, 0));
				for (int y = (int)firstRow; y < endRow; y++)
				{
					for (int k = 0; k < packetsPerRow; k++)
					{
						var packet = new ByteStream();
						packet.WriteUInt16((ushort)width);
						packet.WriteUInt16((ushort)height);
						packet.WriteUInt16((ushort)y);
						packet.WriteUInt16((ushort)(y * packetsPerRow + k));
						for (int x = k * PixelsPerPacket; x < Math.Min(width, (k + 1) * PixelsPerPacket); x++)
							packet.WriteBytes(Pixel(x, y, width, height));
						if (sent > 0)
							Pause(gap);
						socket.SendTo(packet.GetBytes().ToArray(), to);
						sent++;
					}
				}
			}
			report($"{extender.Address} -> {to} preview rows {firstRow}..{endRow - 1} in {sent} packets");
		}

		private static void Pause(uint microseconds)
		{
			long until = Stopwatch.GetTimestamp() + microseconds * Stopwatch.Frequency / 1000000;
			while (Stopwatch.GetTimestamp() < until)
				Thread.SpinWait(20);
		}
	}
}
