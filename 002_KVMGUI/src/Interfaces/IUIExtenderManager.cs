/*
 * Joins persistence and selection handling with the view-model list, a layout-update event and
 * filtered local and remote lists. In BaseUIExtenderManager, the optional getter arguments hide
 * inactive extenders, fold multihead-group members under their master and apply a final filter.
 * UpdateLayoutRequested raises OnUpdateLayoutRequested with the caller's arguments.
 */
using System;
using KVM.GUI.Enumerations;
using KVM.GUI.ViewModel;
using KVM.Protocol;
using KVM.Protocol.Classes.Extender;
using KVM.Utilities;
using KVM.Utilities.Classes;

namespace KVM.GUI.Interfaces {
	internal interface IUIExtenderManager : IPersistable, IUIInteractionManager {
		KvmObservableCollection<ExtenderViewModelBase> AllExtenderViewModels { get; }

		event EventHandler<UpdateUILayoutEventArgs> OnUpdateLayoutRequested;
		void UpdateLayoutRequested(object sender, UpdateUILayoutEventArgs e);

		KvmObservableCollection<LocalExtenderViewModel> GetLocalExtenderModels(bool hideInactive = false, bool groupByMultiheadGroup = false, Func<ExtenderViewModelBase, bool> filterExpression = null);
		KvmObservableCollection<RemoteExtenderViewModel> GetRemoteExtenderModels(bool hideInactive = false, bool groupByMultiheadGroup = false, Func<ExtenderViewModelBase, bool> filterExpression = null);

		void Remove(ExtenderViewModelBase extenderViewModelBase);
	}
}
