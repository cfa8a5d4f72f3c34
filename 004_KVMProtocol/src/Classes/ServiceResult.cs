/*
 * Carries a service call's outcome as a result type and message, both fixed at construction.
 */
using KVM.Protocol.EnumCollection;

namespace KVM.Protocol.Classes
{
	public class ServiceResult
	{
		public ServiceResultType Type { get; private set; }
		public string Message { get; private set; }
		public ServiceResult(ServiceResultType type, string message)
		{ 
			Type = type;
			Message = message;
		}
	}
}
