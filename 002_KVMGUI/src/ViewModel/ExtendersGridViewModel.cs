using KVM.Protocol.PermissionSystem;
using KVM.GUI.Localization;
using CommonServiceLocator;
using System;
using System.Linq;

namespace KVM.GUI.ViewModel
{
    /// <summary>
    /// Grid of extenders shown with ShowInGridView, with remote extenders in the upper area and
    /// local ones in the lower area.
    /// </summary>
    class ExtendersGridViewModel : ExtendersViewModelBase
    {
        private static readonly log4net.ILog _logger = log4net.LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        private int _localRows;
        private int _remoteRows;
        private int _columns;

        public ExtendersGridViewModel()
        {
        }

        protected override bool theLocalFilter(ExtenderViewModelBase ext)
        {
            return ext.ShowInGridView;
        }
        protected override bool theRemoteFilter(ExtenderViewModelBase ext)
        {
            return ext.ShowInGridView;
        }
        public override string VmName
        {
            get
            {
                return Strings.SidebarGrid;
            }
        }
        public int Columns
        {
            get => _columns;
        }
        public int LocalRows
        {
            get => _localRows;
        }
        public int RemoteRows
        {
            get => _remoteRows;
        }

        /// <summary>
        /// Star sizes split the height by row count. With RemoteRows 2 and LocalRows 1 the upper
        /// area gets 2/3 of the height.
        /// </summary>
        public string UpperHeight
        {
            get => RemoteRows + "*";
        }
        public string LowerHeight
        {
            get => LocalRows + "*";
        }

        public override void UpdateLayout()
        {
            /** FORMULA:
             *  Columns := 3 while minRows + minRows - 1 < 3 (First column width = 0.)
             *  Columns : Ceil (LocalExtenderCount/Columns) ensures that the local extenders will be displayed in LocalPool//LocalRows rows.
             *  Columns : Ceil (RemoteExtenderCount/Columns) ensures that the remote extenders will be displayed in RemotePool//RemoteRows rows.
             *  while (LocalRows + RemoteRows < Columns -1) Increase LocalRows või RemoteRows, whoever has an empty place in its bottom row.
             *  Result:
             *      The amount of extender rows                         < rows + 1
             *      First column width:                                 = 0
             *      The max amount of extenders in one column           <= columns - 1
             *      The amount of empty cells in the bottom table layer < column - 1
             */
            int columns = 3;

            // Each pool gets at least one row even when empty. Widening the grid lowers the row
            // sum and raises columns - 1, so the loop ends. For 10 locals and 0 remotes, 3 columns
            // need 4+1 rows, 4 need 3+1, and 5 need 2+1 <= 4, so the grid stops at 5 columns.
            while (Math.Max(1, Math.Ceiling((decimal)Locals.Count / columns)) + Math.Max(1, Math.Ceiling((decimal)Remotes.Count / columns)) > columns - 1)
            {
                columns++;
            }
            _columns = columns;
            _localRows = Math.Max(1, (int)Math.Ceiling((decimal)Locals.Count / columns));
            _remoteRows = Math.Max(1, (int)Math.Ceiling((decimal)Remotes.Count / columns));
            // Pads the rows until they total exactly columns - 1. A row goes to locals only when
            // their remainder is smaller. In the example, 10%5 and 0%5 are both 0, so remotes get
            // the row, giving 2 local and 2 remote rows.
            while (_localRows + _remoteRows < _columns - 1)
            {
                if (Locals.Count % columns < Remotes.Count % columns)
                {
                    _localRows++;
                }
                else
                {
                    _remoteRows++;
                }
            }

            // Raised only after all three fields are final, so bindings never see a mixed layout.
            // The height strings are derived, so they are raised as well.
            RaisePropertyChanged("Columns");
            RaisePropertyChanged("LocalRows");
            RaisePropertyChanged("RemoteRows");
            RaisePropertyChanged("UpperHeight");
            RaisePropertyChanged("LowerHeight");
        }
    }
}
