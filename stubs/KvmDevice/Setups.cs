// Stand-in for the KVM extender hardware, used over loopback: the mouse glide and switch (MGS), multiview
// (MVC) and scalable window (VSF) setups a played extender keeps, their replies, and the VSF requests of an
// SC extender's on-screen menu. Layouts as the manager's commands and parsers have them; address
// words travel in network order and are kept as the addresses they name.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using KVM.Utilities;

namespace KVM.Stubs
{
	public sealed partial class KvmDevice
	{
		private const ushort MvcSetup = 0x0A, MgsSetup = 0x0B, VsfSetup = 12, VsfReset = 14;
		private const ushort MvcGet = 6, MgsGet = 7, VsfGet = 8;
		private const ushort MvcResponse = 10, MgsResponse = 11, VsfResponse = 13;

		/// <summary>
		/// Stores a setup (acknowledged like every set) or answers the read of one.
		/// </summary>
		private static void SetupReplies(PlayedExtender extender, ushort cmd, ushort sub, byte[] payload, List<KeyValuePair<ushort, ByteStream>> replies)
		{
			var input = new ByteStream(payload);
			if (cmd == SetRequest)
			{
				uint index = input.ReadUInt32();
				switch (sub)
				{
					case MgsSetup:
						extender.MgsSetup[index] = new MgsSlot(payload);
						break;
					case MvcSetup:
						extender.MvcSetup[index] = new MvcMonitor(payload);
						break;
					case VsfSetup:
						extender.VsfWindows[index] = new VsfWindow(payload);
						break;
					case VsfReset:
						extender.VsfWindows[index] = VsfWindow.Empty(index);
						break;
				}
				replies.Add(new KeyValuePair<ushort, ByteStream>(3, Ack(true, sub)));
				return;
			}

			uint asked = input.ReadUInt32();
			var output = new ByteStream();
			switch (sub)
			{
				case MgsGet:
					// [index][active][X][Y][W][H][monitor][usb][id]
					MgsSlot slot = extender.MgsSetup.TryGetValue(asked, out var kept) ? kept : new MgsSlot(asked);
					output.WriteUInt32(asked);
					foreach (int word in new[] { 1, 2, 3, 4, 5 })
						output.WriteUInt32(slot.Word(word));
					output.WriteBytes(slot.Monitor.GetAddressBytes());
					output.WriteBytes(slot.UsbDestination.GetAddressBytes());
					output.WriteUInt32(slot.Id);
					replies.Add(new KeyValuePair<ushort, ByteStream>(MgsResponse, output));
					break;
				case MvcGet:
					// [id][video][usb]
					MvcMonitor monitor = extender.MvcSetup.TryGetValue(asked, out var shown) ? shown : new MvcMonitor(asked);
					output.WriteUInt32(asked);
					output.WriteBytes(monitor.Video.GetAddressBytes());
					output.WriteBytes(monitor.UsbDestination.GetAddressBytes());
					replies.Add(new KeyValuePair<ushort, ByteStream>(MvcResponse, output));
					break;
				case VsfGet:
					// the 28 words of the set without the device type
					VsfWindow window = extender.VsfWindows.TryGetValue(asked, out var set) ? set : VsfWindow.Empty(asked);
					output.WriteBytes(window.Bytes.Take(VsfWindow.ReplyLength));
					replies.Add(new KeyValuePair<ushort, ByteStream>(VsfResponse, output));
					break;
			}
		}

		/// <summary>
		/// VSF select (35): [page][index], the window's words Index..ID, [video channel], its 7 multihead words.
		/// </summary>
		private static void WriteVsfSelect(PlayedExtender extender, string[] words, ByteStream payload)
		{
			uint index = Word(words, 3);
			VsfWindow window = extender.VsfWindows.TryGetValue(index, out var set) ? set : VsfWindow.Empty(index);
			payload.WriteUInt32(Word(words, 1));
			payload.WriteUInt32(Word(words, 2));
			payload.WriteBytes(window.Bytes.Take(21 * 4));
			payload.WriteUInt32(Word(words, 4, 0));
			payload.WriteBytes(window.Bytes.Skip(21 * 4).Take(7 * 4));
		}

		/// <summary>
		/// VSF save scenario (39): [scenario] and the 16 windows, 28 words each.
		/// </summary>
		private static void WriteVsfSave(PlayedExtender extender, string[] words, ByteStream payload)
		{
			payload.WriteUInt32(Word(words, 1));
			for (uint index = 0; index < VsfWindow.Count; index++)
			{
				VsfWindow window = extender.VsfWindows.TryGetValue(index, out var set) ? set : VsfWindow.Empty(index);
				payload.WriteBytes(window.Bytes.Take(VsfWindow.ReplyLength));
			}
		}
	}

	public sealed partial class PlayedExtender
	{
		/// <summary>MGS virtual monitors by index.</summary>
		public ConcurrentDictionary<uint, MgsSlot> MgsSetup { get; } = new ConcurrentDictionary<uint, MgsSlot>();

		/// <summary>Multiview monitors by id.</summary>
		public ConcurrentDictionary<uint, MvcMonitor> MvcSetup { get; } = new ConcurrentDictionary<uint, MvcMonitor>();

		/// <summary>VSF windows (0..15) of a scalable extender by index.</summary>
		public ConcurrentDictionary<uint, VsfWindow> VsfWindows { get; } = new ConcurrentDictionary<uint, VsfWindow>();
	}

	/// <summary>Words of a setup payload, big-endian, and the addresses some of them carry.</summary>
	public abstract class SetupWords
	{
		protected SetupWords(byte[] bytes)
		{
			Bytes = bytes;
		}

		internal byte[] Bytes { get; }

		public uint Word(int index)
		{
			return index * 4 + 4 <= Bytes.Length ? new ByteStream(Bytes.Skip(index * 4).Take(4).ToArray()).ReadUInt32() : 0;
		}

		protected IPAddress Address(int index)
		{
			return index * 4 + 4 <= Bytes.Length ? new IPAddress(Bytes.Skip(index * 4).Take(4).ToArray()) : IPAddress.Any;
		}
	}

	/// <summary>
	/// One MGS virtual monitor: index, active, X, Y, W, H, monitor address, port, USB address, type, id, 0,
	/// split index, split count, split layout.
	/// </summary>
	public sealed class MgsSlot : SetupWords
	{
		internal MgsSlot(byte[] payload) : base(payload.Take(60).ToArray())
		{
		}

		internal MgsSlot(uint index) : base(BitConverter.GetBytes(index).Reverse().Concat(new byte[56]).ToArray())
		{
		}

		public bool Active => Word(1) != 0;
		public uint X => Word(2);
		public uint Y => Word(3);
		public uint W => Word(4);
		public uint H => Word(5);
		public IPAddress Monitor => Address(6);
		public IPAddress UsbDestination => Address(8);
		public uint Id => Word(10);
	}

	/// <summary>One multiview monitor: id, video address, port [, USB address, 0].</summary>
	public sealed class MvcMonitor : SetupWords
	{
		internal MvcMonitor(byte[] payload) : base(payload)
		{
		}

		internal MvcMonitor(uint id) : base(BitConverter.GetBytes(id).Reverse().Concat(new byte[8]).ToArray())
		{
		}

		public IPAddress Video => Address(1);
		public IPAddress UsbDestination => Address(3);
	}

	/// <summary>
	/// One VSF window, the 29 words of the set: Index, ShowRedFrame, X, Y, Layer, OffsetX, OffsetY, Width,
	/// Height, video address and port, digital audio address and port, audio address and port, USB address
	/// and port, Status, OrigW, OrigH, ID, 7 multihead words, DeviceType.
	/// </summary>
	public sealed class VsfWindow : SetupWords
	{
		internal const uint Count = 16;
		internal const int ReplyLength = 28 * 4;

		internal VsfWindow(byte[] payload) : base(payload.Concat(new byte[29 * 4]).Take(29 * 4).ToArray())
		{
		}

		/// <summary>A window as the extender starts or resets it: only its index.</summary>
		internal static VsfWindow Empty(uint index)
		{
			return new VsfWindow(BitConverter.GetBytes(index).Reverse().ToArray());
		}

		public uint X => Word(2);
		public uint Y => Word(3);
		public uint Width => Word(7);
		public uint Height => Word(8);
		public IPAddress Video => Address(9);
		public IPAddress UsbDestination => Address(15);
		public uint Id => Word(20);
	}
}
