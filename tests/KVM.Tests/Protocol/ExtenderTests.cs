using System;
using System.Diagnostics;
using System.Threading;
using KVM.Protocol;
using KVM.Protocol.Classes.Extender;
using KVM.Protocol.Classes.Extender.FlexLine;
using KVM.Protocol.Classes.Extender.MC_Scalable.MC;
using KVM.Protocol.Classes.Extender.MC_Scalable.Scalable;
using KVM.Protocol.Classes.Extender.MX;
using KVM.Protocol.Classes.Extender.UVX;
using KVM.Protocol.Commands.MVX;
using KVM.Protocol.ControlProtocolCommands;
using KVM.Protocol.ControlProtocolCommands.Response;
using KVM.Utilities;
using Xunit;

namespace KVM.Tests.Protocol
{
    /// <summary>
    /// The extenders without the network: replies handed to them as the manager would, the settings
    /// cache, the TTL timer and the family the hardware word names.
    /// </summary>
    [Collection("Network")]
    public class ExtenderTests
    {
        private static T Reply<T>(ulong id, ushort sub, Action<ByteStream> payload) where T : BaseControlProtocolCommand
        {
            var bytes = new ByteStream();
            bytes.WriteUInt16(sub);
            payload(bytes);
            return BaseControlProtocolCommand.Deserialize<T>(id, bytes.GetBytes());
        }

        internal static bool WaitFor(Func<bool> condition, int milliseconds)
        {
            var watch = Stopwatch.StartNew();
            while (!condition())
            {
                if (watch.ElapsedMilliseconds > milliseconds)
                    return false;
                Thread.Sleep(50);
            }
            return true;
        }

        [Theory]
        [InlineData(0x400u, typeof(MCBasicExtender), ProductType.MC_Basic)]
        [InlineData(0x40440u, typeof(MCSpecialExtender), ProductType.MC_Special)]
        [InlineData(0x401u, typeof(SCBasicKvmExtender), ProductType.SC_Basic)]
        [InlineData(0x10441u, typeof(SCProKvmExtender), ProductType.SC_Pro)]
        [InlineData(0x842u, typeof(UVXKvmExtender), ProductType.UVX_Fiber)]
        [InlineData(0x100u, typeof(MXKvmLocalExtender), ProductType.MX_Copper)]
        [InlineData(0x140u, typeof(MXKvmRemoteExtender), ProductType.MX_Copper)]
        [InlineData(0x01000240u, typeof(BaseFlexKvmExtender), ProductType.MasterFlex)]
        [InlineData(0x0F000200u, typeof(BaseFlexKvmExtender), ProductType.EcoFlex)]
        public void TheHardwareWordNamesFamilySideAndProduct(uint hardware, Type family, ProductType product)
        {
            bool isRemote = (hardware & 0x40) != 0;
            Type type = KvmExtenderManager.GetExtenderType(hardware, isRemote);
            Assert.Equal(family, type);

            var manager = new KvmExtenderManager();
            BaseKvmExtender ext = manager.Create(type, 0x020000000E01, isRemote, false, hardware);
            Assert.Equal(product, ext.ProductType);
            Assert.Equal(isRemote, ext.IsRemote);
            Assert.Null(KvmExtenderManager.GetExtenderType(0x40, true));
        }

        [Fact]
        public void AnMcSettingsStatusIsCopiedIntoTheSettingsAndHealthStaysBehindTheLicence()
        {
            var mc = new MCBasicExtender(false) { ExtenderID = 0x020000000F01 };
            var status = Reply<ResponseGetRequestSettingsStatusMCSC>(mc.ExtenderID, 2, s =>
            {
                s.WriteBigAscii("Desk", 16);
                // temperature, hActive, vActive, link 0/1, power 0/1, usbFallback, uncompressed, lockEdid, receivedVideo
                foreach (uint word in new uint[] { 55, 1920, 1080, 1, 1, 1, 1, 0, 1, 1, 1 })
                    s.WriteUInt32(word);
            });

            mc.HandleResponse(status);

            Assert.Equal("Desk", mc.Name);
            Assert.Equal(1920u, mc.VideoWidth);
            Assert.Equal(1080u, mc.VideoHeight);
            Assert.True(mc.LockEdid);
            Assert.True(mc.UncompressedVideo);
            Assert.Equal(1u, mc.ReceivedVideo);
            Assert.Equal(0u, mc.FpgaTemperature);
            Assert.False(mc.Link0CanSend);
        }

        [Fact]
        public void AUvxSettingsStatusNamesTheExtender()
        {
            var uvx = new UVXKvmExtender(false) { ExtenderID = 0x020000000F02 };
            var status = Reply<ResponseGetRequestSettingsStatusUVX>(uvx.ExtenderID, 2, s =>
            {
                s.WriteUInt64(uvx.ExtenderID);
                s.WriteBigAscii("Console", 16);
                s.WriteUInt32(45);
                s.WriteUInt32(0x840);
            });

            uvx.HandleResponse(status);

            Assert.Equal("Console", uvx.Name);
            Assert.Equal(0u, uvx.FpgaTemperature);
        }

        [Fact]
        public void ASettingReplyFillsTheCacheAndAWriteIsCachedAtOnce()
        {
            var mc = new MCBasicExtender(false) { ExtenderID = 0x020000000F03 };
            Assert.Equal(0u, mc.MouseSpeed);

            mc.HandleResponse(Reply<ResponseGetRequestSetting>(mc.ExtenderID, 9, s =>
            {
                s.WriteBigAscii("mouse_speed", 28);
                s.WriteUInt32(0);
                s.WriteUInt32(2);
                s.WriteUInt32(9);
            }));
            Assert.Equal(9u, mc.MouseSpeed);

            mc.KeyboardLayout = 4;
            Assert.Equal(4u, mc.KeyboardLayout);
        }

        [Fact]
        public void AnExtenderWithoutStatusTurnsInactiveAfterTheTtl()
        {
            var uvx = new UVXKvmExtender(true) { ExtenderID = 0x020000000F04 };
            var record = new CpuPingCommand { SenderMac = uvx.ExtenderID, Name = "Console", Status = 2, Hardware = 0x840, Version = 7, SavedVersion = 8 };
            uvx.HandleResponse(Reply<ResponseStatusCommand>(uvx.ExtenderID, 1, s => s.WriteBytes(record.GetBytes())));

            Assert.True(uvx.Active);
            Assert.True(uvx.IsConnected);
            Assert.Equal(7u, uvx.Version);
            Assert.Equal(8u, uvx.SavedVersion);
            Assert.True(WaitFor(() => !uvx.Active, (KvmStart.TtlSeconds + 3) * 1000));
            uvx.StopTTlTimer();
        }
    }
}
