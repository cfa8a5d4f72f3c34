/*
 * Holds the loaded mouse glide and switch configurations in one list and keeps it in step with the
 * database and the extenders. LoadAllFromDatabase fills the list through AddMGSConfiguration
 * without writing back. The add, replace and update paths change the list and then call
 * AddOrUpdateDatabase, which merges each config's virtual monitors into stored rows matched by
 * extender id. Replace and delete send an empty configuration to each affected extender, reset its
 * MGS channel and disconnect it. HandleMgsSetupResponse checks a monitor reported by an extender
 * against the list and resends through EnsureProperMgsConfigOnExtender when they differ.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Database;
using KVM.Protocol.Classes.Features;
using KVM.Protocol.Classes.Extender;
using Microsoft.EntityFrameworkCore;
using Database.Model;
using Microsoft.Extensions.Configuration;
using KVM.Protocol.Classes.Extender.MC_Scalable.Scalable;
using Newtonsoft.Json;
using VirtualMonitor = KVM.Protocol.Classes.Features.VirtualMonitor;

namespace KVM.Protocol.Classes
{
    /// <summary>
    /// Manager class for all MouseGlide and Switch configurations
    /// </summary>
    public class MgsConfigManager
    {
        /// <summary>
        /// Shared by all instances; several methods log database and extender errors here instead
        /// of throwing them.
        /// </summary>
        private static readonly log4net.ILog _logger = log4net.LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Max Monitors per MGS config
        /// </summary>
        public int C_MAX_MONITORS_PER_CONFIGURATION { get { return 16; } }
        /// <summary>
        /// currently loaded MgsConfigs
        /// </summary>
        public List<MgsConfig> MgsConfigurations { get { return mgsConfigs; } }

        /// <summary>
        /// Add a new <see cref="MgsConfig"/> to the list if it doesnt already exist. By default the configuration is loaded from the database into the memory when initializing KVMProtocol
        /// </summary>
        public void AddMGSConfiguration(MgsConfig conf, bool updateDatabase = true)
        {
            // Configs with an empty ID are ignored. A duplicate ID keeps the first instance, and
            // the new one is dropped silently. A config added is written to the database unless it
            // comes from there.
            if (conf.ID != Guid.Empty)
                if (mgsConfigs.All(c => c.ID != conf.ID))
                {
                    mgsConfigs.Add(conf);
                    if (updateDatabase)
                        AddOrUpdateDatabase(conf);
                }
        }

        /// <summary>
        /// Replaces a MGS by an ID and sets all concerned extenders to MGS free mode
        /// </summary>
        public void ReplaceMGSConfiguration(MgsConfig conf)
        {
            // disable virtual monitors in config
            var config = mgsConfigs.FirstOrDefault(x => x.ID == conf.ID);
            lock (mgsConfigs)
            {
                // With no loaded config of this ID, nothing is freed and the new config is simply
                // appended, so replacing also serves as adding.
                if (config != null)
                {
                    // The monitors freed are those of the old config, not the new one, so an
                    // extender kept in both is still reset and disconnected here. Each one first
                    // gets an empty configuration, then has its MGS channel pointed at address 0,
                    // and only then is disconnected.
                    foreach (var vmon in config.ConfiguredVirtualMonitors)
                    {
                        if (vmon.Extender == null)
                            continue;
                        vmon.Extender.SendMgsConfigurationToExtender(new MgsConfig(), false);
                        vmon.Extender.ConnectChannelTo(0, EnumCollection.DestinationChannel.MGS);

                        // Scalable extenders get their master flag set again once they leave the
                        // configuration.
                        if (vmon.Extender is SCKvmExtender sc)
                            sc.ScalableMaster = true;

                        vmon.Extender.Disconnect(true, true);
                    }
                    mgsConfigs.Remove(config);
                }
                // The new config goes to the end of the list, so its position changes. Lookups
                // that take the first match in list order, such as GetMGSConfigurationByExtender,
                // can then find a different config first.
                mgsConfigs.Add(conf);
            }

            // Runs after the lock is released; AddOrUpdateDatabase also removes stored monitor
            // rows that the new config no longer holds.
            AddOrUpdateDatabase(conf);
        }

        /// <summary>
        /// Loads all mouse glide and switch configurations from the database
        /// </summary>
        public void LoadAllFromDatabase()
        {
            // A context is opened for this read only and is disposed at the end of the block.
            using (var db = new SwitchingManagerContext())
            {
                // This local list shadows the field of the same name, so the configs built below
                // reach the field only through AddMGSConfiguration. Include loads each config's
                // monitor rows in the same query.
                var mgsConfigs = db.MouseGlideSwitchConfigurations.Include(mouseGlideAndSwitch => mouseGlideAndSwitch.VirtualMonitors).ToList();

                foreach (var mgsConfig in mgsConfigs)
                {
                    var currentMgsConfig = new MgsConfig(mgsConfig.Guid, mgsConfig.Name, mgsConfig.MgsMulticastAddress);

                    foreach (var configuredMonitor in mgsConfig.VirtualMonitors)
                    {
                        // The as cast yields null both when no associated extender has the stored
                        // id and when the one found does not support mouse glide and switch.
                        IMouseGlideNSwitchExtender extenderFromDb = KvmProtocol.ExtenderManager.GetAssociatedExtender(configuredMonitor.ExtenderId) as IMouseGlideNSwitchExtender;

                        // Stored columns map onto differently named fields: Index becomes id,
                        // VideoIp becomes monitor_mac, UsbIp becomes usb_dst_ip, and OffsetX and
                        // OffsetY become X and Y. ShowRedFrame is not read back.
                        VirtualMonitor vmon = new VirtualMonitor
                        {
                            active = configuredMonitor.Active,
                            Extender = extenderFromDb,
                            HasUsb = configuredMonitor.HasUsb,
                            id = configuredMonitor.Index,
                            monitor_mac = configuredMonitor.VideoIp,
                            MouseSpeed = configuredMonitor.MouseSpeed,
                            usb_dst_ip = configuredMonitor.UsbIp,
                            H = configuredMonitor.Height,
                            W = configuredMonitor.Width,
                            X = configuredMonitor.OffsetX,
                            Y = configuredMonitor.OffsetY,
                            ExtenderType = (EnumCollection.ExtenderTypes)configuredMonitor.ExtenderType
                        };

                        // A monitor whose extender is gone still joins the config, but it is
                        // marked inactive.
                        if (extenderFromDb == null)
                        {
                            vmon.active = 0;
                            _logger.Info("Extender with the id " + configuredMonitor.ExtenderId + " is missing and the virtual monitor will be inactive in the MGS configuration");
                        }

                        currentMgsConfig.ConfiguredVirtualMonitors.Add(vmon);
                    }
                    // updateDatabase is false so that rows just read are not written straight
                    // back. A second stored config with the same Guid is dropped by the duplicate
                    // check.
                    AddMGSConfiguration(currentMgsConfig, updateDatabase: false);

                }
            }
        }
        /// <summary>
        /// Deletes an most glide and switch configuration from the database
        /// </summary>
        /// <param name="conf">mouse glide and switch configuration to delete</param>
        public void DeleteFromDatabase(MgsConfig conf)
        {
            using (var db = new SwitchingManagerContext())
            {
                try
                {
                    // All configs and their monitors are loaded, and the match by Guid is then
                    // done in memory; with no match there is nothing to delete.
                    var config = db.MouseGlideSwitchConfigurations.Include(mouseGlideAndSwitch => mouseGlideAndSwitch.VirtualMonitors).ToList().FirstOrDefault(x => x.Guid == conf.ID);

                    if (config != null)
                    {
                        // Monitor rows are removed one by one before their parent config row, and
                        // SaveChanges commits all the removals together.
                        foreach (var monitor in config.VirtualMonitors)
                        {
                            db.VirtualMonitors.Remove(monitor);
                        }
                        db.MouseGlideSwitchConfigurations.Remove(config);
                    }
                }
                catch (Exception e)
                {
                    _logger.Error("MGS DeleteFromDatabase error");
                    _logger.Error(e);
                }
                // SaveChanges sits outside the try, so a lookup error is only logged, but a
                // failure while saving reaches the caller.
                db.SaveChanges();
            }
        }

        /// <summary>
        /// Adds or updates a mouse glide and switch configuration to the database
        /// </summary>
        /// <param name="conf">Mouse glide and switch configuration to be database saved</param>
        public void AddOrUpdateDatabase(MgsConfig conf)
        {
            try
            {
                // A config without an ID is never stored.
                if (conf.ID == Guid.Empty) return;
                // A fresh entity is prepared for the insert case. When a stored entity exists it
                // is used instead, so the property writes below update that tracked row in place.
                var config = new MouseGlideSwitchConfiguration()
                {
                    Guid = conf.ID
                };

                using (var db = new SwitchingManagerContext())
                {
                    // Include is needed so that config.VirtualMonitors holds the stored rows each
                    // monitor is matched against.
                    var foundConfig = db.MouseGlideSwitchConfigurations.Include(x => x.VirtualMonitors).FirstOrDefault(x => x.Guid == conf.ID);
                    if (foundConfig != null)
                    {
                        config = foundConfig;
                    }
                    config.Name = conf.Name;
                    config.MgsMulticastAddress = conf.MgsMulticastAddress;

                    // Each monitor is matched to a stored row by extender id. A match is
                    // overwritten in place; otherwise a new row is created and added both to the
                    // config's collection and to the VirtualMonitors set.
                    foreach (var virtualMonitor in conf.ConfiguredVirtualMonitors)
                    {
                        Database.Model.VirtualMonitor vmon = new Database.Model.VirtualMonitor();
                        var foundMonitor = config.VirtualMonitors.FirstOrDefault(x => x.ExtenderId == virtualMonitor.ExtenderId);
                        if (foundMonitor != null)
                        {
                            vmon = foundMonitor;
                        }

                        vmon.Active = virtualMonitor.active;
                        // A monitor with no extender keeps the extender id it was configured with.
                        vmon.ExtenderId = virtualMonitor.Extender != null ? (ulong)virtualMonitor.Extender.ExtenderID : virtualMonitor.ExtenderId;
                        vmon.HasUsb = virtualMonitor.HasUsb;
                        vmon.Index = virtualMonitor.id;
                        vmon.MouseSpeed = virtualMonitor.MouseSpeed;
                        vmon.OffsetX = virtualMonitor.X;
                        vmon.OffsetY = virtualMonitor.Y;
                        // The red frame flag is always stored as true, whatever the monitor holds.
                        vmon.ShowRedFrame = true;
                        vmon.UsbIp = virtualMonitor.usb_dst_ip;
                        vmon.VideoIp = virtualMonitor.monitor_mac;
                        vmon.Height = virtualMonitor.H;
                        vmon.Width = virtualMonitor.W;
                        // Setting the parent link ties the row to this config when it is saved.
                        vmon.MouseGlideSwitchConfiguration = config;
                        vmon.ExtenderType = (uint)virtualMonitor.ExtenderType;
                        if (foundMonitor == null)
                        {
                            config.VirtualMonitors.Add(vmon);
                            db.VirtualMonitors.Add(vmon);
                        }
                    }
                    // A new config is inserted together with its monitors; an existing one instead
                    // has its stale monitor rows pruned.
                    if (foundConfig == null)
                    {
                        db.MouseGlideSwitchConfigurations.Add(config);
                    }
                    else
                    {
                        // Every stored monitor row is scanned with its parent loaded. Rows of this
                        // config whose extender id is absent from the given config are removed.
                        // Example: stored rows for extenders 5, 6 and 7, with the config now
                        // holding 5 and 7, leave row 6 removed.
                        foreach (var vmon in db.VirtualMonitors.Include(x => x.MouseGlideSwitchConfiguration))
                        {
                            if (conf.ConfiguredVirtualMonitors.FirstOrDefault(x => x.ExtenderId == vmon.ExtenderId) == null && foundConfig.Id == vmon.MouseGlideSwitchConfiguration.Id)
                            {
                                db.VirtualMonitors.Remove(vmon);
                            }
                        }
                    }

                    // One SaveChanges commits the config, the updated and new monitor rows and the
                    // removals together.
                    db.SaveChanges();
                }
            }
            catch (Exception ex)
            {
                // Errors are logged and swallowed, so callers cannot tell whether the write
                // happened.
                _logger.Error("MGS AddOrUpdateDatabase error");
                _logger.Error(ex);
            }
        }
        #region MouseGlideAndSwitch
        /// <summary>
        /// MgsConfigurations hands out this same list instance, so callers see it and can change it
        /// directly.
        /// </summary>
        private List<MgsConfig> mgsConfigs = new List<MgsConfig>();

        /// <summary>
        /// Updates an existing MouseGlideAndSwitch configuration. Does not update the extender itself if no new extenders are added to the configuration
        /// </summary>
        /// <param name="updateExtender"> if set the extender gets updated when an extender was added or indices were changed</param>
        public void UpdateMGSConfiguration(MgsConfig conf, bool updateExtender, bool isNewConfig = false, bool updateDatabase = true)
        {
            if (conf != null)
            {
                // The extender push only happens if the config is already loaded; the config given
                // (an edited one built again with the ID) takes the place of the one held. The
                // database write below runs either way, so an unloaded config is still persisted.
                int index = mgsConfigs.FindIndex(c => c.ID == conf.ID);
                if (index >= 0)
                {
                    mgsConfigs[index] = conf;
                    if (updateExtender)
                    {
                        // Monitors that share a video address are grouped, and only the first of
                        // each group is used, so each address gets one send. Example: three
                        // monitors where two share an address give two sends.
                        foreach (VirtualMonitor vmon in conf.ConfiguredVirtualMonitors.GroupBy(x => x.monitor_mac).Select(x => x.First()))
                        {
                            if (vmon.Extender != null)
                            {
                                // Mouse speed and red frame settings are pushed only for a new
                                // config.
                                if (isNewConfig)
                                {
                                    vmon.Extender.SetMgsDependantExtenderSettings(vmon.MouseSpeed, vmon.ShowRedFrame);
                                }
                                // A monitor with USB gets the whole config and any other gets an
                                // empty one. Either way, USB HID mode is switched on afterwards.
                                if (vmon.HasUsb)
                                {
                                    vmon.Extender.SendMgsConfigurationToExtender(conf, true);
                                }
                                else
                                {
                                    vmon.Extender.SendMgsConfigurationToExtender(new MgsConfig(), true);
                                }
                                vmon.Extender.UsbHidMode = true;
                            }
                        }
                    }
                }

                if (updateDatabase)
                {
                    AddOrUpdateDatabase(conf);
                }
            }
        }

        /// <summary>
        /// Update the MgsConfig when a specific monitorId has to be updated
        /// </summary>
        /// <param name="extenderToUpdateId">id of the extender whose virtual monitor has to be updated</param>
        /// <param name="conf">mouse glide and switch configuration</param>
        public void UpdateMGSConfiguredMonitor(ulong extenderToUpdateId, MgsConfig conf, bool masterReboot = false, bool updateDatabase = true)
        {
            if (conf != null)
            {
                // Unlike UpdateMGSConfiguration, this method does not replace the list entry at
                // this index with conf; conf is only read and changed.
                int index = mgsConfigs.FindIndex(c => c.ID == conf.ID);

                // The masters are the monitors with USB or whose extender is an SC Basic or SC
                // Pro. They receive the full config or a per-monitor setup after each change.
                List<VirtualMonitor> mgsMaster = conf.ConfiguredVirtualMonitors.Where(x => x.HasUsb || x.Extender?.ProductType == ProductType.SC_Basic || x.Extender?.ProductType == ProductType.SC_Pro).ToList();

                // Extender work runs only for a loaded config and a nonzero extender id; the
                // database write at the end runs regardless.
                if (index >= 0 && extenderToUpdateId != 0)
                {
                    // The monitor's id is used below as a position in ConfiguredVirtualMonitors,
                    // so each monitor is expected to sit at the index equal to its id.
                    VirtualMonitor vmon = conf.ConfiguredVirtualMonitors.FirstOrDefault(x => x.ExtenderId == extenderToUpdateId);
                    var id = vmon.id;
                    // The extender checked for multihead is the one at the monitor's USB
                    // destination address, which need not be the extender being updated.
                    var localAddress = KvmProtocol.GetExtenderIdfromIP(vmon.usb_dst_ip);
                    var extender = KvmProtocol.ExtenderManager.AssociatedExtenders.FirstOrDefault(x => (ulong)x.ExtenderID == (ulong)localAddress);
                    // Sizes are recalculated before any branch, so a single extender update also
                    // goes through this.
                    conf.CalculateMultiheadVirtualMonitorSizes(localAddress.Value, id);
                    if (extender != null && extender.IsMultihead)
                    {
                        // For a group master, the monitor at id is activated and the group's
                        // monitors are set up from id onward. Example: id 2 in a group of three
                        // covers monitors 2, 3 and 4.
                        if (extender.IsMultiheadMaster)
                        {
                            conf.ConfiguredVirtualMonitors[id].active = 1;

                            for (int i = 0; i < extender.MultiheadGroup.ExtenderCount; i++)
                            {
                                if (conf.ConfiguredVirtualMonitors[id + i].Extender != null)
                                {
                                    VirtualMonitor virtMon = conf.ConfiguredVirtualMonitors[id + i];
                                    virtMon.Extender.SetMgsDependantExtenderSettings(virtMon.MouseSpeed, virtMon.ShowRedFrame);
                                    if (!virtMon.HasUsb)
                                    {
                                        // Non-USB monitors get an empty config in the background;
                                        // the call is not awaited.
                                        Task.Run(() =>
                                        {
                                            virtMon.Extender.SendMgsConfigurationToExtender(new MgsConfig(), true);
                                        });
                                    }

                                    virtMon.Extender.UsbHidMode = true;

                                    // With masterReboot, each master gets the whole config
                                    // synchronously; otherwise only this monitor's setup is sent
                                    // in an unawaited task. virtMon is declared inside the loop,
                                    // so each task captures its own monitor.
                                    foreach (var master in mgsMaster)
                                    {
                                        if (masterReboot)
                                        {
                                            master.Extender.SendMgsConfigurationToExtender(conf, true);
                                        }
                                        else
                                        {
                                            Task.Run(() =>
                                            {
                                                return master.Extender.SendMgsSetupForVirtualMonitor(virtMon.id, virtMon, false);
                                            });
                                        }
                                    }
                                }
                            }
                        }
                        else
                        {
                            try
                            {
                                var monitorId = id;
                                // For a group member, the calculation starts from the monitor of
                                // the group master's video partner, not from the member's own
                                // monitor.
                                var masterOfGroup = extender.MultiheadGroup.GetMaster();
                                if (masterOfGroup != null && masterOfGroup.VideoPartner != null)
                                {
                                    var videoPartnerOfMaster = masterOfGroup.VideoPartner;

                                    var confMonitorOfMaster = conf.ConfiguredVirtualMonitors.FirstOrDefault(x => x.ExtenderId == videoPartnerOfMaster.ExtenderID.Value);

                                    if (confMonitorOfMaster != null)
                                    {
                                        // id now points at the partner's monitor, while monitorId
                                        // keeps the updated member's position. Example: a member
                                        // at 5, a partner monitor at 4 and a group of two mean
                                        // monitor 5 is activated and monitors 4 and 5 are set up.
                                        id = confMonitorOfMaster.id;
                                        localAddress = KvmProtocol.GetExtenderIdfromIP(confMonitorOfMaster.usb_dst_ip);
                                        conf.CalculateMultiheadVirtualMonitorSizes(localAddress.Value, id);

                                        conf.ConfiguredVirtualMonitors[monitorId].active = 1;
                                        for (int i = 0; i < extender.MultiheadGroup.ExtenderCount; i++)
                                        {
                                            VirtualMonitor virtMon = conf.ConfiguredVirtualMonitors[id + i];
                                            if (virtMon.Extender != null)
                                            {

                                                virtMon.Extender.SetMgsDependantExtenderSettings(virtMon.MouseSpeed, virtMon.ShowRedFrame);
                                                if (!virtMon.HasUsb)
                                                {
                                                    Task.Run(() =>
                                                    {
                                                        virtMon.Extender.SendMgsConfigurationToExtender(new MgsConfig(), true);
                                                    });
                                                }

                                                virtMon.Extender.UsbHidMode = true;
                                                foreach (var master in mgsMaster)
                                                {
                                                    if (masterReboot)
                                                    {
                                                        master.Extender.SendMgsConfigurationToExtender(conf, true);
                                                    }
                                                    else
                                                    {
                                                        Task.Run(() =>
                                                        {
                                                            return master.Extender.SendMgsSetupForVirtualMonitor(virtMon.id, virtMon, false);
                                                        });
                                                    }
                                                }

                                            }
                                        }
                                    }

                                }
                            }
                            catch (Exception ex)
                            {
                                // Errors here are only logged; the database write below still
                                // runs.
                                _logger.Error("Error while updating mgs config with multiheads");
                                _logger.Error(ex);
                            }
                        }
                    }
                    else if (vmon.Extender != null)
                    {
                        // A single extender joins the config's multicast address on its MGS
                        // channel, and its monitor is activated before settings are pushed.
                        vmon.Extender.ConnectChannelTo(conf.MgsMulticastAddress, EnumCollection.DestinationChannel.MGS);
                        vmon.active = 1;

                        vmon.Extender.SetMgsDependantExtenderSettings(vmon.MouseSpeed, vmon.ShowRedFrame);
                        // SC Basic and SC Pro extenders skip the empty configuration because they
                        // are among the masters handled in the loop below.
                        if (!vmon.HasUsb && vmon.Extender.ProductType != ProductType.SC_Basic && vmon.Extender.ProductType != ProductType.SC_Pro)
                        {
                            Task.Run(() =>
                            {
                                vmon.Extender.SendMgsConfigurationToExtender(new MgsConfig(), true);
                            });
                        }

                        vmon.Extender.UsbHidMode = true;

                        // Masters are handled as in the multihead branches: the full config on
                        // masterReboot, otherwise this monitor's setup in an unawaited task.
                        foreach (var master in mgsMaster)
                        {
                            if (masterReboot)
                            {
                                master.Extender.SendMgsConfigurationToExtender(conf, true);
                            }
                            else
                            {
                                Task.Run(() =>
                                {
                                    return master.Extender.SendMgsSetupForVirtualMonitor(vmon.id, vmon, false);
                                });
                            }
                        }
                    }
                }
                // The stored monitor rows follow conf, including the activations made above.
                if (updateDatabase)
                {
                    AddOrUpdateDatabase(conf);
                }
            }

        }

        /// <summary>
        /// replace mac of configuration when mac has been changed
        /// </summary>
        /// <param name="conf">mouse glide and switch configuration</param>
        /// <param name="extenderId">address of the extender to update</param>
        public void UpdateIP(MgsConfig conf, ExtenderId extenderId)
        {
            // A monitor with no extender is skipped.
            VirtualMonitor vmon = conf.ConfiguredVirtualMonitors.FirstOrDefault(x => x.Extender != null && x.Extender.ExtenderID.Value == extenderId.Value);
            // Only the first monitor on this extender is changed, and only in memory; nothing is
            // written to the database or sent.
            if (vmon != null)
                vmon.monitor_mac = KvmProtocol.GetAddressfromID(extenderId);
        }

        /// <summary>
        /// Delete a specific <see cref="MgsConfig"/> from the List
        /// </summary>
        /// <param name="updateExtender">resends to the mgs master via udp</param>
        public ServiceResult DeleteMGSConfiguration(MgsConfig conf, bool updateExtender = true)
        {
            try
            {
                if (conf != null)
                {
                    // The stored instance is looked up by ID and removed, while the extenders
                    // freed are those of the monitors in the conf passed in.
                    MgsConfig confFound = GetConfigurationByID(conf.ID);

                    if (confFound != null)
                    {
                        mgsConfigs.Remove(confFound);

                        if (updateExtender)
                        {
                            // Freeing follows ReplaceMGSConfiguration: an empty config, the MGS
                            // channel set to 0, the scalable master flag set again, then a
                            // disconnect, once per video address.
                            foreach (VirtualMonitor vmon in conf.ConfiguredVirtualMonitors.GroupBy(x => x.monitor_mac).Select(x => x.First()))
                            {
                                if (vmon.Extender != null)
                                {
                                    vmon.Extender.SendMgsConfigurationToExtender(new MgsConfig(), false);
                                    vmon.Extender.ConnectChannelTo(0, EnumCollection.DestinationChannel.MGS);

                                    if (vmon.Extender is SCKvmExtender sc)
                                        sc.ScalableMaster = true;

                                    vmon.Extender.Disconnect(true, true);
                                }
                            }
                        }

                        // The database row is removed even when updateExtender is false.
                        DeleteFromDatabase(confFound);
                        return new ServiceResult(EnumCollection.ServiceResultType.Success, "");
                    }
                    // The result types let the caller tell cases apart: NotFound for an unknown
                    // ID, WrongInput for null and Error for an exception.
                    return new ServiceResult(EnumCollection.ServiceResultType.NotFound, "no config found with id " + conf.ID);
                }
                return new ServiceResult(EnumCollection.ServiceResultType.WrongInput, "no config passed to delete method");

            }
            catch (Exception e)
            {
                _logger.Error("Delete mgs failed");
                _logger.Error(e.Message);
                // An exception thrown after the list removal leaves the config out of the list but
                // possibly still stored. Save errors from DeleteFromDatabase also arrive here.
                return new ServiceResult(EnumCollection.ServiceResultType.Error, e.Message);
            }
        }
        /// <summary>
        /// Gets the Mouse Glide and Switch configuration which matches the configuration id
        /// </summary>
        public MgsConfig GetConfigurationByID(Guid id)
        {
            // Returns the first config with the ID, or null when none has it.
            return mgsConfigs.FirstOrDefault(cfg => cfg.ID == id);
        }
        /// <summary>
        /// Clears all <see cref="MgsConfig"/> and and frees all associated <see cref="IMouseGlideNSwitchExtender"/>
        /// </summary>
        public void ClearAllConfigurations()
        {
            // Each pass removes the first config. Extenders only receive an empty configuration,
            // with no channel reset or disconnect, and the database is left as is, so a later
            // LoadAllFromDatabase can bring the configs back.
            while (mgsConfigs.Count > 0)
            {
                MgsConfig conf = mgsConfigs.First();
                if (conf != null)
                {
                    MgsConfig confFound = GetConfigurationByID(conf.ID);
                    if (confFound != null)
                    {
                        mgsConfigs.Remove(confFound);

                        // Grouping by video address sends one empty configuration per address.
                        foreach (VirtualMonitor vmon in conf.ConfiguredVirtualMonitors.GroupBy(x => x.monitor_mac).Select(x => x.First()))
                        {
                            // A monitor with no extender is skipped.
                            vmon.Extender?.SendMgsConfigurationToExtender(new MgsConfig(), false);
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Reports whether any loaded config has a monitor whose extender id equals this extender's
        /// ID.
        /// </summary>
        public bool IsExtenderInConfig(IKvmExtender extender)
        {
            bool found = false;
            if (extender == null)
                found = false;
            try
            {
                // A null extender makes the lambda throw, and the catch turns that into false.
                // With no monitors loaded, the lambda never runs and the result is false as well.
                found = mgsConfigs.Any(mgs => mgs.ConfiguredVirtualMonitors.Any(v => v.ExtenderId == extender.ExtenderID.Value));
            }
            catch
            {
                found = false;
            }
            return found;
        }
        /// <summary>
        /// Matches by extender ID value rather than by instance, so another object with the same ID
        /// is found; returns null when no config has it.
        /// </summary>
        public MgsConfig GetMGSConfigurationByExtender(IMouseGlideNSwitchExtender extender)
        {
            // Any monitor without an extender is skipped. Configs are searched in list order, so
            // the first match wins.
            return mgsConfigs.FirstOrDefault(m => m.ConfiguredVirtualMonitors.Any(v => v.Extender != null && v.Extender.ExtenderID.Value == extender.ExtenderID.Value));
        }
        /// <summary>
        /// Sends the extender the first configuration in which it has a monitor with USB; without
        /// one, a multiview extender rebuilds its own setup and any other gets an empty
        /// configuration.
        /// </summary>
        public void EnsureProperMgsConfigOnExtender(IMouseGlideNSwitchExtender extender)
        {
            if (extender != null)
            {
                // The extender is compared by reference and must have a USB monitor in the config;
                // a config where it only shows video does not count.
                MgsConfig validConfig = mgsConfigs.FirstOrDefault(m => m.ConfiguredVirtualMonitors.Any(v => v.Extender == extender && v.HasUsb));
                if (validConfig != null)
                {
                    extender.SendMgsConfigurationToExtender(validConfig, false);
                }
                else if (extender.IsMultiviewEnabled && extender is IMultiviewExtender multiview)
                {
                    multiview.SendCompleteMGSConfigurationForMultiview();
                }
                else
                {
                    extender.SendMgsConfigurationToExtender(new MgsConfig(), false);
                }
            }
        }

        /// <summary>
        /// Compares one virtual monitor the extender reports with its configuration; true (and
        /// the setup sent again) when they differ.
        /// </summary>
        public bool HandleMgsSetupResponse(BaseKvmExtender extender, uint index, VirtualMonitor virtualMonitor)
        {
            // Out of sync is assumed until a config is found that matches the report.
            bool isOutOfSync = true;
            if (IsExtenderInConfig(extender))
            {
                // Only configs in which this extender has a USB monitor are checked. If it appears
                // only without USB, no config is checked, the result stays true and a resend
                // follows.
                foreach (var cfg in mgsConfigs.Where(m => m.ConfiguredVirtualMonitors.Any(v => v.Extender == extender && v.HasUsb)))
                {
                    // An index past the end of a config means the extender reports a monitor the
                    // config does not have. An inactive one counts as in sync, while an active one
                    // moves on to the next config. Example: a config of four monitors and index 4
                    // with active 0 is in sync.
                    if (index >= cfg.ConfiguredVirtualMonitors.Count)
                    {
                        if (virtualMonitor.active != 0)
                        {
                            continue;
                        }
                        isOutOfSync = false;
                        break;
                    }

                    var current = cfg.ConfiguredVirtualMonitors[(int)index];
                    // Only id, addresses and geometry are compared; active, mouse speed and the
                    // USB flag are not.
                    if (virtualMonitor.id == current.id &&
                        virtualMonitor.monitor_mac == current.monitor_mac &&
                        virtualMonitor.usb_dst_ip == current.usb_dst_ip &&
                        virtualMonitor.X == current.X &&
                        virtualMonitor.Y == current.Y &&
                        virtualMonitor.W == current.W &&
                        virtualMonitor.H == current.H)
                    {
                        isOutOfSync = false;
                        break;
                    }
                }
                // The extender is sent its proper setup again.
                if (isOutOfSync)
                {
                    EnsureProperMgsConfigOnExtender(extender as IMouseGlideNSwitchExtender);
                }
                return isOutOfSync;
            }

            // An extender in no config is checked only when multiview is enabled; otherwise false
            // is returned.
            if (extender.IsMultiviewEnabled)
            {
                ushort height = (ushort)extender.VideoHeight;
                ushort width = (ushort)extender.VideoWidth;

                // The cast assumes that a multiview-enabled extender implements
                // IMultiviewExtender.
                var multiview = (IMultiviewExtender)extender;

                // Asks the extender to resend its full multiview layout, and reports out of sync,
                // when the monitor id is not one of its multiview monitors or when any of the
                // listed fields differs. Every listed field must match to count as in sync; the
                // addresses are compared as SendCompleteMGSConfigurationForMultiview sends them.
                // Example with a 1920x1080 video size and id 3: X is expected at (3 % 2) * 1920 =
                // 1920 and Y at (3 / 2) * 1080 = 1080.
                if (!multiview.MvMonitors.Any(m => m.ID == virtualMonitor.id) ||
                    !(virtualMonitor.H == height &&
                    virtualMonitor.W == width &&
                    virtualMonitor.X == (virtualMonitor.id % 2) * width &&
                    virtualMonitor.Y == (virtualMonitor.id / 2) * height &&
                    virtualMonitor.monitor_mac == KvmProtocol.GetAddressfromID(extender.ExtenderID) &&
                    virtualMonitor.usb_dst_ip == KvmProtocol.GetAddressfromID(multiview.MvMonitors.First(m => m.ID == virtualMonitor.id).PartnerAdress)))
                {
                    // The whole multiview layout is resent, not just this monitor.
                    multiview.SendCompleteMGSConfigurationForMultiview();
                    return true;
                }
            }
            // False here means either that the multiview monitor matched or that the extender is
            // neither configured nor multiview.
            return false;
        }
        #endregion
    }

}
