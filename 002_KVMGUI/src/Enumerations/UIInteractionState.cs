/*
 * Selection state of the interaction manager; UncheckAll resets it to IDLE.
 */
namespace KVM.GUI.Enumerations {
	public enum UIInteractionState {
		IDLE=0,
		REMOTE_SHARE=1,
		LOCAL_SHARE=2
	}
}
