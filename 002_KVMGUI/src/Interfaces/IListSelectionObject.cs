namespace KVM.GUI.Interfaces
{
	/// <summary>
	/// A row of a selection list that stands for an object of the program (an extender group, an
	/// extender).
	/// </summary>
	internal interface IListSelectionObject
	{
		/// <summary>
		/// The object the row stands for.
		/// </summary>
		object BusinessObject { get; }
	}
}
