using System.Collections.Generic;

namespace KVM.Protocol.Update
{
	/// <summary> Abstract base class for Update for all KVM Extender types. </summary>
	public abstract class BaseKvmUpdate
	{
		#region Enums
		/// <summary> Enum containing all targets, that should be updated. </summary>
		public enum UpdateTarget : byte
		{
			/// <summary>
			/// The values are not contiguous, so they cannot be used as array indices or iterated
			/// by counting.
			/// </summary>
			COPPER = 0x00,
			LWL = 0x01,
			SVX = 0x02,
			MVX = 0x04,
			MX = 0x05,
			UVX = 0x0A,
			MC = 0x0B,
			Flex = 0x0C,
			SC = 0x0D,
			UNKNOWN = 0x14,
		}

		#endregion Enums

		#region Properties

		/// <summary>
		///	Gets the firmware.
		/// </summary>
		public abstract string Firmware { get; }

		/// <summary>
		///	Gets or sets a value indicating whether [data loaded].
		/// </summary>
		public bool DataLoaded { get; protected set; }

		/// <summary>
		/// Gets or sets the file.
		/// </summary>
		public string File { get; set; }

		/// <summary>
		/// Gets or sets the target.
		/// </summary>
		public UpdateTarget Target { get; set; }

		#endregion Properties

		#region Methods

		/// <summary>
		/// Gets the firmware data.
		/// </summary>
		/// <returns>All bytes of the firmware.</returns>
		public abstract ICollection<byte> GetFirmwareData();

		/// <summary>
		/// Gets the local data.
		/// </summary>
		/// <returns>Bytes for the local firmware.</returns>
		public abstract ICollection<byte> GetLocalData();

		/// <summary>
		/// Gets the remote data.
		/// </summary>
		/// <returns>Bytes for remote firmware.</returns>
		public abstract ICollection<byte> GetRemoteData();

		/// <summary>
		/// Loads the firmware data. This method should be called everytime a new update file
		/// should be loaded.
		/// </summary>
		/// <returns>True, if the update could be loaded.</returns>
		public abstract bool LoadData();

		/// <summary>
		/// Returns a <see cref="System.String"/> that represents this instance.
		/// </summary>
		/// <returns>
		/// A <see cref="System.String"/> that represents this instance.
		/// </returns>
		public override string ToString()
		{
			// The display text is whatever the derived class returns for Firmware.
			return Firmware;
		}
		#endregion Methods
	}
}
