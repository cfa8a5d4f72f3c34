using KVM.Protocol.Classes.Extender;
using System.Collections.Generic;

namespace KVM.Protocol.Interfaces
{
    /// <summary>
    /// GetActualExtenders may return sources or destinations, depending on the implementing object.
    /// </summary>
    public interface IExtenderObject : IDisplayNameObject
    {
        /// <summary>
        /// Get a list of extenders related to this object
        /// (Sources or Destination)
        /// </summary>
        IList<IKvmExtender> GetActualExtenders();
    }
}
