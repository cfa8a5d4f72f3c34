/*
 * Keeps one observable list of extender view models in step with the extender service's
 * collection, and tracks which local, remote and share-partner models the UI has selected. The
 * concrete subclass turns the service's Add, Remove and Reset notifications into created,
 * refreshed or dropped view models. Adding or removing a model hooks or unhooks its
 * PropertyChanged event. Changes to Checked, SelectedMVCVm, or a null property name then run the
 * model's selection rules under a lock that UncheckAll also takes. Filtered local and remote lists
 * are built on demand, and saving and loading go through the service under a lock shared by all
 * instances.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using System.Windows;
using KVM.GUI.Enumerations;
using KVM.GUI.Interfaces;
using KVM.GUI.Localization;
using KVM.GUI.ViewModel;
using KVM.Protocol;
using KVM.Protocol.Classes;
using KVM.Protocol.Classes.Extender;
using KVM.Utilities;
using KVM.Utilities.Classes;
using log4net;

namespace KVM.GUI.Classes {
	internal abstract class BaseUIExtenderManager : IUIExtenderManager {
		#region Logging
		protected static readonly ILog Logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
		#endregion

		#region Synchronization
		/// <summary>
		/// Serialises the two selection-rule calls against UncheckAll, so selections are never
		/// cleared halfway through an evaluation.
		/// </summary>
		private object _localremotelock = new object();
		#endregion

		/// <summary>
		/// Static, so Save and Load never overlap, even across separate manager instances.
		/// </summary>
		protected static readonly object SaveLock = new object();

		protected IExtenderService ExtenderService { get; private set; }

		#region UI Bindable Variables
		public LocalExtenderViewModel SelectedLocalExtenderModel { get; set; }
		public RemoteExtenderViewModel SelectedRemoteExtenderModel { get; set; }
		public RemoteExtenderViewModel SelectedActiveSharePartnerExtenderModel { get; set; }
		public UIInteractionState CurrentUIInteractionState { get; set; }
		public KvmObservableCollection<ExtenderViewModelBase> AllExtenderViewModels { get; }
		#endregion

		/// <summary>
		/// Only later change notifications from the service reach ExtenderCollectionChanged.
		/// Extenders already in AssociatedExtenders when this runs get no view model here.
		/// </summary>
		protected BaseUIExtenderManager(IExtenderService service) {
			ExtenderService = service;
			AllExtenderViewModels = new KvmObservableCollection<ExtenderViewModelBase>();
			AllExtenderViewModels.CollectionChanged += OnAllExtenderViewModelsCollectionChanged;
			ExtenderService.AssociatedExtenders.CollectionChanged += ExtenderCollectionChanged;
		}

		/// <summary>
		/// A model added to the list starts driving the selection logic, and a removed model stops.
		/// A null OldItems or NewItems skips that half.
		/// </summary>
		private void OnAllExtenderViewModelsCollectionChanged(object sender, NotifyCollectionChangedEventArgs notifyCollectionChangedEventArgs) {
			if (notifyCollectionChangedEventArgs.OldItems != null)
				foreach (var item in notifyCollectionChangedEventArgs.OldItems)
					((ExtenderViewModelBase)item).PropertyChanged -= ExtenderViewModelPropertyChanged;
			if (notifyCollectionChangedEventArgs.NewItems != null)
				foreach (var item in notifyCollectionChangedEventArgs.NewItems)
					((ExtenderViewModelBase)item).PropertyChanged += ExtenderViewModelPropertyChanged;
		}

		private void ExtenderViewModelPropertyChanged(object sender, PropertyChangedEventArgs e) {
			var extender = (ExtenderViewModelBase) sender;

			//Determine interaction mode
			if (e.PropertyName == null || e.PropertyName.Equals("Checked") || e.PropertyName.Equals("SelectedMVCVm")) {
				// A null property name, meaning every property changed, is treated like a Checked
				// or SelectedMVCVm change. AllowOnlyOne runs before StateMachine, and both receive
				// the current three selections. Because the lock is reentrant on one thread,
				// property changes raised inside these calls can re-enter here without deadlock.
				lock (_localremotelock) {
					extender.UIInteraction_AllowOnlyOne(SelectedLocalExtenderModel, SelectedRemoteExtenderModel, SelectedActiveSharePartnerExtenderModel);
					extender.UIInteraction_StateMachine(SelectedLocalExtenderModel, SelectedRemoteExtenderModel, SelectedActiveSharePartnerExtenderModel);
				}
			}

			// CheckedForUpdate is cleared only when UpdateStatus equals exactly 100; a value of 99
			// leaves it set.
			if (e.PropertyName != null && e.PropertyName.Equals("UpdateStatus") && extender != null && extender.UpdateStatus == 100)
				extender.CheckedForUpdate = false;
		}

		#region UI - Backend Logic
		#region Update Layout Event
		public event EventHandler<UpdateUILayoutEventArgs> OnUpdateLayoutRequested;

		public void UpdateLayoutRequested(object sender, UpdateUILayoutEventArgs e) {
			OnUpdateLayoutRequested?.Invoke(sender, e);
		}
		#endregion

		/// <summary>
		/// Clears the three selections and returns the state to IDLE. Setting Checked or
		/// InteractionMode raises PropertyChanged back into ExtenderViewModelPropertyChanged on the
		/// same thread, which re-acquires the lock already held here.
		/// </summary>
		public void UncheckAll() {
			lock (_localremotelock) {
				SelectedActiveSharePartnerExtenderModel = null;
				SelectedLocalExtenderModel = null;
				SelectedRemoteExtenderModel = null;
				CurrentUIInteractionState = UIInteractionState.IDLE;
				// An MVC-enabled model is cast to RemoteExtenderViewModel and has its MVC entries
				// unchecked before its own two flags are cleared. Every other matching model just
				// has both flags cleared.
				foreach (var vm in AllExtenderViewModels.Where(x => x.Checked || x.InteractionMode || x.MvcEnabled)) {
					if (vm.MvcEnabled) {
						((RemoteExtenderViewModel)vm).UncheckMVCVMs();
						vm.Checked = false;
						vm.InteractionMode = false;
					} else {
						vm.Checked = false;
						vm.InteractionMode = false;
					}
				}
			}
        }

		public void BeginShare(ExtenderViewModelBase extender) {
			extender.UIInteraction_BeginShare();
		}
		#endregion

		#region ExtenderService Events

		protected abstract void ExtenderCollectionChanged(object sender, NotifyCollectionChangedEventArgs args);

		#endregion

		#region Model Getters
		/// <summary>
		/// Works on a fresh copy of the list, in three steps: optionally drop inactive extenders,
		/// optionally fold multihead groups, then apply the filter. In a local group with master A
		/// and members B and C, B and C leave the result and are added to A's
		/// MultiheadGroupSlaveExtenders, while A stays.
		/// </summary>
		public virtual KvmObservableCollection<LocalExtenderViewModel> GetLocalExtenderModels(bool hideInactive = false, bool groupByMultiheadGroup = false, Func<ExtenderViewModelBase, bool> filterExpression = null) {
			var localExtenders = AllExtenderViewModels.OfType<LocalExtenderViewModel>().ToList();

			if (hideInactive)
				localExtenders = localExtenders.Where(ext => ext.BaseKvmExtender.Active).ToList();

			if (groupByMultiheadGroup) {
				var mhgs = MultiheadGroup.GetAllMultiHeadGroups().Where(mhg => mhg.Type == MultiheadGroup.MultiheadGroupType.Local);
				foreach (var mhg in mhgs) {
					foreach (var mhExt in mhg.Extenders) {
						var mhModel = localExtenders.FirstOrDefault(m => m.BaseKvmExtender == mhExt);
						if (mhModel != null && mhModel.BaseKvmExtender.IsMultiheadMaster == false) {
							localExtenders.Remove(mhModel);
							mhg.GetMaster()?.MultiheadGroupSlaveExtenders.Add(mhModel.BaseKvmExtender);
						}
					}
				}
			}

			// The filter runs last, so it only sees models that survived the inactive and grouping
			// steps.
			if (filterExpression != null)
				localExtenders = localExtenders.Where(ext => filterExpression(ext)).ToList();

			return new KvmObservableCollection<LocalExtenderViewModel>(localExtenders);
		}

		/// <summary>
		/// Mirrors GetLocalExtenderModels for remote models, folding members of remote multihead
		/// groups under their master.
		/// </summary>
		public virtual KvmObservableCollection<RemoteExtenderViewModel> GetRemoteExtenderModels(bool hideInactive = false, bool groupByMultiheadGroup = false, Func<ExtenderViewModelBase, bool> filterExpression = null) {
			var remoteExtenders = AllExtenderViewModels.OfType<RemoteExtenderViewModel>().ToList();

			if (hideInactive)
				remoteExtenders = remoteExtenders.Where(ext => ext.BaseKvmExtender.Active).ToList();

			if (groupByMultiheadGroup) {
				var mhgs = MultiheadGroup.GetAllMultiHeadGroups().Where(mhg => mhg.Type == MultiheadGroup.MultiheadGroupType.Remote);
				foreach (var mhg in mhgs) {
					foreach (var mhExt in mhg.Extenders) {
						var mhModel = remoteExtenders.FirstOrDefault(m => m.BaseKvmExtender == mhExt);
						if (mhModel != null && mhModel.BaseKvmExtender.IsMultiheadMaster == false) {
							remoteExtenders.Remove(mhModel);
							mhg.GetMaster()?.MultiheadGroupSlaveExtenders.Add(mhModel.BaseKvmExtender);
						}
					}
				}
			}

			if (filterExpression != null)
				remoteExtenders = remoteExtenders.Where(ext => filterExpression(ext)).ToList();

			return new KvmObservableCollection<RemoteExtenderViewModel>(remoteExtenders);
		}
		#endregion

		#region IPersistable
		/// <summary>
		/// Any exception from the service is logged and reported as false instead of propagating.
		/// Load behaves the same way.
		/// </summary>
		public virtual bool Save() {
			lock (SaveLock) {
				try {
					return ExtenderService.SaveExtendersToFile();
				}
				catch (Exception e) {
					Logger.Error("Unable to save extenders to filesystem...", e);
					return false;
				}
			}
		}

		public virtual bool Load() {
			lock (SaveLock) {
				try {
					return ExtenderService.LoadExtendersFromFile();
				}
				catch (Exception e) {
					Logger.Error("Couldn't load known extenders from filesystem...", e);
					return false;
				}
			}
		}
		#endregion

		#region Extender Commands
		/// <summary>
		/// Removes the model only from the UI list, which also unhooks its PropertyChanged handler.
		/// The service's extender collection is left untouched.
		/// </summary>
		public virtual void Remove(ExtenderViewModelBase extenderViewModelBase) {
			AllExtenderViewModels.Remove(extenderViewModelBase);
		}

		#endregion
	}

	internal class UIExtenderManager : BaseUIExtenderManager {
		public UIExtenderManager(IExtenderService service) : base(service) { }

		#region ExtenderCollectionChangedEvent
		/// <summary>
		/// View models are matched to extenders by comparing Address with ExtenderID. Replace and
		/// Move notifications are ignored.
		/// </summary>
		protected override void ExtenderCollectionChanged(object sender, NotifyCollectionChangedEventArgs args) {
			switch (args.Action) {
				case NotifyCollectionChangedAction.Add:
					foreach (BaseKvmExtender newExtender in args.NewItems) {
						var containingExtender = AllExtenderViewModels.FirstOrDefault(x => x.Address == newExtender.ExtenderID);

						//new extender-instance found
						if (containingExtender == null) {
							ExtenderViewModelBase extViewModel;
							// IsRemote decides whether the new extender gets a remote or a local
							// view model. Either kind is refreshed and has its partner recomputed
							// right after insertion, just as an already known extender is.
							if (newExtender.IsRemote) {
								extViewModel = new RemoteExtenderViewModel(newExtender);
								AllExtenderViewModels.Add(extViewModel);
							} else {
								extViewModel = new LocalExtenderViewModel(newExtender);
								AllExtenderViewModels.Add(extViewModel);
							}
							//Invoke a update and calc after new Extenders where added
							extViewModel.Refresh(null);
							extViewModel.RefreshPartner(null);
						} else {
							//update already see extender-instance
							containingExtender.Refresh(null);
							containingExtender.RefreshPartner(null);
						}
					}
					break;
				case NotifyCollectionChangedAction.Remove:
					foreach (BaseKvmExtender oldExtender in args.OldItems) {
						// Only the first model with a matching address that still has a
						// BaseKvmExtender is removed. A removed extender with no matching model is
						// skipped.
						var removalCandidate = AllExtenderViewModels.FirstOrDefault(x => x.BaseKvmExtender != null && x.Address == oldExtender.ExtenderID);
						if (removalCandidate != null) {
							AllExtenderViewModels.Remove(removalCandidate);
						}
					}
					break;
				// On Reset the whole view-model list is cleared rather than rebuilt.
				case NotifyCollectionChangedAction.Reset:
					AllExtenderViewModels.Clear();
					break;
			}
		}
		#endregion
	}
}
