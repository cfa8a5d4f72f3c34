/*
 * Records user sessions on a remote extender, along with the connection and share events that
 * happen during each one. Each new session adds itself to a static list that nothing here removes
 * from. A static PropertyChanged event tells listeners when a session is created, is closed or
 * opens a connection. A session stays open until CloseSession records its end time and reason;
 * later calls do nothing. History entries are appended in call order, each with its own UTC
 * timestamp.
 */
using System.Collections.Generic;
using KVM.Protocol.Classes.Extender;
using KVM.Protocol.EnumCollection;
using KVM.Protocol.PermissionSystem;
using System;
using System.ComponentModel;

namespace KVM.Protocol
{
    public class Session
    {
        #region SessionData

        /// <summary>
        /// The numbers are set explicitly, so a reason's value does not depend on the order of the
        /// members.
        /// </summary>
        public enum SessionCloseReasonType
        {
            LOGIN_BY_OTHER_USER = 1,
            USER_TIMEOUT = 2,
            EXTENDER_INACTIVE = 3,
            USER_LOGOUT = 4
        }

        private readonly DateTime _startTime;
        private DateTime _endTime;
        private SessionCloseReasonType _reasonforclosing;
        private bool _sessionClosed;
        private readonly User _user;
        private readonly BaseKvmExtender _remoteExtender;

        private List<ExtenderSessionEntry> _entrys;
        #endregion SessionData


        #region Properties
        /// <summary>
        /// One list for all instances; the getter returns the live list itself, so callers can see
        /// later additions and can change it.
        /// </summary>
        private static readonly List<Session> s_Sessions = new List<Session>();
        public static List<Session> SessionsGetter => s_Sessions;

        public string RemoteExtenderName => _remoteExtender?.Name;
        public List<ExtenderSessionEntry> EntryHistory => _entrys;
        public string CurrentPartnerExtenderName => _remoteExtender?.UsbPartner?.Name;

        /// <summary>
        /// Because the event is static, one subscription hears from every session, and the sender
        /// is the session that changed.
        /// </summary>
        public static event PropertyChangedEventHandler PropertyChanged;

        #endregion Properties

        #region getter
        public string SessionUserName => _user.Name;
        public string StartDateString => _startTime.ToString();
        public string StopDateString => _sessionClosed ? _endTime.ToString() : "Session Active";
        /// <summary>
        /// While the session is open, _reasonforclosing holds 0, which is not a defined reason, so
        /// an empty string is shown instead.
        /// </summary>
        public string ReasonforClosing => _sessionClosed ? _reasonforclosing.ToString() : String.Empty;
        public bool SessionClosed => _sessionClosed;
        #endregion getter

        public Session(User user, BaseKvmExtender remoteExtender)
        {
            _startTime = DateTime.UtcNow;
            _user = user;
            _remoteExtender = remoteExtender;
            _entrys = new List<ExtenderSessionEntry>();
            // The session is added to the list before the event fires, so handlers that reread the
            // list will find it.
            s_Sessions.Add(this);
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("Sessions"));
        }

        public void CloseSession(SessionCloseReasonType reason)
        {
            // This guard keeps the first end time and reason; a repeated close changes nothing and
            // raises no event.
            if (_sessionClosed) return;
            _endTime = DateTime.UtcNow;
            _reasonforclosing = reason;
            _sessionClosed = true;
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("Sessions"));
        }



        /// <summary>
        /// Only opening a connection raises events; closing connections and share changes are
        /// recorded in the history without notifying anyone.
        /// </summary>
        public void NewConnection(IKvmExtender extender)
        {
            AddEntry(ExtenderSessionEntryType.ConnectionOpened, extender);
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("Sessions"));
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("SessionHistory"));
        }
        public void CloseConnection(IKvmExtender extender)
        {
            AddEntry(ExtenderSessionEntryType.ConnectionClosed, extender);
        }
        public void AddShare(IKvmExtender extender)
        {
            AddEntry(ExtenderSessionEntryType.AddedShare, extender);
        }
        public void RemoveShare(IKvmExtender extender)
        {
            AddEntry(ExtenderSessionEntryType.RemovedShare, extender);
        }




        private void AddEntry(ExtenderSessionEntryType entryType, IKvmExtender kvmExtender)
        {
            _entrys.Add(new ExtenderSessionEntry(entryType, kvmExtender));
        }

    }

    public class ExtenderSessionEntry
    {
        private readonly DateTime _timesStamp;
        private readonly ExtenderSessionEntryType _type;
        private readonly IKvmExtender _kvmExtender;

        public ExtenderSessionEntry(ExtenderSessionEntryType EntryType, IKvmExtender kvmExtender)
        {
            _timesStamp = DateTime.UtcNow;
            _type = EntryType;
            _kvmExtender = kvmExtender;
        }

        /// <summary>
        /// The UTC time is formatted with the current culture's format and is not converted to
        /// local time.
        /// </summary>
        public string TimeStampString => _timesStamp.ToString();
        public string TypeString => _type.ToString();
        public string Extender => _kvmExtender?.Name;
    }
}
