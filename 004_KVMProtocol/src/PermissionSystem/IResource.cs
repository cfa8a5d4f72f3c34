using System.Collections.Generic;

namespace KVM.Protocol.PermissionSystem
{
    /// <summary>
    /// A resource protected by permission rules
    /// </summary>
    public interface IResource
    {
        /// <summary>
        /// The rules assigned to this resource
        /// </summary>
        IEnumerable<Rule> Rules { get; }
    }
}
