// Stand-in for the KVM extender hardware, used over loopback: the on-screen menu of a played extender,
// which sends its inform requests (and the login) to the manager and keeps the lists, login results and
// messages the manager sets in return.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using KVM.Utilities;

namespace KVM.Stubs
{
	public sealed partial class KvmDevice
	{
		public const string MenuUsage =
			"menu lines: N COMMAND ... makes the extender at 127.0.0.N send it, e.g. 3 devlist 0\n" +
			"  devlist PAGE [FILTER] | select PAGE INDEX | fav SLOT [FAVMODE [ACCESS]] | setfav SLOT PAGE INDEX [FAVMODE]\n" +
			"  users PAGE | user PAGE INDEX | chat TEXT | sharelist PAGE [MODE] | share PAGE INDEX [ACCESS]\n" +
			"  login USER PASSWORD | logout | message TEXT | status | setting KEY | action ID [PARAM ...] | flood [COUNT]\n" +
			"  vsfselect PAGE INDEX WINDOW [CHANNEL] | vsfsave SCENARIO | vsfload SCENARIO (scalable windows)\n" +
			"  (FAVMODE 0 extender, 1 scenario; ACCESS 0 full, 1 view only, 2 private; MODE the share list mode bits)";

		private const ushort LoginResponse = 6, StatusChangeRequest = 5;

		private volatile IPEndPoint _manager = new IPEndPoint(IPAddress.Loopback, Port);
		private int _menuPacketId;

		/// <summary>
		/// Where the menus send to: the sender of the last request heard, at first 127.0.0.1:50000.
		/// </summary>
		public IPEndPoint ManagerEndPoint => _manager;

		/// <summary>
		/// Makes the extender's menu send what the line asks for (MenuUsage without the N);
		/// ArgumentException or FormatException for a line it does not know.
		/// </summary>
		public void Menu(PlayedExtender extender, string line)
		{
			string[] words = (line ?? string.Empty).Split(' ', StringSplitOptions.RemoveEmptyEntries);
			if (words.Length == 0)
				throw new ArgumentException("empty menu line");
			string text = string.Join(" ", words.Skip(1));
			var payload = new ByteStream();
			ushort sub;
			ushort cmd = InformRequest;
			int copies = 1;
			switch (words[0])
			{
				case "devlist":
					sub = 2;
					payload.WriteUInt32(Word(words, 1));
					if (words.Length > 2)
						WriteText(payload, string.Join(" ", words.Skip(2)));
					break;
				case "select":
					sub = 4;
					WriteWords(payload, words, 2);
					break;
				case "fav":
					sub = 3;
					payload.WriteUInt32(Word(words, 1));
					payload.WriteUInt32(0); // MGS index
					payload.WriteUInt32(Word(words, 3, 0)); // connection type = access mode
					payload.WriteUInt32(Word(words, 2, 0)); // favourite mode
					break;
				case "setfav":
					sub = 8;
					WriteWords(payload, words, 3);
					payload.WriteUInt32(Word(words, 4, 0));
					break;
				case "users":
					sub = 0x10;
					WriteWords(payload, words, 1);
					break;
				case "user":
					sub = 17;
					WriteWords(payload, words, 2);
					break;
				case "chat":
					sub = 18;
					WriteText(payload, text);
					break;
				case "sharelist":
					sub = 0x13;
					payload.WriteUInt32(Word(words, 1));
					payload.WriteUInt32(Word(words, 2, 0));
					payload.WriteUInt32(0); // no filter, its 4 bytes skipped
					payload.WriteUInt32(0);
					payload.WriteUInt32(0); // no local multicast address
					break;
				case "share":
					sub = 20;
					WriteWords(payload, words, 2);
					payload.WriteUInt32(Word(words, 3, 0));
					break;
				case "login":
					if (words.Length != 3)
						throw new ArgumentException("login USER PASSWORD");
					cmd = Response;
					sub = LoginResponse;
					payload.WriteBigAscii(words[1], 16);
					payload.WriteBytes(MD5.HashData(Encoding.UTF8.GetBytes(words[2])));
					break;
				case "logout":
					sub = 9;
					break;
				case "message":
					sub = 0x39;
					WriteText(payload, text);
					break;
				case "status":
					sub = StatusChangeRequest;
					break;
				case "setting":
					sub = 54;
					WriteText(payload, text);
					break;
				case "action":
					sub = 0x16;
					payload.WriteUInt32(Word(words, 1));
					payload.WriteUInt32((uint)Math.Max(0, words.Length - 2));
					for (int i = 2; i < words.Length; i++)
						payload.WriteUInt32(Word(words, i));
					break;
				case "vsfselect":
					sub = 35;
					WriteVsfSelect(extender, words, payload);
					break;
				case "vsfsave":
					sub = 39;
					WriteVsfSave(extender, words, payload);
					break;
				case "vsfload":
					sub = 40;
					payload.WriteUInt32(Word(words, 1));
					break;
				case "flood":
					// A misbehaving extender: the same status change packet again and again.
					sub = StatusChangeRequest;
					copies = (int)Word(words, 1, 5);
					break;
				default:
					throw new ArgumentException("unknown menu command " + words[0]);
			}
			ushort packetId = (ushort)(Interlocked.Increment(ref _menuPacketId) % 0xFFFF + 1);
			for (int i = 0; i < copies; i++)
				Send(extender, _manager, packetId, sub, payload, cmd);
		}

		private static uint Word(string[] words, int index, uint? missing = null)
		{
			if (index < words.Length)
				return uint.Parse(words[index]);
			if (missing == null)
				throw new ArgumentException($"{words[0]}: value {index} missing");
			return missing.Value;
		}

		private static void WriteWords(ByteStream payload, string[] words, int count)
		{
			for (int i = 1; i <= count; i++)
				payload.WriteUInt32(Word(words, i));
		}

		/// <summary>[u32 length][ASCII text], as the manager reads messages, filters and setting names.</summary>
		private static void WriteText(ByteStream payload, string text)
		{
			payload.WriteUInt32((uint)text.Length);
			payload.WriteBigAscii(text, text.Length);
		}

		private void TakeMenuReply(PlayedExtender extender, ushort sub, byte[] payload)
		{
			var reply = new MenuReply(sub, payload);
			extender.AddMenuReply(reply);
			Report($"{extender.Address} menu: {reply}");
		}
	}

	public sealed partial class PlayedExtender
	{
		private readonly List<MenuReply> _menuReplies = new List<MenuReply>();

		/// <summary>What the manager set on the extender's menu, oldest first.</summary>
		public IReadOnlyList<MenuReply> MenuReplies
		{
			get { lock (_menuReplies) return _menuReplies.ToArray(); }
		}

		internal void AddMenuReply(MenuReply reply)
		{
			lock (_menuReplies)
				_menuReplies.Add(reply);
		}
	}

	/// <summary>
	/// One SET_REQUEST the manager sends to a menu: a page of the device (4), user (6) or share (8)
	/// list, the login result (5), a message (7) or a message to the extender (15).
	/// </summary>
	public sealed class MenuReply
	{
		public const ushort DeviceList = 4, Login = 5, UserList = 6, Message = 7, ShareList = 8, ExtenderMessage = 15;

		internal MenuReply(ushort sub, byte[] payload)
		{
			Sub = sub;
			var input = new ByteStream(payload);
			switch (sub)
			{
				case DeviceList:
				case UserList:
				case ShareList:
					// [page][pageMax][n][n names, each as wide][n access bytes (share list)], padded to 4
					Page = input.ReadUInt32();
					PageMax = input.ReadUInt32();
					int count = (int)input.ReadUInt32();
					int accessCount = sub == ShareList ? count : 0;
					int width = count == 0 ? 0 : ((payload.Length - 12 - accessCount) / count) & ~3;
					Entries = Enumerable.Range(0, count)
						.Select(i => Encoding.ASCII.GetString(payload, 12 + i * width, width).TrimEnd('\0')).ToArray();
					Access = payload.Skip(12 + count * width).Take(accessCount).ToArray();
					break;
				case Login:
					LoggedIn = input.ReadUInt32() != 0;
					Text = Encoding.ASCII.GetString(payload, 4, 16).TrimEnd('\0');
					break;
				case Message:
					MessageType = input.ReadUInt32();
					input.ReadUInt32(); // display time
					Text = Encoding.ASCII.GetString(payload, 12, (int)input.ReadUInt32());
					break;
				default:
					Text = Encoding.Latin1.GetString(payload, 4, (int)input.ReadUInt32());
					break;
			}
		}

		public ushort Sub { get; }
		public uint Page { get; }
		public uint PageMax { get; }
		public IReadOnlyList<string> Entries { get; } = Array.Empty<string>();
		public IReadOnlyList<byte> Access { get; } = Array.Empty<byte>();
		public bool LoggedIn { get; }
		public uint MessageType { get; }

		/// <summary>The user name of a login result, or the text of a message.</summary>
		public string Text { get; } = string.Empty;

		public override string ToString()
		{
			switch (Sub)
			{
				case DeviceList:
				case UserList:
				case ShareList:
					string list = Sub == DeviceList ? "device list" : Sub == UserList ? "user list" : "share list";
					return $"{list} page {Page} of 0..{PageMax}: " + string.Join(" | ", Entries.Select((e, i) =>
						i < Access.Count ? $"{e} (access {Access[i]})" : e));
				case Login:
					return LoggedIn ? "login of " + Text + " accepted" : "login refused";
				case Message:
					return $"message type {MessageType}: {Text}";
				default:
					return "message to the extender: " + Text;
			}
		}
	}
}
