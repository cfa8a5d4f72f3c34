/*
 * Event data naming the extender whose USB state changed and whether its USB is now active.
 */
using KVM.Protocol.Classes.Extender;

namespace KVM.Protocol.EventArguments
{
	public class UsbStatusChangedEventArgs
	{
		public ExtenderId ExtenderId { get; set; }
		public bool UsbActive { get; set; }
	}
}
