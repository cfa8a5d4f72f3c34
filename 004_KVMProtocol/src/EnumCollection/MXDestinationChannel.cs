/*
 * Defines combinable channel bits, one power of two each, plus preset masks built from them.
 */
using System;

namespace KVM.Protocol.EnumCollection
{
	[Flags]
	public enum MXDestinationChannel : uint
	{
		NONE = 0,
		VIDEO = 1,
		USB = 2,
		AUDIO = 4,
		RS232 = 8,
		PREVIEW = 16,
		DIGITALAUDIO = 32,
		VIDEO1 = 64,
		USBDAT = 128,
		USBAUX = 256,

		ALL_WITHOUT_PREVIEW = VIDEO | USB | AUDIO | RS232 | DIGITALAUDIO | VIDEO1,
		ALL_PRIMARY_CONNECTONS = VIDEO,
		ALL_PRIMARY_LOCAL_CONNECTONS = VIDEO | DIGITALAUDIO,
		/// <summary>
		/// ALL equals 127, covering VIDEO through VIDEO1, but not USBDAT or USBAUX.
		/// </summary>
		ALL = ALL_WITHOUT_PREVIEW | PREVIEW,
		ALL_WITHOUT_VIDEO = USB | AUDIO | RS232 | PREVIEW,
	}
}
