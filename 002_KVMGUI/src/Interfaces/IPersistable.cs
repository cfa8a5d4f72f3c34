namespace KVM.GUI.Interfaces
{
	/// <summary>
	/// Makes a type persistable between instances of this class.
	/// </summary>
	internal interface IPersistable
	{
		/// <summary>
		/// Saves the current configuration of this instance
		/// </summary>
		/// <returns><c>true</c>, if save was successful, <c>false</c> otherwise.</returns>
		bool Save();

		/// <summary>
		/// Loads a previously saved configuration of this instance
		/// </summary>
		/// <returns><c>true</c>, if load was successful, <c>false</c> otherwise.</returns>
		bool Load();
	}
}
