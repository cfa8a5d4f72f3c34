using System.Linq;
using KVM.Protocol.Classes.Extender;
using KVM.Utilities;

namespace KVM.Protocol.Preview
{
    public partial class PreviewManager
    {
        private const int C_PIXELS_PER_PACKET = 160;

        /// <summary>
        /// Writes the 160 pixels of one preview packet into the image (3 bytes per pixel, stored
        /// in BGR order for a 24 bpp bitmap) at the packet's place; pixels beyond the image are
        /// dropped.
        /// </summary>
        private byte[] AddPixel(byte[] image, byte[] packetData, uint packetNumber)
        {
            long offset = (long)packetNumber * C_PIXELS_PER_PACKET * 3;
            for (int i = 0; i + 2 < packetData.Length && offset + i + 2 < image.Length; i += 3)
            {
                byte r, g, b;
                if (ColorEnc == ColorEncoding.YUV)
                {
                    var rgb = new Yuv2Rgb(packetData[i], packetData[i + 1], packetData[i + 2]);
                    r = (byte)rgb.R;
                    g = (byte)rgb.G;
                    b = (byte)rgb.B;
                }
                else
                {
                    r = packetData[i];
                    g = packetData[i + 1];
                    b = packetData[i + 2];
                }
                image[offset + i] = b;
                image[offset + i + 1] = g;
                image[offset + i + 2] = r;
            }
            return image;
        }

        /// <summary>
        /// Hands the pixels of one preview packet to the extender that sent it; its preview image
        /// (BaseKvmExtender.GetPreview) decodes them while its request runs. Packets of an unknown
        /// sender are dropped.
        /// </summary>
        private void AddPixel(ExtenderId extenderId, uint packetNumber, byte[] packetData)
        {
            BaseKvmExtender extender = KvmProtocol.ExtenderManager?.GetAssociatedExtender(extenderId);
            extender?.OnPreviewImageContentReceived((byte)packetNumber, packetData.ToList());
        }
    }
}
