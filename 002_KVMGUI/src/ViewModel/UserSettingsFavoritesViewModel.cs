/*
 * Edits a user's favourite extenders: associated non-remote extenders can be added, each with a
 * numbered index, and favourites can be removed. The constructor copies the given favourites into
 * a new collection, so edits do not touch the caller's list. Unlike the other editors, the
 * selection commands store snapshot copies of each grid's selection rather than the grid's live
 * list. Add and remove set Changed and re-raise AvailableExtenders, Extenders and their own
 * command property, so the can-execute checks run again.
 */
using GalaSoft.MvvmLight.CommandWpf;
using KVM.GUI.Localization;
using KVM.GUI.Utils;
using KVM.Protocol;
using KVM.Protocol.Classes;
using KVM.Protocol.Classes.Extender;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace KVM.GUI.ViewModel
{
	internal class UserSettingsFavoritesViewModel : ChangeTrackingBaseViewModel
	{
		private ObservableCollection<ExtenderFavourite> _extenders;
		/// <summary>
		/// Snapshot of the available grid's selection; OfType drops rows that are not extenders.
		/// </summary>
		private List<BaseKvmExtender> _selectedExtenderListToAdd;
		private List<ExtenderFavourite> _selectedExtenderListToDelete;

		public override string VmName { get { return Strings.UserExtFavorites; } }

		public UserSettingsFavoritesViewModel(IList<ExtenderFavourite> extenders)
		{
			_extenders = new ObservableCollection<ExtenderFavourite>(extenders);

			RaisePropertyChanged("Extenders");
			RaisePropertyChanged("AvailableExtenders");
		}

		public ObservableCollection<BaseKvmExtender> AvailableExtenders
		{
			get
			{
				// Rebuilt on each read: associated extenders that are not remote and not already
				// some favourite's Extender, sorted by name.
				return new ObservableCollection<BaseKvmExtender>(
					KvmProtocol.ExtenderManager.AssociatedExtenders
					.Where(e => !e.IsRemote && !this.Extenders.Any(f => f.Extender == e))
					.OrderBy(e => e.Name)
					.ToList());
			}
		}

		public ObservableCollection<ExtenderFavourite> Extenders
		{
			get { return _extenders; }
		}

		/// <summary>
		/// Returns the smallest positive index no favourite uses yet, filling gaps. Example:
		/// indices 1, 2 and 4 give 3; an empty list gives 1.
		/// </summary>
		private int GetNextIndex()
		{
			int index = 1;
			while (Extenders.Any(f => f.Index == index))
			{
				index++;
			}

			return index;
		}

		public RelayCommand<IList> DataGrid_AvailableExtenders_SelectionChangedCommand
		{
			get
			{
				return new RelayCommand<IList>(items =>
				{
					if (items != null)
					{
						_selectedExtenderListToAdd = new List<BaseKvmExtender>(items.OfType<BaseKvmExtender>());
						this.RaisePropertyChanged("AddExtender");
						this.RaisePropertyChanged("RemoveExtender");
					}
				});
			}
		}

		public RelayCommand<IList> DataGrid_FavoriteExtenders_SelectionChangedCommand
		{
			get
			{
				return new RelayCommand<IList>(items =>
				{
					if (items != null)
					{
						_selectedExtenderListToDelete = new List<ExtenderFavourite>(items.OfType<ExtenderFavourite>());
						this.RaisePropertyChanged("AddExtender");
						this.RaisePropertyChanged("RemoveExtender");
					}
				});
			}
		}

		public AlneVanCommand AddExtender
		{
			get
			{
				return new AlneVanCommand("UserFavorites",
					() =>
					{
						foreach (BaseKvmExtender item in _selectedExtenderListToAdd.OfType<BaseKvmExtender>())
						{
							// The index is computed per item after the previous add, so items
							// added together get distinct indices.
							this.Extenders.Add(new ExtenderFavourite() { Extender = item, Index = this.GetNextIndex()});
						}

						this.Changed = true;
						this.RaisePropertyChanged("AvailableExtenders");
						this.RaisePropertyChanged("Extenders");
						// Re-raised so the count limit is checked again against the grown
						// favourites list.
						this.RaisePropertyChanged("AddExtender");
					},
					() =>
					{
						// Blocks the add when the current favourites plus the whole selection
						// would exceed C_MAX_FAVOURITE_COUNT. A selection that does not fit is
						// refused entirely, not trimmed.
						return this._selectedExtenderListToAdd != null && this._selectedExtenderListToAdd.Count > 0 &&
							!(this.Extenders.Count + this._selectedExtenderListToAdd.Count > KVM.Protocol.PermissionSystem.User.C_MAX_FAVOURITE_COUNT) ;
					});
			}
		}

		public AlneVanCommand RemoveExtender
		{
			get
			{
				return new AlneVanCommand("UserFavorites",
					() =>
					{
						// The list is a snapshot copy, emptied here once its items are removed.
						foreach (ExtenderFavourite favourite in _selectedExtenderListToDelete)
						{
							this.Extenders.Remove(favourite);
						}
						_selectedExtenderListToDelete.Clear();

						this.Changed = true;
						this.RaisePropertyChanged("AvailableExtenders");
						this.RaisePropertyChanged("Extenders");
						// Re-raised so the cleared snapshot disables the remove command until a
						// new selection arrives.
						this.RaisePropertyChanged("RemoveExtender");
					},
					() =>
					{
						return this._selectedExtenderListToDelete != null && this._selectedExtenderListToDelete.Count > 0;
					});
			}
		}
	}
}
