/*
 * Serial data widths whose values equal their bit count, 5 to 8.
 */
namespace KVM.Protocol.EnumCollection
{
    public enum DataWidth
    {
        DATA_WIDTH_5_BITS = 5,
        DATA_WIDTH_6_BITS = 6,
        DATA_WIDTH_7_BITS = 7,
        DATA_WIDTH_8_BITS = 8
    }
}
