// Stand-in for the KVM extender hardware, used over loopback: the state of one played extender.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Net;
using System.Threading;

namespace KVM.Stubs
{
	/// <summary>
	/// The extender families the manager tells apart by the hardware word of the status record.
	/// </summary>
	public enum ExtenderFamily
	{
		Mc,
		McSpecial,
		Sc,
		ScPro,
		Uvx,
		Mx,
		Flex
	}

	/// <summary>
	/// One extender the device plays: 127.0.0.N at UDP port 50000, id 02:00:00:00:00:NN.
	/// </summary>
	public sealed partial class PlayedExtender
	{
		/// <summary>
		/// FlexLine products in the order of KVM.Protocol.ProductType from SmartFlex on; the index is
		/// the product code in bits 24..31 of the hardware word.
		/// </summary>
		public static readonly string[] FlexProducts =
		{
			"SmartFlex", "MasterFlex", "MaxFlex", "SmartFlexDual", "MasterFlexDual", "MaxFlexDual", "USBFlex",
			"GatewayFlex", "GateWay2Go", "SmartEasy", "MasterEasy", "MaxEasy", "SmartEasyDual", "MasterEasyDual",
			"MaxEasyDual", "EcoFlex"
		};

		public const string NameKey = "my_name";
		public const string LedKey = "led_identify_enable";
		public const int RegisterCount = 64;

		private readonly object _lock = new object();
		private readonly Dictionary<uint, uint> _destinations = new Dictionary<uint, uint>();
		private readonly uint[] _registers = new uint[RegisterCount];
		private int _rebootCount;
		private long _silentUntilTicks;
		private volatile bool _silent;

		public PlayedExtender(byte n, ExtenderFamily family, bool isRemote, string name = null, string flexProduct = "SmartFlex")
		{
			if (n < 2 || n > 254)
				throw new ArgumentOutOfRangeException(nameof(n), "a played extender lives at 127.0.0.N with N in 2..254");
			FlexProductCode = Array.IndexOf(FlexProducts, flexProduct);
			if (family == ExtenderFamily.Flex && FlexProductCode < 0)
				throw new ArgumentException("unknown FlexLine product " + flexProduct, nameof(flexProduct));

			Id = 0x020000000000UL | n;
			Address = new IPAddress(new byte[] { 127, 0, 0, n });
			Family = family;
			IsRemote = isRemote;
			Settings[NameKey] = name ?? $"{family}-{(isRemote ? "R" : "L")}{n}";
			Settings[LedKey] = false;
		}

		/// <summary>The 48-bit MAC sent in every reply header.</summary>
		public ulong Id { get; }

		public IPAddress Address { get; }
		public ExtenderFamily Family { get; }
		public bool IsRemote { get; }

		/// <summary>Index in FlexProducts; -1 for other families given no product.</summary>
		public int FlexProductCode { get; }

		public ushort FirmwareVersion { get; set; } = 0x0100;

		/// <summary>
		/// Setting values by key: bool (BOOL), string (STRING), byte[] (ARRAY), any integer (INT).
		/// </summary>
		public ConcurrentDictionary<string, object> Settings { get; } = new ConcurrentDictionary<string, object>();

		public string Name
		{
			get { return Settings.TryGetValue(NameKey, out var name) ? name.ToString() : string.Empty; }
			set { Settings[NameKey] = value; }
		}

		public bool LedOn => Settings.TryGetValue(LedKey, out var led) && led is bool on && on;

		public int RebootCount => Volatile.Read(ref _rebootCount);

		/// <summary>While true the extender answers nothing, as if it were unplugged.</summary>
		public bool Silent
		{
			get { return _silent; }
			set { _silent = value; }
		}

		/// <summary>Silent, or still rebooting.</summary>
		internal bool IsMute => _silent || DateTime.UtcNow.Ticks < Interlocked.Read(ref _silentUntilTicks);

		/// <summary>The hardware word of the status record: family bits, 0x40 for the remote side.</summary>
		public uint Hardware
		{
			get
			{
				uint hardware;
				switch (Family)
				{
					case ExtenderFamily.Mc: hardware = 0x400; break;
					case ExtenderFamily.McSpecial: hardware = 0x400 | 0x40000; break;
					case ExtenderFamily.Sc: hardware = 0x401; break;
					case ExtenderFamily.ScPro: hardware = 0x401 | 0x10000; break;
					case ExtenderFamily.Uvx: hardware = 0x800; break;
					case ExtenderFamily.Mx: hardware = 0x100; break;
					default: hardware = 0x200 | ((uint)FlexProductCode << 24); break;
				}
				return IsRemote ? hardware | 0x40 : hardware;
			}
		}

		/// <summary>The status word: 0x2 with a VIDEO destination, 0x4 with a USB destination.</summary>
		public uint Status
		{
			get
			{
				return (GetDestinationValue(1) != 0 ? 2u : 0u) | (GetDestinationValue(2) != 0 ? 4u : 0u);
			}
		}

		/// <summary>The destination of one channel bit (DestinationChannel value); null when none is set.</summary>
		public IPAddress GetDestination(uint channel)
		{
			uint address = GetDestinationValue(channel);
			return address == 0 ? null : new IPAddress(BitConverter.GetBytes(address));
		}

		/// <summary>Sets the destination of every channel bit given; null resets them.</summary>
		public void SetDestination(uint channels, IPAddress address)
		{
			SetDestinationValue(channels, address == null ? 0 : BitConverter.ToUInt32(address.GetAddressBytes(), 0));
		}

		/// <summary>The address in the ToUInt32 convention, 0 when none is set.</summary>
		internal uint GetDestinationValue(uint channel)
		{
			lock (_lock)
			{
				return _destinations.TryGetValue(channel, out var address) ? address : 0;
			}
		}

		internal void SetDestinationValue(uint channels, uint address)
		{
			lock (_lock)
			{
				for (int bit = 0; bit < 32; bit++)
				{
					uint channel = 1u << bit;
					if ((channels & channel) == 0)
						continue;
					if (address == 0)
						_destinations.Remove(channel);
					else
						_destinations[channel] = address;
				}
			}
		}

		/// <summary>MX registers; words past the array read as 0.</summary>
		public uint[] ReadRegisters(uint start, uint length)
		{
			var words = new uint[length];
			lock (_lock)
			{
				for (uint i = 0; i < length && start + i < RegisterCount; i++)
					words[i] = _registers[start + i];
			}
			return words;
		}

		/// <summary>Stores MX registers; words past the array are dropped.</summary>
		public void WriteRegisters(uint start, IList<uint> words)
		{
			lock (_lock)
			{
				for (int i = 0; i < words.Count && start + i < RegisterCount; i++)
					_registers[start + i] = words[i];
			}
		}

		/// <summary>Counts a reboot; the extender then answers nothing for the given time.</summary>
		internal void Reboot(TimeSpan downTime)
		{
			Interlocked.Increment(ref _rebootCount);
			Interlocked.Exchange(ref _silentUntilTicks, DateTime.UtcNow.Add(downTime).Ticks);
		}
	}
}
