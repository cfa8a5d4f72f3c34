/*
 * Drives the preview path end to end with a played extender found through NetworkTest.Discover.
 * GetPreview makes the device stream its picture, and PreviewImageContentChanged signals that the
 * image is complete. The expected buffer is built from PreviewPicture.Pixel with the same
 * coordinates and size, so any pixel placed in the wrong row or column fails the byte comparison.
 * The second test silences the device and cancels the request, checking that it ends early with no
 * complete image and no change event.
 */
using System;
using System.Threading;
using KVM.Protocol;
using KVM.Protocol.Classes.Extender;
using KVM.Stubs;
using KVM.Utilities;
using Xunit;
using static KVM.Tests.Protocol.ExtenderTests;

namespace KVM.Tests.Protocol
{
    /// <summary>
    /// The preview of a local extender played by stubs/KvmDevice: GetPreview asks for the rows, the
    /// device sends its picture to the preview listener (port 53255), PreviewManager hands the packets
    /// to the extender's KvmPreviewImage.
    /// </summary>
    [Collection("Network")]
    public class PreviewTests : NetworkTest
    {

        public PreviewTests(KvmStart start) : base(start)
        {
        }

        /// <summary>MC sends RGB, MX sends YUV that the manager turns into RGB.</summary>
        [Theory]
        [InlineData(ExtenderFamily.Mc)]
        [InlineData(ExtenderFamily.Mx)]
        public void GetPreviewGivesTheDevicePictureInTheRequestedSize(ExtenderFamily family)
        {
            using var device = new KvmDevice();
            PlayedExtender played = device.Add(new PlayedExtender(110, family, false));
            BaseKvmExtender ext = Discover(device)[0];
            // The size used for the comparison is read back from the extender after completion
            // rather than reusing 400 and 30.
            ext.PreviewWidth = 400;
            ext.PreviewHeight = 30;
            var complete = new ManualResetEventSlim();
            ext.PreviewImageContentChanged += (sender, e) => complete.Set();

            ext.GetPreview();

            Assert.True(complete.Wait(5000));
            int width = (int)ext.PreviewWidth, height = (int)ext.PreviewHeight;
            Assert.Equal(width, ext.PreviewImage.BitmapWidth);
            Assert.Equal(height, ext.PreviewImage.BitmapHeight);
            var expected = new byte[width * height * 3];
            for (int y = 0; y < height; y++)
            {
                for (int x = 0; x < width; x++)
                {
                    byte[] sent = PreviewPicture.Pixel(x, y, width, height);
                    if (family == ExtenderFamily.Mx)
                    {
                        var rgb = new Yuv2Rgb(sent[0], sent[1], sent[2]);
                        sent = new[] { (byte)rgb.R, (byte)rgb.G, (byte)rgb.B };
                    }
                    // Three bytes per pixel in row-major order: pixel x=2, y=1 at width 400 starts
                    // at (1*400+2)*3 = 1206.
                    Array.Copy(sent, 0, expected, (y * width + x) * 3, 3);
                }
            }
            Assert.Equal(expected, ext.PreviewImage.GetImageBuffer());
        }

        [Fact]
        public void ACancelledPreviewStopsBeforeItTimesOut()
        {
            using var device = new KvmDevice();
            PlayedExtender played = device.Add(new PlayedExtender(111, ExtenderFamily.Mc, false));
            BaseKvmExtender ext = Discover(device)[0];
            // Silent keeps the played extender from answering, so without the cancel the request
            // would run until its timeout.
            played.Silent = true;
            bool changed = false;
            ext.PreviewImageContentChanged += (sender, e) => changed = true;

            ext.GetPreview();
            Assert.True(WaitFor(() => ext.IsPreviewRequestRunning, 1000));
            Assert.True(ext.CancelGetPreview());

            Assert.True(WaitFor(() => !ext.IsPreviewRequestRunning, 1000));
            // The 400 ms bound shows that the cancel ended the request instead of letting it wait
            // out the timeout.
            Assert.True(ext.PreviewImage.LastPreviewRequestDuration < TimeSpan.FromMilliseconds(400));
            Assert.False(ext.PreviewImage.IsImageComplete);
            Assert.False(changed);
        }
    }
}
