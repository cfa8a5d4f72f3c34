/*
 * Permission check that refuses seeing, editing and executing for every resource, without reading
 * the resource at all.
 */
namespace KVM.Protocol.PermissionSystem
{
	public class DefaultDenyPermissionChecker : IPermissionCheck
	{
		public bool MaySee(IResource resource)
		{
			return false;
		}
		public bool MayEdit(IResource resource)
		{
			return false;
		}
		public bool MayExecute(IResource resource)
		{
			return false;
		}
	}
}
