using KVM.Protocol.Classes.Extender;
using System;
using System.Net;

namespace KVM.Protocol.EventArguments
{
    /// <summary>
    /// Event argument for events caused by a changed ip address.
    /// </summary>
    public class IpAddressChangedEventArgs : EventArgs
    {
        /// <summary>
        /// Gets or sets the extender identifier which has caused the event.
        /// </summary>
        /// <value>The extender identifier.</value>
        public ExtenderId ExtenderId { get; set; }
        /// <summary>
        /// Gets or sets the old address.
        /// </summary>
        /// <value>The old address.</value>
        public IPEndPoint OldAddress { get; set; }
        /// <summary>
        /// Gets or sets the new address.
        /// </summary>
        /// <value>The new address.</value>
        public IPEndPoint NewAddress { get; set; }
    }
}
