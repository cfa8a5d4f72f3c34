using System;

namespace KVM.Protocol.EventArguments
{
    /// <summary>
    /// Passed if the api redundancy changes in the ExtenderManager.
    /// </summary>
    public class ApiRedundancyChangedEventArgs : EventArgs
    {
        public ApiRedundancyChangedEventArgs(Boolean disableWS)
        {
            // true tells listeners the websocket should be turned off because API redundancy
            // changed.
            this.DisableWebsocket = disableWS;
        }

        /// <summary>
        /// Gets or sets a value indicating whether the websocket should be disabled.
        /// </summary>
        /// <value><c>true</c> if disable web socket ; otherwise, <c>false</c>.</value>
        public Boolean DisableWebsocket { get; set; }
    }
}
