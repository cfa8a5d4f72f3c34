/*
 * Holds the GUI user that PermissionChecker.MayExecute checks; null means nobody is logged in.
 */
namespace KVM.Protocol.PermissionSystem
{
	public static class PermissionService
	{
		public static User CurrentGUIUser { get; set; }
	}
}
