/*
 * Keeps one extender's scalable monitor layouts in a list and in the database. The constructor
 * loads every stored layout for the extender id. UpdateVsfMonitorFromExtenderResponse takes
 * monitor replies one at a time. It fills in local extender and multihead details and replaces the
 * entry with the same Index in the scenario's layout. When the layout holds 16 monitors it calls
 * AddOrUpdateScalableConfigurationInDatabase, which deletes old rows through DeleteFromDatabase
 * and then inserts. DeleteScalableConfiguration removes a layout from both the database and the
 * list. Saves and deletes are each serialized by their own mutex.
 */
#region

using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;
using AutoMapper;
using KVM.Protocol.Classes.Extender;
using KVM.Protocol.EnumCollection;
using log4net;
using Microsoft.EntityFrameworkCore;

#endregion

namespace KVM.Protocol.Classes.Features
{
    public class ScalableConfigurationManager
    {
        /// <summary>
        /// Signalled on entry to UpdateVsfMonitorFromExtenderResponse; an AutoResetEvent releases
        /// one waiter and then resets itself.
        /// </summary>
        readonly AutoResetEvent _getVsfMonitorResponseHandledEvent;

        /// <summary>
        /// Created unsignalled and exposed through SetVsfResponseHandledEvent.
        /// </summary>
        readonly AutoResetEvent _setVsfResponseHandledEvent;

        /// <summary>
        /// A Mutex is owned by the thread that acquires it, so WaitOne and ReleaseMutex must run on
        /// the same thread.
        /// </summary>
        readonly Mutex _saveMutex = new Mutex();

        /// <summary>
        /// A save takes this mutex inside _saveMutex, through DeleteFromDatabase, while
        /// DeleteScalableConfiguration takes only this one.
        /// </summary>
        readonly Mutex _deleteMutex = new Mutex();

        /// <summary>
        /// Every query filters on this id and every insert is stamped with it, so the manager only
        /// sees its own extender's layouts.
        /// </summary>
        readonly ulong extenderId;

        private static readonly ILog Logger =
            LogManager.GetLogger(MethodInfo.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// The database Id of each monitor is left to the database on the way in, so a remapped
        /// monitor is inserted as a new row instead of reusing the id it was loaded with. The
        /// monitor's own ID (the device's) is kept as DeviceId.
        /// </summary>
        static MapperConfiguration virtualMonitorMapperConf = new MapperConfiguration(
            cfg =>
            {
                cfg.CreateMap<ScalableConfiguration, Database.Model.ScalableVirtualMonitorConfiguration>();
                cfg.CreateMap<ScalableMonitor, Database.Model.ScalableMonitor>()
                    .ForMember(x => x.Id, opt => opt.Ignore())
                    .ForMember(x => x.DeviceId, opt => opt.MapFrom(x => x.ID));
                cfg.CreateMap<Database.Model.ScalableVirtualMonitorConfiguration, ScalableConfiguration>();
                cfg.CreateMap<Database.Model.ScalableMonitor, ScalableMonitor>()
                    .ForMember(x => x.ID, opt => opt.MapFrom(x => x.DeviceId));
            });

        public ScalableConfigurationManager(ulong id)
        {
            extenderId = id;
            // Loading happens in the constructor without a catch, so a database failure propagates
            // out of construction.
            Configurations = LoadAllFromDatabase(id);
            this._getVsfMonitorResponseHandledEvent = new AutoResetEvent(false);
            this._setVsfResponseHandledEvent = new AutoResetEvent(false);
        }

        public AutoResetEvent GetVsfMonitorResponseHandledEvent => _getVsfMonitorResponseHandledEvent;
        public AutoResetEvent SetVsfResponseHandledEvent => _setVsfResponseHandledEvent;

        /// <summary>
        /// A shared static mapper built from the configuration above and used in both directions.
        /// </summary>
        static Mapper scalableConfigMapper = new Mapper(virtualMonitorMapperConf);

        /// <summary>
        /// Positions in this list are not scenario numbers; scenarios are found by searching for a
        /// matching Index.
        /// </summary>
        public List<ScalableConfiguration> Configurations;
        /// <summary>
        /// Receives monitors whose resolved list position falls outside 0–9, so it must be set
        /// before such a reply arrives; otherwise the exception is caught and logged, and false is
        /// returned.
        /// </summary>
        public ScalableConfiguration ActualConfiguration;

        /// <summary>
        /// Returns true when the monitor was stored, and false when it is null, its Index is
        /// outside 0–15, or any step threw (the exception is logged).
        /// </summary>
        public bool UpdateVsfMonitorFromExtenderResponse(ScalableMonitor monitor, int currentScenarioIndex)
        {
            // Signalled before any check, so a waiter is released whatever the outcome.
            this.GetVsfMonitorResponseHandledEvent.Set();
            try
            {
                // Indexes 0–15 give sixteen slots per layout, which matches the count of 16 that
                // triggers a save.
                if (monitor != null && monitor.Index >= 0 && monitor.Index <= 15)
                {
                    // For a normal scenario, an empty layout is created the first time its index
                    // is seen, so the lookup below finds it.
                    if (currentScenarioIndex != (int)MonitorScenarios.Secession)
                    {
                        int index = this.Configurations.FindIndex(x => x.Index == currentScenarioIndex);
                        if (index == -1)
                        {
                            ScalableConfiguration newScenario = new ScalableConfiguration
                            {
                                Index = (uint)currentScenarioIndex,
                                ScalableMonitors = new List<ScalableMonitor>()
                            };
                            Configurations.Add(newScenario);
                        }
                    }

                    // Secession is used directly as a list position; any other scenario is looked
                    // up by Index. Example: if scenario 3's layout is third in the list,
                    // configIndex is 2.
                    int configIndex = currentScenarioIndex == (int)MonitorScenarios.Secession
                        ? (int)MonitorScenarios.Secession
                        : this.Configurations.FindIndex(x => x.Index == currentScenarioIndex);
                    // Only list positions 0–9 update Configurations; anything else, such as a
                    // layout at position 10, goes to ActualConfiguration instead.
                    if (configIndex >= 0 && configIndex <= 9)
                    {
                        // Captures the existing entry for this slot before the incoming monitor is
                        // changed and replaces it.
                        ScalableMonitor scalableVirtualMonitor = this.Configurations[configIndex].ScalableMonitors
                            .FirstOrDefault(x => x.Index == monitor.Index);

                        // A zero VideoIp skips the extender lookup and sets LocalId to 0.
                        if (monitor.VideoIp != 0)
                        {
                            // Matches a local extender whose main multicast address equals
                            // VideoIp, or any extender, remote ones included, whose second video
                            // address does.
                            BaseKvmExtender extender = KvmProtocol.ExtenderManager.AssociatedExtenders.FirstOrDefault(
                                x => (!x.IsRemote && x.MulticastGroup?.GetAddress() == monitor.VideoIp) ||
                                     x.MulticastGroupVideo1?.GetAddress() == monitor.VideoIp);
                            if (extender != null)
                            {
                                monitor.LocalId = extender.ExtenderID.Value;

                                // The group that matched sets the flag: the main group gives
                                // false; otherwise the match came through the second video group.
                                if (extender.MulticastGroup?.GetAddress() == monitor.VideoIp)
                                {
                                    monitor.ConnectedToSecondVideo = false;
                                }
                                else
                                {
                                    monitor.ConnectedToSecondVideo = true;
                                }

                                if (extender.MultiheadGroup != null)
                                {
                                    // The element number is 1-based, so the third extender in the
                                    // group gets 3; the group's size and alignment give the
                                    // element count and layout.
                                    monitor.MhElementNr = (uint)extender.MultiheadGroup.Extenders.IndexOf(extender) + 1;
                                    monitor.MhMaxElements = (uint)extender.MultiheadGroup.Extenders.Count();
                                    monitor.MhLayout = (uint)extender.MultiheadGroup.Alignment;

                                    // The first group member serves as the USB host; the host size
                                    // depends on this extender being Flexline (1920×1080) or not
                                    // (3840×2160).
                                    BaseKvmExtender usbExt = (BaseKvmExtender)extender.MultiheadGroup.Extenders[0];
                                    monitor.MhHostW = (uint)(extender.IsFlexline ? 1920 : 3840);
                                    monitor.MhHostH = (uint)(extender.IsFlexline ? 1080 : 2160);
                                    monitor.MhUsbHostId = usbExt.ExtenderID.Value;

                                }
                                else
                                {
                                    // The extender is not in a multihead group, so the multihead
                                    // fields are zeroed.
                                    monitor.MhElementNr = 0;
                                    monitor.MhMaxElements = 0;
                                    monitor.MhLayout = 0;
                                    monitor.MhHostW = 0;
                                    monitor.MhHostH = 0;
                                    monitor.MhUsbHost = 0;
                                    monitor.MhUsbHostId = 0;
                                }
                            }
                            else
                            {
                                monitor.LocalId = 0;
                            }
                        }
                        else
                        {
                            monitor.LocalId = 0;
                        }

                        if (scalableVirtualMonitor != null)
                        {
                            // Removing and then adding keeps one entry per Index and moves the
                            // updated monitor to the end of the list.
                            this.Configurations[configIndex].ScalableMonitors.Remove(scalableVirtualMonitor);
                        }

                        this.Configurations[configIndex].ScalableMonitors.Add(monitor);

                        // write complete configuration to db
                        if (this.Configurations[configIndex].ScalableMonitors.Count == 16)
                            this.AddOrUpdateScalableConfigurationInDatabase(this.Configurations[configIndex]);
                    }
                    else
                    {
                        ActualConfiguration.ScalableMonitors.Add(monitor);
                    }

                    return true;
                }
                else
                    return false;
            }
            catch (Exception ex)
            {
                // After logging, control falls through to return false.
                Logger.Error("Error in handling vsf response");
                Logger.Error(ex);
            }

            return false;
        }

        /// <summary>
        /// Replaces any stored layout with the same scenario index for this extender: old rows are
        /// deleted first, then the mapped layout is inserted. The mutex is released even if saving
        /// throws.
        /// </summary>
        public void AddOrUpdateScalableConfigurationInDatabase(ScalableConfiguration scalableConfiguration)
        {
            this._saveMutex.WaitOne();
            try
            {
            using (var dbContext = new Database.SwitchingManagerContext())
            {
                Database.Model.ScalableVirtualMonitorConfiguration
                    dbScalableConfiguration = new Database.Model.ScalableVirtualMonitorConfiguration();
                // The query is deferred and runs when enumerated; each match is deleted through
                // DeleteFromDatabase, which uses its own context.
                IQueryable<Database.Model.ScalableVirtualMonitorConfiguration> scalableVirtualMonitorConfigurations =
                    dbContext.ScalableVirtualMonitorConfigurations.Where(x =>
                        x.Index == scalableConfiguration.Index && x.ExtenderID == extenderId);
                if (scalableVirtualMonitorConfigurations != null)
                {
                    foreach (Database.Model.ScalableVirtualMonitorConfiguration scalableVirtualMonitorConfiguration in
                        scalableVirtualMonitorConfigurations)
                    {
                        this.DeleteFromDatabase(scalableVirtualMonitorConfiguration);
                    }
                }

                dbScalableConfiguration = scalableConfigMapper
                    .Map<ScalableConfiguration, Database.Model.ScalableVirtualMonitorConfiguration>(
                        scalableConfiguration);
                // Stamped so that LoadAllFromDatabase and later deletes find this row for this
                // extender.
                dbScalableConfiguration.ExtenderID = extenderId;
                dbContext.ScalableVirtualMonitorConfigurations.Add(dbScalableConfiguration);
                dbContext.SaveChanges();
            }
            }
            finally
            {
                this._saveMutex.ReleaseMutex();
            }
        }

        /// <summary>
        /// Returns NotFound when no layout with this Index is in memory, and Success once the
        /// database rows and the list entry are removed. On an exception it returns Error with the
        /// message and leaves the list as it was.
        /// </summary>
        public ServiceResult DeleteScalableConfiguration(int index)
        {
            try
            {
                ScalableConfiguration config =
                    this.Configurations.FirstOrDefault(x => x.Index == index);
                if (config == null)
                {
                    Logger.Error("No config found");
                    return new ServiceResult(ServiceResultType.NotFound, "No config found");
                }
                else
                {
                    // remove config in db
                    using (var dbContext = new Database.SwitchingManagerContext())
                    {
                        // Selects only this extender's rows with the same Index; each is deleted
                        // under the delete mutex, but this method does not take the save mutex.
                        IQueryable<Database.Model.ScalableVirtualMonitorConfiguration>
                            scalableVirtualMonitorConfigurations =
                                dbContext.ScalableVirtualMonitorConfigurations.Where(x =>
                                    x.Index == config.Index && x.ExtenderID == extenderId);
                        foreach (Database.Model.ScalableVirtualMonitorConfiguration scalableVirtualMonitorConfiguration
                            in scalableVirtualMonitorConfigurations)
                        {
                            DeleteFromDatabase(scalableVirtualMonitorConfiguration);
                        }
                    }
                }

                this.Configurations.Remove(config);
                return new ServiceResult(ServiceResultType.Success, "");
            }
            catch (Exception ex)
            {
                Logger.Error("delete scalable config failed");
                Logger.Error(ex.Message);
                return new ServiceResult(ServiceResultType.Error, ex.Message);
            }
        }

        /// <summary>
        /// The row passed in only supplies the Index; the stored layout for this extender with that
        /// Index is deleted together with its monitors.
        /// </summary>
        void DeleteFromDatabase(Database.Model.ScalableVirtualMonitorConfiguration scalableConfiguration)
        {
            this._deleteMutex.WaitOne();
            try
            {
            using (var dbContext = new Database.SwitchingManagerContext())
            {
                // Loads all layouts with their monitors and filters them in memory; only the first
                // match is removed, so each call deletes one row when several share Index and
                // ExtenderID.
                Database.Model.ScalableVirtualMonitorConfiguration scalableVirtualMonitorConfiguration =
                    dbContext.ScalableVirtualMonitorConfigurations
                        .Include(scMonitors => scMonitors.ScalableMonitors).ToList()
                        .FirstOrDefault(x =>
                            x.Index == scalableConfiguration.Index && x.ExtenderID == extenderId);

                if (scalableVirtualMonitorConfiguration != null)
                {
                    // Monitors are removed explicitly, ahead of their parent layout.
                    foreach (Database.Model.ScalableMonitor scalableMonitor in scalableVirtualMonitorConfiguration
                        .ScalableMonitors)
                    {
                        dbContext.ScalableMonitor.Remove(scalableMonitor);
                    }

                    dbContext.ScalableVirtualMonitorConfigurations.Remove(scalableVirtualMonitorConfiguration);
                }

                // When nothing matched, SaveChanges has no changes to write.
                dbContext.SaveChanges();
            }
            }
            finally
            {
                this._deleteMutex.ReleaseMutex();
            }
        }

        /// <summary>
        /// Reads every layout with its monitors and keeps those whose ExtenderID equals id, mapping
        /// each to the in-memory type; returns an empty list when none match.
        /// </summary>
        List<ScalableConfiguration> LoadAllFromDatabase(ulong id)
        {
            using (var dbContext = new Database.SwitchingManagerContext())
            {
                List<ScalableConfiguration> scalableConfigurationsdb = new List<ScalableConfiguration>();
                foreach (Database.Model.ScalableVirtualMonitorConfiguration scalableConfig in
                    dbContext.ScalableVirtualMonitorConfigurations.Include(scalableConfig =>
                        scalableConfig.ScalableMonitors).ToList())
                {
                    if (scalableConfig.ExtenderID == id)
                    {
                        ScalableConfiguration scalableConfigurationDb = new ScalableConfiguration();
                        scalableConfigurationDb =
                            scalableConfigMapper.Map<Database.Model.ScalableVirtualMonitorConfiguration,
                                ScalableConfiguration>(scalableConfig);
                        scalableConfigurationsdb.Add(scalableConfigurationDb);
                    }
                }

                return scalableConfigurationsdb;
            }
        }
    }
}
