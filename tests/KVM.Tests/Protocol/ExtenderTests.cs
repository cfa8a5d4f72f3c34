/*
 * Tests extender classes without the network. Reply writes a 16-bit sub and a payload into a
 * ByteStream and deserializes it as the response type the extender then gets through
 * HandleResponse. The theory checks how KvmExtenderManager maps a hardware word to a class and
 * product. WaitFor, the polling helper, is also used by the other test files through using static.
 */
using System;
using System.Diagnostics;
using System.Threading;
using KVM.Protocol;
using KVM.Protocol.Classes.Extender;
using KVM.Protocol.Classes.Extender.MC_Scalable.MC;
using KVM.Protocol.Classes.Extender.MX;
using KVM.Protocol.Classes.Extender.UVX;
using KVM.Protocol.ControlProtocolCommands;
using KVM.Protocol.ControlProtocolCommands.Response;
using KVM.Utilities;
using Xunit;

namespace KVM.Tests.Protocol
{
    /// <summary>
    /// The extenders without the network: a reply handed to them as the manager would, and the
    /// family the hardware word names.
    /// </summary>
    [Collection("Network")]
    public class ExtenderTests
    {
        /// <summary>
        /// The sub goes first in the bytes Deserialize reads, while the extender id is passed
        /// alongside rather than inside them.
        /// </summary>
        private static T Reply<T>(ulong id, ushort sub, Action<ByteStream> payload) where T : BaseControlProtocolCommand
        {
            var bytes = new ByteStream();
            bytes.WriteUInt16(sub);
            payload(bytes);
            return BaseControlProtocolCommand.Deserialize<T>(id, bytes.GetBytes());
        }

        /// <summary>
        /// Checks the condition before any sleep, so a condition that is already true returns at
        /// once. Otherwise it polls every 50 ms and returns false once more than the given
        /// milliseconds have passed, so a wait can overrun by up to one sleep plus one condition
        /// call.
        /// </summary>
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

        /// <summary>
        /// The families and sides the search test (ExtenderManagerTests) does not play: a fiber UVX
        /// and an MX remote; and a hardware word of no family.
        /// </summary>
        [Theory]
        [InlineData(0x842u, typeof(UVXKvmExtender), ProductType.UVX_Fiber)]
        [InlineData(0x140u, typeof(MXKvmRemoteExtender), ProductType.MX_Copper)]
        public void TheHardwareWordNamesFamilySideAndProduct(uint hardware, Type family, ProductType product)
        {
            // Both words have bit 0x40 set (0x842 = 0x800 + 0x40 + 0x2, and 0x140 = 0x100 + 0x40),
            // so both cases are treated as remote.
            bool isRemote = (hardware & 0x40) != 0;
            Type type = KvmExtenderManager.GetExtenderType(hardware, isRemote);
            Assert.Equal(family, type);

            var manager = new KvmExtenderManager();
            BaseKvmExtender ext = manager.Create(type, 0x020000000E01, isRemote, false, hardware);
            Assert.Equal(product, ext.ProductType);
            Assert.Equal(isRemote, ext.IsRemote);
            // The remote bit on its own names no family, so no type comes back.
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
            // A temperature of 55 and a link 0 value of 1 are sent, yet FpgaTemperature stays 0
            // and Link0CanSend stays false, so these health fields are not taken from this reply.
            Assert.Equal(0u, mc.FpgaTemperature);
            Assert.False(mc.Link0CanSend);
        }
    }
}
