/*
 * Stores switching scenarios (named sets of local-to-remote channel connections) in the
 * SwitchingManagerContext database and replays them onto the live extenders held by
 * KvmProtocol.ExtenderManager. Saving copies each remote extender's current channel flags and
 * video partner into Connection rows. Applying looks the scenario up by id. Depending on
 * GlobalSettings.Current.EnableUSBHIDSharing, it either drives DoConnect for each pair, or sets
 * each channel through ApplyScenarioChannels and then refreshes the affected MGS configurations
 * built by CreateScenarioMGS. Scenario lists are filtered by the user's group membership,
 * formatted as fixed-width rows and matched with a wildcard text filter, and stored, replaced or
 * deleted scenarios are announced through the three events.
 */
using Database;
using Database.Model;
using KVM.Protocol.Classes.Extender;
using KVM.Protocol.Classes.Extender.FlexLine;
using KVM.Protocol.Classes.Extender.MC_Scalable.MC;
using KVM.Protocol.Classes.Features;
using KVM.Protocol.EnumCollection;
using KVM.Protocol.EventArguments;
using log4net;
using Microsoft.EntityFrameworkCore;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading.Tasks;
using static Database.Model.Extender;
using VirtualMonitor = KVM.Protocol.Classes.Features.VirtualMonitor;

namespace KVM.Protocol.Classes
{
    public class ScenarioManager
    {
        private static readonly ILog Logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Raised by SaveActualScenario and SaveSubScenario when a new scenario is stored, carrying
        /// the stored scenario's Id as text.
        /// </summary>
        public event EventHandler<ScenarioEventArgs> ScenarioAdded;
        public virtual void OnScenarioAdded(ScenarioEventArgs e)
        {
            ScenarioAdded?.Invoke(this, e);
        }

        /// <summary>
        /// Raised by DeleteScenario with the id string the caller passed, after the rows are marked
        /// for removal but before SaveChanges runs.
        /// </summary>
        public event EventHandler<ScenarioEventArgs> ScenarioRemoved;
        public virtual void OnScenarioRemoved(ScenarioEventArgs e)
        {
            ScenarioRemoved?.Invoke(this, e);
        }

        /// <summary>
        /// Raised by SaveSubScenario when a stored scenario with the same Id is replaced.
        /// </summary>
        public event EventHandler<ScenarioEventArgs> ScenarioModified;
        public virtual void OnScenarioModified(ScenarioEventArgs e)
        {
            ScenarioModified?.Invoke(this, e);
        }

        public bool useFallbackScenario;

        /// <summary>
        /// Looks up the scenario and replays every connection onto the associated extenders. An
        /// unknown id gives NotFound, and any exception is logged and turned into an Error result.
        /// In the USB HID sharing path, Success is returned once the loops finish, which can be
        /// before the background channel tasks started by ApplyScenarioChannels have completed.
        /// </summary>
        public ServiceResult ApplyScenario(string id)
        {
            try
            {
                Scenario scenario = GetScenarioById(id);
                if (scenario != null)
                {
                    // Without USB HID sharing, each pair is connected through the local extender's
                    // own DoConnect.
                    if (!GlobalSettings.Current.EnableUSBHIDSharing)
                    {
                        foreach (Connection connection in scenario.Connections)
                        {
                            // Extenders are matched by comparing the decimal text of
                            // ExtenderID.Value with the stored id strings; when nothing matches,
                            // the result is null.
                            var localExtender = KvmProtocol.ExtenderManager.AssociatedExtenders.Where(x => x.ExtenderID.Value.ToString() == connection.LocalId).FirstOrDefault();
                            var remoteExtender = KvmProtocol.ExtenderManager.AssociatedExtenders.Where(x => x.ExtenderID.Value.ToString() == connection.RemoteId).FirstOrDefault();
                            // Connections whose remote is not associated are skipped entirely.
                            if (remoteExtender != null)
                            {
                                // LocalId "0" marks a remote with no local partner; that case, and
                                // a local that is no longer associated, falls to the Disconnect
                                // branch below.
                                if(connection.LocalId != "0" && localExtender != null)
                                {
                                    // Private access is replaced by full access on the in-memory
                                    // Connection, so DoConnect below receives FULL_ACCESS instead.
                                    if(connection.AccessMode == (int)AccessModes.PRIVATE_ACCESS)
                                    {
                                        connection.AccessMode = (int)AccessModes.FULL_ACCESS;
                                    }
                                    localExtender.AccessMode = AccessModes.FULL_ACCESS;

                                    // The current channel flags of both extenders are saved so
                                    // they can be put back after DoConnect has run with the
                                    // scenario's flags.
                                    Connection oldLocalConnection = new Connection()
                                    {
                                        ConnectVideo0 = localExtender.ConnectChanelVideo,
                                        ConnectVideo1 = localExtender.ConnectChanelVideo1,
                                        ConnectUsb2 = localExtender.ConnectChanelUSB2,
                                        ConnectUsbHid = localExtender.ConnectChanelUSBHID,
                                        ConnectSound = localExtender.ConnectChanelAudio,
                                        ConnectRs232 = localExtender.ConnectChanelSerial
                                    };
                                    Connection oldRemoteConnection = new Connection()
                                    {
                                        ConnectVideo0 = remoteExtender.ConnectChanelVideo,
                                        ConnectVideo1 = remoteExtender.ConnectChanelVideo1,
                                        ConnectUsb2 = remoteExtender.ConnectChanelUSB2,
                                        ConnectUsbHid = remoteExtender.ConnectChanelUSBHID,
                                        ConnectSound = remoteExtender.ConnectChanelAudio,
                                        ConnectRs232 = remoteExtender.ConnectChanelSerial
                                    };

                                    remoteExtender.ConnectChanelVideo = connection.ConnectVideo0;
                                    // A BaseFlexKvmExtender whose IsSingle is true keeps its own
                                    // Video1 flag; every other extender takes the scenario's
                                    // Video1 flag.
                                    if (remoteExtender is BaseFlexKvmExtender)
                                    {
                                        if (!((BaseFlexKvmExtender)remoteExtender).IsSingle)
                                        {
                                            remoteExtender.ConnectChanelVideo1 = connection.ConnectVideo1;
                                        }
                                    }
                                    else
                                    {
                                        remoteExtender.ConnectChanelVideo1 = connection.ConnectVideo1;
                                    }
                                    remoteExtender.ConnectChanelUSB2 = connection.ConnectUsb2;
                                    remoteExtender.ConnectChanelUSBHID = connection.ConnectUsbHid;
                                    remoteExtender.ConnectChanelAudio = connection.ConnectSound;
                                    remoteExtender.ConnectChanelSerial = connection.ConnectRs232;

                                    localExtender.ConnectChanelVideo = connection.ConnectVideo0;
                                    if (localExtender is BaseFlexKvmExtender)
                                    {
                                        if (!((BaseFlexKvmExtender)localExtender).IsSingle)
                                        {
                                            localExtender.ConnectChanelVideo1 = connection.ConnectVideo1;
                                        }
                                    }
                                    else
                                    {
                                        localExtender.ConnectChanelVideo1 = connection.ConnectVideo1;
                                    }
                                    localExtender.ConnectChanelUSB2 = connection.ConnectUsb2;
                                    localExtender.ConnectChanelUSBHID = connection.ConnectUsbHid;
                                    localExtender.ConnectChanelAudio = connection.ConnectSound;
                                    localExtender.ConnectChanelSerial = connection.ConnectRs232;
                                    // For a multihead set, only the master (or a standalone
                                    // extender) starts the connection; other heads only receive
                                    // the flags, which are then restored below.
                                    if (!localExtender.IsMultihead || localExtender.IsMultiheadMaster)
                                    {
                                        // DoConnect runs while both extenders carry the scenario's
                                        // channel flags.
                                        localExtender.DoConnect(remoteExtender, (AccessModes)connection.AccessMode, false);
                                    }

                                    // Restoring the saved flags limits the scenario's flags to
                                    // this DoConnect call, so both extenders end with the same
                                    // flag values they had before ApplyScenario.
                                    remoteExtender.ConnectChanelVideo = oldRemoteConnection.ConnectVideo0;
                                    remoteExtender.ConnectChanelVideo1 = oldRemoteConnection.ConnectVideo1;
                                    remoteExtender.ConnectChanelUSB2 = oldRemoteConnection.ConnectUsb2;
                                    remoteExtender.ConnectChanelUSBHID = oldRemoteConnection.ConnectUsbHid;
                                    remoteExtender.ConnectChanelAudio = oldRemoteConnection.ConnectSound;
                                    remoteExtender.ConnectChanelSerial = oldRemoteConnection.ConnectRs232;

                                    localExtender.ConnectChanelVideo = oldLocalConnection.ConnectVideo0;
                                    localExtender.ConnectChanelVideo1 = oldLocalConnection.ConnectVideo1;
                                    localExtender.ConnectChanelUSB2 = oldLocalConnection.ConnectUsb2;
                                    localExtender.ConnectChanelUSBHID = oldLocalConnection.ConnectUsbHid;
                                    localExtender.ConnectChanelAudio = oldLocalConnection.ConnectSound;
                                    localExtender.ConnectChanelSerial = oldLocalConnection.ConnectRs232;

                                    // Both extenders report a setting change after their flags are
                                    // back to the saved values.
                                    remoteExtender.OnSettingChanged(EventArgs.Empty);
                                    localExtender.OnSettingChanged(EventArgs.Empty);
                                }
                                else
                                {
                                    // A remote without a usable local side is disconnected.
                                    remoteExtender.Disconnect(true, false);
                                }
                            }
                        }
                    }
                    else
                    {
                        foreach (Connection connection in scenario.Connections)
                        {
                            var remoteExtender = KvmProtocol.ExtenderManager.AssociatedExtenders.Where(x => x.ExtenderID.Value.ToString() == connection.RemoteId).FirstOrDefault();
                            if (remoteExtender != null)
                            {
                                // First pass: a remote is disconnected only if its own address,
                                // the LocalId, or its current USB partner belongs to a multihead
                                // group. All other remotes stay connected and are reconfigured
                                // channel by channel in the next pass. LocalId "0" parses to 0,
                                // and a non-numeric id makes ulong.Parse throw into the catch
                                // below.
                                if (MultiheadGroup.GetMultiHeadGroupByExtenderAddress(ulong.Parse(connection.RemoteId)) == null
                                    && MultiheadGroup.GetMultiHeadGroupByExtenderAddress(ulong.Parse(connection.LocalId)) == null
                                    && MultiheadGroup.GetMultiHeadGroupByExtenderAddress(remoteExtender.UsbPartnerID.Value) == null)
                                {
                                    continue;
                                }
                                remoteExtender.Disconnect(true, false);
                            }
                        }

                        // The second pass runs for every connection, including ones whose remote
                        // is not associated, because ApplyScenarioChannels ignores a null remote.
                        foreach (Connection connection in scenario.Connections)
                        {
                            var remoteExtender = KvmProtocol.ExtenderManager.AssociatedExtenders.Where(x => x.ExtenderID.Value.ToString() == connection.RemoteId).FirstOrDefault();
                            ApplyScenarioChannels(remoteExtender, connection);
                        }
                        
                        // The third pass gathers the MGS configuration of each associated remote
                        // that is part of one. List.Contains keeps a configuration shared by
                        // several remotes once, as far as MgsConfig equality treats the returned
                        // objects as the same.
                        List<MgsConfig> configs = new List<MgsConfig>();
                        foreach (Connection connection in scenario.Connections)
                        {
                            var remoteExtender = KvmProtocol.ExtenderManager.AssociatedExtenders.Where(x => x.ExtenderID.Value.ToString() == connection.RemoteId).FirstOrDefault();
                            if (remoteExtender != null)
                            {
                                if (remoteExtender != null && KvmProtocol.MgsConfigManager.IsExtenderInConfig(remoteExtender))
                                {
                                    MgsConfig conf = CreateScenarioMGS(remoteExtender, connection);
                                    if(!configs.Contains(conf))
                                    {
                                        configs.Add(conf);
                                    }
                                }
                            }
                        }

                        foreach (var item in configs)
                        {
                            // Each collected configuration that is still registered has all of its
                            // configured virtual monitors pushed again, carrying the usb_dst_ip
                            // and monitor_mac values that CreateScenarioMGS wrote.
                            if(KvmProtocol.MgsConfigManager.GetConfigurationByID(item.ID) != null)
                            {
                                for(int i = 0; i < item.ConfiguredVirtualMonitors.Count; i++)
                                {
                                    KvmProtocol.MgsConfigManager.UpdateMGSConfiguredMonitor(item.ConfiguredVirtualMonitors[i].ExtenderId, item, false, true);
                                }
                            }
                        }
                    }

                    return new ServiceResult(ServiceResultType.Success, "");
                }
                return new ServiceResult(ServiceResultType.NotFound, "No scenario with id " + id + " found.");
            }
            catch (Exception ex)
            {
                Logger.Error("Error while applying scenario!");
                Logger.Error("The following exception was thrown " + ex.Message);
                Logger.Error("with the following stacktrace " + ex.StackTrace);
                return new ServiceResult(ServiceResultType.Error, ex.Message);
            }
        }

        /// <summary>
        /// Applies the single connection of scenario id whose RemoteId equals remote's id, then
        /// refreshes that remote's MGS monitor if the remote is in a configuration. Returns 200
        /// when the scenario exists and 404 otherwise; the channel changes themselves run in the
        /// background task started by ApplyScenarioChannels.
        /// </summary>
        public int ApplySpecificScenario(string id, BaseKvmExtender remote)
        {
            Scenario scenario = GetScenarioById(id);

            if (scenario != null)
            {
                // Matching uses the same decimal id text as ApplyScenario; FirstOrDefault gives
                // null when the scenario has no entry for this remote.
                Connection connection = scenario.Connections.FirstOrDefault((con) => con.RemoteId == remote.ExtenderID.Value.ToString());

                ApplyScenarioChannels(remote, connection);

                // apply mgs if extender is part of config
                if (remote != null && KvmProtocol.MgsConfigManager.IsExtenderInConfig(remote))
                {
                    // Only the monitor entry for this remote is updated, with the same false, true
                    // arguments that ApplyScenario uses.
                    MgsConfig config = CreateScenarioMGS(remote, connection);
                    KvmProtocol.MgsConfigManager.UpdateMGSConfiguredMonitor(remote.ExtenderID.Value, config, false, true);
                }

                return 200;
            }
            return 404;
        }

        /// <summary>
        /// Sets each channel of one remote according to connection. The checks on the calling
        /// thread require an associated remote that is a remote and active. The work itself then
        /// runs on a thread pool task, so the method returns before any channel changes and several
        /// calls may run at once. With a local side, the remote is wired to the local's multicast
        /// groups and device address and OnConnection fires; with LocalId "0" every channel is
        /// cleared and OnDisconnection fires.
        /// </summary>
        private void ApplyScenarioChannels(BaseKvmExtender remote, Connection connection)
        {
            LocalRemoteExtenderEventArgs connectionEventArgs = new LocalRemoteExtenderEventArgs();
            if (remote != null && remote.IsRemote && remote.Active)
            {
                // Private access is written back into the Connection as full access before the
                // task reads connection.AccessMode, so the remote never receives PRIVATE_ACCESS
                // from here.
                if (connection.AccessMode == (int)AccessModes.PRIVATE_ACCESS)
                {
                    connection.AccessMode = (int)AccessModes.FULL_ACCESS;
                }

                Task.Run(() =>
                {
                    // The event args start with the remote's current video partner as the local
                    // side, and that value is overwritten below when the scenario names a local.
                    connectionEventArgs.remoteExtenderID = remote.ExtenderID;
                    if (remote.VideoPartner != null)
                    {
                        connectionEventArgs.localExtenderID = remote.VideoPartner.ExtenderID;
                    }

                    if (connection.LocalId != "0")
                    {
                        var localExtender = KvmProtocol.ExtenderManager.AssociatedExtenders.Where(x => x.ExtenderID.Value.ToString() == connection.LocalId).FirstOrDefault();
                        // A LocalId that matches no associated extender yields local id 0, and
                        // then the remote only gets full access below, without a connection event.
                        connectionEventArgs.localExtenderID = localExtender?.ExtenderID ?? 0;
                        if (localExtender != null && remote != null && localExtender.Active)
                        {
                            // The local side is always opened to full access, and the scenario's
                            // access mode goes to the remote.
                            localExtender.AccessMode = AccessModes.FULL_ACCESS;
                            // USB, RS232 and the audio unicast are addressed by device address and
                            // not by multicast group.
                            uint localAddress = KvmProtocol.GetAddressfromID(localExtender.ExtenderID);
                            uint remoteAddress = KvmProtocol.GetAddressfromID(remote.ExtenderID);

                            remote.AccessMode = (AccessModes)connection.AccessMode;
                            // Video0 between two extenders that are not MC fiber: all primary
                            // channels of the remote point at the local's multicast group, and the
                            // remote is registered as a member of that group.
                            if (connection.ConnectVideo0 && localExtender.MulticastGroup != null && !remote.IsMCFiber && !localExtender.IsMCFiber)
                            {
                                remote.ConnectChannelTo(IpAddressArithmetics.ToUInt32(localExtender.MulticastGroup.McAddress), DestinationChannel.ALL_PRIMARY_LOCAL_CONNECTONS);
                                localExtender.MulticastGroup.AddExtender(remote);
                                remote.MulticastGroup = localExtender.MulticastGroup;
                            }
                            else if (connection.ConnectVideo0 && localExtender.MulticastGroup != null && !remote.IsMCFiber)
                            {
                                // Here the local is MC fiber and the remote is not. The remote can
                                // follow it only when the local allows simultaneous downscaling:
                                // the local then sends a low bandwidth secondary stream, the
                                // remote's DDC is set to FIX1920x1080, and its VIDEO channel joins
                                // the local's Video1 group instead of the primary group. The cast
                                // requires the remote to be a BaseFlexKvmExtender.
                                if (localExtender is MCKvmExtender && ((MCKvmExtender)localExtender).IsSimultaneousDownscalingUnlocked)
                                {
                                    ((MCKvmExtender)localExtender).LowBandwithSecondary = true;
                                    ((BaseFlexKvmExtender)remote).DDC = DDCSetting.FIX1920x1080;
                                    remote.ConnectChannelTo(IpAddressArithmetics.ToUInt32(((MCKvmExtender)localExtender).MulticastGroupVideo1.McAddress), DestinationChannel.VIDEO);
                                    remote.ConnectChannelTo(0, DestinationChannel.DIGITALAUDIO); // prevent connection of digital audio multicast
                                    ((MCKvmExtender)localExtender).MulticastGroupVideo1.AddExtender(remote);
                                    // The remote records the Video1 group as its primary group, so
                                    // later removals take it out of that group.
                                    remote.MulticastGroup = ((MCKvmExtender)localExtender).MulticastGroupVideo1;
                                }
                                else
                                {
                                    // Without downscaling, the remote leaves whatever primary
                                    // group it had and gets no video0.
                                    if (remote.MulticastGroup != null)
                                    {
                                        remote.MulticastGroup.RemoveFromGroup(remote);
                                        remote.MulticastGroup = null;
                                    }
                                }
                            }
                            else
                            {
                                // Reached when Video0 is off, when the local has no primary group,
                                // or when the remote is MC fiber; a pair that is MC fiber on both
                                // sides rejoins its group in the fiber block further down.
                                if (remote.MulticastGroup != null)
                                {
                                    remote.MulticastGroup.RemoveFromGroup(remote);
                                    remote.MulticastGroup = null;
                                }
                            }

                            // USB HID and USB 2 share the USB channel, and HID mode wins when both
                            // flags are set. The two extenders are pointed at each other's device
                            // address and recorded as USB partners.
                            if (connection.ConnectUsbHid || connection.ConnectUsb2)
                            {
                                if (connection.ConnectUsbHid)
                                {
                                    localExtender.USBHIDMode = true;
                                    remote.USBHIDMode = true;
                                }
                                else
                                {
                                    localExtender.USBHIDMode = false;
                                    remote.USBHIDMode = false;
                                }
                                remote.ConnectChannelTo(localAddress, DestinationChannel.USB);
                                localExtender.ConnectChannelTo(remoteAddress, DestinationChannel.USB);
                                remote.UsbPartnerID = localExtender.ExtenderID;
                                localExtender.UsbPartnerID = remote.ExtenderID;
                            }
                            else
                            {
                                // Address 0 clears the channel, and partner id 0 means no partner.
                                remote.ConnectChannelTo(0, DestinationChannel.USB);
                                localExtender.ConnectChannelTo(0, DestinationChannel.USB);

                                remote.UsbPartnerID = 0;
                                localExtender.UsbPartnerID = 0;
                            }
                            // Video1 needs both sides to be non-fiber and a Video1 group on the
                            // local; otherwise the remote clears its VIDEO1 channel and leaves any
                            // Video1 group it holds.
                            if (connection.ConnectVideo1 && localExtender.MulticastGroupVideo1 != null && !localExtender.IsMCFiber && !remote.IsMCFiber)
                            {
                                remote.ConnectChannelTo(IpAddressArithmetics.ToUInt32(localExtender.MulticastGroupVideo1.McAddress), DestinationChannel.VIDEO1);
                                localExtender.MulticastGroupVideo1.AddExtender(remote);
                                remote.MulticastGroupVideo1 = localExtender.MulticastGroupVideo1;
                            }
                            else if (remote.MulticastGroupVideo1 != null)
                            {
                                remote.ConnectChannelTo(0, DestinationChannel.VIDEO1);
                                remote.MulticastGroupVideo1.RemoveFromGroup(remote);
                                remote.MulticastGroupVideo1 = null;
                            }
                            // Audio is skipped when either side has IsMCBasic set. The multicast
                            // audio group goes on the DUMMY channel, while the AUDIO channel gets
                            // the local's device address, matching the unicast note above.
                            if (connection.ConnectSound && localExtender.MulticastGroupAudio != null && !localExtender.IsMCBasic && !remote.IsMCBasic)
                            {
                                remote.ConnectChannelTo(IpAddressArithmetics.ToUInt32(localExtender.MulticastGroupAudio.McAddress), DestinationChannel.DUMMY);
                                remote.ConnectChannelTo(localAddress, DestinationChannel.AUDIO);
                                localExtender.MulticastGroupAudio.AddExtender(remote);
                                remote.MulticastGroupAudio = localExtender.MulticastGroupAudio;
                            }
                            else if (remote.MulticastGroupAudio != null)
                            {
                                remote.ConnectChannelTo(0, DestinationChannel.DUMMY);
                                remote.ConnectChannelTo(0, DestinationChannel.AUDIO);
                                remote.MulticastGroupAudio.RemoveFromGroup(remote);
                                remote.MulticastGroupAudio = null;
                            }
                            // RS232 is a point-to-point link in both directions, set and cleared
                            // the same way as USB.
                            if (connection.ConnectRs232)
                            {
                                remote.ConnectChannelTo(localAddress, DestinationChannel.RS232);
                                localExtender.ConnectChannelTo(remoteAddress, DestinationChannel.RS232);
                                remote.Rs232PartnerID = localExtender.ExtenderID;
                                localExtender.Rs232PartnerID = remote.ExtenderID;
                            }
                            else
                            {
                                remote.ConnectChannelTo(0, DestinationChannel.RS232);
                                localExtender.ConnectChannelTo(0, DestinationChannel.RS232);

                                remote.Rs232PartnerID = 0;
                                localExtender.Rs232PartnerID = 0;
                            }
                            // A pair that is MC fiber on both sides uses its own channels: video0
                            // joins the primary group on ME4K_V0_AND_UV0, and the local's
                            // uncompressed Video1 group is joined on UVIDEO1. Both depend on
                            // ConnectVideo0.
                            if (localExtender.IsMCFiber && remote.IsMCFiber)
                            {
                                if (connection.ConnectVideo0 && localExtender.MulticastGroup != null)
                                {
                                    remote.ConnectChannelTo(IpAddressArithmetics.ToUInt32(localExtender.MulticastGroup.McAddress), DestinationChannel.ME4K_V0_AND_UV0);
                                    localExtender.MulticastGroup.AddExtender(remote);
                                    remote.MulticastGroup = localExtender.MulticastGroup;
                                }
                                else if (remote.MulticastGroup != null)
                                {
                                    remote.MulticastGroup.RemoveFromGroup(remote);
                                    remote.MulticastGroup = null;
                                }

                                if (connection.ConnectVideo0 && localExtender.MulticastGroupUncompVideo1 != null)
                                {
                                    remote.ConnectChannelTo(IpAddressArithmetics.ToUInt32(localExtender.MulticastGroupUncompVideo1.McAddress), DestinationChannel.UVIDEO1);
                                    localExtender.MulticastGroupUncompVideo1.AddExtender(remote);
                                    remote.MulticastGroupUncompVideo1 = localExtender.MulticastGroupUncompVideo1;
                                }
                                else if (remote.MulticastGroupUncompVideo1 != null)
                                {
                                    remote.MulticastGroupUncompVideo1.RemoveFromGroup(remote);
                                    remote.MulticastGroupUncompVideo1 = null;
                                }
                            }

                            // Listeners get the remote id and the local id gathered at the start
                            // of the task.
                            remote.OnConnection(connectionEventArgs);
                            return;
                        }
                        else if (remote != null)
                        {
                            // A named local that is missing or inactive leaves the channels as
                            // they are and only resets the remote's access mode.
                            remote.AccessMode = AccessModes.FULL_ACCESS;
                        }
                    }
                    else
                    {
                        // LocalId "0" fully detaches the remote: DestinationChannel.ALL with
                        // address 0 clears every channel, and then all four group memberships are
                        // dropped so the groups no longer list the remote.
                        if (remote != null)
                        {
                            remote.AccessMode = AccessModes.FULL_ACCESS;
                            remote.ConnectChannelTo(0, DestinationChannel.ALL);
                            remote.UsbPartnerID = 0;
                            remote.Rs232PartnerID = 0;

                            if (remote.MulticastGroup != null)
                            {
                                remote.MulticastGroup.RemoveFromGroup(remote);
                                remote.MulticastGroup = null;
                            }
                            if (remote.MulticastGroupVideo1 != null)
                            {
                                remote.MulticastGroupVideo1.RemoveFromGroup(remote);
                                remote.MulticastGroupVideo1 = null;
                            }
                            if (remote.MulticastGroupAudio != null)
                            {
                                remote.MulticastGroupAudio.RemoveFromGroup(remote);
                                remote.MulticastGroupAudio = null;
                            }
                            if (remote.MulticastGroupUncompVideo1 != null)
                            {
                                remote.MulticastGroupUncompVideo1.RemoveFromGroup(remote);
                                remote.MulticastGroupUncompVideo1 = null;
                            }

                            // The event args carry the remote id and, if the remote had a video
                            // partner, that partner's id as the local id.
                            remote.OnDisconnection(connectionEventArgs);
                        }
                    }
                });
            }
        }

        /// <summary>
        /// Returns the MGS configuration that contains remote. First it writes into each of the
        /// configuration's virtual monitors that belongs to remote: usb_dst_ip gets the scenario
        /// local's device address (0 for LocalId "0" or an unassociated local), and monitor_mac
        /// gets the remote's own address. The remote must implement IMouseGlideNSwitchExtender for
        /// the cast to succeed. The monitors are changed in place on the object the manager
        /// returns.
        /// </summary>
        private MgsConfig CreateScenarioMGS(BaseKvmExtender remote, Connection connection)
        {
            MgsConfig config = KvmProtocol.MgsConfigManager.GetMGSConfigurationByExtender((IMouseGlideNSwitchExtender)remote);
            foreach (VirtualMonitor monitor in config.ConfiguredVirtualMonitors)
            {
                if (monitor.ExtenderId == remote.ExtenderID.Value)
                {
                    if (connection.LocalId != "0")
                    {
                        var localExt = KvmProtocol.ExtenderManager.AssociatedExtenders.Where(x => x.ExtenderID.Value.ToString() == connection.LocalId).FirstOrDefault();
                        if (localExt != null)
                        {
                            monitor.usb_dst_ip = KvmProtocol.GetAddressfromID(localExt.ExtenderID);
                        }
                        else
                        {
                            monitor.usb_dst_ip = 0;
                        }
                    }
                    else
                    {
                        monitor.usb_dst_ip = 0;
                    }

                    monitor.monitor_mac = KvmProtocol.GetAddressfromID(remote.ExtenderID);
                }
            }

            return config;
        }

        /// <summary>
        /// Removes the scenario with the matching id together with its connection rows. All
        /// scenarios are loaded and compared by Id text, so id must be the decimal form. NotFound
        /// and Error results return before SaveChanges, leaving the database unchanged.
        /// </summary>
        public ServiceResult DeleteScenario(string id)
        {
            using (SwitchingManagerContext context = new SwitchingManagerContext())
            {
                try
                {
                    var scenario = context.Scenarios.Include((scenario) => scenario.Connections).ToList().FirstOrDefault(x => x.Id.ToString() == id);
                    if (scenario != null)
                    {
                        foreach (var conn in scenario.Connections)
                        {
                            // Connection rows are removed explicitly alongside the scenario.
                            context.Connections.Remove(conn);
                        }

                        context.Scenarios.Remove(scenario);
                        ScenarioEventArgs args = new ScenarioEventArgs
                        {
                            ScenarioId = id
                        };

                        // Listeners are notified before the SaveChanges call below, so the rows
                        // are still in the database while the handlers run.
                        OnScenarioRemoved(args);
                    }
                    else
                    {
                        return new ServiceResult(ServiceResultType.NotFound, "No scenario with id " + id + " found.");
                    }
                }
                catch (Exception ex)
                {
                    Logger.Error("Scenario DeleteFromDatabase error");
                    Logger.Error(ex.Message);

                    return new ServiceResult(ServiceResultType.Error, ex.Message);
                }
                context.SaveChanges();

                return new ServiceResult(ServiceResultType.Success, "");
            }
        }

        /// <summary>
        /// Stores, under a new and unique name, the current routing of every remote visible to
        /// userID. Each remote becomes one Connection recording its live channel flags and its
        /// video partner as LocalId. Remotes without a partner get LocalId "0", which ApplyScenario
        /// later treats as a disconnect. An unknown user or a lookup error yields a scenario with
        /// no connections.
        /// </summary>
        public ServiceResult SaveActualScenario(string name, long userID)
        {
            Database.Model.Scenario scenario = null;
            try
            {
                using (var db = new SwitchingManagerContext())
                {
                    // Names are unique; an existing name returns WrongInput without changing
                    // anything.
                    if (db.Scenarios.Where((x) => x.Name == name).FirstOrDefault() == null)
                    {
                        var allextenders = GetRemoteExtendersForUser(userID);
                        List<Connection> connections = new List<Connection>();
                        if (allextenders != null)
                        {
                            foreach (var ext in allextenders)
                            {
                                Connection newConnection = new Connection
                                {
                                    RemoteId = ext.ExtenderID.Value.ToString(),
                                    AccessMode = (int)AccessModes.FULL_ACCESS,
                                    ConnectRs232 = ext.ConnectChanelSerial,
                                    ConnectSound = ext.ConnectChanelAudio,
                                    ConnectUsb2 = ext.ConnectChanelUSB2,
                                    ConnectUsbHid = ext.ConnectChanelUSBHID,
                                    ConnectVideo0 = ext.ConnectChanelVideo,
                                    ConnectVideo1 = ext.ConnectChanelVideo1
                                };

                                if (ext.VideoPartner != null)
                                {
                                    newConnection.LocalId = ext.VideoPartner.ExtenderID.Value.ToString();
                                    // If the partner is in PRIVATE_ACCESS, PRIVATE_ACCESS is
                                    // recorded. Otherwise a VIEW_ONLY remote records VIEW_ONLY
                                    // with both USB flags cleared, so replaying the scenario
                                    // connects no USB. Everything else stays FULL_ACCESS.
                                    if (ext.VideoPartner.AccessMode == AccessModes.PRIVATE_ACCESS)
                                    {
                                        newConnection.AccessMode = (int)AccessModes.PRIVATE_ACCESS;
                                    }
                                    else if (ext.AccessMode == AccessModes.VIEW_ONLY)
                                    {
                                        newConnection.AccessMode = (int)AccessModes.VIEW_ONLY;
                                        newConnection.ConnectUsbHid = false;
                                        newConnection.ConnectUsb2 = false;
                                    }
                                }
                                else
                                {
                                    newConnection.LocalId = "0";
                                }

                                // Connections are added both to the context and to the scenario's
                                // list, and the single SaveChanges below writes them with the
                                // scenario.
                                db.Connections.Add(newConnection);
                                connections.Add(newConnection);
                            }
                        }

                        scenario = new Scenario
                        {
                            Name = name,
                            Connections = connections
                        };

                        db.Scenarios.Add(scenario);
                        db.SaveChanges();

                        // The scenario is read back by name to get its database Id for the event.
                        var scenariodb = db.Scenarios.Where((x) => x.Name == name).FirstOrDefault();
                        if (scenariodb != null)
                        {
                            ScenarioEventArgs args = new ScenarioEventArgs
                            {
                                ScenarioId = scenariodb.Id.ToString()
                            };
                            OnScenarioAdded(args);
                        }
                    }
                    else
                    {
                        return new ServiceResult(ServiceResultType.WrongInput, "Scenario name already exists");
                    }
                }
                return new ServiceResult(ServiceResultType.Success, "");
            }
            catch (Exception ex)
            {
                Logger.Error("Scenario save actual scenario in database error");
                Logger.Error(ex.Message);

                return new ServiceResult(ServiceResultType.Error, ex.Message);
            }
        }

        /// <summary>
        /// Inserts jsonScenario, or replaces the stored scenario that has the same Id. Replacement
        /// deletes the old scenario and its connections and re-adds the incoming graph, keeping the
        /// database Id of each old connection whose RemoteId reappears. Raises ScenarioAdded for an
        /// insert and ScenarioModified for a replacement, and turns any exception into an Error
        /// result.
        /// </summary>
        public ServiceResult SaveSubScenario(Database.Model.Scenario jsonScenario, long userID)
        {
            try
            {
                using (var db = new SwitchingManagerContext())
                {
                    var inDb = db.Scenarios.Where((x) => x.Id == jsonScenario.Id).FirstOrDefault();
                    if (inDb == null)
                    {
                        db.Scenarios.Add(jsonScenario);
                        db.SaveChanges();

                        // The new scenario's Id is looked up by name, so the event refers to the
                        // first scenario found with that name.
                        var scenariodb = db.Scenarios.Where((x) => x.Name == jsonScenario.Name).FirstOrDefault();
                        if (scenariodb != null)
                        {
                            ScenarioEventArgs args = new ScenarioEventArgs
                            {
                                ScenarioId = scenariodb.Id.ToString()
                            };
                            OnScenarioAdded(args);
                        }
                    }
                    else if (inDb.Id == jsonScenario.Id)
                    {
                        var fetchedScenario = db.Scenarios.Include((scenario) => scenario.Connections).ToList().Where((dbscen) => dbscen.Id == jsonScenario.Id).FirstOrDefault();
                        db.Scenarios.Remove(fetchedScenario);
                        // For example, old connections 11 (remote 5) and 12 (remote 7) with
                        // incoming remotes 5 and 9: the incoming remote-5 connection takes Id 11,
                        // the remote-9 connection keeps whatever Id it arrived with, and both old
                        // rows are marked removed before the re-add.
                        foreach (var connection in fetchedScenario.Connections)
                        {
                            var dbconn = db.Connections.Where((con) => con.Id == connection.Id).FirstOrDefault();
                            foreach (var jsonConn in jsonScenario.Connections)
                            {
                                if (jsonConn.RemoteId == dbconn.RemoteId)
                                {
                                    jsonConn.Id = dbconn.Id;
                                }
                            }
                            db.Connections.Remove(connection);
                        }

                        db.Scenarios.Add(jsonScenario);
                        db.SaveChanges();

                        ScenarioEventArgs args = new ScenarioEventArgs
                        {
                            ScenarioId = jsonScenario.Id.ToString()
                        };
                        OnScenarioModified(args);
                    }
                    else
                    {
                        return new ServiceResult(ServiceResultType.WrongInput, "Scenario name already exists");
                    }
                }

                return new ServiceResult(ServiceResultType.Success, "");
            }
            catch (Exception ex)
            {
                Logger.Error("Scenario save actual scenario in database error");
                Logger.Error(ex.Message);

                return new ServiceResult(ServiceResultType.Error, ex.Message);
            }
        }

        /// <summary>
        /// Returns the scenarios with their connections. userID -1 means no filtering, and an
        /// unknown user gets an empty list. Users other than admins only see scenarios in which
        /// every LocalId and RemoteId belongs to an extender in one of their groups.
        /// </summary>
        public List<Scenario> GetAllScenarios(long userID = -1)
        {
            List<Scenario> scenarios;
            using (var context = new SwitchingManagerContext())
            {
                var user = context.Users.Include(x => x.Groups).FirstOrDefault(x => x.Id == (ulong)userID);
                scenarios = context.Scenarios.Include(x => x.Connections).ToList();
                if (userID == -1)
                {
                    return scenarios;
                }
                else if (user == null)
                {
                    return new List<Scenario>();
                }

                if (user.Role != Enum.GetName(typeof(RoleType), RoleType.ADMIN))
                {
                    var grps = context.Groups.Include(x => x.Extenders).Where(x => x.Users.Any(y => y.Id == (ulong)userID) != false).ToList();
                    List<string> extendersInGroup = new List<string>();
                    foreach (var grp in grps)
                    {
                        foreach (var item in grp.Extenders)
                        {
                            extendersInGroup.Add(item.Id.ToString());
                            // "0" is added along with each group extender so that connections
                            // without a local side pass the check. If the user's groups hold no
                            // extenders, "0" is absent and such scenarios are hidden as well.
                            extendersInGroup.Add("0");
                        }
                    }

                    List<Scenario> forRemove = new List<Scenario>();
                    foreach (var scenario in scenarios)
                    {
                        List<string> extendersInScenario = new List<string>();
                        foreach (var connection in scenario.Connections)
                        {
                            extendersInScenario.Add(connection.LocalId);
                            extendersInScenario.Add(connection.RemoteId);
                        }

                        // A scenario is dropped when any of its ids is missing from the allowed
                        // list. For example, with groups holding 5 and 7, Local 5/Remote 7 and
                        // Local 0/Remote 7 stay, any connection to Remote 9 drops the scenario,
                        // and a scenario with no connections always stays.
                        if (extendersInScenario.Where(p => extendersInGroup.All(p2 => p2 != p)).Count() > 0)
                        {
                            var scenarioDel = scenarios.FirstOrDefault(x => x.Id == scenario.Id);
                            forRemove.Add(scenarioDel);
                        }
                    }

                    // Removal happens after the loop so the list is not modified while it is being
                    // enumerated.
                    foreach (var item in forRemove)
                    {
                        scenarios.Remove(item);
                    }
                }
            }

            return scenarios;
        }

        #region TextFilter
        public bool ApplyScenarioListTextFilter(string filterText, Scenario scenario)
        {
            // Matches scenario.Name with ApplyTextFilter.
            return ApplyTextFilter(filterText, scenario.Name);
        }

        /// <summary>
        /// The filter of ApplyScenarioListTextFilter on any name (the menu's device and share
        /// lists filter extender names the same way).
        /// </summary>
        public static bool ApplyTextFilter(string filterText, string name)
        {
            // An empty or null filter matches every name; otherwise both sides are lowered with
            // ToLower, so matching ignores case.
            if (string.IsNullOrEmpty(filterText)) { return true; }

            filterText = filterText.ToLower();
            string nameLower = name.ToLower();

            bool startsWith = filterText.StartsWith("*");
            bool endsWith = filterText.EndsWith("*");

            // A leading and trailing * means contains, only a leading * means ends with, only a
            // trailing * means starts with, and no * also means contains. For the name "Desk01",
            // the filters "*sk*", "*01", "desk*" and "sk0" all match, but "*desk" does not. A
            // filter of just "*" trims to the empty string and matches everything.
            if (startsWith && endsWith)
            {
                return nameLower.Contains(filterText.Trim('*'));
            }

            if (startsWith)
            {
                return nameLower.EndsWith(filterText.TrimStart('*'));
            }

            if (endsWith)
            {
                return nameLower.StartsWith(filterText.TrimEnd('*'));
            }

            return nameLower.Contains(filterText);
        }

        /// <summary>
        /// Builds a fixed 32-character list row for the scenario, paired with its Id wrapped as an
        /// ExtenderId. The row is "SN" padded to 4, two spaces, the connection count padded to 8,
        /// and the name cut to 16, with NUL characters filling it to 32. For example, the name
        /// "Morning" with 3 connections gives 21 visible characters followed by 11 NULs. A null
        /// scenario gives id 0 and 32 spaces.
        /// </summary>
        public Tuple<ExtenderId, string> CreateScenarioListEntry(Scenario scenario)
        {
            if (scenario == null)
            {
                return new Tuple<ExtenderId, string>(0, "".PadRight(32));
            }

            StringBuilder sb = new StringBuilder();

            sb.Append("SN".PadRight(4));
            sb.Append("  ".PadRight(2));

            string channels = scenario.Connections.Count.ToString();
            sb.Append(channels.PadRight(8));

            string name = scenario.Name;
            // Cutting the name keeps the visible part of the row at 30 characters at most, so the
            // padding always adds at least two NULs.
            if (name.Length > 16)
            {
                name = name.Substring(0, 16);
            }

            sb.Append(name);

            return new Tuple<ExtenderId, string>(new ExtenderId { Value = scenario.Id }, sb.ToString().PadRight(32, '\0'));
        }
        
        #endregion

        /// <summary>
        /// Lists the associated remote extenders userID may use: all of them for an admin,
        /// otherwise those in the user's groups. Returns null for an unknown user or on any
        /// exception, which SaveActualScenario treats as no extenders.
        /// </summary>
        private List<BaseKvmExtender> GetRemoteExtendersForUser(long userID)
        {
            List<BaseKvmExtender> extenders;
            try
            {
                using (var context = new SwitchingManagerContext())
                {
                    var user = context.Users.Include(x => x.Groups).FirstOrDefault(x => x.Id == (ulong)userID);
                    if (user == null)
                    {
                        return null;
                    }
                    if (user.Role == Enum.GetName(typeof(RoleType), RoleType.ADMIN))
                    {
                        return KvmProtocol.ExtenderManager.AssociatedExtenders.Where(ext => ext.IsRemote == true).ToList();
                    }
                    else
                    {
                        List<string> extIdsInGroup = new List<string>();
                        List<BaseKvmExtender> concrete = new List<BaseKvmExtender>();
                        foreach (var userGroup in user.Groups)
                        {
                            var tempgroupId = userGroup.Id;
                            // Each group is loaded again with its extenders because the user query
                            // only included the groups themselves.
                            var group = context.Groups.Include(x => x.Extenders).Where(x => x.Id == tempgroupId).FirstOrDefault();
                            if (group != null)
                            {
                                extIdsInGroup.AddRange(group.Extenders.Select(ext => ext.Id.ToString()).ToList());
                            }
                        }

                        foreach (var extID in extIdsInGroup)
                        {
                            // Group members that are not currently associated, or that are not
                            // remotes, are skipped.
                            var ext = KvmProtocol.ExtenderManager.AssociatedExtenders.Where(x => x.ExtenderID.Value.ToString() == extID).FirstOrDefault();
                            if(ext != null)
                            {
                                if (ext.IsRemote)
                                {
                                    concrete.Add(ext);
                                }
                            }
                        }

                        extenders = concrete;
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Error("Error while getting GetExtendersForUser");
                Logger.Error(ex);
                return null;
            }
            
            return extenders;
        }

        /// <summary>
        /// Loads every scenario with its connections and returns the one whose Id text equals id,
        /// or null. The context is disposed before returning, so the result is detached, and
        /// changes made to it are not saved by this class.
        /// </summary>
        public Scenario GetScenarioById(string id)
        {
            Scenario scenario = null;
            using (var context = new SwitchingManagerContext())
            {
                scenario = context.Scenarios.Include((scenario) => scenario.Connections).ToList().FirstOrDefault(x => x.Id.ToString() == id);
            }

            return scenario;
        }
    }
}
