// Stand-in for the KVM extender hardware, used over loopback: the sockets and the answers of the played
// extenders, in the byte layouts the manager's commands and parsers have (written here, not taken from
// KVM.Protocol): requests framed as UVXControlProtocolCommand writes them, replies with the header UDPWraper
// reads ([u32 0x10][u16 echoed packet id][u16 size in words][u64 extender id][u16 CMD][u16 SUB]).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using KVM.Utilities;

namespace KVM.Stubs
{
	/// <summary>
	/// Plays extenders on loopback UDP: one socket per extender at 127.0.0.N:50000 and one at
	/// 127.255.255.255:50000 that hears the manager's broadcast and lets every extender answer it.
	/// </summary>
	public sealed partial class KvmDevice : IDisposable
	{
		public const int Port = 50000;
		public static readonly IPAddress BroadcastAddress = IPAddress.Parse("127.255.255.255");
		public static readonly TimeSpan RebootTime = TimeSpan.FromSeconds(1);

		private const ushort GetRequest = 0x80, SetRequest = 0x81, InformRequest = 0x82, Response = 0x83, LegacyCmd = 0xFD;
		private const ushort DoRebootCmd = 0x2F, EdidSub = 0x0A;
		private const uint VideoWidth = 1920, VideoHeight = 1080;
		private const uint ProtocolVersion = 0x10;
		private const int HeaderLength = 20;

		private readonly object _lock = new object();
		private readonly List<PlayedExtender> _extenders = new List<PlayedExtender>();
		private readonly Dictionary<PlayedExtender, Socket> _sockets = new Dictionary<PlayedExtender, Socket>();
		private readonly List<Thread> _threads = new List<Thread>();
		private Socket _broadcastSocket;
		private volatile bool _started, _disposed;

		/// <summary>One line per received request and per reply; raised on the receive threads.</summary>
		public event Action<string> Log;

		public IReadOnlyList<PlayedExtender> Extenders
		{
			get { lock (_lock) return _extenders.ToArray(); }
		}

		/// <summary>Adds an extender; after Start its socket opens at once.</summary>
		public PlayedExtender Add(PlayedExtender extender)
		{
			lock (_lock)
			{
				if (_extenders.Any(e => e.Address.Equals(extender.Address)))
					throw new ArgumentException("an extender already plays " + extender.Address);
				_extenders.Add(extender);
			}
			if (_started)
				Open(extender);
			return extender;
		}

		public void Start()
		{
			if (_started)
				return;
			_started = true;
			var broadcast = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp);
			broadcast.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, true);
			broadcast.Bind(new IPEndPoint(BroadcastAddress, Port));
			_broadcastSocket = broadcast;
			Listen(broadcast, null);
			foreach (var extender in Extenders)
				Open(extender);
		}

		public void Dispose()
		{
			_disposed = true;
			Socket[] sockets;
			Thread[] threads;
			lock (_lock)
			{
				sockets = _sockets.Values.ToArray();
				threads = _threads.ToArray();
			}
			_broadcastSocket?.Close();
			foreach (var socket in sockets)
				socket.Close();
			foreach (var thread in threads)
				thread.Join(1000);
		}

		private void Open(PlayedExtender extender)
		{
			var socket = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp);
			socket.Bind(new IPEndPoint(extender.Address, Port));
			lock (_lock)
				_sockets[extender] = socket;
			Listen(socket, extender);
		}

		/// <summary>Receives on one socket; extender null = the broadcast socket, answered by all.</summary>
		private void Listen(Socket socket, PlayedExtender extender)
		{
			var thread = new Thread(() =>
			{
				var buffer = new byte[65536];
				while (!_disposed)
				{
					EndPoint from = new IPEndPoint(IPAddress.Any, 0);
					int count;
					try
					{
						count = socket.ReceiveFrom(buffer, ref from);
					}
					catch (Exception) when (!_disposed)
					{
						continue;
					}
					catch (Exception)
					{
						return;
					}
					var request = buffer.Take(count).ToArray();
					var answering = extender != null ? new[] { extender } : Extenders;
					foreach (var played in answering)
						Answer(played, request, (IPEndPoint)from, extender == null);
				}
			});
			thread.IsBackground = true;
			thread.Name = "KvmDevice " + socket.LocalEndPoint;
			lock (_lock)
				_threads.Add(thread);
			thread.Start();
		}

		/// <summary>
		/// Request = [u16 0][u16 size][u16 packetId][u16 0x10][u64][u16 CMD][u16 SUB][payload].
		/// </summary>
		private void Answer(PlayedExtender extender, byte[] request, IPEndPoint from, bool broadcast)
		{
			if (request.Length < HeaderLength)
				return;
			var header = new ByteStream(request);
			header.Skip(4);
			ushort packetId = header.ReadUInt16();
			header.Skip(10);
			ushort cmd = header.ReadUInt16();
			ushort sub = header.ReadUInt16();
			var payload = request.Skip(HeaderLength).ToArray();
			bool mute = extender.IsMute;
			_manager = from;
			Report($"{extender.Address} <- {from}{(broadcast ? " (broadcast)" : "")} {CommandName(cmd)} {sub} id {packetId}{(mute ? " (silent)" : "")}");
			if (mute)
				return;
			try
			{
				if (AnswerUpdate(extender, cmd, sub, payload, from, packetId))
					return;
				if (cmd == InformRequest && sub == EdidSub && payload.Length == 0)
				{
					Send(extender, from, packetId, EdidSub, Edid(extender), InformRequest);
					return;
				}
				foreach (var reply in Replies(extender, cmd, sub, payload))
					Send(extender, from, packetId, reply.Key, reply.Value);
				if (cmd == GetRequest && sub == 4)
					PreviewPicture.SendRows(extender, payload, from, Report);
			}
			catch (Exception e)
			{
				Report($"{extender.Address} bad request {CommandName(cmd)} {sub}: {e.Message}");
			}
		}

		/// <summary>What the extender does with a request, and its replies as (RESPONSE sub, payload).</summary>
		private List<KeyValuePair<ushort, ByteStream>> Replies(PlayedExtender extender, ushort cmd, ushort sub, byte[] payload)
		{
			var replies = new List<KeyValuePair<ushort, ByteStream>>();
			var input = new ByteStream(payload);
			var output = new ByteStream();
			switch (cmd << 16 | sub)
			{
				case GetRequest << 16 | 1:
					WriteStatus(extender, output);
					replies.Add(new KeyValuePair<ushort, ByteStream>(1, output));
					break;
				case GetRequest << 16 | 9:
					WriteSettingsStatus(extender, output);
					replies.Add(new KeyValuePair<ushort, ByteStream>(2, output));
					break;
				case GetRequest << 16 | 5:
					string key = input.ReadString(32);
					if (extender.Settings.TryGetValue(key, out var value))
					{
						output.WriteBigAscii(key, 28);
						output.WriteUInt32(0);
						WriteSettingValue(value, output);
						replies.Add(new KeyValuePair<ushort, ByteStream>(9, output));
					}
					break;
				case SetRequest << 16 | 9:
					bool stored = ReadSetting(extender, payload);
					replies.Add(new KeyValuePair<ushort, ByteStream>(3, Ack(stored, 9)));
					break;
				case SetRequest << 16 | 2:
					uint channels = input.ReadUInt32();
					extender.SetDestinationValue(channels, BitConverter.ToUInt32(payload, 4));
					replies.Add(new KeyValuePair<ushort, ByteStream>(3, Ack(true, 2)));
					break;
				case GetRequest << 16 | 2:
					uint asked = input.ReadUInt32();
					for (int bit = 0; bit < 32; bit++)
					{
						uint channel = 1u << bit;
						if ((asked & channel) == 0)
							continue;
						var destination = new ByteStream();
						destination.WriteUInt32(channel);
						destination.WriteUInt32(extender.GetDestinationValue(channel), true);
						replies.Add(new KeyValuePair<ushort, ByteStream>(4, destination));
					}
					break;
				case GetRequest << 16 | 3 when extender.Family == ExtenderFamily.Mx:
					uint start = input.ReadUInt32();
					uint length = input.ReadUInt32();
					output.WriteUInt32(1);
					output.WriteUInt32(start);
					output.WriteUInt32(length);
					foreach (uint word in extender.ReadRegisters(start, length))
						output.WriteUInt32(word);
					replies.Add(new KeyValuePair<ushort, ByteStream>(5, output));
					break;
				case SetRequest << 16 | 3 when extender.Family == ExtenderFamily.Mx:
					uint first = input.ReadUInt32();
					uint count = Math.Min(input.ReadUInt32(), (uint)(payload.Length - 8) / 4);
					var words = new List<uint>();
					for (uint i = 0; i < count; i++)
						words.Add(input.ReadUInt32());
					extender.WriteRegisters(first, words);
					replies.Add(new KeyValuePair<ushort, ByteStream>(3, Ack(true, 3)));
					break;
				case SetRequest << 16 | 4: // the menu's device list, login result, user list,
				case SetRequest << 16 | 5: // message, share list and message to the extender
				case SetRequest << 16 | 6:
				case SetRequest << 16 | 7:
				case SetRequest << 16 | 8:
				case SetRequest << 16 | 15:
					TakeMenuReply(extender, sub, payload);
					replies.Add(new KeyValuePair<ushort, ByteStream>(3, Ack(true, sub)));
					break;
				case LegacyCmd << 16 | DoRebootCmd:
					extender.Reboot(RebootTime);
					break;
				case GetRequest << 16 | 4:
					replies.Add(new KeyValuePair<ushort, ByteStream>(12, PreviewPicture.Reply(payload)));
					break;
				case SetRequest << 16 | MvcSetup: // MVC, MGS and VSF setups: Setups.cs
				case SetRequest << 16 | MgsSetup:
				case SetRequest << 16 | VsfSetup:
				case SetRequest << 16 | VsfReset:
				case GetRequest << 16 | MvcGet:
				case GetRequest << 16 | MgsGet:
				case GetRequest << 16 | VsfGet:
					SetupReplies(extender, cmd, sub, payload, replies);
					break;
			}
			return replies;
		}

		/// <summary>The CpuPingCommand record, 64 bytes.</summary>
		private static void WriteStatus(PlayedExtender extender, ByteStream output)
		{
			output.WriteUInt64(extender.Id);
			output.WriteBigAscii(extender.Name, 16);
			output.WriteUInt32(extender.Status);
			output.WriteUInt32(0); // user
			output.WriteUInt32(extender.Hardware);
			output.WriteUInt16(extender.FirmwareVersion);
			output.WriteUInt16(0); // group
			output.WriteUInt32(0); // features
			output.WriteUInt32(0); // multihead
			output.WriteUInt32(extender.FirmwareVersion); // saved version
			output.WriteUInt32(0);
			output.WriteUInt32(0); // partner: the VIDEO destination, zero-extended
			output.WriteUInt32(extender.GetDestinationValue(1), true);
		}

		/// <summary>
		/// The settings status in the family's layout (the Deserialize of ResponseGetRequestSettingsStatus
		/// MX, MCSC, FlexLine, UVX): a played extender shows 1920x1080 at 45 degrees on link 0.
		/// </summary>
		private static void WriteSettingsStatus(PlayedExtender extender, ByteStream output)
		{
			const uint temperature = 45;
			uint receivedVideo = extender.GetDestinationValue(1) != 0 ? 1u : 0u;
			if (extender.Family == ExtenderFamily.Uvx)
			{
				output.WriteUInt64(extender.Id);
				output.WriteBigAscii(extender.Name, 16);
				output.WriteUInt32(temperature);
				output.WriteUInt32(extender.Hardware);
				return;
			}
			output.WriteBigAscii(extender.Name, 16);
			uint[] words;
			switch (extender.Family)
			{
				case ExtenderFamily.Mx:
					// hActive, vActive, shareAnyKey, usbSave, usbFallback, usbCompatibility, receivedVideo
					words = new uint[] { VideoWidth, VideoHeight }
						.Concat(Words(extender, "share_any_key", "usb_save_feature", "usb_fallback_mode", "usb_compatibility"))
						.Concat(new[] { receivedVideo }).ToArray();
					break;
				case ExtenderFamily.Flex:
					// temperature, video 0 and 1, link 0/1, power 0/1, 21 USB/audio/menu/EDID settings, receivedVideo
					words = new uint[] { temperature, VideoWidth, VideoHeight, 0, 0, 1, 0, 1, 0 }
						.Concat(Words(extender, "usb_save_feature", "usb_fallback_mode", "usb_compatibility", "usb_linux_legacy_mode",
							"share_any_key", "audio_gain_rem_loc", "audio_gain_loc_rem", "power_save_mode", "hide_status_screen",
							"menu_locked", "menu_locked_time", "menu_locked_password", "broadband_reduction", "lock_edid",
							"static_partner", "is_highview_active", "is_highview_transparent", "does_highview_on_viewchange",
							"does_highview_on_mouse_move", "update_edid_mode", "update_edid_mode_1"))
						.Concat(new[] { receivedVideo }).ToArray();
					break;
				default:
					// temperature, video, link 0/1, power 0/1, usbFallback, uncompressed, lockEdid, receivedVideo
					words = new uint[] { temperature, VideoWidth, VideoHeight, 1, 0, 1, 0 }
						.Concat(Words(extender, "usb_fallback_mode", "uncompressed_video", "lock_edid"))
						.Concat(new[] { receivedVideo }).ToArray();
					break;
			}
			foreach (uint word in words)
				output.WriteUInt32(word);
		}

		/// <summary>The settings of the given keys as status words: 0 for a key not held, 1 for true.</summary>
		private static IEnumerable<uint> Words(PlayedExtender extender, params string[] keys)
		{
			return keys.Select(key => extender.Settings.TryGetValue(key, out var value) ? Convert.ToUInt32(value) : 0u);
		}

		/// <summary>
		/// The EDID (one 128-byte block, version 1.3) of the monitor the extender shows: the resolution
		/// it reports as the preferred timing (60 Hz), its name as the monitor name. Each 4 bytes go as
		/// the word of their little-endian value, as InformRequestEDIDCommand reads them back.
		/// </summary>
		private static ByteStream Edid(PlayedExtender extender)
		{
			const uint hBlank = 280, vBlank = 45;
			var edid = new byte[128];
			new byte[] { 0, 0xFF, 0xFF, 0xFF, 0xFF, 0xFF, 0xFF, 0 }.CopyTo(edid, 0);
			BitConverter.GetBytes((uint)extender.Id).CopyTo(edid, 12);
			edid[18] = 1;
			edid[19] = 3;
			edid[20] = 0x80;
			// Detailed timing: pixel clock in 10 kHz, active and blanking low bytes, their high nibbles.
			BitConverter.GetBytes((ushort)((VideoWidth + hBlank) * (VideoHeight + vBlank) * 60 / 10000)).CopyTo(edid, 54);
			edid[56] = (byte)(VideoWidth & 0xFF);
			edid[57] = (byte)(hBlank & 0xFF);
			edid[58] = (byte)((VideoWidth >> 8) << 4 | hBlank >> 8);
			edid[59] = (byte)(VideoHeight & 0xFF);
			edid[60] = (byte)(vBlank & 0xFF);
			edid[61] = (byte)((VideoHeight >> 8) << 4 | vBlank >> 8);
			// Monitor name descriptor: 13 characters, ended by a line feed, padded with spaces.
			edid[75] = 0xFC;
			string name = extender.Name.Length > 12 ? extender.Name.Substring(0, 12) : extender.Name;
			Encoding.ASCII.GetBytes((name + "\n").PadRight(13)).CopyTo(edid, 77);
			edid[127] = (byte)(256 - edid.Sum(b => b) % 256);
			var output = new ByteStream();
			for (int i = 0; i < edid.Length; i += 4)
				output.WriteUInt32(BitConverter.ToUInt32(edid, i));
			return output;
		}

		/// <summary>[u32 type][value]: BOOL 1 and INT 2 one word, STRING 3 ASCII + NUL, ARRAY 4 [u32 n][n bytes].</summary>
		private static void WriteSettingValue(object value, ByteStream output)
		{
			switch (value)
			{
				case bool flag:
					output.WriteUInt32(1);
					output.WriteUInt32(flag ? 1u : 0u);
					break;
				case string text:
					output.WriteUInt32(3);
					output.WriteString(text, text.Length + 1);
					break;
				case byte[] array:
					output.WriteUInt32(4);
					output.WriteUInt32((uint)array.Length);
					output.WriteBytes(array);
					break;
				default:
					output.WriteUInt32(2);
					output.WriteUInt32(Convert.ToUInt32(value));
					break;
			}
		}

		/// <summary>Stores [key 28][u32 offset][u32 type][value]; false for an unknown type.</summary>
		private static bool ReadSetting(PlayedExtender extender, byte[] payload)
		{
			var input = new ByteStream(payload);
			string key = input.ReadString(28);
			input.ReadUInt32();
			uint type = input.ReadUInt32();
			object value;
			switch (type)
			{
				case 1:
					value = input.ReadUInt32() != 0;
					break;
				case 2:
					value = input.ReadUInt32();
					break;
				case 3:
					int end = Array.IndexOf(payload, (byte)0, 36);
					value = Encoding.ASCII.GetString(payload, 36, (end < 0 ? payload.Length : end) - 36);
					break;
				case 4:
					uint length = input.ReadUInt32();
					value = payload.Skip(40).Take((int)length).ToArray();
					break;
				default:
					return false;
			}
			extender.Settings[key] = value;
			return true;
		}

		private static ByteStream Ack(bool ack, uint setSub)
		{
			var output = new ByteStream();
			output.WriteUInt32(ack ? 1u : 0u);
			output.WriteUInt32(setSub);
			return output;
		}

		/// <summary>
		/// Reply = [u32 0x10][u16 packetId][u16 size][u64 id][u16 RESPONSE][u16 SUB][payload padded to 4]; the
		/// menu sends its inform requests (and the login) in the same framing.
		/// </summary>
		private void Send(PlayedExtender extender, IPEndPoint to, ushort packetId, ushort sub, ByteStream payload, ushort cmd = Response)
		{
			if (!IPAddress.IsLoopback(to.Address))
			{
				Report($"{extender.Address} refuses to send to {to}: not loopback");
				return;
			}
			var body = payload.GetBytes().ToList();
			while (body.Count % 4 != 0)
				body.Add(0);
			var packet = new ByteStream();
			packet.WriteUInt32(ProtocolVersion);
			packet.WriteUInt16(packetId);
			packet.WriteUInt16((ushort)(5 + body.Count / 4));
			packet.WriteUInt64(extender.Id);
			packet.WriteUInt16(cmd);
			packet.WriteUInt16(sub);
			packet.WriteBytes(body);
			Socket socket;
			lock (_lock)
				_sockets.TryGetValue(extender, out socket);
			try
			{
				socket?.SendTo(packet.GetBytes().ToArray(), to);
				Report($"{extender.Address} -> {to} {CommandName(cmd)} {sub} id {packetId}");
			}
			catch (Exception) when (_disposed)
			{
			}
		}

		private static string CommandName(ushort cmd)
		{
			switch (cmd)
			{
				case GetRequest: return "GET_REQUEST";
				case SetRequest: return "SET_REQUEST";
				case InformRequest: return "INFORM_REQUEST";
				case Response: return "RESPONSE";
				case LegacyCmd: return "LEGACY_CMD";
				default: return "0x" + cmd.ToString("X2");
			}
		}

		private void Report(string line)
		{
			Log?.Invoke(line);
		}
	}
}
