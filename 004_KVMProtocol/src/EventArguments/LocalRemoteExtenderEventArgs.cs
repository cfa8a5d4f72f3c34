using KVM.Protocol.Classes.Extender;
using System;

namespace KVM.Protocol.EventArguments
{
    /// <summary>
    /// Event args for events touching the local and remote extender.
    /// </summary>
    public class LocalRemoteExtenderEventArgs : EventArgs
    {
        /// <summary>
        /// Local and remote extender ids of the pair involved in the event.
        /// </summary>
        public ExtenderId localExtenderID { get; set; }
        public ExtenderId remoteExtenderID { get; set; }
    }

}
