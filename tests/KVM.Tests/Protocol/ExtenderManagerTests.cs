/*
 * Drives the extender manager end to end against played devices. Each test starts a KvmDevice stub
 * and adds played extenders at their own addresses. Discover returns the manager's objects for
 * them. The test then acts on those objects and polls with WaitFor until the played side or the
 * manager shows the expected state. The manager is the shared _manager, so the one handler
 * attached to its OnInformRequest is taken off in a finally block. Extenders loaded into a second
 * manager are removed again. Timeouts are Wait, or the TTL plus four seconds where an extender
 * must go inactive.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Runtime.CompilerServices;
using System.Text;
using System.Threading;
using KVM.Protocol;
using KVM.Protocol.Classes;
using KVM.Protocol.Classes.Extender;
using KVM.Protocol.Classes.Extender.FlexLine;
using KVM.Protocol.Classes.Extender.MC_Scalable.MC;
using KVM.Protocol.Classes.Extender.MC_Scalable.Scalable;
using KVM.Protocol.Classes.Extender.MX;
using KVM.Protocol.Classes.Extender.UVX;
using KVM.Protocol.ControlProtocolCommands.InformRequest;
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
            // The seven played extenders cover every family this test checks, on both sides. Only
            // Mc and Flex get a name, and only Flex gets a product type string.
            device.Add(new PlayedExtender(10, ExtenderFamily.Mc, false, "Desk"));
            device.Add(new PlayedExtender(11, ExtenderFamily.McSpecial, true));
            device.Add(new PlayedExtender(12, ExtenderFamily.Sc, false));
            device.Add(new PlayedExtender(13, ExtenderFamily.ScPro, true));
            device.Add(new PlayedExtender(14, ExtenderFamily.Uvx, true));
            device.Add(new PlayedExtender(15, ExtenderFamily.Mx, false));
            device.Add(new PlayedExtender(16, ExtenderFamily.Flex, true, "Screen", "MaxFlex"));
            // The families array is in the same order as the Add calls, so families[i] is the
            // class expected for the extender at index i.
            var families = new[] { typeof(MCBasicExtender), typeof(MCSpecialExtender), typeof(SCBasicKvmExtender), typeof(SCProKvmExtender),
                typeof(UVXKvmExtender), typeof(MXKvmLocalExtender), typeof(BaseFlexKvmExtender) };

            List<BaseKvmExtender> found = Discover(device);

            // The loop pairs found[i] with device.Extenders[i] and families[i], so it relies on
            // Discover returning the extenders in the order they were added.
            for (int i = 0; i < found.Count; i++)
            {
                Assert.IsType(families[i], found[i]);
                Assert.Equal(device.Extenders[i].IsRemote, found[i].IsRemote);
            }
            // Index 6 is the Flex extender added with "MaxFlex", so its ProductType must come from
            // that played value and not from the family alone.
            Assert.Equal(ProductType.MaxFlex, found[6].ProductType);
        }

        [Fact]
        public void AnExtenderTheManagerRemovesIsLetGoWithItsSettingsReader()
        {
            // The check runs once for each of three families, so each family's way of letting go
            // of its settings reader is covered.
            foreach (Type family in new[] { typeof(MCBasicExtender), typeof(MXKvmLocalExtender), typeof(BaseFlexKvmExtender) })
            {
                WeakReference removed = CreateAndRemove(family);
                // Each poll forces a full collection and runs pending finalizers before asking
                // whether the extender is still alive. The poll keeps trying for up to 5000 ms,
                // and the family name labels a failure.
                Assert.True(WaitFor(() => { GC.Collect(); GC.WaitForPendingFinalizers(); return !removed.IsAlive; }, 5000), family.Name);
            }
        }

        /// <summary>
        /// NoInlining keeps ext a local of this method only. Once the method returns, no stack slot
        /// in the test method still roots the extender, and the WeakReference can go dead.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private WeakReference CreateAndRemove(Type family)
        {
            BaseKvmExtender ext = _manager.Create(family, 0x0200000000FE, false, true, 0);
            _manager.Remove(ext);
            // Only a WeakReference leaves the method, so after Remove nothing in the test keeps
            // the extender reachable.
            return new WeakReference(ext);
        }

        [Fact]
        public void AnExtenderThatStopsAnsweringTurnsInactiveAfterTheTtl()
        {
            using var device = new KvmDevice();
            PlayedExtender played = device.Add(new PlayedExtender(20, ExtenderFamily.Uvx, false));
            BaseKvmExtender ext = Discover(device)[0];

            // From here on the played extender stops answering, so the manager only gets no status
            // replies.
            played.Silent = true;

            // The timeout is the TTL plus four seconds, in milliseconds, which gives the manager
            // time to notice the missing replies after the TTL runs out.
            Assert.True(WaitFor(() => !ext.Active, (KvmStart.TtlSeconds + 4) * 1000));
        }

        [Fact]
        public void TheAssociatedExtendersAreSavedAndLoadedBack()
        {
            using var device = new KvmDevice();
            device.Add(new PlayedExtender(22, ExtenderFamily.Mc, false, "Desk"));
            device.Add(new PlayedExtender(23, ExtenderFamily.Flex, true, "Screen", "MasterFlex"));
            List<BaseKvmExtender> found = Discover(device);

            // The shared manager writes its associated extenders. A fresh KvmExtenderManager then
            // reads them, so the values compared below can only come through the file.
            Assert.True(_manager.SaveExtendersToFile());
            var loaded = new KvmExtenderManager();
            Assert.True(loaded.LoadExtendersFromFile());

            foreach (BaseKvmExtender ext in found)
            {
                // Each saved extender is looked up by ID in the loaded manager and must come back
                // with the same class, side, hardware and name.
                BaseKvmExtender back = loaded.GetAssociatedExtender(ext.ExtenderID);
                Assert.IsType(ext.GetType(), back);
                Assert.Equal(ext.IsRemote, back.IsRemote);
                Assert.Equal(ext.Hardware, back.Hardware);
                Assert.Equal(ext.Name, back.Name);
                // A loaded extender has not answered yet, so it must start inactive.
                Assert.False(back.Active);
            }
            // The loaded manager's extenders are removed at the end so they do not outlive the
            // test.
            foreach (BaseKvmExtender ext in loaded.AllExtenders)
                loaded.Remove(ext);
        }

        /// <summary>
        /// Held is true only when the played device has the key and its value equals the given
        /// boxed value. A uint expected value must be passed as a uint (e.g. 1u), or Equals fails.
        /// </summary>
        private static bool Held(PlayedExtender played, string key, object value)
        {
            return played.Settings.TryGetValue(key, out object held) && Equals(held, value);
        }

        /// <summary>
        /// The extender settings window: what the device holds is read when the extender turns
        /// active, so the window's constructor finds it; the IP configuration and the FlexLine
        /// static partner are written to the device.
        /// </summary>
        [Fact]
        public void TheSettingsWindowFindsTheDevicesValuesAndWritesIpConfigAndTheStaticPartner()
        {
            using var device = new KvmDevice();
            PlayedExtender mcPlayed = device.Add(new PlayedExtender(25, ExtenderFamily.Mc, false));
            PlayedExtender flexPlayed = device.Add(new PlayedExtender(34, ExtenderFamily.Flex, false));
            PlayedExtender partnerPlayed = device.Add(new PlayedExtender(35, ExtenderFamily.Flex, true));
            // These values sit on the played devices before discovery, so the manager can only
            // learn them by reading them when the extenders turn active.
            mcPlayed.Settings["mouse_speed"] = 9u;
            mcPlayed.Settings["update_edid_mode"] = 3u;
            flexPlayed.Settings["shortcut_main"] = 5u;
            flexPlayed.Settings["update_edid_mode"] = 3u;
            flexPlayed.Settings["ip_config"] = 2u;
            flexPlayed.Settings["static_ip_0"] = IPAddress.Parse("10.0.0.5").ToUInt32();
            // The partner Flex holds the first Flex's address as its static partner, which the
            // manager must show as StaticPartnerAddress on found[2].
            partnerPlayed.Settings["static_partner"] = flexPlayed.Address.ToUInt32();
            // lastRead holds the tick count of the latest " GET_REQUEST 5 " line seen in the
            // device log. Interlocked keeps the 64-bit value whole between the log handler and the
            // test thread.
            long lastRead = DateTime.UtcNow.Ticks;
            device.Log += line =>
            {
                if (line.Contains(" GET_REQUEST 5 "))
                    Interlocked.Exchange(ref lastRead, DateTime.UtcNow.Ticks);
            };
            List<BaseKvmExtender> found = Discover(device);
            var mc = (MCKvmExtender)found[0];
            var flex = (BaseFlexKvmExtender)found[1];
            // The wait ends once no such request has been logged for more than one second. This
            // tells the test the reading after activation has settled before the values are
            // compared.
            Assert.True(WaitFor(() => DateTime.UtcNow.Ticks - Interlocked.Read(ref lastRead) > TimeSpan.TicksPerSecond, Wait));

            // Comparing tuples checks several read values in one assertion. For example, a stored
            // mouse_speed of 9u must appear as MouseSpeed 9.
            Assert.Equal((9u, (DDCSetting)3), (mc.MouseSpeed, mc.DDC));
            Assert.Equal((5u, (DDCSetting)3, 2u), (flex.ShortcutMain, flex.DDC, flex.IpConfig));
            Assert.Equal("10.0.0.5", flex.StaticIP0.ToString());
            // StaticIP1 was never set on the played device, so it reads back as 0.0.0.0.
            Assert.Equal("0.0.0.0", flex.StaticIP1.ToString());
            Assert.Equal(flex.ExtenderID.Value, found[2].StaticPartnerAddress.Value);

            // found[0] is the MC extender, so these writes go to mcPlayed. The check below looks
            // for the new ip_config and static_ip_0 values there, plus a save_settings_cmd key
            // showing SaveSettings reached the device.
            found[0].StaticIP0 = IPAddress.Parse("127.0.0.20");
            found[0].IpConfig = 1;
            found[0].SaveSettings();
            // Setting found[2] as partner must write the partner's address into flexPlayed's
            // static_partner.
            flex.SetStaticPartner(found[2]);

            Assert.True(WaitFor(() => Held(mcPlayed, "ip_config", 1u) && Held(mcPlayed, "static_ip_0", IPAddress.Parse("127.0.0.20").ToUInt32())
                && mcPlayed.Settings.ContainsKey("save_settings_cmd") && Held(flexPlayed, "static_partner", partnerPlayed.Address.ToUInt32()), Wait));
        }

        /// <summary>The settings window's "Get EDID": the EDID the device sends reaches the GUI's OnInformRequest.</summary>
        [Fact]
        public void GetEdidRaisesOnInformRequestWithTheDevicesEdid()
        {
            using var device = new KvmDevice();
            device.Add(new PlayedExtender(36, ExtenderFamily.Uvx, true, "Wall screen"));
            var uvx = (BaseUVXKvmExtender)Discover(device)[0];
            InformRequestEDIDCommand edid = null;
            // The handler keeps only an EDID command raised for this uvx. Other extenders known to
            // the shared manager can raise OnInformRequest too.
            EventHandler<InformRequestBaseCommand> informed = (sender, request) =>
            {
                if (sender == uvx && request is InformRequestEDIDCommand command)
                    edid = command;
            };
            _manager.OnInformRequest += informed;
            try
            {
                uvx.RequestEDID();

                Assert.True(WaitFor(() => edid != null, Wait));
            }
            finally
            {
                // The handler is removed in finally, so the shared manager does not keep calling
                // it in later tests even if the wait fails.
                _manager.OnInformRequest -= informed;
            }
            Assert.Equal(new byte[] { 0, 0xFF, 0xFF, 0xFF, 0xFF, 0xFF, 0xFF, 0 }, edid.EDID.Take(8));
            // The played extender's name "Wall screen" is 11 characters. The 13 bytes read at
            // offset 77 are that name followed by a newline and a space.
            Assert.Equal("Wall screen\n ", Encoding.ASCII.GetString(edid.EDID, 77, 13));
        }

        [Fact]
        public void TheStatusNamesTheVideoPartner()
        {
            using var device = new KvmDevice();
            device.Add(new PlayedExtender(24, ExtenderFamily.Uvx, false));
            device.Add(new PlayedExtender(32, ExtenderFamily.Uvx, true));
            List<BaseKvmExtender> found = Discover(device);

            // The remote's video channel is pointed at the address made from the local's ID. The
            // status the remote then reports must name found[1] as its video partner.
            found[0].ConnectChannelTo(KvmProtocol.GetAddressfromID(found[1].ExtenderID), DestinationChannel.VIDEO);

            Assert.True(WaitFor(() => found[0].VideoPartnerID.Value == found[1].ExtenderID.Value, Wait));
            Assert.True(found[0].IsConnected);
            // VideoPartner must resolve to the very object the manager holds for found[1], not to
            // a copy.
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
            // IsBlinking is asserted after the device shows the LED on, and it is expected to be
            // true by then.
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
            // ComTestResult has the form "answered/sent", so "7/9" gives Answered 7 and Sent 9.
            // Both helpers throw on an empty string.
            int Answered() => int.Parse(ext.ComTestResult.Split('/')[0]);
            int Sent() => int.Parse(ext.ComTestResult.Split('/')[1]);

            ext.RunComTest();
            // The Length check comes first so Answered is only parsed once a result exists.
            Assert.True(WaitFor(() => ext.ComTestResult.Length > 0 && Answered() >= 5, Wait));
            played.Silent = true;
            // After the device goes silent, requests are still sent but no longer answered, so
            // Sent must pull ahead of Answered by at least three.
            Assert.True(WaitFor(() => Sent() - Answered() >= 3, Wait));
            ext.StopComTest = true;
            // The pause lets the stop take hold. The unchanged result 300 ms later then shows the
            // test has stopped counting.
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

            // found[0] is passed in the first list and found[1] in the second, and found[1] must
            // stay out of the associated set.
            _manager.ResetAssociatedExtenders(new List<BaseKvmExtender> { found[0] }, new List<BaseKvmExtender> { found[1] });

            // The wait until found[1]'s last ping time changes proves it answered again after the
            // reset. Even with that answer, it must not be associated again, while the manager
            // still knows it.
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
            // Only the remote goes silent, so after the TTL found[1] is offline while found[0]
            // still answers.
            Assert.True(WaitFor(() => !found[1].Active, (KvmStart.TtlSeconds + 4) * 1000));

            Assert.Equal(ServiceResultType.Success, _manager.DeleteAllOfflineExtenders(true, "tester").Type);

            Assert.DoesNotContain(found[1], _manager.AllExtenders);
            // The deleted remote can no longer be found by its played ID, while found[0] is still
            // returned as the same object.
            Assert.Null(_manager.GetAssociatedExtender(remote.Id));
            Assert.Same(found[0], _manager.GetAssociatedExtender(found[0].ExtenderID));
        }
    }
}
