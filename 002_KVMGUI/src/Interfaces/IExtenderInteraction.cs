/*
 * Read-only surface the UI queries to show an extender and offer actions on it: available
 * commands, connection state, display, partner and user names, UI type, and flags for active
 * features.
 */
using System.Collections.Generic;
using KVM.GUI.Enumerations;
using KVM.GUI.Model;

namespace KVM.GUI.Interfaces {
	internal interface IExtenderInteraction {
		List<InteractionCommandEntry> InteractionCommands { get; }
		ExtenderState State { get; }
		bool InteractionMode { get; }
		string DisplayName { get; }
		string PartnerName { get; }
		string CurrentUserName { get; }
		ExtenderUIType ExtenderUIType { get; }
		bool HasStaticPartner { get; }
		bool IsExtenderPart { get; }
		bool VIDActive { get; }
		bool USBActive { get; }
		bool USBUriMode { get; }
        bool ShowPreview { get; }
	}
}
