// Stand-in for the KVM extender hardware, used over loopback: the console program.
using System;
using System.Linq;

namespace KVM.Stubs
{
	public static class Program
	{
		private const string Usage =
			"usage: KvmDevice family-side:N[:name[:flexproduct]] ...\n" +
			"  family: mc, mc-special, sc, sc-pro, uvx, mx, flex; side: local, remote; N >= 2 plays 127.0.0.N:50000\n" +
			"  flex-remote:4:MasterFlex (a product name alone after N) names the FlexLine product\n" +
			"  e.g. KvmDevice mc-local:2:Name uvx-remote:3 flex-remote:4:MasterFlex\n" + KvmDevice.MenuUsage;

		public static int Main(string[] args)
		{
			var device = new KvmDevice();
			try
			{
				if (args.Length == 0)
					throw new ArgumentException("no extender given");
				foreach (string arg in args)
					device.Add(Parse(arg));
				device.Log += Console.WriteLine;
				device.Start();
			}
			catch (Exception e) when (e is ArgumentException || e is FormatException || e is OverflowException
				|| e is System.Net.Sockets.SocketException)
			{
				Console.Error.WriteLine(e.Message);
				Console.Error.WriteLine(Usage);
				device.Dispose();
				return 1;
			}

			foreach (var extender in device.Extenders)
				Console.WriteLine($"playing {extender.Family} {(extender.IsRemote ? "remote" : "local")} '{extender.Name}' " +
					$"at {extender.Address}:{KvmDevice.Port}, id {extender.Id:X12}, hardware 0x{extender.Hardware:X}");
			Console.WriteLine($"hearing broadcasts at {KvmDevice.BroadcastAddress}:{KvmDevice.Port}; Ctrl+C or end of input stops");
			Console.WriteLine(KvmDevice.MenuUsage);

			// Runs until Ctrl+C or the end of standard input.
			string line;
			while ((line = Console.ReadLine()) != null)
			{
				// "N COMMAND ..." makes the extender at 127.0.0.N send a request of its on-screen menu.
				string[] parts = line.Trim().Split(' ', 2);
				if (parts[0].Length == 0)
					continue;
				try
				{
					var extender = device.Extenders.FirstOrDefault(e => e.Address.GetAddressBytes()[3].ToString() == parts[0]);
					if (extender == null || parts.Length < 2)
						throw new ArgumentException("no played extender " + parts[0] + " or no command");
					device.Menu(extender, parts[1]);
				}
				catch (Exception e) when (e is ArgumentException || e is FormatException || e is OverflowException)
				{
					Console.Error.WriteLine(e.Message);
				}
			}
			device.Dispose();
			return 0;
		}

		/// <summary>family-side:N[:name[:flexproduct]], e.g. mc-special-remote:5:Desk.</summary>
		private static PlayedExtender Parse(string arg)
		{
			var parts = arg.Split(':');
			int dash = parts[0].LastIndexOf('-');
			if (parts.Length < 2 || parts.Length > 4 || dash < 0)
				throw new ArgumentException("bad extender " + arg);
			string side = parts[0].Substring(dash + 1);
			if (side != "local" && side != "remote")
				throw new ArgumentException("bad side in " + arg);
			ExtenderFamily family;
			switch (parts[0].Substring(0, dash))
			{
				case "mc": family = ExtenderFamily.Mc; break;
				case "mc-special": family = ExtenderFamily.McSpecial; break;
				case "sc": family = ExtenderFamily.Sc; break;
				case "sc-pro": family = ExtenderFamily.ScPro; break;
				case "uvx": family = ExtenderFamily.Uvx; break;
				case "mx": family = ExtenderFamily.Mx; break;
				case "flex": family = ExtenderFamily.Flex; break;
				default: throw new ArgumentException("bad family in " + arg);
			}
			string name = parts.Length > 2 && parts[2].Length > 0 ? parts[2] : null;
			string product = parts.Length > 3 ? parts[3] : "SmartFlex";
			if (family == ExtenderFamily.Flex && parts.Length == 3 && Array.IndexOf(PlayedExtender.FlexProducts, name) >= 0)
			{
				product = name;
				name = null;
			}
			return new PlayedExtender(byte.Parse(parts[1]), family, side == "remote", name, product);
		}
	}
}
