/*
 * Exercises connection handling between the extender manager and extenders played by a KvmDevice
 * stub. Each test adds PlayedExtender objects to the device and calls Discover to get the
 * manager's BaseKvmExtender objects, indexed in the order the played ones were added. It then acts
 * either from the manager side (DoConnect, Disconnect, ConnectionManager) or through device.Menu
 * lines that imitate the on-screen menu. Outcomes are polled with WaitFor for up to Wait
 * milliseconds, both on the destinations each played extender holds and on the manager's objects.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using KVM.Protocol;
using KVM.Protocol.Classes;
using KVM.Protocol.Classes.Extender;
using KVM.Protocol.Classes.Features;
using KVM.Protocol.EnumCollection;
using KVM.Protocol.EventArguments;
using KVM.Protocol.PermissionSystem;
using KVM.Stubs;
using Xunit;
using static KVM.Tests.Protocol.ExtenderTests;

namespace KVM.Tests.Protocol
{
    /// <summary>
    /// Connecting, sharing and disconnecting, the on-screen menu and saved connections, against
    /// extenders played by stubs/KvmDevice: what the devices hold, and what the manager makes of
    /// their next status.
    /// </summary>
    [Collection("Network")]
    public class ConnectionTests : NetworkTest
    {
        /// <summary>
        /// Channel values cast to uint, the key type GetDestination takes.
        /// </summary>
        private const uint Video = (uint)DestinationChannel.VIDEO, Usb = (uint)DestinationChannel.USB;


        public ConnectionTests(KvmStart start) : base(start)
        {
        }

        /// <summary>
        /// Sends a menu line and returns the next reply of that kind the manager sets.
        /// </summary>
        private static MenuReply Ask(KvmDevice device, PlayedExtender played, string line, ushort sub)
        {
            // Counting replies of this sub before sending keeps an older reply from being taken as
            // the answer; on timeout, the assert fails naming the line that went unanswered.
            int before = played.MenuReplies.Count(r => r.Sub == sub);
            device.Menu(played, line);
            Assert.True(WaitFor(() => played.MenuReplies.Count(r => r.Sub == sub) > before, Wait), "no answer to " + line);
            return played.MenuReplies.Last(r => r.Sub == sub);
        }

        private static void LogIn(KvmDevice device, PlayedExtender played, string user)
        {
            // The password is always secret, matching the users the tests create with
            // HashEnDeCoder.EncodeString("secret").
            Assert.True(Ask(device, played, "login " + user + " secret", MenuReply.Login).LoggedIn);
        }

        /// <summary>
        /// The remote shows the local's group and sends USB to the local, the local sends USB to
        /// the remote.
        /// </summary>
        private static bool HoldConnection(PlayedExtender local, PlayedExtender remote, IPAddress group)
        {
            // Each comparison calls Equals on a known address, so a destination that is still null
            // makes the result false instead of throwing.
            return group.Equals(local.GetDestination(Video)) && group.Equals(remote.GetDestination(Video))
                && remote.Address.Equals(local.GetDestination(Usb)) && local.Address.Equals(remote.GetDestination(Usb));
        }

        [Fact]
        public void AConnectAndADisconnectReachTheDevicesTheManagersViewAndTheSession()
        {
            // The User object is not kept; the menu login of carol with this password below relies
            // on it.
            new User(0, "carol", HashEnDeCoder.EncodeString("secret"));
            using var device = new KvmDevice();
            PlayedExtender localPlayed = device.Add(new PlayedExtender(40, ExtenderFamily.Mc, false, "Desk"));
            PlayedExtender remotePlayed = device.Add(new PlayedExtender(41, ExtenderFamily.Mc, true, "Console"));
            List<BaseKvmExtender> found = Discover(device);
            BaseKvmExtender local = found[0], remote = found[1];
            LogIn(device, remotePlayed, "carol");
            LocalRemoteExtenderEventArgs connected = null;
            local.Connected += (s, e) => connected = e;

            local.DoConnect(remote);

            // This is read straight after DoConnect, so the test expects MulticastGroup to be set
            // before the call returns; only the devices are then waited for.
            IPAddress group = local.MulticastGroup.McAddress;
            Assert.True(WaitFor(() => HoldConnection(localPlayed, remotePlayed, group), Wait));
            // The local's Video1 and uncompressed Video1 streams go to their own groups.
            Assert.True(WaitFor(() => local.MulticastGroupVideo1.McAddress.Equals(localPlayed.GetDestination((uint)DestinationChannel.VIDEO1))
                && local.MulticastGroupUncompVideo1.McAddress.Equals(localPlayed.GetDestination((uint)DestinationChannel.UVIDEO1)), Wait));
            Assert.True(WaitFor(() => remote.IsConnected && remote.VideoPartnerID.Value == local.ExtenderID.Value
                && local.VideoPartnerID.Value == remote.ExtenderID.Value, Wait));
            // connected was filled by the Connected handler and must name the remote.
            Assert.Equal(remote.ExtenderID.Value, connected.remoteExtenderID.Value);

            local.Disconnect(true);

            // After the disconnect, neither played extender may keep a video, USB, audio or RS232
            // destination.
            Assert.True(WaitFor(() => new[] { localPlayed, remotePlayed }.All(p =>
                new[] { DestinationChannel.VIDEO, DestinationChannel.USB, DestinationChannel.AUDIO, DestinationChannel.RS232 }
                    .All(c => p.GetDestination((uint)c) == null)), Wait));
            Assert.True(WaitFor(() => !remote.IsConnected && !local.IsConnected && remote.VideoPartnerID.Value == 0, Wait));
            Assert.Null(remote.MulticastGroup);
            // The logged-in user's session records exactly one opening and one closing, both
            // naming the local Desk.
            Assert.Equal(new[] { "ConnectionOpened", "ConnectionClosed" }, remote.CurrentSession.EntryHistory.Select(e => e.TypeString));
            Assert.All(remote.CurrentSession.EntryHistory, e => Assert.Equal("Desk", e.Extender));
        }

        [Fact]
        public void ARemoteSharedViewOnlyFromTheMenuShowsTheLocalWithoutUsb()
        {
            using var device = new KvmDevice();
            PlayedExtender localPlayed = device.Add(new PlayedExtender(42, ExtenderFamily.Mc, false, "Server"));
            PlayedExtender firstPlayed = device.Add(new PlayedExtender(43, ExtenderFamily.Mc, true, "First"));
            PlayedExtender secondPlayed = device.Add(new PlayedExtender(44, ExtenderFamily.Mc, true, "Second"));
            List<BaseKvmExtender> found = Discover(device);
            found[0].DoConnect(found[1]);
            IPAddress group = found[0].MulticastGroup.McAddress;
            Assert.True(WaitFor(() => HoldConnection(localPlayed, firstPlayed, group), Wait));

            // Asks for page 0 of the share list in the allowed-remote mode. Entries end with
            // extender names, so Second's position becomes the index the share line selects.
            MenuReply list = Ask(device, firstPlayed, "sharelist 0 " + (uint)SharelistMode.SHARE_LIST_MODE_ALLOWED_REMOTE, MenuReply.ShareList);
            int index = list.Entries.ToList().FindIndex(e => e.EndsWith("Second"));
            Assert.True(index >= 0, string.Join("|", list.Entries));
            device.Menu(firstPlayed, $"share 0 {index} {(int)AccessModes.VIEW_ONLY}");

            // Sharing view-only gives Second the same video group but no USB destination and marks
            // it as passive multicast, while the First pair stays intact.
            Assert.True(WaitFor(() => group.Equals(secondPlayed.GetDestination(Video)), Wait));
            Assert.True(WaitFor(() => found[2].VideoPartnerID.Value == found[0].ExtenderID.Value && found[2].IsConnected, Wait));
            Assert.Null(secondPlayed.GetDestination(Usb));
            Assert.True(found[2].IsPassiveMulticast);
            Assert.False(found[1].IsPassiveMulticast);
            Assert.True(HoldConnection(localPlayed, firstPlayed, group));

            // The first remote, the group's display data reference, leaves: the second sends the EDID.
            Assert.True(WaitFor(() => secondPlayed.Settings.TryGetValue("transmit_edid", out object edid) && edid is false, Wait));
            found[1].Disconnect(true);
            Assert.True(WaitFor(() => secondPlayed.Settings.TryGetValue("transmit_edid", out object edid) && edid is true, Wait));
        }

        [Fact]
        public void AConnectTheUsersSecurityLevelForbidsIsRefused()
        {
            // Creates two users whose roles carry levels 8 and 2; the trainee, at 2, is expected
            // to be refused the connection below.
            new User(0, "chief", HashEnDeCoder.EncodeString("secret")) { Role = new UserRole(Guid.NewGuid(), "Chief", 8) };
            new User(0, "trainee", HashEnDeCoder.EncodeString("secret")) { Role = new UserRole(Guid.NewGuid(), "Trainee", 2) };
            using var device = new KvmDevice();
            PlayedExtender localPlayed = device.Add(new PlayedExtender(45, ExtenderFamily.Mx, false));
            PlayedExtender chiefPlayed = device.Add(new PlayedExtender(46, ExtenderFamily.Mx, true));
            PlayedExtender traineePlayed = device.Add(new PlayedExtender(47, ExtenderFamily.Mx, true));
            List<BaseKvmExtender> found = Discover(device);
            LogIn(device, chiefPlayed, "chief");
            LogIn(device, traineePlayed, "trainee");
            found[0].DoConnect(found[1]);
            IPAddress group = found[0].MulticastGroup.McAddress;
            Assert.True(WaitFor(() => HoldConnection(localPlayed, chiefPlayed, group), Wait));

            // The local already holds the chief's remote; this second connect targets the
            // trainee's remote.
            found[0].DoConnect(found[2]);

            // A status round trip of the trainee's extender: a destination sent before it would have come first.
            DateTime? lastStatus = found[2].LastPingReceived;
            found[2].RequestStatus();
            Assert.True(WaitFor(() => found[2].LastPingReceived != lastStatus, Wait));
            Assert.Null(traineePlayed.GetDestination(Video));
            Assert.Null(traineePlayed.GetDestination(Usb));
            Assert.True(HoldConnection(localPlayed, chiefPlayed, group));
            // After the refusal, the local's USB partner is still the chief's remote.
            Assert.Equal(found[1].ExtenderID.Value, found[0].UsbPartnerID.Value);
        }

        [Fact]
        public void TheDeviceListPageTheMenuAsksForNamesTheLocalsAndTheirState()
        {
            using var device = new KvmDevice();
            PlayedExtender remotePlayed = device.Add(new PlayedExtender(48, ExtenderFamily.Mc, true));
            device.Add(new PlayedExtender(49, ExtenderFamily.Mc, false, "Beta"));
            device.Add(new PlayedExtender(50, ExtenderFamily.Sc, false, "Alpha"));
            Discover(device);

            MenuReply page = Ask(device, remotePlayed, "devlist 0", MenuReply.DeviceList);

            Assert.Equal(0u, page.Page);
            // Each entry is the family padded to eight characters, the state padded to eight, then
            // the name. Alpha precedes Beta although it was added later, and only the first two
            // entries are checked.
            Assert.Equal(new[] { "SC      Free    Alpha", "MC      Free    Beta" }, page.Entries.Take(2));
            // A trailing * in the filter keeps only names starting with Be.
            Assert.Equal(new[] { "MC      Free    Beta" }, Ask(device, remotePlayed, "devlist 0 Be*", MenuReply.DeviceList).Entries);
        }

        [Fact]
        public void ADeviceSelectFromTheMenuConnectsTheRemoteToTheLocalChosen()
        {
            using var device = new KvmDevice();
            PlayedExtender remotePlayed = device.Add(new PlayedExtender(51, ExtenderFamily.Mc, true));
            PlayedExtender localPlayed = device.Add(new PlayedExtender(52, ExtenderFamily.Mc, false, "Gamma"));
            device.Add(new PlayedExtender(53, ExtenderFamily.Mc, false, "Delta"));
            List<BaseKvmExtender> found = Discover(device);
            // Finds Gamma's index on page 0, which the select line below hands back to the
            // manager.
            int index = Ask(device, remotePlayed, "devlist 0", MenuReply.DeviceList).Entries.ToList().FindIndex(e => e.EndsWith("Gamma"));

            device.Menu(remotePlayed, "select 0 " + index);

            // MulticastGroup is checked for null before its address is read, since the poll may
            // run before the select has been handled.
            Assert.True(WaitFor(() => found[1].MulticastGroup != null && HoldConnection(localPlayed, remotePlayed, found[1].MulticastGroup.McAddress), Wait));
            Assert.True(WaitFor(() => found[0].VideoPartnerID.Value == found[1].ExtenderID.Value, Wait));
        }

        [Fact]
        public void AMenuLoginWithAWrongPasswordIsRefusedAndTheRightOneOpensASession()
        {
            new User(0, "alice", HashEnDeCoder.EncodeString("secret"));
            using var device = new KvmDevice();
            PlayedExtender played = device.Add(new PlayedExtender(54, ExtenderFamily.Flex, true));
            BaseKvmExtender remote = Discover(device)[0];

            // A wrong password gets a refusal and leaves no user or session on the remote.
            Assert.False(Ask(device, played, "login alice wrong", MenuReply.Login).LoggedIn);
            Assert.Null(remote.CurrentUser);
            Assert.Null(remote.CurrentSession);

            MenuReply accepted = Ask(device, played, "login alice secret", MenuReply.Login);
            Assert.True(accepted.LoggedIn);
            // The accepted reply carries the user name in Text.
            Assert.Equal("alice", accepted.Text);
            Assert.Equal("alice", remote.CurrentUser.Name);
            Session session = remote.CurrentSession;
            Assert.Equal("alice", session.SessionUserName);

            device.Menu(played, "logout");
            Assert.True(WaitFor(() => session.SessionClosed && remote.CurrentUser == null, Wait));
            // A menu logout closes the session with reason USER_LOGOUT and clears CurrentUser.
            Assert.Equal("USER_LOGOUT", session.ReasonforClosing);
        }

        [Fact]
        public void ASavedScenarioLoadedAfterADisconnectRestoresThePair()
        {
            using var device = new KvmDevice();
            PlayedExtender localPlayed = device.Add(new PlayedExtender(55, ExtenderFamily.Mc, false));
            PlayedExtender remotePlayed = device.Add(new PlayedExtender(56, ExtenderFamily.Mc, true));
            PlayedExtender consolePlayed = device.Add(new PlayedExtender(63, ExtenderFamily.Uvx, true));
            // With is_mv_enabled set on the played UVX remote, the manager is expected to report
            // it as multiview enabled.
            consolePlayed.Settings["is_mv_enabled"] = true;
            List<BaseKvmExtender> found = Discover(device);
            BaseKvmExtender local = found[0], remote = found[1];
            // A multiview console shows the local on a monitor; after a restart (a new extender
            // object) the monitor is read back from the device.
            Assert.True(WaitFor(() => found[2].IsMultiviewEnabled, Wait));
            local.DoConnect(found[2]);
            // Connecting the local to the console puts the local's address into monitor 0 of the
            // console's MVC setup.
            Assert.True(WaitFor(() => consolePlayed.MvcSetup.TryGetValue(0, out MvcMonitor shown) && localPlayed.Address.Equals(shown.UsbDestination), Wait));
            // Removing the console and discovering again yields a fresh object at index 2, whose
            // monitor 0 must report the local as its partner.
            _manager.Remove(found[2]);
            var console = (IMultiviewExtender)Discover(device)[2];
            Assert.NotSame(found[2], console);
            Assert.True(WaitFor(() => console.GetMultiviewMonitor(0)?.PartnerAdress.Value == local.ExtenderID.Value, Wait));
            local.DoConnect(remote);
            Assert.True(WaitFor(() => local.IsConnected && remote.IsConnected, Wait));
            string file = Path.Combine(TestEnvironment.Home, "connections.xml");
            // Saves while the local–remote pair is connected; the disconnect below clears the
            // pair, so the load has something to restore.
            new ConnectionManager(_manager).SaveConnections(file);
            local.Disconnect(true);
            Assert.True(WaitFor(() => remotePlayed.GetDestination(Video) == null && !local.IsConnected && !remote.IsConnected, Wait));

            // The console is listed as not connected: its monitors are taken off.
            Assert.True(System.Threading.Tasks.Task.Run(() => new ConnectionManager(_manager).LoadConnections(file)).Wait(Wait));

            Assert.Empty(console.MvMonitors);
            // Taking the console's monitors off resets the device's monitor 0 USB destination to
            // IPAddress.Any.
            Assert.True(WaitFor(() => IPAddress.Any.Equals(consolePlayed.MvcSetup[0].UsbDestination), Wait));
            Assert.NotNull(local.MulticastGroup);
            Assert.True(WaitFor(() => HoldConnection(localPlayed, remotePlayed, local.MulticastGroup.McAddress), Wait));
            Assert.True(WaitFor(() => remote.VideoPartnerID.Value == local.ExtenderID.Value && remote.IsConnected, Wait));
        }

        [Fact]
        public void AnExtenderRepeatingItsPacketsIsDisconnected()
        {
            using var device = new KvmDevice();
            PlayedExtender localPlayed = device.Add(new PlayedExtender(57, ExtenderFamily.Mc, false));
            PlayedExtender remotePlayed = device.Add(new PlayedExtender(58, ExtenderFamily.Mc, true));
            List<BaseKvmExtender> found = Discover(device);
            found[0].DoConnect(found[1]);
            Assert.True(WaitFor(() => HoldConnection(localPlayed, remotePlayed, found[0].MulticastGroup.McAddress), Wait));

            // The flood line makes the played remote repeat its packets. The remote then ends with
            // no video or USB destination, while the local keeps its video destination.
            device.Menu(remotePlayed, "flood 10");

            Assert.True(WaitFor(() => remotePlayed.GetDestination(Video) == null && remotePlayed.GetDestination(Usb) == null, Wait));
            Assert.NotNull(localPlayed.GetDestination(Video));

            // A flood that goes on is disconnected again a second after the first disconnect.
            using var stop = new CancellationTokenSource();
            // Keeps flooding every 300 ms until cancelled, so the reconnect below happens while
            // the repeats continue.
            Task flooding = Task.Run(async () =>
            {
                while (!stop.IsCancellationRequested)
                {
                    device.Menu(remotePlayed, "flood 5");
                    await Task.Delay(300);
                }
            });
            found[0].DoConnect(found[1]);
            // The reconnect first restores the remote's video, and the ongoing flood then removes
            // it again.
            Assert.True(WaitFor(() => remotePlayed.GetDestination(Video) != null, Wait));
            Assert.True(WaitFor(() => remotePlayed.GetDestination(Video) == null, Wait));
            stop.Cancel();
            // Cancelling and waiting stop the loop before the device it calls into is disposed at
            // the end of the method.
            flooding.Wait();
        }
    }
}
