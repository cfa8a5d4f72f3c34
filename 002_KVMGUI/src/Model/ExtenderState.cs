using KVM.GUI.Localization;
using GalaSoft.MvvmLight;

namespace KVM.GUI.Model {
	/// <summary>
	/// Enum representing all available extender states
	/// </summary>
	public enum ExtenderState {
		/// <summary>
		/// Extender is connected
		/// </summary>
		Connected = 0x00,

		/// <summary>
		/// Extender is free to become a partner of a local extender
		/// </summary>
		Free = 0x01,

		/// <summary>
		/// Extender is disconnected
		/// </summary>
		Disconnected = 0x02,

		/// <summary>
		/// Values are fixed codes, not bit flags, so states are compared for equality rather than
		/// combined.
		/// </summary>
		Deleted = 0x08,

		/// <summary>
		/// Local extender is connected to a remote extender
		/// </summary>
		Sharing = 0x1E,

		/// <summary>
		/// Extender is a USB extender
		/// </summary>
		Passive = 0x1F,

		/// <summary>
		/// Extender has a Static Video Extender Partner assigned
		/// </summary>
		StaticPartner = 0x28,

		/// <summary>
		/// Remote extender that is considered local by another extender is in incompatible firmware mode
		/// </summary>
		IncompatibleFWVersion = 0x5A
	}
}
