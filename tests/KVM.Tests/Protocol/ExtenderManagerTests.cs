using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using KVM.Protocol;
using KVM.Protocol.Classes.Extender;
using KVM.Protocol.Classes.Extender.FlexLine;
using KVM.Protocol.Classes.Extender.MC_Scalable.MC;
using KVM.Protocol.Classes.Extender.MC_Scalable.Scalable;
using KVM.Protocol.Classes.Extender.MX;
using KVM.Protocol.Classes.Extender.UVX;
using KVM.Protocol.EnumCollection;
using KVM.Stubs;
using Xunit;
using static KVM.Tests.Protocol.ExtenderTests;

namespace KVM.Tests.Protocol
{
    /// <summary>
    /// The manager's jobs against extenders played by stubs/KvmDevice on loopback. Each test plays
    /// its own extenders (its own 127.0.0.N), so the extenders the shared manager already knows do
    /// not get in the way; the manager forgets them after the test.
    /// </summary>
    [Collection("Network")]
    public class ExtenderManagerTests : NetworkTest
    {


        public ExtenderManagerTests(KvmStart start) : base(start)
        {
        }

        [Fact]
        public void SearchingFindsEveryPlayedExtenderAsItsFamilyAndSide()
        {
            using var device = new KvmDevice();
            device.Add(new PlayedExtender(10, ExtenderFamily.Mc, false, "Desk"));
            device.Add(new PlayedExtender(11, ExtenderFamily.McSpecial, true));
            device.Add(new PlayedExtender(12, ExtenderFamily.Sc, false));
            device.Add(new PlayedExtender(13, ExtenderFamily.ScPro, true));
            device.Add(new PlayedExtender(14, ExtenderFamily.Uvx, true));
            device.Add(new PlayedExtender(15, ExtenderFamily.Mx, false));
            device.Add(new PlayedExtender(16, ExtenderFamily.Flex, true, "Screen", "MaxFlex"));
            var families = new[] { typeof(MCBasicExtender), typeof(MCSpecialExtender), typeof(SCBasicKvmExtender), typeof(SCProKvmExtender),
                typeof(UVXKvmExtender), typeof(MXKvmLocalExtender), typeof(BaseFlexKvmExtender) };

            List<BaseKvmExtender> found = Discover(device);

            for (int i = 0; i < found.Count; i++)
            {
                Assert.IsType(families[i], found[i]);
                Assert.Equal(device.Extenders[i].IsRemote, found[i].IsRemote);
            }
            Assert.Equal(ProductType.MaxFlex, found[6].ProductType);
        }

        [Fact]
        public void AnExtenderThatStopsAnsweringTurnsInactiveAfterTheTtl()
        {
            using var device = new KvmDevice();
            PlayedExtender played = device.Add(new PlayedExtender(20, ExtenderFamily.Uvx, false));
            BaseKvmExtender ext = Discover(device)[0];

            played.Silent = true;

            Assert.True(WaitFor(() => !ext.Active, (KvmStart.TtlSeconds + 4) * 1000));
        }

        [Fact]
        public void TheAssociatedExtendersAreSavedAndLoadedBack()
        {
            using var device = new KvmDevice();
            device.Add(new PlayedExtender(22, ExtenderFamily.Mc, false, "Desk"));
            device.Add(new PlayedExtender(23, ExtenderFamily.Flex, true, "Screen", "MasterFlex"));
            List<BaseKvmExtender> found = Discover(device);

            Assert.True(_manager.SaveExtendersToFile());
            var loaded = new KvmExtenderManager();
            Assert.True(loaded.LoadExtendersFromFile());

            foreach (BaseKvmExtender ext in found)
            {
                BaseKvmExtender back = loaded.GetAssociatedExtender(ext.ExtenderID);
                Assert.IsType(ext.GetType(), back);
                Assert.Equal(ext.IsRemote, back.IsRemote);
                Assert.Equal(ext.Hardware, back.Hardware);
                Assert.Equal(ext.Name, back.Name);
                Assert.False(back.Active);
            }
            foreach (BaseKvmExtender ext in loaded.AllExtenders)
                loaded.Remove(ext);
        }

        [Fact]
        public void ASettingIsReadFromTheDeviceAndOneWrittenIsHeldByIt()
        {
            using var device = new KvmDevice();
            PlayedExtender played = device.Add(new PlayedExtender(25, ExtenderFamily.Mc, false));
            played.Settings["mouse_speed"] = 9u;
            var ext = (MCKvmExtender)Discover(device)[0];

            Assert.True(WaitFor(() => ext.MouseSpeed == 9, Wait));

            ext.KeyboardLayout = 3;
            Assert.True(WaitFor(() => played.Settings.TryGetValue("keyboard_locale", out object v) && Equals(v, 3u), Wait));
        }

        [Fact]
        public void TheStatusNamesTheVideoPartner()
        {
            using var device = new KvmDevice();
            device.Add(new PlayedExtender(24, ExtenderFamily.Uvx, false));
            device.Add(new PlayedExtender(32, ExtenderFamily.Uvx, true));
            List<BaseKvmExtender> found = Discover(device);

            found[0].ConnectChannelTo(KvmProtocol.GetAddressfromID(found[1].ExtenderID), DestinationChannel.VIDEO);

            Assert.True(WaitFor(() => found[0].VideoPartnerID.Value == found[1].ExtenderID.Value, Wait));
            Assert.True(found[0].IsConnected);
            Assert.Same(found[1], found[0].VideoPartner);
        }

        [Fact]
        public void TheLedGoesOnAndOff()
        {
            using var device = new KvmDevice();
            PlayedExtender played = device.Add(new PlayedExtender(26, ExtenderFamily.Flex, false));
            BaseKvmExtender ext = Discover(device)[0];

            ext.SendNotifyLedCommand(true);
            Assert.True(WaitFor(() => played.LedOn, Wait));
            Assert.True(ext.IsBlinking);

            ext.SendNotifyLedCommand(false);
            Assert.True(WaitFor(() => !played.LedOn, Wait));
        }

        /// <summary>The settings page's communication test: answered/sent status requests.</summary>
        [Fact]
        public void TheComTestCountsTheStatusRequestsTheExtenderAnswersUntilStopped()
        {
            using var device = new KvmDevice();
            PlayedExtender played = device.Add(new PlayedExtender(33, ExtenderFamily.Mc, false));
            BaseKvmExtender ext = Discover(device)[0];
            int Answered() => int.Parse(ext.ComTestResult.Split('/')[0]);
            int Sent() => int.Parse(ext.ComTestResult.Split('/')[1]);

            ext.RunComTest();
            Assert.True(WaitFor(() => ext.ComTestResult.Length > 0 && Answered() >= 5, Wait));
            played.Silent = true;
            Assert.True(WaitFor(() => Sent() - Answered() >= 3, Wait));
            ext.StopComTest = true;
            Thread.Sleep(300);
            string stopped = ext.ComTestResult;
            Thread.Sleep(300);

            Assert.Equal(stopped, ext.ComTestResult);
        }

        [Fact]
        public void ARebootReachesTheDevice()
        {
            using var device = new KvmDevice();
            PlayedExtender played = device.Add(new PlayedExtender(27, ExtenderFamily.Sc, true));
            BaseKvmExtender ext = Discover(device)[0];

            Assert.True(ext.Reboot());

            Assert.True(WaitFor(() => played.RebootCount == 1, Wait));
        }

        [Fact]
        public void ResetAssociatedExtendersKeepsTheOthersOutAlsoWhenTheyAnswer()
        {
            using var device = new KvmDevice();
            device.Add(new PlayedExtender(28, ExtenderFamily.Uvx, false));
            device.Add(new PlayedExtender(29, ExtenderFamily.Uvx, true));
            List<BaseKvmExtender> found = Discover(device);

            _manager.ResetAssociatedExtenders(new List<BaseKvmExtender> { found[0] }, new List<BaseKvmExtender> { found[1] });

            DateTime? lastStatus = found[1].LastPingReceived;
            Assert.True(WaitFor(() => found[1].LastPingReceived != lastStatus, Wait));
            Assert.Contains(found[0], _manager.AssociatedExtenders);
            Assert.DoesNotContain(found[1], _manager.AssociatedExtenders);
            Assert.Contains(found[1], _manager.AllExtenders);
        }

        [Fact]
        public void DeletingTheOfflineExtendersOfOneSideKeepsTheOthers()
        {
            using var device = new KvmDevice();
            device.Add(new PlayedExtender(30, ExtenderFamily.Mc, false));
            PlayedExtender remote = device.Add(new PlayedExtender(31, ExtenderFamily.Mc, true));
            List<BaseKvmExtender> found = Discover(device);
            remote.Silent = true;
            Assert.True(WaitFor(() => !found[1].Active, (KvmStart.TtlSeconds + 4) * 1000));

            Assert.Equal(ServiceResultType.Success, _manager.DeleteAllOfflineExtenders(true, "tester").Type);

            Assert.DoesNotContain(found[1], _manager.AllExtenders);
            Assert.Null(_manager.GetAssociatedExtender(remote.Id));
            Assert.Same(found[0], _manager.GetAssociatedExtender(found[0].ExtenderID));
        }
    }
}
