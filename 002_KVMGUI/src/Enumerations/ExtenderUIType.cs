/*
 * Single or multihead display of an extender; zero matches neither value.
 */
namespace KVM.GUI.Enumerations {
	public enum ExtenderUIType {
		Single = 1,
		Multihead = 2
	}
}
