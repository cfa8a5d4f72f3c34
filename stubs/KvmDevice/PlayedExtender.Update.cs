// Stand-in for the KVM extender hardware, used over loopback: the flash of one played extender, which the
// update protocols write.
using System;
using System.Threading;

namespace KVM.Stubs
{
	public sealed partial class PlayedExtender
	{
		/// <summary>16 MiB: room for the SC software at 0x800000 and the MVX images up to 0x500000.</summary>
		public const int FlashSize = 0x1000000;

		private byte[] _flash;
		private byte[] _factory;

		/// <summary>The flash image, erased (0xFF) until an update writes it.</summary>
		public byte[] Flash
		{
			get
			{
				if (_flash == null)
				{
					var flash = new byte[FlashSize];
					Array.Fill(flash, (byte)0xFF);
					Interlocked.CompareExchange(ref _flash, flash, null);
				}
				return _flash;
			}
		}

		/// <summary>The factory image: a copy of the flash made by copy-application-to-factory; null before.</summary>
		public byte[] Factory => _factory;

		/// <summary>The version a legacy (MVX) update announced; it becomes FirmwareVersion when the copy reboots.</summary>
		public uint TransferredVersion { get; internal set; }

		/// <summary>Copy-application-to-factory.</summary>
		internal void CopyAppToFactory()
		{
			_factory = (byte[])Flash.Clone();
		}
	}
}
