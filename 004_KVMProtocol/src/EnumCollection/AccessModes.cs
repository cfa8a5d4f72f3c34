/*
 * Three access modes numbered 0 to 2, so FULL_ACCESS is the default value.
 */
namespace KVM.Protocol.EnumCollection
{
    public enum AccessModes
    {
        FULL_ACCESS,
        VIEW_ONLY,
        PRIVATE_ACCESS
    };
}
