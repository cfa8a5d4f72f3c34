/*
 * Preview image encodings: BMP is 0, the default, and JPEG is 1.
 */
namespace KVM.Protocol.EnumCollection
{
    public enum PreviewImageFormat
    {
        BMP,
        JPEG
    }
}
