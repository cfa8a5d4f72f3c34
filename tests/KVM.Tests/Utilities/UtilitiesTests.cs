/*
 * Tests small helpers. These cover saving and loading XML with FileSystemStorageHelper and
 * localized enum names from a resource anchor class. They also cover YUV-to-RGB conversion with
 * clamping, and BitmapDecoder reading RGB565 pixels from the same rows and columns the MVX images
 * use.
 */
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using KVM.Utilities;
using KVM.Utilities.Extensions;
using Xunit;

namespace KVM.Tests.Utilities
{
    /// <summary>
    /// Red has an entry in TestStrings.resx and Green does not, so one value tests the lookup and
    /// the other tests the fallback to the name.
    /// </summary>
    public enum TestColour { Red, Green }

    /// <summary>Resource anchor for TestStrings.resx.</summary>
    public class TestStrings { }

    public class UtilitiesTests
    {
        [Fact]
        public void XmlListIsSavedAndLoaded()
        {
            string file = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            bool preRan = false;
            // The callback passed to Save runs during the save, which preRan shows.
            Assert.True(FileSystemStorageHelper.Save(file, typeof(List<string>), new List<string> { "a", "b" }, () => preRan = true));
            Assert.True(preRan);

            List<string> loaded = null;
            Assert.True(FileSystemStorageHelper.Load(file, typeof(List<string>), o => loaded = (List<string>)o));
            Assert.Equal(new[] { "a", "b" }, loaded);
            File.Delete(file);
        }

        [Fact]
        public void SaveToAPathThatCannotBeWrittenGivesFalse()
        {
            // The random folder does not exist, so Save reports false instead of throwing, and
            // Load of the same path gives false too.
            string file = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName(), "missing", "list.xml");
            Assert.False(FileSystemStorageHelper.Save(file, typeof(List<string>), new List<string>(), null));
            Assert.False(FileSystemStorageHelper.Load(file, typeof(List<string>), o => { }));
        }

        [Fact]
        public void EnumNameIsLocalizedOrFallsBackToItsName()
        {
            Assert.Equal("Rot", TestColour.Red.GetLocalizedEnumValueDisplayName(typeof(TestStrings)));
            Assert.Equal("Green", TestColour.Green.GetLocalizedEnumValueDisplayName(typeof(TestStrings)));
        }

        [Fact]
        public void YuvIsConvertedAndClamped()
        {
            var white = new Yuv2Rgb(235, 128, 128);
            // Luma 235 with neutral chroma comes out as 254, not 255.
            Assert.Equal((254, 254, 254), (white.R, white.G, white.B));
            var high = new Yuv2Rgb(255, 128, 255);
            // Red and blue pass 255 and are clamped to 255, while green stays inside the range at
            // 174.
            Assert.Equal((255, 174, 255), (high.R, high.G, high.B));
            var low = new Yuv2Rgb(16, 0, 128);
            // Red and blue fall below 0 and are clamped to 0.
            Assert.Equal((0, 50, 0), (low.R, low.G, low.B));
        }

        [Fact]
        public void BitmapDecoderReadsRgb565UntilTheTenthGreyPixel()
        {
            using (var bmp = new Bitmap(840, 40))
            {
                // The row is Height - 21 = 19 and the column starts at 36, where the decoder
                // begins reading.
                int row = bmp.Height - 21;
                // Pure red decodes as the word 0xF800 and pure blue as 0x001F.
                bmp.SetPixel(36, row, Color.FromArgb(0xFF, 0x00, 0x00));
                bmp.SetPixel(37, row, Color.FromArgb(0x00, 0x00, 0xFF));
                for (int x = 38; x < 48; x++)
                    bmp.SetPixel(x, row, Color.FromArgb(128, 128, 128));

                byte[] data = new BitmapDecoder(bmp).ToArray();

                // 24 bytes are 12 pixels of 2 bytes each: the two data pixels plus the ten grey
                // ones. Grey 128 decodes as 0x8410, since 0x80 >> 3 = 0x10 in red and blue and
                // 0x80 >> 2 = 0x20 in green.
                Assert.Equal(24, data.Length);
                Assert.Equal(new byte[] { 0xF8, 0x00, 0x00, 0x1F, 0x84, 0x10 }, data.Take(6));
            }
        }
    }
}
