/*
 * Covers the feature layer over discovered extenders: extender groups, multihead groups, mouse
 * glide and switch layouts, scalable windows, and scenarios. Each test plays its extenders on a
 * KvmDevice and discovers them. It then sets up a feature through the static or shared managers
 * and checks three things: what the played devices hold, what a freshly loaded manager reads back
 * from storage, and what is cleared on reset or delete. HoldConnection is the shared check for a
 * complete local-to-remote connection, and Address turns an extender's ID into the numeric address
 * the layouts use.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Threading;
using KVM.Protocol;
using KVM.Protocol.Classes;
using KVM.Protocol.Classes.Extender;
using KVM.Protocol.Classes.Extender.MC_Scalable.Scalable;
using KVM.Protocol.Classes.Features;
using KVM.Protocol.EnumCollection;
using KVM.Stubs;
using Newtonsoft.Json;
using Xunit;
using static KVM.Tests.Protocol.ExtenderTests;

namespace KVM.Tests.Protocol
{
    /// <summary>
    /// Extender groups, multihead groups, mouse glide and switch, scalable windows and scenarios,
    /// against extenders played by stubs/KvmDevice: what the devices hold, what is stored, and what
    /// is loaded back.
    /// </summary>
    [Collection("Network")]
    public class FeatureTests : NetworkTest
    {
        /// <summary>
        /// The channels are kept as uint because the played devices' GetDestination takes the
        /// channel as a uint.
        /// </summary>
        private const uint Video = (uint)DestinationChannel.VIDEO, Usb = (uint)DestinationChannel.USB, Mgs = (uint)DestinationChannel.MGS;


        public FeatureTests(KvmStart start) : base(start)
        {
        }

        /// <summary>
        /// The remote shows the local's group and sends USB to the local, the local sends USB to
        /// the remote.
        /// </summary>
        private static bool HoldConnection(PlayedExtender local, PlayedExtender remote, BaseKvmExtender localExtender)
        {
            // The local has no multicast group until a connection has been set up. In that case
            // the check returns false so WaitFor keeps polling.
            IPAddress group = localExtender.MulticastGroup?.McAddress;
            // Video on both sides goes to the local's group, while USB goes crosswise: each side's
            // USB destination is the other side's address.
            return group != null && group.Equals(local.GetDestination(Video)) && group.Equals(remote.GetDestination(Video))
                && remote.Address.Equals(local.GetDestination(Usb)) && local.Address.Equals(remote.GetDestination(Usb));
        }

        private static uint Address(IKvmExtender extender)
        {
            return KvmProtocol.GetAddressfromID(extender.ExtenderID);
        }

        [Fact]
        public void ExtenderGroupsAreSavedAndLoadedBackWithASubgroupAndTheirExtenders()
        {
            const string file = "extender_groups.xml";
            using var device = new KvmDevice();
            device.Add(new PlayedExtender(101, ExtenderFamily.Mc, false));
            device.Add(new PlayedExtender(102, ExtenderFamily.Mc, true));
            device.Add(new PlayedExtender(103, ExtenderFamily.Sc, true));
            List<BaseKvmExtender> found = Discover(device);
            var building = new ExtenderGroup("Building", null);
            var floor = new ExtenderGroup("Floor", building);
            var old = new ExtenderGroup("Old", building);
            // Building is a root with Floor and Old as children, all registered with the static
            // group list.
            new[] { building, floor, old }.ToList().ForEach(ExtenderGroup.AddExtenderGroup);
            building.AddExtenderToGroup(found[0]);
            floor.AddExtenderToGroup(found[1]);
            floor.AddExtenderToGroup(found[2]);
            // The GUI edits a copy and puts it in place of the group.
            var edited = (ExtenderGroup)floor.Clone();
            edited.Name = "First floor";
            // The edited clone takes the original Floor's place. The moved clone of Old loses its
            // parent, which is why building then has exactly one child, the edited one.
            ExtenderGroup.UpdateExtenderGroup(edited);
            var moved = (ExtenderGroup)old.Clone();
            moved.ParentExtenderGroupObject = null;
            ExtenderGroup.UpdateExtenderGroup(moved);
            Assert.Same(edited, building.ChildExtenderGroups.Single());
            // Old is deleted before saving, so it must be missing after the load.
            ExtenderGroup.DeleteExtenderGroup(moved);

            Assert.True(ExtenderGroup.SaveExtenderGroups(GlobalSettings.BaseFolderPath, file));
            Assert.True(ExtenderGroup.LoadExtenderGroups(GlobalSettings.BaseFolderPath, file));

            // After the load, the root is a new object found by the building's ID. Its subgroup
            // must keep Floor's ID, carry the edited name, and point back to the new root.
            ExtenderGroup root = ExtenderGroup.GetAllExtenderGroups(true).Single(g => g.ID == building.ID);
            ExtenderGroup sub = root.ChildExtenderGroups.Single();
            Assert.NotSame(building, root);
            Assert.Equal((floor.ID, "First floor"), (sub.ID, sub.Name));
            Assert.Same(root, sub.ParentExtenderGroupObject);
            // The groups' extenders are matched with the discovered objects, so loading links them
            // back to the extenders the manager already holds.
            Assert.Equal(new IKvmExtender[] { found[0] }, root.Extenders);
            Assert.Equal(new IKvmExtender[] { found[1], found[2] }, sub.Extenders);
            Assert.DoesNotContain(ExtenderGroup.GetAllExtenderGroups(), g => g.ID == old.ID);
        }

        [Fact]
        public void AMultiheadGroupStoredAndReloadedConnectsAndDisconnectsHeadByHead()
        {
            using var device = new KvmDevice();
            PlayedExtender[] played =
            {
                device.Add(new PlayedExtender(104, ExtenderFamily.Mc, false)),
                device.Add(new PlayedExtender(105, ExtenderFamily.Mc, false)),
                device.Add(new PlayedExtender(106, ExtenderFamily.Mc, true)),
                device.Add(new PlayedExtender(107, ExtenderFamily.Mc, true))
            };
            List<BaseKvmExtender> found = Discover(device);
            var desk = new MultiheadGroup { ID = Guid.NewGuid(), Name = "Desk", Type = MultiheadGroup.MultiheadGroupType.Local };
            var wall = new MultiheadGroup { ID = Guid.NewGuid(), Name = "Wall", Type = MultiheadGroup.MultiheadGroupType.Remote };
            // Wall gets its heads in reverse discovery order: found[3] is head 1 and found[2] is
            // head 2. Head 1 of Desk must then pair with found[3], and head 2 with found[2].
            found[0].SetMultiheadGroup(desk, 1);
            found[1].SetMultiheadGroup(desk, 2);
            found[3].SetMultiheadGroup(wall, 1);
            found[2].SetMultiheadGroup(wall, 2);
            MultiheadGroup.Add(desk);
            MultiheadGroup.Add(wall);
            // The in-memory setup is cleared and no extender is multihead any more. The groups and
            // indexes seen after LoadAllFromDatabase can therefore only come from storage.
            MultiheadGroup.ClearAllConfigurations();
            Assert.All(found, ext => Assert.False(ext.IsMultihead));

            MultiheadGroup.LoadAllFromDatabase();

            MultiheadGroup wallBack = MultiheadGroup.GetMultiHeadGroupByID(wall.ID);
            Assert.Equal(("Wall", MultiheadGroup.MultiheadGroupType.Remote, 2), (wallBack.Name, wallBack.Type, wallBack.Extenders.Count));
            Assert.Equal(new[] { (wallBack, 1), (wallBack, 2) }, new[] { found[3], found[2] }.Select(ext => (ext.MultiheadGroup, ext.MultiheadGroupIndex)));
            // found[0], head 1 of Desk, is expected as the group's master after the reload.
            Assert.Same(found[0], MultiheadGroup.GetMultiHeadGroupByID(desk.ID).GetMaster());

            // Connecting only the master must connect every head to the head with the same index
            // on the other side, as the two HoldConnection checks show.
            found[0].DoConnect(found[3]);

            Assert.True(WaitFor(() => HoldConnection(played[0], played[3], found[0]) && HoldConnection(played[1], played[2], found[1]), Wait));
            Assert.True(WaitFor(() => found[2].VideoPartnerID.Value == found[1].ExtenderID.Value && found[3].IsConnected, Wait));

            found[0].Disconnect(true);

            // Disconnecting the master must clear both remotes' video and USB destinations, not
            // only those of the one it was connected to.
            Assert.True(WaitFor(() => played.Skip(2).All(p => p.GetDestination(Video) == null && p.GetDestination(Usb) == null), Wait));
            Assert.True(WaitFor(() => !found[2].IsConnected && !found[3].IsConnected, Wait));
            // Both groups are deleted again so they do not stay in the store that later tests load
            // from.
            MultiheadGroup.Delete(wallBack);
            MultiheadGroup.Delete(MultiheadGroup.GetMultiHeadGroupByID(desk.ID));
        }

        [Fact]
        public void AnMgsLayoutIsStoredSentToEachExtenderReadBackAndDeleted()
        {
            using var device = new KvmDevice();
            PlayedExtender first = device.Add(new PlayedExtender(108, ExtenderFamily.Mc, true));
            PlayedExtender second = device.Add(new PlayedExtender(109, ExtenderFamily.Mc, true));
            List<BaseKvmExtender> found = Discover(device);
            var conf = new MgsConfig("Desk");
            // The first monitor is the one with USB. Each monitor's monitor_mac is the numeric
            // address of its own extender.
            conf.ConfiguredVirtualMonitors.Add(new VirtualMonitor((IMouseGlideNSwitchExtender)found[0], true) { id = 0, active = 1, W = 1920, H = 1080, monitor_mac = Address(found[0]) });
            conf.ConfiguredVirtualMonitors.Add(new VirtualMonitor((IMouseGlideNSwitchExtender)found[1]) { id = 1, active = 1, X = 1920, W = 1920, H = 1080, monitor_mac = Address(found[1]) });
            MgsConfigManager manager = KvmProtocol.MgsConfigManager;

            manager.AddMGSConfiguration(conf);

            // A separate MgsConfigManager reads from storage, so the compared layout can only come
            // from what AddMGSConfiguration stored.
            var stored = new MgsConfigManager();
            stored.LoadAllFromDatabase();
            MgsConfig back = stored.GetConfigurationByID(conf.ID);
            Assert.Equal((conf.Name, conf.MgsMulticastAddress), (back.Name, back.MgsMulticastAddress));
            Assert.Equal(conf.ConfiguredVirtualMonitors.Select(v => (v.Extender, v.HasUsb, v.id, v.active, v.X, v.W, v.H, v.monitor_mac, v.usb_dst_ip)),
                back.ConfiguredVirtualMonitors.Select(v => (v.Extender, v.HasUsb, v.id, v.active, v.X, v.W, v.H, v.monitor_mac, v.usb_dst_ip)));

            manager.UpdateMGSConfiguration(conf, true, true);

            // The USB master holds the layout and joins the MGS group; the other holds an empty setup.
            Assert.True(WaitFor(() => first.MgsSetup.Count == 16 && second.MgsSetup.Count == 16 && first.GetDestination(Mgs) != null, Wait));
            Assert.Equal(new IPAddress(conf.MgsMulticastAddress), first.GetDestination(Mgs));
            MgsSlot right = first.MgsSetup[1];
            // Slot 1 is the second monitor, so it sits at X 1920 and names the second device's
            // address as its monitor.
            Assert.Equal((true, 1920u, 1920u, 1080u, second.Address, 1u), (right.Active, right.X, right.W, right.H, right.Monitor, right.Id));
            // Of the 16 slots only 0 and 1 are active, one for each configured monitor.
            Assert.Equal(new[] { 0u, 1u }, first.MgsSetup.Where(s => s.Value.Active).Select(s => s.Key).OrderBy(k => k));
            Assert.DoesNotContain(second.MgsSetup.Values, s => s.Active);

            // Read back when the extender is found again after the device lost a monitor: the
            // layout is sent again, once.
            int sets = 0, gets = 0;
            // The handler counts requests logged on the way to the first device, matched by their
            // log text. Interlocked and Volatile keep the counts right across the log thread and
            // the test.
            device.Log += line =>
            {
                if (line.StartsWith(first.Address + " <- ") && line.Contains("SET_REQUEST 11 "))
                    Interlocked.Increment(ref sets);
                if (line.StartsWith(first.Address + " <- ") && line.Contains("GET_REQUEST 7 "))
                    Interlocked.Increment(ref gets);
            };
            first.Silent = true;
            Assert.True(WaitFor(() => !found[0].Active, (KvmStart.TtlSeconds + 4) * 1000));
            // Going inactive, the remote's monitor is sent once more (UpdateMGSConfiguredMonitor);
            // that send ends before the extender answers again.
            Assert.True(WaitFor(() => Volatile.Read(ref sets) == 1, Wait));
            // The single send made while going inactive is cleared, so the count below only holds
            // the sends after the extender is found again.
            Interlocked.Exchange(ref sets, 0);
            // Removing slot 1 from the played device stands for the lost monitor that the read
            // back must notice.
            first.MgsSetup.TryRemove(1, out _);
            first.Silent = false;
            // A broadcast status request makes the silent-then-answering device be found again
            // without waiting for the next scheduled request.
            _manager.BroadcastStatusRequest();
            // All 16 slots must be read back. The layout is then sent again exactly once, 16 sets,
            // and that restores slot 1.
            Assert.True(WaitFor(() => Volatile.Read(ref gets) == 16, Wait));
            Assert.True(first.MgsSetup[1].Active);
            Assert.Equal(16, Volatile.Read(ref sets));

            Assert.Equal(ServiceResultType.Success, manager.DeleteMGSConfiguration(conf).Type);

            // Deleting the configuration must leave the first device with no MGS destination and
            // no active slot, and must remove the configuration from storage.
            Assert.True(WaitFor(() => first.GetDestination(Mgs) == null && first.MgsSetup.Values.All(s => !s.Active), Wait));
            var afterDelete = new MgsConfigManager();
            afterDelete.LoadAllFromDatabase();
            Assert.Null(afterDelete.GetConfigurationByID(conf.ID));
        }

        /// <summary>
        /// The MGS page's edit: the layout built again with the configuration's ID takes the place
        /// of the one held, so an extender dropped from it is cleared.
        /// </summary>
        [Fact]
        public void AnEditedMgsLayoutReplacesTheHeldOneAndADroppedExtenderIsCleared()
        {
            using var device = new KvmDevice();
            device.Add(new PlayedExtender(120, ExtenderFamily.Mc, true));
            PlayedExtender dropped = device.Add(new PlayedExtender(121, ExtenderFamily.Mc, true));
            List<BaseKvmExtender> found = Discover(device);
            var conf = new MgsConfig("Desk");
            conf.ConfiguredVirtualMonitors.Add(new VirtualMonitor((IMouseGlideNSwitchExtender)found[0], true) { id = 0, active = 1, W = 1920, H = 1080, monitor_mac = Address(found[0]) });
            conf.ConfiguredVirtualMonitors.Add(new VirtualMonitor((IMouseGlideNSwitchExtender)found[1], true) { id = 1, active = 1, X = 1920, W = 1920, H = 1080, monitor_mac = Address(found[1]) });
            MgsConfigManager manager = KvmProtocol.MgsConfigManager;
            manager.AddMGSConfiguration(conf);
            manager.UpdateMGSConfiguration(conf, true, true);
            // The dropped device holds both monitors as active slots before the edit.
            Assert.True(WaitFor(() => dropped.MgsSetup.Values.Count(s => s.Active) == 2, Wait));

            // The edited layout reuses the configuration's ID and multicast address but keeps only
            // the first monitor.
            var edited = new MgsConfig(conf.ID, "Desk alone", conf.MgsMulticastAddress);
            edited.ConfiguredVirtualMonitors.Add(conf.ConfiguredVirtualMonitors[0]);
            manager.UpdateMGSConfiguration(edited, true, false);
            // The extender left out of the edited layout is checked on its own. Its slots must all
            // go inactive.
            manager.EnsureProperMgsConfigOnExtender((IMouseGlideNSwitchExtender)found[1]);

            // The manager must now hold the edited object itself under the old ID.
            Assert.Same(edited, manager.GetConfigurationByID(conf.ID));
            Assert.True(WaitFor(() => dropped.MgsSetup.Values.All(s => !s.Active), Wait));
            manager.DeleteMGSConfiguration(edited);
        }

        [Fact]
        public void AScalableWindowSentIsReadStoredAndLoadedBackAndAResetClearsIt()
        {
            using var device = new KvmDevice();
            PlayedExtender played = device.Add(new PlayedExtender(110, ExtenderFamily.Sc, true));
            var scalable = (SCKvmExtender)Discover(device)[0];
            var window = new ScalableMonitor
            {
                Index = 2, ShowRedFrame = true, X = 100, Y = 50, Width = 960, Height = 540, VideoIp = IPAddress.Parse("224.1.0.9").ToUInt32(),
                VideoPort = (ushort)UDPPort.Video0, UsbDestIp = IPAddress.Parse("127.0.0.42").ToUInt32(), UsbDestPort = (uint)UDPPort.USBDat, ID = 7, DeviceType = 1
            };

            scalable.SendVsfSetup(window);
            // This is checked without waiting, so it relies on SendVsfSetup returning only once
            // the device holds window 2.
            Assert.Equal((960u, IPAddress.Parse("224.1.0.9"), 7u), (played.VsfWindows[2].Width, played.VsfWindows[2].Video, played.VsfWindows[2].Id));

            scalable.RequestVsfMonitorForScenario(3);

            ScalableConfiguration stored = null;
            // Each poll builds a fresh ScalableConfigurationManager for the extender's ID. It
            // waits until scenario 3 is stored with all 16 windows.
            Assert.True(WaitFor(() => (stored = new ScalableConfigurationManager(scalable.ExtenderID.Value).Configurations
                .FirstOrDefault(c => c.Index == 3 && c.ScalableMonitors.Count == 16)) != null, Wait));
            ScalableMonitor back = stored.ScalableMonitors.Single(m => m.Index == 2);
            Assert.Equal((window.X, window.Y, window.Width, window.Height, window.VideoIp, window.UsbDestIp, window.ID),
                (back.X, back.Y, back.Width, back.Height, back.VideoIp, back.UsbDestIp, back.ID));

            scalable.SendVsfSetupReset(2);
            scalable.GetAllVsfMonitors();

            // The reset and read are checked without waiting. Window 2 must then show width 0 and
            // no video address.
            ScalableMonitor reset = scalable.ScalableConfigurationManager.ActualConfiguration.ScalableMonitors.Single(m => m.Index == 2);
            Assert.Equal((0, 0u), (reset.Width, reset.VideoIp));
        }

        [Fact]
        public void AScalableRemotesMenuShowsALocalInAWindowSavesItAsScenarioAndLoadsIt()
        {
            using var device = new KvmDevice();
            PlayedExtender remotePlayed = device.Add(new PlayedExtender(111, ExtenderFamily.Sc, true));
            PlayedExtender localPlayed = device.Add(new PlayedExtender(112, ExtenderFamily.Mc, false, "Source"));
            List<BaseKvmExtender> found = Discover(device);
            var scalable = (SCKvmExtender)found[0];
            BaseKvmExtender local = found[1];
            // The reply count before the request lets the wait tell the new devlist page from
            // earlier ones.
            int pages = remotePlayed.MenuReplies.Count;
            device.Menu(remotePlayed, "devlist 0");
            Assert.True(WaitFor(() => remotePlayed.MenuReplies.Count > pages, Wait));
            // The index is the position in the latest reply page of the entry ending in the
            // local's name "Source". The vsfselect command then uses that position.
            int index = remotePlayed.MenuReplies.Last().Entries.ToList().FindIndex(e => e.EndsWith("Source"));

            device.Menu(remotePlayed, $"vsfselect 0 {index} 0");

            // Choosing the local for window 0 must give the local a multicast group. The window
            // shows that group and sends USB to the local.
            Assert.True(WaitFor(() => remotePlayed.VsfWindows.TryGetValue(0, out VsfWindow w) && local.MulticastGroup != null
                && local.MulticastGroup.McAddress.Equals(w.Video) && localPlayed.Address.Equals(w.UsbDestination), Wait));
            IPAddress group = local.MulticastGroup.McAddress;
            // The scalable remote joins the local's group as a passive extender.
            Assert.Contains(scalable, local.MulticastGroup.PassiveExtenders);

            device.Menu(remotePlayed, "vsfsave 4");

            // Saving from the menu must store scenario 4 with all 16 windows, with window 0 naming
            // the local by its ID.
            Assert.True(WaitFor(() => new ScalableConfigurationManager(scalable.ExtenderID.Value).Configurations
                .Any(c => c.Index == 4 && c.ScalableMonitors.Count == 16 && c.ScalableMonitors.Single(m => m.Index == 0).LocalId == local.ExtenderID.Value), Wait));
            scalable.SendVsfSetupReset(0);
            // After the reset, window 0's video is IPAddress.Any. Loading scenario 4 must then
            // restore the group held before.
            Assert.True(WaitFor(() => IPAddress.Any.Equals(remotePlayed.VsfWindows[0].Video), Wait));

            device.Menu(remotePlayed, "vsfload 4");

            Assert.True(WaitFor(() => group.Equals(remotePlayed.VsfWindows[0].Video), Wait));
        }

        [Fact]
        public void AScenarioSavedFromTheRoutingIsAppliedToTheDevicesAfterADisconnect()
        {
            using var device = new KvmDevice();
            PlayedExtender localPlayed = device.Add(new PlayedExtender(113, ExtenderFamily.Mc, false));
            PlayedExtender remotePlayed = device.Add(new PlayedExtender(114, ExtenderFamily.Mc, true));
            List<BaseKvmExtender> found = Discover(device);
            BaseKvmExtender local = found[0], remote = found[1];
            local.DoConnect(remote);
            // The wait needs both the devices' destinations and the manager's view of the remote's
            // video partner before the routing is saved.
            Assert.True(WaitFor(() => HoldConnection(localPlayed, remotePlayed, local) && remote.VideoPartnerID.Value == local.ExtenderID.Value, Wait));
            ScenarioManager scenarios = KvmExtenderManager.ScenarioManager;

            Assert.Equal(ServiceResultType.Success, scenarios.SaveActualScenario("Early shift", 1).Type);

            Database.Model.Scenario stored = scenarios.GetAllScenarios().Single(s => s.Name == "Early shift");
            // The stored connection keeps both IDs as strings, pairing the remote with the local.
            Assert.Equal(local.ExtenderID.Value.ToString(), stored.Connections.Single(c => c.RemoteId == remote.ExtenderID.Value.ToString()).LocalId);
            local.Disconnect(true);
            Assert.True(WaitFor(() => remotePlayed.GetDestination(Video) == null && !remote.IsConnected, Wait));

            // Applying the scenario after the disconnect must rebuild the same connection on the
            // devices and in the manager.
            Assert.Equal(ServiceResultType.Success, scenarios.ApplyScenario(stored.Id.ToString()).Type);

            Assert.True(WaitFor(() => HoldConnection(localPlayed, remotePlayed, local) && remote.VideoPartnerID.Value == local.ExtenderID.Value, Wait));
            scenarios.DeleteScenario(stored.Id.ToString());
        }

        [Fact]
        public void AScenarioAppliedChannelByChannelTakesTheSoundOffAndKeepsTheVideoGroup()
        {
            using var device = new KvmDevice();
            PlayedExtender localPlayed = device.Add(new PlayedExtender(115, ExtenderFamily.Uvx, false));
            PlayedExtender remotePlayed = device.Add(new PlayedExtender(116, ExtenderFamily.Uvx, true));
            List<BaseKvmExtender> found = Discover(device);
            BaseKvmExtender local = found[0], remote = found[1];
            local.DoConnect(remote);
            Assert.True(WaitFor(() => HoldConnection(localPlayed, remotePlayed, local) && remote.MulticastGroupAudio != null, Wait));
            ScenarioManager scenarios = KvmExtenderManager.ScenarioManager;
            // Audio is turned off on the remote before saving, so the stored scenario carries the
            // remote without its audio channel.
            remote.ConnectChanelAudio = false;
            Assert.Equal(ServiceResultType.Success, scenarios.SaveActualScenario("Silent shift", 1).Type);
            Database.Model.Scenario stored = scenarios.GetAllScenarios().Single(s => s.Name == "Silent shift");

            // The setting is switched on only while the scenario is applied. finally turns it back
            // off and deletes the scenario, because GlobalSettings.Current is shared by all tests.
            GlobalSettings.Current.EnableUSBHIDSharing = true;
            try
            {
                Assert.Equal(ServiceResultType.Success, scenarios.ApplyScenario(stored.Id.ToString()).Type);
            }
            finally
            {
                GlobalSettings.Current.EnableUSBHIDSharing = false;
                scenarios.DeleteScenario(stored.Id.ToString());
            }

            // Leaving the audio group leaves the remote in the local's video group.
            Assert.True(WaitFor(() => remote.MulticastGroupAudio == null && remotePlayed.GetDestination((uint)DestinationChannel.AUDIO) == null, Wait));
            Assert.Same(local.MulticastGroup, remote.MulticastGroup);
            // After the apply, the remote still holds the local's video group and the crosswise
            // USB connection.
            Assert.True(HoldConnection(localPlayed, remotePlayed, local));
        }
    }

    /// <summary>
    /// Round-trips an IPAddress through Json.NET with IpAddressConverter on both ways. Assert.Equal
    /// then compares the address values, not the references.
    /// </summary>
    public class IpAddressTests
    {
        [Fact]
        public void AnAddressWrittenToJsonIsReadBackEqual()
        {
            IPAddress address = IPAddress.Parse("192.168.1.10");

            string json = JsonConvert.SerializeObject(address, new IpAddressConverter());

            Assert.Equal(address, JsonConvert.DeserializeObject<IPAddress>(json, new IpAddressConverter()));
        }
    }
}
