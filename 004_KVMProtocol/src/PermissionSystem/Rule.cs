/*
 * Pairs an Authority with a PermissionType, fixed at construction; a null Authority matches the
 * no-user case.
 */
namespace KVM.Protocol.PermissionSystem
{
	public class Rule
	{
		public Rule(Authority authority, PermissionType permission)
		{
			this.Authority = authority;
			this.Permission = permission;
		}
		public Authority Authority { get; private set; }
		public PermissionType Permission { get; private set; }
	}
}
