/*
 * Decides whether the current GUI user may execute a resource, treating an Edit rule as what
 * grants execution.
 */
using System;
using System.Linq;

namespace KVM.Protocol.PermissionSystem
{
	public partial class PermissionChecker : IPermissionCheck
	{
		public bool MayExecute(IResource resource)
		{
			User currentUser = PermissionService.CurrentGUIUser;
			bool executable = false;
			if (currentUser == null)
			{
				// Without a logged-in user, only rules with no authority count.
				executable = resource.Rules.Where(x => x.Authority == null).Any(x => x.Permission.Equals(PermissionType.Edit));
			}
			else
			{
				executable = resource.Rules.Where(x => x.Authority != null && x.Authority.Id == currentUser.Id).Any(x => x.Permission.Equals(PermissionType.Edit));
				foreach (var group in currentUser.Groups)
				{
					// Group rules can only grant, never revoke; break leaves just the inner loop.
					foreach (Rule rule in resource.Rules.Where(x => x.Authority != null && x.Authority.Equals(group)))
					{
						if (rule.Permission.Equals(PermissionType.Edit))
						{
							executable = true;
							break;
						}
					}
				}
				if(!executable)
				{
					// The user with Id 1 is allowed regardless of rules.
					executable = 1 == currentUser.Id;
				}
			}
			return executable;
		}
	}
}
