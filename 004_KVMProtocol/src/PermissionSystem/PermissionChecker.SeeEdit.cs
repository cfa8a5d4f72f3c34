using System.Linq;

namespace KVM.Protocol.PermissionSystem
{
	public partial class PermissionChecker
	{
		/// <summary>
		/// Editing needs the Edit permission, the same as executing.
		/// </summary>
		public bool MayEdit(IResource resource)
		{
			return MayExecute(resource);
		}

		/// <summary>
		/// Seeing needs View or Edit, found the way MayExecute finds Edit: on a rule without
		/// authority when nobody is logged in, else on the user's own rule or a rule of one of the
		/// user's groups. The user with Id 1 may always see.
		/// </summary>
		public bool MaySee(IResource resource)
		{
			User currentUser = PermissionService.CurrentGUIUser;
			var rules = resource.Rules.Where(x => x.Permission.Equals(PermissionType.View) || x.Permission.Equals(PermissionType.Edit));
			if (currentUser == null)
			{
				return rules.Any(x => x.Authority == null);
			}
			return rules.Any(x => x.Authority != null && (x.Authority.Id == currentUser.Id || currentUser.Groups.Any(group => x.Authority.Equals(group))))
				|| 1 == currentUser.Id;
		}
	}
}
