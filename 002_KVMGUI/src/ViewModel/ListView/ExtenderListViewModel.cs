/*
 * Backs a list view that shows local and remote extenders in two filtered grids and lets the user
 * connect or share them in two steps. ConnectTo or ShareTo stores the current selection as a
 * pending source; the next selection in the other list becomes the target, the action runs on the
 * source, and the selection is cleared. UpdateLayout picks a column count, splits rows between the
 * remote (upper) and local (lower) grids based on the list sizes, and raises the changed layout
 * properties.
 */
using System;
using System.Linq;
using System.Windows.Input;
using GalaSoft.MvvmLight.Command;
using KVM.GUI.Utils;
using KVM.Protocol.Classes.Extender;
using KVM.Protocol.Classes.Extender.UVX;
using log4net;
using System.Reflection;
using GalaSoft.MvvmLight;
using KVM.Utilities;

namespace KVM.GUI.ViewModel.ListView
{
    class ExtenderListViewModel : ExtendersViewModelBase
    {
        private static readonly ILog _logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        #region private props
        private int _localRows;
        private int _remoteRows;
        private int _columns;

        private string _remoteListFilterText = null;
        private string _localListFilterText = null;

        /// <summary>
        /// The most recent selection from either list; all four commands act on it.
        /// </summary>
        private ExtenderViewModelBase _selectedExtender = null;

        private RemoteExtenderViewModel _selectedRemoteExtender = null;
        private LocalExtenderViewModel _selectedLocalExtender = null;

        /// <summary>
        /// Source waiting for a connection target; null means no connect is pending.
        /// </summary>
        private ExtenderViewModelBase _waitforConnection = null;
        /// <summary>
        /// Source waiting for a share target; only a remote source is acted on.
        /// </summary>
        private ExtenderViewModelBase _waitforShare = null;
        #endregion

        #region Konstruktor
        public ExtenderListViewModel()
        {
        }
        #endregion

        public override string VmName
        {
            get
            {
                return Localization.Strings.SidebarLayoutList;
            }
        }

        public int Columns
        {
            get { return _columns; }
        }

        public int LocalRows
        {
            get { return _localRows; }
        }

        public int RemoteRows
        {
            get { return _remoteRows; }
        }

        /// <summary>
        /// Star sizes for the two grid rows: for example, 1 remote row and 3 local rows give "1*"
        /// and "3*", a 1:3 height split.
        /// </summary>
        public string UpperHeight
        {
            get { return RemoteRows + "*"; }
        }

        public string LowerHeight
        {
            get { return LocalRows + "*"; }
        }


        public string RemoteListFilterText
        {
            get { return _remoteListFilterText; }
            set
            {
                // A relayout is requested only when the text changes, so setting the same text
                // again triggers nothing.
                bool fireEvent = _remoteListFilterText != value;
                _remoteListFilterText = value;
                if (fireEvent)
                {
                    Manager_UpdateLayoutRequested(this, new UpdateUILayoutEventArgs(false, true));
                }
            }
        }

        public string LocalListFilterText
        {
            get { return _localListFilterText; }
            set
            {
                bool fireEvent = _localListFilterText != value;
                _localListFilterText = value;
                if (fireEvent)
                {
                    Manager_UpdateLayoutRequested(this, new UpdateUILayoutEventArgs(true, false));
                }
            }
        }

        /// <summary>
        /// Case-insensitive substring match via ToLower; a null filter falls back to the name
        /// itself, and an empty one is contained in every name, so both let every extender through.
        /// </summary>
        protected override bool theLocalFilter(ExtenderViewModelBase ext)
        {
            return ext.Name.ToLower().Contains(_localListFilterText?.ToLower() ?? ext.Name.ToLower());
        }

        protected override bool theRemoteFilter(ExtenderViewModelBase ext)
        {
            return ext.Name.ToLower().Contains(_remoteListFilterText?.ToLower() ?? ext.Name.ToLower());
        }

        public override void UpdateLayout()
        {
            // Columns start at 3 and grow until the rows both groups need, each at least 1, fit in
            // cols - 1. For 10 locals and 1 remote: 3 columns need 4+1 rows, 4 need 3+1, and 5
            // need 2+1 = 3 ≤ 4, so 5 columns are used.
            int cols = 3;
            int numLoc = Locals.Count;
            int numRem = Remotes.Count;
            while ((Math.Max(1, Math.Ceiling((decimal)numLoc / cols)) + Math.Max(1, Math.Ceiling((decimal)numRem / cols)) > cols - 1))
            {
                cols++;
            }

            _columns = cols;
            _localRows = Math.Max(1, (int)Math.Ceiling((decimal)numLoc / cols));
            _remoteRows = Math.Max(1, (int)Math.Ceiling((decimal)numRem / cols));
            // Pads the rows up to exactly cols - 1, so the grid is always one column wider than it
            // is tall. The remainders compared never change inside the loop, so all padding rows
            // go to one group; in the example, 10 % 5 = 0 < 1 % 5 = 1, so locals get 3 rows.
            while (_localRows + _remoteRows < _columns - 1)
            {
                if (numLoc % cols < numRem % cols)
                {
                    _localRows++;
                }
                else
                {
                    _remoteRows++;
                }
            }

            _logger.Debug($"{Columns}x{LocalRows + RemoteRows} (L: {LocalRows}; R: {RemoteRows})");

            // The backing fields were set directly, which raises nothing, so each derived
            // property, including the star heights, is announced here.
            RaisePropertyChanged(nameof(Columns));
            RaisePropertyChanged(nameof(LocalRows));
            RaisePropertyChanged(nameof(RemoteRows));
            RaisePropertyChanged(nameof(UpperHeight));
            RaisePropertyChanged(nameof(LowerHeight));
        }

        

        #region Selected Extender
        public RemoteExtenderViewModel SelectedRemoteExtender
        {
            get { return _selectedRemoteExtender; }
            set
            {
                // Both the side-specific and the shared selection are updated before any pending
                // action is handled.
                Set(ref _selectedRemoteExtender, value);
                Set(ref _selectedExtender, value);
                RaiseSelectionCommands();
                if (_waitforConnection != null)
                {
                    // A pending remote source is not connected to another remote; the pending
                    // connect is dropped and the selection stays.
                    if (_waitforConnection.BaseKvmExtender.IsRemote)
                    {
                        _waitforConnection = null;
                    }
                    else
                    {
                        // If an entry in the remote's MVCVms is checked and the extender is a
                        // BaseUVXKvmExtender, that entry's MvId becomes the current monitor before
                        // connecting, and the entry is unchecked; a checked entry on any other
                        // extender type connects nothing.
                        var vm = value.MVCVms.FirstOrDefault(x => x.Checked);
                        if (vm != null)
                        {
                            var ext = value.BaseKvmExtender as BaseUVXKvmExtender;
                            if (ext != null)
                            {
                                ext.CurrentMvMonitorId = vm.MvId;
                                _waitforConnection.BaseKvmExtender.DoConnect(ext);
                                vm.Checked = false;
                            }
                        }
                        else
                        {
                            _waitforConnection.BaseKvmExtender.DoConnect(value.BaseKvmExtender);
                            RaisePropertyChanged(nameof(Locals));
                            RaisePropertyChanged(nameof(Remotes));
                        }
                        // The pending connect is cleared and the selection reset whether or not a
                        // connection was made.
                        _waitforConnection = null;
                        
                        ResetSellectedExtender();
                    }


                }
                if (_waitforShare != null)
                {
                    // A local source cancels the pending share and leaves the setter early.
                    if (!_waitforShare.BaseKvmExtender.IsRemote)
                    {
                        _waitforShare = null;
                        return;
                    }
                    else
                    {
                        // Share runs on the pending remote source, with the newly selected remote
                        // as its target.
                        _waitforShare.BaseKvmExtender.Share(value.BaseKvmExtender);
                        _waitforShare = null;
                        ResetSellectedExtender();
                    }
                }
            }

        }

        public LocalExtenderViewModel SelectedLocalExtender
        {
            get { return _selectedLocalExtender; }
            set
            {
                Set(ref _selectedLocalExtender, value);
                Set(ref _selectedExtender, value);
                RaiseSelectionCommands();
                if (_waitforConnection != null)
                {
                    // DoConnect is called on whichever extender was picked first: here the pending
                    // remote, with the selected local as target.
                    if (_waitforConnection.BaseKvmExtender.IsRemote)
                    {
                        _waitforConnection.BaseKvmExtender.DoConnect(value.BaseKvmExtender);
                        _waitforConnection = null;
                        ResetSellectedExtender();
                    }
                    else
                    {
                        // A pending local source does not connect to another local; selecting one
                        // drops the pending connect.
                        _waitforConnection = null;
                        return;
                    }

                }
            }
        }

        /// <summary>
        /// Writes the fields directly rather than through the setters, so clearing the selection
        /// does not run the pending-action logic again.
        /// </summary>
        private void ResetSellectedExtender()
        {
            _selectedExtender = null;
            _selectedLocalExtender = null;
            _selectedRemoteExtender = null;
            RaisePropertyChanged(nameof(SelectedRemoteExtender));
            RaisePropertyChanged(nameof(SelectedLocalExtender));
            RaiseSelectionCommands();
        }

        /// <summary>
        /// The commands can run only with an extender chosen; raising them hands the view new
        /// commands, whose can-execute is read again.
        /// </summary>
        private void RaiseSelectionCommands()
        {
            RaisePropertyChanged(nameof(OpenSettings));
            RaisePropertyChanged(nameof(ConnectTo));
            RaisePropertyChanged(nameof(ShareTo));
            RaisePropertyChanged(nameof(Disconnect));
        }
        #endregion

        #region commands
        /// <summary>
        /// Each read builds a new command with permission id "update", the same id all four
        /// commands use; both the predicate and the body's null check require a selected extender.
        /// </summary>
        public ICommand OpenSettings
        {
            get
            {
                return new AlneVanCommand("update",
                () =>
                {
                    if (_selectedExtender == null)
                    {
                        return;
                    }
                    var vm = new ExtenderSettingsInfoViewModel(_selectedExtender.BaseKvmExtender);
                    NavigationService.OpenWindow(System.Windows.Application.Current.MainWindow, vm, false, true);
                },
                () => _selectedExtender != null);
            }
        }

        public ICommand ConnectTo
        {
            get
            {
                return new AlneVanCommand("update",
                () =>
                {
                    if (_selectedExtender == null)
                    {
                        return;
                    }
                    // Clears the selection in the opposite list, where the target will be picked,
                    // and raises both selection properties for the view.
                    if (_selectedExtender.BaseKvmExtender.IsRemote)
                    {
                        _selectedLocalExtender = null;
                    }
                    else
                    {
                        _selectedRemoteExtender = null;
                    }
                    RaisePropertyChanged(nameof(SelectedLocalExtender));
                    RaisePropertyChanged(nameof(SelectedRemoteExtender));
                    _waitforConnection = _selectedExtender;
                },
                () => _selectedExtender != null);
            }
        }

        public ICommand ShareTo
        {
            get
            {
                return new AlneVanCommand("update",
                () =>
                {
                    if (_selectedExtender != null)
                    {
                        // Only stores the source; the share happens when a remote is next
                        // selected.
                        _waitforShare = _selectedExtender;
                    }
                },
                () => _selectedExtender != null);
            }
        }

        public ICommand Disconnect
        {
            get
            {
                return new AlneVanCommand("update",
                () =>
                {
                    if (_selectedExtender == null)
                    {
                        return;
                    }
                    // After disconnecting, the selection is cleared and Locals and Remotes are
                    // raised so the lists are read again.
                    _selectedExtender.BaseKvmExtender.Disconnect(true);
                    _selectedExtender = null;
                    _selectedLocalExtender = null;
                    _selectedRemoteExtender = null;
                    ResetSellectedExtender();
                    RaisePropertyChanged(nameof(Locals));
                    RaisePropertyChanged(nameof(Remotes));

                },
                () => _selectedExtender != null);
            }
        }

        #endregion
    }
}
