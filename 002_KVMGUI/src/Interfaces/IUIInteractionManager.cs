/*
 * Holds the selected local, remote and active share-partner extender models plus the interaction
 * state, and lets callers clear all selections or start a share.
 */
using KVM.GUI.Enumerations;
using KVM.GUI.ViewModel;

namespace KVM.GUI.Interfaces {
	internal interface IUIInteractionManager {
		LocalExtenderViewModel SelectedLocalExtenderModel { get; set; }
		RemoteExtenderViewModel SelectedRemoteExtenderModel { get; set; }
		RemoteExtenderViewModel SelectedActiveSharePartnerExtenderModel { get; set; }
		UIInteractionState CurrentUIInteractionState { get; set; }

		void UncheckAll();
		void BeginShare(ExtenderViewModelBase extender);
	}
}
