/*
 * Writes small firmware files into a folder for each test, then drives the update classes and the
 * extenders' update methods against a KvmDevice that plays the extenders. The tests check flash
 * contents, reboot counts, progress values and messages. Extenders come from Discover, property
 * values are collected by Record, and each update begins through Start on a thread of its own.
 * Results are awaited with WaitFor and a timeout, because progress and messages arrive from other
 * threads. Pattern gives seeded bytes, so each block's expected content can be compared byte for
 * byte.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using KVM.Protocol;
using KVM.Protocol.Classes.Extender;
using KVM.Protocol.Classes.Extender.FlexLine;
using KVM.Protocol.Update;
using KVM.Stubs;
using Xunit;
using static KVM.Tests.Protocol.ExtenderTests;

namespace KVM.Tests.Protocol
{
    /// <summary>
    /// Firmware updates: the update page's file scan, and every update path of the extenders against
    /// extenders played by stubs/KvmDevice, with small firmware files the tests write in the layouts the
    /// update classes read (block files: [u32 id][u32 length][u32 byte sum][data], little-endian; MVX
    /// images: the byte stream as RGB565 pixels of a bitmap).
    /// </summary>
    [Collection("Network")]
    public class UpdateTests : NetworkTest
    {
        /// <summary>
        /// Block ids for WriteBlockFile. Each file kind carries the version block plus its own ids:
        /// UVX 0x18/0x1A, MC 0x1C/0x1D and Flex 0x30 to 0x32.
        /// </summary>
        private const uint FidVersion = 0x16, FidUvxR128 = 0x18, FidUvxL128 = 0x1A, FidMcR256 = 0x1C, FidMcL256 = 0x1D,
            FidFlexC = 0x30, FidFlexSL = 0x31, FidFlexSR = 0x32;
        /// <summary>
        /// The offset in the played flash where the Flex test expects the firmware block after a
        /// send; the bitstream is expected at offset 0.
        /// </summary>
        private const int FlexFirmwareAddress = 0x128000;

        /// <summary>
        /// xunit builds a new instance for each test, so each test's folder holds only the files
        /// that test wrote and the scan in the first test sees exactly four.
        /// </summary>
        private readonly string _folder = Path.Combine(TestEnvironment.Home, "firmware-" + Guid.NewGuid().ToString("N"));

        public UpdateTests(KvmStart start) : base(start)
        {
            Directory.CreateDirectory(_folder);
        }

        [Fact]
        public void TheFileScanTellsTheImagesApartAndShowsTheirVersions()
        {
            WriteBlockFile("uvx_1.bin", (FidVersion, Ascii("1.2.3")), (FidUvxR128, Pattern(0x300, 1)), (FidUvxL128, Pattern(0x200, 2)));
            WriteBlockFile("fl_2.bin", (FidVersion, Ascii("2.10.3")), (FidFlexC, Pattern(0x300, 3)), (FidFlexSL, Pattern(0x200, 4)),
                (FidFlexSR, Pattern(0x200, 5)));
            WriteBlockFile("me4k_3.bin", (FidVersion, Ascii("3.0.1")), (FidMcR256, Pattern(0x200, 6)), (FidMcL256, Pattern(0x200, 7)));
            // The MVX version 4100 travels in each block header, and Firmware is expected to show
            // it as a plain number in front of the file name.
            WriteMvxImage("kvm_4.bmp", 4100, Pattern(300, 8), Pattern(256, 9), Pattern(1000, 10));

            // What the update page's scan does with each file of the folder.
            Dictionary<string, BaseKvmUpdate> scanned = Directory.GetFiles(_folder).ToDictionary(Path.GetFileName, f =>
                Path.GetExtension(f) == ".bmp" ? new KvmUpdate(f)
                : KvmFlexUpdate.IsValidUpdate(f) ? new KvmFlexUpdate(f)
                : KvmUVXUpdate.IsValidUVXUpdate(f) ? new KvmUVXUpdate(f)
                : (BaseKvmUpdate)new KvmMCUpdate(f));

            // Firmware is expected as "version | file name", with the version read from the
            // version block of the block files.
            Assert.Equal(BaseKvmUpdate.UpdateTarget.UVX, scanned["uvx_1.bin"].Target);
            Assert.Equal("1.2.3 | uvx_1.bin", scanned["uvx_1.bin"].Firmware);
            Assert.Equal(BaseKvmUpdate.UpdateTarget.Flex, scanned["fl_2.bin"].Target);
            Assert.Equal("2.10.3 | fl_2.bin", scanned["fl_2.bin"].Firmware);
            Assert.Equal(BaseKvmUpdate.UpdateTarget.MC, scanned["me4k_3.bin"].Target);
            Assert.Equal("3.0.1 | me4k_3.bin", scanned["me4k_3.bin"].Firmware);
            // A scalable unit reads the same file as an SC image (ScKvmExtender.CreateKvmUpdate).
            Assert.Equal("3.0.1 | me4k_3.bin", new KvmSCUpdate(Path.Combine(_folder, "me4k_3.bin")).Firmware);
            Assert.Equal(BaseKvmUpdate.UpdateTarget.MVX, scanned["kvm_4.bmp"].Target);
            Assert.Equal("4100 | kvm_4.bmp", scanned["kvm_4.bmp"].Firmware);
        }

        [Fact]
        public void ALocalUpdateWritesTheFileBlockIntoTheUvxFlash()
        {
            // The remote block is 0x10300 bytes long; the check below it expects the bytes after
            // the block, up to 0x20000, to stay 0xFF.
            byte[] remote = Pattern(0x10300, 11);
            string uvxFile = WriteBlockFile("uvx.bin", (FidVersion, Ascii("1.2.3")), (FidUvxR128, remote), (FidUvxL128, Pattern(0x200, 12)));
            string mcFile = WriteBlockFile("me4k.bin", (FidVersion, Ascii("3.0.1")), (FidMcR256, Pattern(0x200, 13)), (FidMcL256, Pattern(0x200, 14)));
            using var device = new KvmDevice();
            PlayedExtender played = device.Add(new PlayedExtender(100, ExtenderFamily.Uvx, true));
            BaseKvmExtender ext = Discover(device)[0];
            var progress = Record(ext, nameof(BaseKvmExtender.UpdateStatus), () => ext.UpdateStatus);

            // An MC file given to a UVX extender is expected to be refused at once with false,
            // before any work starts.
            Assert.False(ext.StartLocalUpdate(new KvmMCUpdate(mcFile), false));
            // Start joins its thread and hands back StartLocalUpdate's return value; the update
            // itself goes on in the background.
            Assert.True(Start(() => ext.StartLocalUpdate(new KvmUVXUpdate(uvxFile), false)));

            // The current message is passed as the assertion text, so a timeout shows the step
            // where the update stopped.
            Assert.True(WaitFor(() => ext.UpdateInfoMessage == "Update finished", 30000), ext.UpdateInfoMessage);
            Assert.True(played.Flash.Take(remote.Length).SequenceEqual(remote));
            Assert.True(played.Flash.Skip(remote.Length).Take(0x20000 - remote.Length).All(b => b == 0xFF));
            Assert.Equal(1, played.RebootCount);
            // Progress values are added from pool threads in any order, so the final 100 can come
            // after the "Update finished" message; WaitFor gives it time.
            Assert.True(WaitFor(() => progress.Contains(100), 5000));
        }

        [Fact]
        public void AFlexUpdateSendsCopiesOrDoesBoth()
        {
            byte[] bitstream = Pattern(0x400, 15);
            byte[] firmware = Pattern(0x9000, 16);
            string file = WriteBlockFile("fl.bin", (FidVersion, Ascii("2.10.3")), (FidFlexC, firmware), (FidFlexSL, Pattern(0x400, 17)),
                (FidFlexSR, bitstream));
            using var device = new KvmDevice();
            // There are three Flex extenders, one for each mode. found[mode] is paired with
            // device.Extenders[mode] by index, so discovery must list them in the order they were
            // added.
            for (byte n = 101; n <= 103; n++)
                device.Add(new PlayedExtender(n, ExtenderFamily.Flex, true));
            List<BaseKvmExtender> found = Discover(device);
            // A recorder is attached to each extender before any update starts, so no SavedVersion
            // change is missed.
            var savedVersions = found.Select(e => Record(e, nameof(BaseKvmExtender.SavedVersion), () => e.SavedVersion)).ToList();

            // Mode 0 sends, 1 copies into place, 2 does both; each starts once the one before has
            // begun.
            for (int mode = 0; mode <= 2; mode++)
            {
                BaseKvmExtender ext = found[mode];
                int m = mode;
                Assert.True(Start(() => ((BaseFlexKvmExtender)ext).StartUpdate(new KvmFlexUpdate(file), m)));
                // The next mode starts once this one reaches status 5 or finishes, so the three
                // updates run at the same time.
                Assert.True(WaitFor(() => ext.UpdateStatus >= 5 || ext.UpdateInfoMessage == "Update finished", 10000));
            }
            foreach (BaseKvmExtender ext in found)
                Assert.True(WaitFor(() => ext.UpdateInfoMessage == "Update finished", 30000), ext.Name + ": " + ext.UpdateInfoMessage);

            for (int mode = 0; mode <= 2; mode++)
            {
                PlayedExtender played = device.Extenders[mode];
                // Modes 0 and 2 send, so the bitstream, the firmware at FlexFirmwareAddress and
                // the saved version 0x0200A006 appear only on those extenders. Modes 1 and 2 copy
                // into place, and only they reboot once.
                bool sent = mode != 1;
                Assert.Equal(sent, played.Flash.Take(bitstream.Length).SequenceEqual(bitstream));
                Assert.Equal(sent, played.Flash.Skip(FlexFirmwareAddress).Take(firmware.Length).SequenceEqual(firmware));
                Assert.Equal(sent, savedVersions[mode].Contains(0x0200A006u));
                Assert.Equal(mode == 0 ? 0 : 1, played.RebootCount);
            }
        }

        [Fact]
        public void AnMvxUpdateTransfersTheBitmapBlocksAndInstallsThem()
        {
            // Block lengths that are not multiples of 100 leave short runs: the 256-byte block
            // goes out as runs of 100, 100 and 56 bytes.
            byte[] remote = Pattern(300, 18), local = Pattern(256, 19), firmware = Pattern(1000, 20);
            string file = WriteMvxImage("kvm.bmp", 4100, remote, local, firmware);
            using var device = new KvmDevice();
            PlayedExtender played = device.Add(new PlayedExtender(104, ExtenderFamily.Mx, false));
            BaseKvmExtender ext = Discover(device)[0];
            var progress = Record(ext, nameof(BaseKvmExtender.UpdateStatus), () => ext.UpdateStatus);
            var update = new KvmUpdate(file);

            // Transfer and install are separate calls. SendUpdate is expected to take progress to
            // 95, and ExecuteUpdate takes it to 100.
            Start(() => ext.SendUpdate(update));

            Assert.True(WaitFor(() => progress.Contains(95), 60000), "transfer not done");
            Assert.Equal(4100u, played.TransferredVersion);
            // These are the flash addresses where the remote, local and firmware blocks are
            // expected after the transfer, each checked over a window of 0x100000 bytes.
            uint[] addresses = { 0x100000, 0x200000, 0x400000 };
            byte[][] blocks = { remote, local, firmware };
            ICollection<byte>[] loaded = { update.GetRemoteData(), update.GetLocalData(), update.GetFirmwareData() };
            for (int i = 0; i < 3; i++)
            {
                byte[] held = played.Flash.Skip((int)addresses[i]).Take(0x100000).ToArray();
                Assert.True(held.Take(blocks[i].Length).SequenceEqual(blocks[i]));
                // The whole window must equal the decoded block, so the block KvmUpdate decodes is
                // as long as the window, bytes past the real data included.
                Assert.True(held.SequenceEqual(loaded[i]));
            }

            Start(ext.ExecuteUpdate);

            Assert.True(WaitFor(() => progress.Contains(100), 60000), "install not done");
            // After the install the local block is expected at address 0 and the firmware block at
            // 0x300000.
            Assert.True(played.Flash.Take(0x100000).SequenceEqual(update.GetLocalData()));
            Assert.True(played.Flash.Skip(0x300000).Take(0x100000).SequenceEqual(update.GetFirmwareData()));
            Assert.Equal(1, played.RebootCount);
            // Version changes only after the install ends, so it is awaited rather than read at
            // once.
            Assert.True(WaitFor(() => ext.Version == 4100, 5000));
        }

        [Fact]
        public void CopyApplicationToFactoryCopiesTheFlashAndReboots()
        {
            using var device = new KvmDevice();
            PlayedExtender played = device.Add(new PlayedExtender(105, ExtenderFamily.Mc, false));
            // The first 0x1000 bytes are filled with seeded data, so the comparison with Factory
            // shows real content was copied.
            Array.Copy(Pattern(0x1000, 21), played.Flash, 0x1000);
            BaseKvmExtender ext = Discover(device)[0];
            var progress = Record(ext, nameof(BaseKvmExtender.UpdateStatus), () => ext.UpdateStatus);

            Start(ext.StartApp2Fact);

            Assert.True(WaitFor(() => ext.UpdateInfoMessage == "Finished", 10000), ext.UpdateInfoMessage);
            Assert.True(played.Flash.SequenceEqual(played.Factory));
            Assert.Equal(1, played.RebootCount);
            Assert.True(WaitFor(() => progress.Contains(100), 5000));
        }

        [Fact]
        public void AnUpdateWhoseDeviceStopsAnsweringEndsInTheErrorCallback()
        {
            string file = WriteMvxImage("kvm.bmp", 4100, Pattern(300, 22), Pattern(256, 23), Pattern(1000, 24));
            using var device = new KvmDevice();
            PlayedExtender played = device.Add(new PlayedExtender(106, ExtenderFamily.Mx, false));
            BaseKvmExtender ext = Discover(device)[0];
            // Once progress reaches 10 the played extender stops answering, so the failure happens
            // in the middle of the transfer.
            ext.PropertyChanged += (s, e) =>
            {
                if (e.PropertyName == nameof(BaseKvmExtender.UpdateStatus) && ext.UpdateStatus >= 10)
                    played.Silent = true;
            };

            Start(() => ext.SendUpdate(new KvmUpdate(file)));

            // The null-conditional with == true keeps the wait false while no message has been set
            // yet.
            Assert.True(WaitFor(() => ext.UpdateInfoMessage?.StartsWith("Update failed") == true, 30000), ext.UpdateInfoMessage);
            Assert.True(played.Silent);
            // IsUpdating must be false after the error, so a later update can start.
            Assert.False(ext.IsUpdating);
        }

        /// <summary>
        /// Starts an update from a thread of its own, without a synchronization context: xunit's context
        /// would hold each test until every BackgroundWorker begun under it had ended (8 s after an
        /// update finishes).
        /// </summary>
        private static T Start<T>(Func<T> start)
        {
            T result = default;
            // Join blocks until the start call returns, so the caller gets its result
            // synchronously. BackgroundWorkers the call starts keep running without any
            // synchronization context.
            var thread = new Thread(() => result = start());
            thread.Start();
            thread.Join();
            return result;
        }

        private static void Start(Action start) => Start(() => { start(); return true; });

        /// <summary>Every value the property takes from now on (ProgressChanged runs on the pool, in any order).</summary>
        private static ConcurrentBag<T> Record<T>(INotifyPropertyChanged source, string property, Func<T> value)
        {
            var values = new ConcurrentBag<T>();
            // The handler reads the property's current value when the event is raised, not a value
            // passed with the event.
            source.PropertyChanged += (s, e) =>
            {
                if (e.PropertyName == property)
                    values.Add(value());
            };
            return values;
        }

        private static byte[] Ascii(string text) => Encoding.ASCII.GetBytes(text);

        private static byte[] Pattern(int length, int seed)
        {
            // A fixed seed gives the same bytes on every run, and a different seed for each block
            // keeps the blocks apart.
            var random = new Random(seed);
            var bytes = new byte[length];
            random.NextBytes(bytes);
            return bytes;
        }

        private string WriteBlockFile(string name, params (uint Id, byte[] Data)[] blocks)
        {
            string path = Path.Combine(_folder, name);
            // BinaryWriter writes each uint little-endian, which matches the block layout in the
            // class summary.
            using var writer = new BinaryWriter(File.Create(path));
            foreach (var (id, data) in blocks)
            {
                writer.Write(id);
                writer.Write((uint)data.Length);
                // The checksum is the plain sum of the data bytes as a uint; for example, the
                // bytes 1, 2, 3 give 6.
                writer.Write((uint)data.Sum(b => b));
                writer.Write(data);
            }
            return path;
        }

        /// <summary>
        /// An MVX image (target 4): remote, local and firmware block, each a 29-byte header (length at 6,
        /// padding at 10, parts at 11, version at 15, target at 23) and its bytes in runs of 100, each
        /// run followed by 2 filler bytes. The stream goes as RGB565 pixels into rows 19 down to 11,
        /// columns 36..835, of an 836x40 bitmap, and ends with 10 grey pixels.
        /// </summary>
        private string WriteMvxImage(string name, ushort version, params byte[][] blocks)
        {
            const int parts = 100, padding = 2;
            var stream = new List<byte>();
            foreach (byte[] block in blocks)
            {
                var header = new byte[29];
                // On a little-endian machine, reversing BitConverter's bytes stores the length
                // big-endian: 300 = 0x12C becomes 00 00 01 2C at offsets 6 to 9.
                BitConverter.GetBytes(block.Length).Reverse().ToArray().CopyTo(header, 6);
                header[10] = padding;
                BitConverter.GetBytes(parts).Reverse().ToArray().CopyTo(header, 11);
                // The version is stored high byte first: 4100 = 0x1004 puts 0x10 at 15 and 0x04 at
                // 16.
                header[15] = (byte)(version >> 8);
                header[16] = (byte)version;
                header[23] = 4;
                stream.AddRange(header);
                // Each run of up to 100 bytes is followed by 2 zero bytes, so a 256-byte block
                // takes 262 bytes after its header.
                for (int i = 0; i < block.Length; i += parts)
                    stream.AddRange(block.Skip(i).Take(parts).Concat(new byte[padding]));
            }
            // Each pixel carries two bytes, so an odd stream gets one zero byte. For the test
            // images, 87 header bytes plus 306, 262 and 1020 bytes of data give 1675 bytes, padded
            // to 1676 (838 pixels).
            if (stream.Count % 2 != 0)
                stream.Add(0);

            string path = Path.Combine(_folder, name);
            using var bitmap = new Bitmap(836, 40, PixelFormat.Format24bppRgb);
            int word = 0, grey = 0;
            // Rows 19 up to 11 with 800 columns each hold 7200 pixels, well above the 838 data
            // pixels plus 10 grey ones; both loops stop after the tenth grey pixel.
            for (int y = bitmap.Height - 21; y > 10 && grey < 10; y--)
            {
                for (int x = 36; x < 836 && grey < 10; x++)
                {
                    if (word < stream.Count / 2)
                    {
                        // The two bytes form a big-endian 16-bit word.
                        int w = stream[2 * word] << 8 | stream[2 * word + 1];
                        // Red's lowest bit is not part of RGB565; set, it keeps data from reading as grey.
                        bitmap.SetPixel(x, y, Color.FromArgb((w >> 8 & 0xF8) | 1, w >> 3 & 0xFC, w << 3 & 0xF8));
                        word++;
                    }
                    else
                    {
                        // Grey 128,128,128 marks the end of the stream, and ten grey pixels are
                        // written in a row.
                        bitmap.SetPixel(x, y, Color.FromArgb(128, 128, 128));
                        grey++;
                    }
                }
            }
            // BMP is saved without compression loss, so every pixel reads back exactly.
            bitmap.Save(path, ImageFormat.Bmp);
            return path;
        }
    }
}
