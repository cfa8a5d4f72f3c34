/*
 * Checks the byte layout of commands built by KvmProtocol.S_UVXCommandFactory. Payload verifies
 * the 20-byte header of each command and hands back the rest, which is compared with an expected
 * body assembled from Be words, NUL-padded Text fields and raw bytes. Across these tests, CMD 0x80
 * goes with get requests, 0x81 with set requests and 0x82 with inform requests. Tests whose bodies
 * include the PC address first set PCIPAdress to PcAddress inside TestEnvironment.KeepSettings.
 */
using System.Linq;
using System.Text;
using KVM.Protocol;
using KVM.Protocol.Classes.Features;
using KVM.Protocol.Commands.UVX;
using KVM.Protocol.EnumCollection;
using KVM.Utilities;
using Xunit;

namespace KVM.Tests.Protocol
{
    /// <summary>
    /// Commands built through the program's command factory, compared with the bytes written out
    /// here: the 20-byte header, CMD, SUB and the fields.
    /// </summary>
    public class CommandFactoryTests
    {
        private const uint PcAddress = 0x0100007F;

        private static byte[] Be(params uint[] words)
        {
            // Writes each word most significant byte first: Be(19, 2) gives 00 00 00 13 00 00 00
            // 02.
            return words.SelectMany(w => new[] { (byte)(w >> 24), (byte)(w >> 16), (byte)(w >> 8), (byte)w }).ToArray();
        }

        private static byte[] Text(string s, int length)
        {
            // PadRight fills to the given length with NULs but never shortens, and ASCII encoding
            // turns any non-ASCII character into '?'.
            return Encoding.ASCII.GetBytes(s.PadRight(length, '\0'));
        }

        /// <summary>
        /// Checks the header of a wrapped command and gives back its payload.
        /// </summary>
        private static byte[] Payload(ITransceiveable command, ushort cmd, ushort sub)
        {
            byte[] bytes = command.GetBytes().ToArray();
            // The cast means only UVXControlProtocolCommand instances can be checked here.
            ushort packetId = ((UVXControlProtocolCommand)command).PacketId;
            // The header length is counted in 32-bit words, and only its low byte is checked: an
            // 8-byte body makes a 28-byte command, words = 2, and byte 3 must be 7. The packet id
            // goes big-endian into bytes 4 and 5, CMD goes into byte 17, and SUB goes big-endian
            // into bytes 18 and 19.
            int words = (bytes.Length - 20) / 4;
            var header = new byte[] { 0, 0, 0, (byte)(5 + words), (byte)(packetId >> 8), (byte)packetId, 0, 0x10,
                0, 0, 0, 0, 0x01, 0x11, 0x11, 0x11, 0, (byte)cmd, (byte)(sub >> 8), (byte)sub };
            Assert.Equal(header, bytes.Take(20));
            return bytes.Skip(20).ToArray();
        }

        [Fact]
        public void GetRequestsAreFramed()
        {
            using (TestEnvironment.KeepSettings())
            {
                GlobalSettings.Current.PCIPAdress = PcAddress;
                var f = KvmProtocol.S_UVXCommandFactory;

                Assert.Equal(Be(0, PcAddress), Payload(f.MakeGetRequestStatusCommand(), 0x80, 1));
                Assert.Equal(Be(0, PcAddress), Payload(f.MakeGetRequestSettingsStatusCommand(), 0x80, 9));
                Assert.Equal(Text("my_name", 32), Payload(f.MakeGetRequestSettingCommand("my_name"), 0x80, 5));
                Assert.Equal(Be(19, 2), Payload(f.MakeGetRequestRegisterCommand(19, 2), 0x80, 3));
                Assert.Equal(Be((uint)DestinationChannel.ALL), Payload(f.MakeGetRequestDestinationCommand(), 0x80, 2));
                // Preview width and height go out as two 16-bit big-endian fields sharing one
                // word, so 320 becomes 01 40 and 240 becomes 00 F0; the final 0 argument adds no
                // bytes.
                Assert.Equal(Be(7, 8, 16).Concat(new byte[] { 0x01, 0x40, 0x00, 0xF0 }).Concat(Be(100)),
                    Payload(f.MakeGetRequestPreviewCommand(7, 8, 16, 320, 240, 100, 0), 0x80, 4));
            }
        }

        [Fact]
        public void SetRequestsAreFramed()
        {
            var f = KvmProtocol.S_UVXCommandFactory;

            Assert.Equal(Text("led_identify_enable", 28).Concat(Be(0, 1, 1)), Payload(f.MakeLedCommand(true), 0x81, 9));
            Assert.Equal(Text("usb_send_string", 28).Concat(Be(0, 3)).Concat(Text("ab", 4)), Payload(f.MakeUSBSendStringCommand("ab"), 0x81, 9));
            // Take(4) keeps only the channel word, 3, for VIDEO | USB. The address then appears as
            // 127, 0, 0, 3, least significant byte first unlike the Be words, and the port 53248
            // follows as an ordinary word.
            Assert.Equal(Be(3, 0x0300007F, 53248).Take(4).Concat(new byte[] { 127, 0, 0, 3 }).Concat(Be(53248)),
                Payload(f.MakeSetRequestDestinationCommand(0x0300007F, DestinationChannel.VIDEO | DestinationChannel.USB, 53248), 0x81, 2));
            Assert.Equal(Be(19, 1, 7), Payload(f.MakeSetRequestRegisterCommand(19, 1, new uint[] { 7 }), 0x81, 3));
            Assert.Equal(Be(0, 2, 2).Concat(Text("Desk", 8)).Concat(Text("Lab", 8)),
                Payload(f.MakeSetRequestDeviceListCommand(0, 2, 2, new[] { "Desk", "Lab" }, 8), 0x81, 4));
            // The share list's single access byte, 2, is padded with zeros to a full word after
            // the names.
            Assert.Equal(Be(1, 1, 1).Concat(Text("Desk", 8)).Concat(new byte[] { 2, 0, 0, 0 }),
                Payload(f.MakeSetRequestShareListCommand(1, 1, 1, new[] { "Desk" }, 8, new byte[] { 2 }), 0x81, 8));
            Assert.Equal(Be(0, 1, 1).Concat(Text("alice", 8)), Payload(f.MakeSetRequestUserListCommand(0, 1, 1, new[] { "alice" }, 8), 0x81, 6));
            Assert.Equal(Be(1).Concat(Text("alice", 16)), Payload(f.MakeSetRequestLoginCommand(true, "alice"), 0x81, 5));
            Assert.Equal(Be((uint)SetRequestMessageType.INFO, 5, 2).Concat(Text("hi", 4)),
                Payload(f.MakeSetRequestMessageCommand(SetRequestMessageType.INFO, "hi", 5), 0x81, 7));
            // Text would encode ü as '?', so the expected body replaces that byte with 0xFC, the
            // single byte the factory must write; the leading word is 3 for the three characters.
            Assert.Equal(Be(3).Concat(Text("Grü", 4).Select((b, i) => i == 2 ? (byte)0xFC : b)),
                Payload(f.MakeSetRequestExtenderMessageCommand("Grü"), 0x81, 15));
        }

        [Fact]
        public void SetupRequestsAreFramed()
        {
            var f = KvmProtocol.S_UVXCommandFactory;

            var vmon = new VirtualMonitor { id = 2, active = 1, X = 10, Y = 20, W = 1920, H = 1080, monitor_mac = 0x0300007F, usb_dst_ip = 0x0400007F, ExtenderType = ExtenderTypes.Undefined };
            // Addresses again appear least significant byte first. VirtualMonitor.id, 2, is
            // written after the extender type, while the first word is the 5 passed to the
            // factory.
            Assert.Equal(Be(5, 1, 10, 20, 1920, 1080).Concat(new byte[] { 127, 0, 0, 3 }).Concat(Be(0xD000)).Concat(new byte[] { 127, 0, 0, 4 })
                .Concat(Be((uint)ExtenderTypes.Undefined, 2, 0, 0, 0, 0)), Payload(f.MakeSetRequestMGSSetupCommand(5, vmon, true), 0x81, 0x0B));
            Assert.Equal(Be(5), Payload(f.MakeGetRequestMGSSetupCommand(5), 0x80, 7));

            Assert.Equal(Be(1).Concat(new byte[] { 239, 1, 0, 2 }).Concat(Be(0xD000)).Concat(new byte[] { 127, 0, 0, 4 }).Concat(Be(0)),
                Payload(f.MakeSetRequestMVCSetupCommand(1, 0x020001EF, 0x0400007F), 0x81, 0x0A));
            Assert.Equal(Be(1), Payload(f.MakeGetRequestMVCSetupCommand(1), 0x80, 6));

            var monitor = new ScalableMonitor { Index = 3, ShowRedFrame = true, Width = 1920, Height = 1080, VideoIp = 0x050001EF, VideoPort = (ushort)UDPPort.Video0, ID = 9, DeviceType = 1 };
            byte[] vsf = Payload(f.MakeSetRequestVsfSetupCommand(monitor), 0x81, 12);
            // The VSF body is 29 words. Only the first eleven, word 20 (the monitor ID) and word
            // 28 (DeviceType) are checked, and the port word shows UDPPort.Video0 written as
            // 53248.
            Assert.Equal(29 * 4, vsf.Length);
            Assert.Equal(Be(3, 1, 0, 0, 0, 0, 0, 1920, 1080).Concat(new byte[] { 239, 1, 0, 5 }).Concat(Be(53248)), vsf.Take(44));
            Assert.Equal(Be(9), vsf.Skip(20 * 4).Take(4));
            Assert.Equal(Be(1), vsf.Skip(28 * 4));
            Assert.Equal(Be(3), Payload(f.MakeSetRequestVsfSetupResetCommand(3), 0x81, 14));
            Assert.Equal(Be(3), Payload(f.MakeGetRequestVsfSetupCommand(3), 0x80, 8));
        }

        [Fact]
        public void InformAndLegacyCommandsAreFramed()
        {
            using (TestEnvironment.KeepSettings())
            {
                GlobalSettings.Current.PCIPAdress = PcAddress;
                var f = KvmProtocol.S_UVXCommandFactory;

                Assert.Equal(Be((uint)UpdateHDRType.UPDATE_HDR_BEGIN_REQ, 4),
                    Payload(f.MakeInformRequestLocalUpdateCommand(UpdateHDRType.UPDATE_HDR_BEGIN_REQ, 4), 0x82, 0x0F));
                byte[] edid = Enumerable.Range(0, 128).Select(i => (byte)i).ToArray();
                // An EDID of bytes 0 to 127 comes out with each 4-byte group reversed, as its
                // first eight bytes show.
                Assert.Equal(new byte[] { 3, 2, 1, 0, 7, 6, 5, 4 },
                    Payload(f.MakeInformRequestEDIDCommand(edid), 0x82, 0x0A).Take(8));
                Assert.Equal(Be(0, PcAddress), Payload(f.MakeInformRequestActiveManagerRunningCommand(), 0x82, 55));
                // Reboot uses CMD 0xFD and, like the active-manager notice, carries a zero word
                // followed by the PC address.
                Assert.Equal(Be(0, PcAddress), Payload(f.MakeRebootCommand(), 0xFD, 0x2F));
            }
        }
    }
}
