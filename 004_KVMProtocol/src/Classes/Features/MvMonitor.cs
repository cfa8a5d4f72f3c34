using KVM.Protocol.Classes.Extender;

namespace KVM.Protocol.Classes.Features
{
	/// <summary>
	/// One monitor of a multiview extender and the extender it shows.
	/// </summary>
	public class MvMonitor
	{
		public byte ID { get; set; }
		public ExtenderId PartnerAdress { get; set; }
	}
}
