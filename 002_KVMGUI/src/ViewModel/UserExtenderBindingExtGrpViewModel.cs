/*
 * Edits which extender groups are bound to a user, moving groups between a grid of all other
 * groups and a grid of the user's groups. The constructor keeps the caller's collection itself, so
 * add and remove change that collection directly and set Changed. The selection commands store
 * each grid's selected-items list and re-raise both action commands, so their can-execute checks
 * are refreshed. AvailableExtenderGroups is recomputed on every read.
 */
using GalaSoft.MvvmLight.CommandWpf;
using KVM.GUI.Localization;
using KVM.GUI.Utils;
using KVM.Protocol.Classes;
using System.Collections;
using System.Collections.ObjectModel;
using System.Linq;

namespace KVM.GUI.ViewModel
{
	internal class UserExtenderBindingExtGrpViewModel : ChangeTrackingBaseViewModel
	{
		private IList _selectedExtenderGroupListToAdd;
		private IList _selectedExtenderGroupListToDelete;
		private ObservableCollection<ExtenderGroup> _extenderGroups;

		public override string VmName { get { return Strings.UserExtBindExtGroup; } }

		public UserExtenderBindingExtGrpViewModel(ObservableCollection<ExtenderGroup> extenderGroups)
		{
			_extenderGroups = extenderGroups;
		}

		public ObservableCollection<ExtenderGroup> AvailableExtenderGroups
		{
			get
			{
				// Lists every group from GetAllExtenderGroups except those already bound, sorted
				// by name. Membership uses Contains, so it follows ExtenderGroup's equality.
				return new ObservableCollection<ExtenderGroup>(ExtenderGroup.GetAllExtenderGroups(false, null)
					.Where(eg => !_extenderGroups.Contains(eg))
					.OrderBy(eg => eg.Name)
					.ToList());
			}
		}

		public ObservableCollection<ExtenderGroup> ExtenderGroups
		{
			get { return _extenderGroups; }
		}

		public RelayCommand<IList> DataGrid_AvailableExtenderGroups_SelectionChangedCommand
		{
			get
			{
				return new RelayCommand<IList>(items =>
				{
					if (items != null)
					{
						_selectedExtenderGroupListToAdd = items;
						this.RaisePropertyChanged("AddExtenderGroupToUser");
						this.RaisePropertyChanged("RemoveExtenderGroupFromUser");
					}
				});
			}
		}

		public RelayCommand<IList> DataGrid_ExtenderGroupsOfUser_SelectionChangedCommand
		{
			get
			{
				return new RelayCommand<IList>(items =>
				{
					if (items != null)
					{
						_selectedExtenderGroupListToDelete = items;
						this.RaisePropertyChanged("AddExtenderGroupToUser");
						this.RaisePropertyChanged("RemoveExtenderGroupFromUser");
					}
				});
			}
		}

		public AlneVanCommand AddExtenderGroupToUser
		{
			get
			{
				return new AlneVanCommand("UserExtBinding",
					() =>
					{
						// No duplicate check here; duplicates stay out only because bound groups
						// are missing from the available grid.
						foreach (ExtenderGroup extenderGroup in _selectedExtenderGroupListToAdd.OfType<ExtenderGroup>())
						{
							_extenderGroups.Add(extenderGroup);
						}

						this.Changed = true;
						this.RaisePropertyChanged("AvailableExtenderGroups");
						this.RaisePropertyChanged("ExtenderGroups");
					},
					() =>
					{
						return this._selectedExtenderGroupListToAdd != null && this._selectedExtenderGroupListToAdd.Count > 0;
					});
			}
		}

		public AlneVanCommand RemoveExtenderGroupFromUser
		{
			get
			{
				return new AlneVanCommand("UserExtBinding",
					() =>
					{
						// As in the multihead editor, this relies on the live grid selection
						// shrinking as each group leaves the user's collection. The loop ends when
						// the selection is empty.
						while (_selectedExtenderGroupListToDelete.Count > 0)
						{
							_extenderGroups.Remove(_selectedExtenderGroupListToDelete[0] as ExtenderGroup);
						}

						this.Changed = true;
						this.RaisePropertyChanged("AvailableExtenderGroups");
						this.RaisePropertyChanged("ExtenderGroups");
					},
					() =>
					{
						return this._selectedExtenderGroupListToDelete != null && this._selectedExtenderGroupListToDelete.Count > 0;
					});
			}
		}
	}
}
