using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using KVM.GUI.Localization;
using KVM.Protocol;

namespace KVM.GUI.ViewModel
{
    /// <summary>
    /// Sidebar page of the session log: every user session on a remote extender, open or closed,
    /// and the connections and shares of the chosen one.
    /// </summary>
    internal class SessionViewModel : KvmViewModelBase
    {
        private Session _selectedSession;

        public override string VmName
        {
            get { return Strings.SidebarSessionProtocol; }
        }

        public SessionViewModel()
        {
            Session.PropertyChanged += Session_PropertyChanged;
        }

        /// <summary>
        /// A copy of the log taken at each read; raising Sessions reloads it.
        /// </summary>
        public ObservableCollection<Session> Sessions
        {
            get { return new ObservableCollection<Session>(Session.SessionsGetter.ToList()); }
        }

        public Session SelectedSession
        {
            get { return _selectedSession; }
            set
            {
                Set(ref _selectedSession, value);
                RaisePropertyChanged(nameof(EntryHistory));
            }
        }

        public ObservableCollection<ExtenderSessionEntry> EntryHistory
        {
            get { return _selectedSession == null ? null : new ObservableCollection<ExtenderSessionEntry>(_selectedSession.EntryHistory.ToList()); }
        }

        /// <summary>
        /// A session opened, closed or got a connection: the lists are read again.
        /// </summary>
        private void Session_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            RaisePropertyChanged(nameof(Sessions));
            RaisePropertyChanged(nameof(EntryHistory));
        }
    }
}
