/*
 * Backs the dialog that creates or edits a multihead group: its name, orientation, group type, and
 * the member extenders moved between an available grid and a member grid. Each grid reports its
 * selection through a SelectionChanged command, which stores the grid's selected-items list and
 * re-raises the add and remove command properties, so the view fetches fresh commands with updated
 * can-execute results. Add and remove change only the member collection, set Changed, and re-raise
 * MultiheadGroupMembers and AvailableExtenders. AvailableExtenders is recomputed from the extender
 * manager on every read and hides current members. EditMultiheadGroupTypeIsEnabled is true only
 * for a group made with the parameterless constructor, and turns false once extenders are added.
 */
using GalaSoft.MvvmLight.CommandWpf;
using GalaSoft.MvvmLight.Ioc;
using KVM.GUI.Enumerations;
using KVM.GUI.Localization;
using KVM.GUI.Model;
using KVM.GUI.Utils;
using KVM.Protocol;
using KVM.Protocol.Classes.Extender;
using static KVM.Protocol.Classes.MultiheadGroup;
using KVM.Utilities.Extensions;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace KVM.GUI.ViewModel
{
	internal class MultiheadGroupEditViewModel : ChangeTrackingBaseViewModel
	{
		/// <summary>
		/// The available grid's selected-items list, kept by reference from the selection command;
		/// null until the first non-null selection arrives.
		/// </summary>
		private IList _selectedExtenderListToAdd;
		/// <summary>
		/// The member grid's selected-items list, also kept by reference; the remove command reads
		/// it live while rows are removed.
		/// </summary>
		private IList _selectedExtenderListToDelete;
		private string _name;
		private bool _vertical;
		private ObservableCollection<ExtenderViewModelBase> _members;
		private MultiheadGroupType _type;
		/// <summary>
		/// Backs EditMultiheadGroupTypeIsEnabled; there is no setter, so only the constructors and
		/// the add command change it.
		/// </summary>
		private bool _edittypeenabled;

		public override string VmName { get { return Strings.MHGroupEdit; } }

		/// <summary>
		/// Edits an existing group. Members are copied into a new collection, so adding or removing
		/// here leaves the passed sequence untouched. The type is locked from the start.
		/// </summary>
		public MultiheadGroupEditViewModel(string name, IEnumerable<ExtenderViewModelBase> extenders, MultiheadGroupType type, bool isVertical)
		{
			_name = name;
			_members = new ObservableCollection<ExtenderViewModelBase>(extenders);
			_type = type;
			_edittypeenabled = false;
			_vertical = isVertical;

			RaisePropertyChanged("MultiheadGroupMembers");
			RaisePropertyChanged("EditMultiheadGroupTypeIsEnabled");
			RaisePropertyChanged("AvailableExtenders");
			RaisePropertyChanged("StaticPartnerDisplayName");
			RaisePropertyChanged("RemoveStaticPartnerCommand");
			RaisePropertyChanged("SelectStaticPartnerCommand");
			RaisePropertyChanged("AddExtendersToMultiheadGroup");
			RaisePropertyChanged("RemoveExtendersFromMultiheadGroup");
			RaisePropertyChanged("SelectedMultiheadGroup");
			RaisePropertyChanged("EditMultiheadGroupTypeIsEnabled");
		}

		/// <summary>
		/// Starts a new, empty Local group whose type may still be chosen.
		/// </summary>
		public MultiheadGroupEditViewModel() 
		{
			_name = "";
			_members = new ObservableCollection<ExtenderViewModelBase>();
			_type = MultiheadGroupType.Local;
			_edittypeenabled = true;
			_vertical = false;

			RaisePropertyChanged("MultiheadGroupMembers");
			RaisePropertyChanged("EditMultiheadGroupTypeIsEnabled");
			RaisePropertyChanged("AvailableExtenders");
			RaisePropertyChanged("StaticPartnerDisplayName");
			RaisePropertyChanged("RemoveStaticPartnerCommand");
			RaisePropertyChanged("SelectStaticPartnerCommand");
			RaisePropertyChanged("AddExtendersToMultiheadGroup");
			RaisePropertyChanged("RemoveExtendersFromMultiheadGroup");
			RaisePropertyChanged("SelectedMultiheadGroup");
			RaisePropertyChanged("EditMultiheadGroupTypeIsEnabled");
		}

		/// <summary>
		/// A Local group lists local extenders and any other type lists remote ones.
		/// AvailableExtenders uses the same split.
		/// </summary>
		private ObservableCollection<ExtenderViewModelBase> GetPossibleExtenders(Func<ExtenderViewModelBase, bool> addditionalFilter)
		{
			if (GroupType == MultiheadGroupType.Local)
			{
                return new ObservableCollection<ExtenderViewModelBase>(
					GetUIExtenderManager().GetLocalExtenderModels(
                        GlobalSettings.Current.HideInactiveExtenders,
						false, 
						addditionalFilter));
			}
			else
			{
                return new ObservableCollection<ExtenderViewModelBase>(
					GetUIExtenderManager().GetRemoteExtenderModels(
						GlobalSettings.Current.HideInactiveExtenders,
						false, 
						addditionalFilter));
			}
		}

		public string GroupName
		{
			get { return _name; }
			// Null and unchanged values are ignored, so Changed stays false when the view writes
			// back the same name.
			set 
			{
				if (value != null && value != _name)
				{
					_name = value;
					Changed = true;	
					RaisePropertyChanged("GroupName");
				}
			}
		}

		public bool IsVertical
		{
			get { return _vertical; }
			// Unlike GroupName, every assignment sets Changed, including one that repeats the
			// current value.
			set 
			{ 
				_vertical = value;
				Changed = true;
				RaisePropertyChanged("IsVertical");
			}
		}

		public MultiheadGroupType GroupType
		{
			get { return _type; }
			set 
			{
				if (value != _type)
				{
					_type = value;
					Changed = true;
					RaisePropertyChanged("GroupType");
					// The available list switches between local and remote extenders with the
					// type, so the view is told to read it again.
					RaisePropertyChanged("AvailableExtenders");
				}
			}
		}

		public ObservableCollection<ExtenderViewModelBase> AvailableExtenders
		{
			// Rebuilt on every read. Members are matched by Address; both lists drop
			// Multihead-type extenders, and the remote list also drops MVC-enabled ones. Example:
			// a Local group with a member at address A, and local extenders A, B and a Multihead
			// C, offers only B.
			get
			{
				if (this.GroupType != MultiheadGroupType.Local)
				{
					return new ObservableCollection<ExtenderViewModelBase>(
                        this.GetUIExtenderManager().GetRemoteExtenderModels(
                            GlobalSettings.Current.HideInactiveExtenders,
							false, 
							null)
						.Where((RemoteExtenderViewModel e) =>
							{
								return !this.MultiheadGroupMembers.Any(
										m => m.Address == e.Address) && 
										!e.MvcEnabled &&
										e.ExtenderUIType != ExtenderUIType.Multihead;
							}));
				}
				else
				{
					return new ObservableCollection<ExtenderViewModelBase>(
                        this.GetUIExtenderManager().GetLocalExtenderModels(
                            GlobalSettings.Current.HideInactiveExtenders,
							false, 
							null)
						.Where((LocalExtenderViewModel e) =>
							{
								return !this.MultiheadGroupMembers.Any(
										m => m.Address == e.Address) && 
										e.ExtenderUIType != ExtenderUIType.Multihead;
							}));
				}
			}
		}

		public ObservableCollection<ExtenderViewModelBase> MultiheadGroupMembers
		{
			get { return _members; }
		}

		public bool EditMultiheadGroupTypeIsEnabled
		{
			get { return _edittypeenabled; }
		}

		public Dictionary<MultiheadGroupType, string> GroupTypes
		{
			get
			{
				// Built anew on each read: one entry per enum value, in Enum.GetValues order,
				// mapped to its localized display name for the type selector.
				Dictionary<MultiheadGroupType, string> dic = new Dictionary<MultiheadGroupType, string>();
				foreach (MultiheadGroupType modeltype in Enum.GetValues(typeof(MultiheadGroupType)).Cast<MultiheadGroupType>())
				{
					dic.Add(modeltype, modeltype.GetLocalizedEnumValueDisplayName(typeof(Strings)));
				}
				return dic;
			}
		}

		public RelayCommand<IList> DataGrid_AvailableExtenders_SelectionChangedCommand
		{
			get
			{
				// A new command is built on each read. A null list is ignored, so the previous
				// selection stays in force.
				return new RelayCommand<IList>(items =>
				{
					if (items != null)
					{
						_selectedExtenderListToAdd = items;
						// Raising the command properties makes the bindings fetch new command
						// objects, whose can-execute checks read the updated selection.
						this.RaisePropertyChanged("AddExtendersToMultiheadGroup");
						this.RaisePropertyChanged("RemoveExtendersFromMultiheadGroup");
					}
				});
			}
		}

		public RelayCommand<IList> DataGrid_MultiheadGroupMembers_SelectionChangedCommand
		{
			get
			{
				// Same pattern as the available grid, for the member grid's selection.
				return new RelayCommand<IList>(items =>
				{
					if (items != null)
					{
						_selectedExtenderListToDelete = items;
						this.RaisePropertyChanged("AddExtendersToMultiheadGroup");
						this.RaisePropertyChanged("RemoveExtendersFromMultiheadGroup");
					}
				});
			}
		}

		public AlneVanCommand AddExtendersToMultiheadGroup
		{
			get 
			{ 
				return new AlneVanCommand("MultiheadGroup", 
					() =>
					{
                        // OfType drops any selected row that is not an extender view model; the
                        // lazy sequence is evaluated again at each use below.
                        IEnumerable<ExtenderViewModelBase> selectedExtenders = _selectedExtenderListToAdd.OfType<ExtenderViewModelBase>();
						// Mixed selections are rejected silently. A Local group takes only
						// non-remote extenders, a Remote group only remote ones. For any other type
						// nothing is added.
						if ((this.GroupType == MultiheadGroupType.Local && !selectedExtenders.Any(e => e.BaseKvmExtender.IsRemote)) ||
							(this.GroupType == MultiheadGroupType.Remote && selectedExtenders.All(e => e.BaseKvmExtender.IsRemote)))
						{
							foreach (var item in selectedExtenders)
							{
								// Duplicates are found by the underlying BaseKvmExtender, not by
								// view-model object, so an extender already in the group is
								// skipped even when it comes from a different view model.
								if (!_members.Select(evm => evm.BaseKvmExtender).Contains(item.BaseKvmExtender))
								{
									_members.Add(item);
								}
							}
							// Locks the type selector after an accepted add; nothing here unlocks
							// it, even if all members are removed later.
							this._edittypeenabled = false;
							this.Changed = true;
							this.RaisePropertyChanged("EditMultiheadGroupTypeIsEnabled");
							this.RaisePropertyChanged("MultiheadGroupMembers");
							this.RaisePropertyChanged("AvailableExtenders");
						}
					},
				() =>
				{
					// Enabled only once the available grid has reported a non-empty selection.
					return this._selectedExtenderListToAdd != null && this._selectedExtenderListToAdd.Count > 0 ;
				});
			}
		}


		public AlneVanCommand RemoveExtendersFromMultiheadGroup
		{
			get
			{
				return new AlneVanCommand("MultiheadGroup",
					() =>
					{
						// Removing a row from _members also drops it from the grid's live
						// selection. The loop ends when the selection is empty. If an item never
						// leaves the selection, the loop does not end. The extenders leave the
						// group only when the dialog is confirmed (MultiheadGroupsViewModel.SetMembers).
						while (_selectedExtenderListToDelete.Count > 0)
						{
							_members.Remove(_selectedExtenderListToDelete[0] as ExtenderViewModelBase);
						}

						this.Changed = true;
						this.RaisePropertyChanged("MultiheadGroupMembers");
						this.RaisePropertyChanged("AvailableExtenders");
					},
				() =>
				{
					return this._selectedExtenderListToDelete != null && this._selectedExtenderListToDelete.Count > 0;
				});
			}
		}
	}
}
