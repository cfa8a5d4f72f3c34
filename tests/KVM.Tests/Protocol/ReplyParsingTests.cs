/*
 * Builds reply and inform-request payloads by hand and passes them to
 * BaseControlProtocolCommand.Deserialize with a fixed source id. From writes the sub command,
 * Words appends 32-bit words, WithName a 16-byte name, and Parse returns the typed command. Each
 * test therefore lays out the fields in the exact order the parser reads them: a field moved or
 * resized in the parser shifts every later value and fails the asserts. Addresses go through Ip,
 * so the expected values are in the same uint form the parsed fields hold.
 */
using System.Collections.Generic;
using System.Linq;
using System.Net;
using KVM.Protocol.Classes;
using KVM.Protocol.ControlProtocolCommands;
using KVM.Protocol.ControlProtocolCommands.InformRequest;
using KVM.Protocol.ControlProtocolCommands.Response;
using KVM.Utilities;
using Xunit;

namespace KVM.Tests.Protocol
{
    /// <summary>
    /// Replies and inform requests as an extender sends them (the bytes from SUB on), parsed the
    /// way the manager's dispatcher parses them.
    /// </summary>
    public class ReplyParsingTests
    {
        /// <summary>
        /// Passed as source to every parse and also written into the status record, where the test
        /// expects DeviceID to equal it.
        /// </summary>
        private const ulong SourceId = 0x020000000002;

        /// <summary>A payload written big-endian, starting with the sub command.</summary>
        private static ByteStream From(ushort sub)
        {
            var s = new ByteStream();
            s.WriteUInt16(sub);
            return s;
        }

        private static ByteStream Words(ByteStream s, params uint[] words)
        {
            foreach (uint w in words)
                s.WriteUInt32(w);
            return s;
        }

        private static T Parse<T>(ByteStream s) where T : BaseControlProtocolCommand
        {
            return BaseControlProtocolCommand.Deserialize<T>(SourceId, s.GetBytes());
        }

        private static uint Ip(string ip)
        {
            return IPAddress.Parse(ip).ToUInt32();
        }

        [Fact]
        public void StatusReplyCarriesTheDeviceRecord()
        {
            var s = From(1);
            s.WriteUInt64(SourceId);
            s.WriteString("Desk 1", 16);
            Words(s, 0x2, 0, 0x440);
            // Version is written as 16 bits, 0x0102, followed by 16 zero bits; the third of the
            // next five words, 0x0103, comes back as SavedVersion.
            s.WriteUInt16(0x0102);
            s.WriteUInt16(0);
            Words(s, 0, 0, 0x0103, 0, 0);
            s.WriteUInt32(Ip("127.0.0.3"), true);

            var status = Parse<ResponseStatusCommand>(s);

            Assert.Equal(1, status.SubCommand);
            Assert.Equal(SourceId, status.DeviceID);
            Assert.Equal("Desk 1", status.Record.Name);
            Assert.Equal(0x2U, status.Record.Status);
            Assert.True(status.Record.IsRemote);
            Assert.Equal(0x0102, status.Record.Version);
            Assert.Equal(0x0103U, status.Record.SavedVersion);
            Assert.Equal(0x7F000003UL, status.Record.PartnerMac);
        }

        [Fact]
        public void SettingsStatusRepliesOfEachFamilyAreRead()
        {
            // Each family has its own layout after the name. In MC the first word is the FPGA
            // temperature, then width and height. Of the later words, 1 and 0 are read as
            // booleans, while UsbFallbackMode keeps 2 and ReceivedVideo keeps 7.
            var mcsc = Parse<ResponseGetRequestSettingsStatusMCSC>(Words(WithName(From(2), "MC"), 55, 1920, 1080, 1, 0, 1, 1, 2, 1, 0, 7));
            Assert.Equal(("MC", 55U, 1920U, 1080U), (mcsc.MyName, mcsc.FpgaTemperature, mcsc.VideoParameters.HActive, mcsc.VideoParameters.VActive));
            Assert.Equal((true, false, 2U, true, false, 7U), (mcsc.Link0CanSend, mcsc.Link1CanSend, mcsc.UsbFallbackMode, mcsc.UncompressedVideo, mcsc.LockEdid, mcsc.ReceivedVideo));

            var uvxBytes = From(2);
            // Only the UVX reply carries a 64-bit id between the sub command and the name.
            uvxBytes.WriteUInt64(0x0200000000AB);
            var uvx = Parse<ResponseGetRequestSettingsStatusUVX>(Words(WithName(uvxBytes, "UVX"), 40, 3));
            Assert.Equal(("UVX", 40U, 3U), (uvx.MyName, uvx.ExtenderTemperature, uvx.DeviceType));

            // MX has no temperature word, so width and height come straight after the name.
            var mx = Parse<ResponseGetRequestSettingsStatusMX>(Words(WithName(From(2), "MX"), 1280, 1024, 1, 0, 1, 1, 5));
            Assert.Equal(("MX", 1280U, 1024U, 5U), (mx.MyName, mx.VideoParameters.HActive, mx.VideoParameters.VActive, mx.ReceivedVideo));

            // FlexLine reads 31 words after the name: a first word, two sizes and 26 further
            // words; only the two video sizes are checked.
            var flexWords = new uint[] { 60, 1920, 1080, 1280, 720 }.Concat(Enumerable.Range(1, 26).Select(i => (uint)i)).ToArray();
            var flex = Parse<ResponseGetRequestSettingsStatusFlexLine>(Words(WithName(From(2), "Flex"), flexWords));
            Assert.Equal(("Flex", 1920U, 1080U), (flex.MyName, flex.VideoParameters.HActive, flex.VideoParameters.VActive));
            Assert.Equal((1280U, 720U), (flex.VideoParameters1.HActive, flex.VideoParameters1.VActive));
        }

        private static ByteStream WithName(ByteStream s, string name)
        {
            s.WriteString(name, 16);
            return s;
        }

        [Fact]
        public void SettingRepliesKeepTheirType()
        {
            // The key is written in a 28-byte field, followed by a zero word, the type word and
            // the raw value bytes; the type decides what kind of object SettingValue is.
            object Value(uint type, params byte[] value)
            {
                var s = From(9);
                s.WriteString(type == 4 ? "rs232_settings" : "key", 28);
                Words(s, 0, type);
                s.WriteBytes(value);
                var reply = Parse<ResponseGetRequestSetting>(s);
                Assert.Equal(type == 4 ? "rs232_settings" : "key", reply.SettingKey);
                return reply.SettingValue;
            }

            // Type 1 gives a bool; type 2 gives a uint, with bytes 0,0,1,2 making 1*256+2 = 258.
            // Type 3 gives a string ending at the first zero byte, and type 4 (with the
            // rs232_settings key) gives the two bytes that follow the word 2.
            Assert.Equal(true, Value(1, 0, 0, 0, 1));
            Assert.Equal(258U, Value(2, 0, 0, 1, 2));
            Assert.Equal("ab", Value(3, (byte)'a', (byte)'b', 0, 0));
            Assert.Equal(new byte[] { 9, 8 }, Value(4, 0, 0, 0, 2, 9, 8));
        }

        [Fact]
        public void DestinationRegisterLoginAndAckRepliesAreRead()
        {
            var destination = From(4);
            destination.WriteUInt32(1);
            destination.WriteUInt32(Ip("239.1.0.2"), true);
            Assert.Equal(Ip("239.1.0.2"), Parse<ResponseGetRequestDestinationCommand>(destination).DestinationAdress);

            // Reply to a register request: the leading 1 reads as ACK true, and the two words
            // after 19 and 2 come back as Data.
            var register = Parse<ResponseGetRequestRegisterCommand>(Words(From(5), 1, 19, 2, 0xAA, 0xBB));
            Assert.True(register.ACK);
            Assert.Equal(new uint[] { 0xAA, 0xBB }, register.Data);

            var login = From(6);
            login.WriteString("alice", 16);
            // The 16 raw bytes become HashedPassword as uppercase hex, two digits per byte, so
            // 0xA0 becomes "A0".
            login.WriteBytes(Enumerable.Range(0, 16).Select(i => (byte)(0xA0 + i)));
            var loginReply = Parse<ResponseSetRequestLoginCommand>(login);
            Assert.Equal("alice", loginReply.User);
            Assert.Equal("A0340E142F4991D7C39F7F2044B543E8", loginReply.HashedPassword);

            // The 1 reads as ACK true and the next word as the sub command that was set.
            var ack = Parse<ResponseSetRequestCommand>(Words(From(3), 1, 9));
            Assert.Equal((true, 9U), (ack.ACK, ack.SetSubCommand));
        }

        [Fact]
        public void SetupAndPreviewRepliesAreRead()
        {
            var mvc = Parse<ResponseGetRequestMvcSetup>(Words(From(10), 2, 0x0A0B0C0D, 0x01020304));
            Assert.Equal(((byte)2, Ip("10.11.12.13"), Ip("1.2.3.4")), (mvc.Id, mvc.VideoAdress, mvc.UsbDestinationAdress));

            // The VSF record mixes plain words with addresses written with the second argument
            // true. Width and height are written as words but read as ushort, and the last checked
            // field, 7, comes back as MhHostId.
            var vsf = From(0xD);
            Words(vsf, 3, 1, 10, 20, 1, 0, 0, 1920, 1080);
            vsf.WriteUInt32(Ip("239.1.0.5"), true);
            Words(vsf, 53248);
            vsf.WriteUInt32(Ip("239.1.0.6"), true);
            Words(vsf, 53251);
            vsf.WriteUInt32(0, true);
            Words(vsf, 0);
            vsf.WriteUInt32(Ip("127.0.0.7"), true);
            Words(vsf, 53253, 0x20, 3840, 2160, 44, 1, 2, 3, 4, 5, 6, 7);
            var monitor = Parse<ResponseGetRequestVsfSetup>(vsf).ScalableMonitor;
            Assert.Equal((3U, true, (ushort)1920, (ushort)1080), (monitor.Index, monitor.ShowRedFrame, monitor.Width, monitor.Height));
            Assert.Equal((Ip("239.1.0.5"), Ip("239.1.0.6"), Ip("127.0.0.7")), (monitor.VideoIp, monitor.DigitalAudioIp, monitor.UsbDestIp));
            Assert.Equal((44U, 7U), (monitor.ID, monitor.MhHostId));

            // Four 16-bit values and a 32-bit scale; the properties pair them as requested width
            // 320, width 160, requested height 240, height 120.
            var preview = From(12);
            preview.WriteUInt16(320);
            preview.WriteUInt16(160);
            preview.WriteUInt16(240);
            preview.WriteUInt16(120);
            preview.WriteUInt32(2);
            var previewReply = Parse<ResponseGetRequestPreview>(preview);
            Assert.Equal((320U, 160U, 240U, 120U, 2U), (previewReply.RequestedWidth, previewReply.Width, previewReply.RequestedHeigth, previewReply.Heigth, previewReply.Scale));
        }

        [Fact]
        public void OnScreenMenuRequestsAreRead()
        {
            var deviceList = From(2);
            Words(deviceList, 3, 4);
            deviceList.WriteString("desk", 4);
            var list = Parse<InformRequestGetDeviceListCommand>(deviceList);
            Assert.Equal((3U, "desk"), (list.PageNo, list.FilterText));

            var select = Parse<InformRequestDeviceSelectCommand>(Words(From(4), 1, 5, 2));
            Assert.Equal((1U, 5U, (byte)2), (select.PageNo, select.DeviceIndex, select.MGSIndex));

            // Share select has an optional word. With three words after the sub command, MGSIndex
            // stays 0 and the third word is AccessMode; with four, the third is MGSIndex and the
            // fourth is AccessMode.
            var shareWithoutMgs = Parse<InformRequestShareSelectCommand>(Words(From(20), 1, 5, 1));
            Assert.Equal(((byte)0, (byte)1), (shareWithoutMgs.MGSIndex, shareWithoutMgs.AccessMode));
            var shareWithMgs = Parse<InformRequestShareSelectCommand>(Words(From(20), 1, 5, 3, 2));
            Assert.Equal(((byte)3, (byte)2), (shareWithMgs.MGSIndex, shareWithMgs.AccessMode));

            Assert.Equal(0x24, Parse<InformRequestGetVirtualMachineListCommand>(Words(From(0x24), 0)).SubCommand);

            var favourite = Parse<InformRequestSetFavouriteCommand>(Words(From(8), 2, 1, 4, 1));
            Assert.Equal((2U, 1U, 4U, (byte)1), (favourite.FavNo, favourite.PageNo, favourite.DevIdx, favourite.FavMode));

            var message = From(0x39);
            // A length word of 5, then exactly five characters of text.
            message.WriteUInt32(5);
            message.WriteBigAscii("Hallo", 5);
            Assert.Equal("Hallo", Parse<InformRequestMessageFromExtenderCommand>(message).Message);

            // The 2 between the action id and the parameters matches the number of parameter words
            // that follow.
            var notify = Parse<InformRequestActionNotifyCommand>(Words(From(0x16), 1, 2, 7, 8));
            Assert.Equal(1U, notify.ActionID);
            Assert.Equal(new uint[] { 7, 8 }, notify.ActionParameters);

            var vsfSelect = From(35);
            Words(vsfSelect, 0, 1, 3, 1, 0, 0, 0, 0, 0, 1920, 1080, 0, 0);
            vsfSelect.WriteUInt32(Ip("239.1.0.6"), true);
            // Seventeen zero words complete the record; only the digital audio address is checked.
            Words(vsfSelect, new uint[17]);
            Assert.Equal(Ip("239.1.0.6"), Parse<InformRequestVsfSelectCommand>(vsfSelect).ScalableMonitor.DigitalAudioIp);
        }
    }
}
