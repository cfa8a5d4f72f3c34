namespace KVM.Protocol.PermissionSystem
{
    /// <summary>
    /// Interface for Permission checks
    /// Will be used by the PermissionFilterObject in Webservice
    /// </summary>
    public interface IPermissionCheck
    {
        /// <summary>
        /// Check if the current user is allwoed to see this resource
        /// </summary>
        /// <param name="resource">The resource</param>
        /// <returns>true of allowed</returns>
        bool MaySee(IResource resource);

        /// <summary>
        /// Check if the current user is allwoed to edit this resource
        /// </summary>
        /// <param name="resource">The resource</param>
        /// <returns>true of allowed</returns>
        bool MayEdit(IResource resource);

        /// <summary>
        /// Check if the current user is allowed to execute
        /// this ressource
        /// </summary>
        /// <param name="resource">The resource</param>
        /// <returns>true of allowed</returns>
        bool MayExecute(IResource resource);
    }
}
