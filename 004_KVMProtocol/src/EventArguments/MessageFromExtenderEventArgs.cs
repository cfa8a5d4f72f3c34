/*
 * Event data holding one string, Message, which stays null until the raiser sets it.
 */
using System;

namespace KVM.Protocol.EventArguments
{
    public class MessageFromExtenderEventArgs : EventArgs
    {
        public string Message { get; set; }
    }
}
