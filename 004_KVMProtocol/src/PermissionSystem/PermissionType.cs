/*
 * Permission levels with implicit values: None 0, View 1, Edit 2.
 */
namespace KVM.Protocol.PermissionSystem
{

    public enum PermissionType
    {
        None,
        View,
        Edit


    }
}
