/*
 * Permission check that grants seeing, editing and executing for any resource, without reading the
 * resource at all.
 */
namespace KVM.Protocol.PermissionSystem
{
	public class DefaultAllowPermissionChecker : IPermissionCheck
	{
		public bool MaySee(IResource resource)
		{
			return true;
		}
		public bool MayEdit(IResource resource)
		{
			return true;
		}
		public bool MayExecute(IResource resource)
		{
			return true;
		}
	}
}
