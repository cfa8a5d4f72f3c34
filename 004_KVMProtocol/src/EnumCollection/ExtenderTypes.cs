/*
 * Extender product families 0 to 5; Undefined is 0 and so the default value.
 */
namespace KVM.Protocol.EnumCollection
{
    public enum ExtenderTypes
    {
        Undefined,
        FlexLineSingle,
        FlexLineDual,
        ScalableLineBasic,
        ScalableLinePro,
        MediaConnect
    }
}
