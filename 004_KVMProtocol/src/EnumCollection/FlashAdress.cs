/*
 * Holds flash address and size constants for several device families, MX, SVX, MVX and an older
 * layout, as plain uint values. Some of them are defined as aliases of others.
 */
namespace KVM.Protocol.EnumCollection
{
	internal class FlashAdress
	{
		public const uint MX_ADD_DOWNLOAD_FW = 0x400000;
		public const uint MX_ADD_DOWNLOAD_REM = 0x100000;
		public const uint MX_ADD_DOWNLOAD_LOC = 0x200000;
		public const uint MX_ADD_Bit = 0x0;
		public const uint MX_ADD_FW = 0x300000;
		public const uint MEMORY_PASSTHRU_BASE_ADDRESS = 0x0;
		/// <summary>
		/// FLASH_PRLL_BASE_ADDRESS and SVX_ADDR_FW reuse this value, so changing it moves both.
		/// </summary>
		public const uint FLASH_BASE_ADDRESS = 0x400000;
		public const uint SVX_SPI_BASE_ADDRESS = 0x0;
		public const uint MVX_SPI_BASE_ADDRESS = 0x0;
		public const uint FLASH_SPI_BASE_ADDRESS = 0x0;
		public const uint FLASH_PRLL_BASE_ADDRESS = FLASH_BASE_ADDRESS;
		public const uint FLASH_PRLL_SIZE = 0x200000;
		public const uint FLASH_SPI_SIZE = 0x200000;
		public const uint FLASH_SPI_END_ADDRESS = 0x200000;
		/// <summary>
		/// The three zones sit 0x4000 apart, at 0x60000, 0x64000 and 0x68000. The 4K and 8K sizes
		/// defined below fit inside those gaps.
		/// </summary>
		public const uint FLASH_REGS_ZONE = 0x60000;
		public const uint FLASH_VGA_TABLE_START = 0x300;
		public const uint FLASH_REGS_USED = 0x500;
		public const uint FLASH_NDL_ZONE = 0x64000;
		public const uint FLASH_NS_ZONE = 0x68000;
		public const uint SIZE_4_K = 0x1000;
		public const uint SIZE_8_K = 0x2000;
		public const uint FLASH_REGS_SIZE = SIZE_4_K;
		public const uint FLASH_NDL_SIZE = SIZE_4_K;
		public const uint FLASH_NS_SIZE = SIZE_8_K;
		public const uint SVX_ADDR_BIT = 0x0;
		public const uint SVX_ADDR_SETTINGS = 0x60000;
		public const uint SVX_ADDR_BOOT = 0x70000;
		public const uint SVX_ADDR_FW = FLASH_BASE_ADDRESS;
		/// <summary>
		/// The SVX download boot slot at 0x4D0000 is followed 0x10000 later by firmware at
		/// 0x4E0000. The remote and local bit slots then follow at steps of 0x60000, which equals
		/// NEW_FW_SIZE.
		/// </summary>
		public const uint SVX_ADDR_DOWNLOAD_BOOT = 0x4d0000;
		public const uint SVX_ADDR_DOWNLOAD_FW = 0x4e0000;
		public const uint SVX_ADDR_DOWNLOAD_REMOTE_BIT = 0x540000;
		public const uint SVX_ADDR_DOWNLOAD_LOCAL_BIT = 0x5a0000;
		public const uint MVX_ADDR_BIT = 0x0;
		public const uint MVX_ADDR_SETTINGS = 0x60000;
		/// <summary>
		/// The MVX slots are spaced by NEW_FW_SIZE: 0x80000 plus 0x60000 gives 0xE0000, and further
		/// steps give 0x140000 and then 0x1A0000.
		/// </summary>
		public const uint MVX_ADDR_FW = 0x80000;
		public const uint MVX_ADDR_DOWNLOAD_FW = 0xe0000;
		public const uint MVX_ADDR_DOWNLOAD_REMOTE_BIT = 0x140000;
		public const uint MVX_ADDR_DOWNLOAD_LOCAL_BIT = 0x1a0000;
		/// <summary>
		/// The older layout places the remote and local bit slots 0x80000 apart.
		/// </summary>
		public const uint OLD_ADDR_BIT = 0x0;
		public const uint OLD_ADDR_SETTINGS = 0x60000;
		public const uint OLD_ADDR_FW = 0x70000;
		public const uint OLD_ADDR_DOWNLOAD_FW = 0x170000;
		public const uint OLD_ADDR_DOWNLOAD_REMOTE_BIT = 0x100000;
		public const uint OLD_ADDR_DOWNLOAD_LOCAL_BIT = 0x180000;
		public const uint OLD_ADDR_FW_SIZE = 0x10000;
		public const uint NEW_FW_SIZE = 0x60000;
		public const uint BOOT_SIZE = 0x00100;
		public const uint FLASH_BIT_SIZE = 0x1000;
		public const uint FLASH_SETTINGS_SIZE = 0x10000;
	}
}
