/*
 * Keeps the in-memory list of mouse-glide-and-switch configurations (each a set of virtual
 * monitors laid out on one desktop), stores them in the database, and pushes them to extenders.
 * Configurations are loaded from the database into the static list, then changed, replaced or
 * deleted. Each change is written back through AddOrUpdateDatabase and, where asked, sent to the
 * extenders that own the monitors. RefreshConfigs and HandleMgsSetupResponse compare the stored
 * layout with live extender state (connection, multiview mode, partner addresses) and resend
 * settings only when they differ. The multihead and multiview helpers compute monitor sizes and
 * positions from each extender's reported video resolution.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using Database;
using Database.Model;
using KVM.Protocol.Classes.Extender;
using KVM.Protocol.Classes.Extender.UVX;
using log4net;
using Microsoft.EntityFrameworkCore;

namespace KVM.Protocol.Classes.Features;

public class MGSConfiguration
{
	private static readonly object _mgsUpdateLock = new object();
	private static readonly ILog _logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
	/// <summary>
	/// Per-instance mutex taken by CalculateMultiheadVirtualMonitorSizes; a Mutex must be released
	/// by the thread that acquired it, so every exit path of that method releases it.
	/// </summary>
	private Mutex mutMgs = new Mutex();
	private MGSConfiguration _disabledConfig;

	public const int C_MAX_MONITORS_PER_CONFIGURATION = 16;

	public List<VirtualMonitor> ConfiguredVirtualMonitors { get; set; }

	public MGSConfiguration()
	{
		ConfiguredVirtualMonitors = new List<VirtualMonitor>();
		Name = string.Empty;
		ID = Guid.Empty;
		MgsMulticastAddress = 0;
	}

	public MGSConfiguration(string name) : this(Guid.NewGuid(), name, 0) { }

	/// <summary>
	/// An address of 0, one already used by another group, or one out of range is replaced by a
	/// freshly created multicast address; only a valid, unused, non-zero address is kept as given.
	/// </summary>
	public MGSConfiguration(Guid id, string name, uint mgsMulticastAddress)
	{
		ConfiguredVirtualMonitors = new List<VirtualMonitor>();
		Name = name;
		ID = id;
		if (mgsMulticastAddress == 0 || MgsMulticastService.CheckIfGroupAlreadyExists(mgsMulticastAddress)
		                             || MgsMulticastService.AddressOutOfRange(mgsMulticastAddress))
		{
			MgsMulticastAddress = MgsMulticastService.CreateNewMgsMulticastAddress();
			return;
		}

		MgsMulticastAddress = mgsMulticastAddress;
	}

	public string Name { get; set; }

	public Guid ID { get; set; }

	public uint MgsMulticastAddress { get; set; }

	/// <summary>
	/// Collects each distinct extender that owns at least one USB-enabled monitor; these are the
	/// extenders that receive per-monitor setup messages. The result is materialised with ToList,
	/// so later changes to the monitor list do not affect it.
	/// </summary>
	public IEnumerable<IMouseGlideNSwitchExtender> GetUsbMasterExtenders()
	{
		return ConfiguredVirtualMonitors.Where(v => v.HasUsb)
			.Select(v => v.Extender)
			.Distinct()
			.ToList();
	}

	/// <summary>
	/// Shared list behind AllMGSConfigurations; callers get the list itself, not a copy.
	/// </summary>
	private static List<MGSConfiguration> s_configurations = new List<MGSConfiguration>();

	/// <summary>
	/// Gets all the loaded configurations.
	/// </summary>
	public static List<MGSConfiguration> AllMGSConfigurations => s_configurations;

	/// <summary>
	/// Adds a new configuration to the loaded configurations if its ID is set and not already present.
	/// </summary>
	/// <param name="conf">The configuration that should be added</param>
	public static void AddMGSConfiguration(MGSConfiguration conf, bool updateDatabase = true)
	{
		// Configurations with an empty ID, or whose ID is already in the list, are silently
		// ignored, so IDs in the list stay unique.
		if (conf.ID != Guid.Empty && s_configurations.All(c => c.ID != conf.ID))
		{
			s_configurations.Add(conf);
		}
	}

	/// <summary>
	/// Replaces the configuration defined in conf.ID and updates the database.
	/// If there is no configuration with this Guid the configuration is added.
	/// </summary>
	/// <param name="conf">The config that will replace the exisitings config.</param>
	public static void ReplaceMGSConfiguration(MGSConfiguration conf)
	{
		// The lookup happens before the lock is taken; the remove and add inside the lock keep a
		// single entry for this ID, and the database write happens after the lock is released.
		MGSConfiguration currentMGSConfiguration =
			s_configurations.FirstOrDefault(x => x.ID == conf.ID);

		lock (s_configurations)
		{
			if (currentMGSConfiguration != null)
				s_configurations.Remove(currentMGSConfiguration);
			
			s_configurations.Add(conf);
		}

		AddOrUpdateDatabase(conf);
	}

	/// <summary>
	/// Builds a new configuration from conf, renumbering monitor ids from 0 in the order they are
	/// added. Monitors whose extender is not currently associated are dropped. A multiview-enabled
	/// UVX extender is expanded into four quarter-size monitors.
	/// </summary>
	public static MGSConfiguration CreateMGSConfiguration(MGSConfiguration conf)
	{
		MGSConfiguration newConfig = new MGSConfiguration { ID = conf.ID, Name = conf.Name, MgsMulticastAddress = conf.MgsMulticastAddress };
		byte pcsToAssign = 0;
		for (int i = 0; i < conf.ConfiguredVirtualMonitors.Count; i++)
		{
			// Matches by comparing the string forms of the two extender IDs.
			var extender = (IMouseGlideNSwitchExtender)KvmProtocol.ExtenderManager.AssociatedExtenders.FirstOrDefault(
				x => x.ExtenderID.Value.ToString().Equals(
					conf.ConfiguredVirtualMonitors[i].ExtenderId.ToString()));
			if (extender != null)
			{
				if (extender.IsMultiviewEnabled && extender is BaseUVXKvmExtender)
				{
					var mvGroup = (BaseUVXKvmExtender)extender;
					// Each multiview tile is half the source resolution in both directions; an
					// unknown (zero) resolution falls back to 960x540, a quarter of 1920x1080.
					ushort MVHeight = (ushort)(mvGroup.VideoHeight / 2);
					ushort MVWidth = (ushort)(mvGroup.VideoWidth / 2);
					if (MVHeight == 0 || MVWidth == 0)
					{
						MVWidth = 960;
						MVHeight = 540;
					}

					// Tiles are placed in a 2x2 grid around the original monitor's X/Y. For a
					// 1920x1080 source: tile 0 at (X,Y), tile 1 at (X+960,Y), tile 2 at (X,Y+540),
					// tile 3 at (X+960,Y+540). The secondIterator/2 < 1 test selects the top row
					// for tiles 0 and 1. Each tile's USB destination is the partner address of the
					// multiview monitor with the same index, or 0 if there is none.
					for (int secondIterator = 0; secondIterator < 4; secondIterator++)
					{
						newConfig.ConfiguredVirtualMonitors.Add(new VirtualMonitor(mvGroup, true, false){ id = pcsToAssign, active = 1, H = MVHeight, W = MVWidth, X = Convert.ToUInt16( ( conf.ConfiguredVirtualMonitors[i].X + ( ( secondIterator % 2 ) * MVWidth ) ) ), Y = Convert.ToUInt16( ( conf.ConfiguredVirtualMonitors[i].Y + ( ( (double)secondIterator / 2 ) < 1 ? 0 : MVHeight ) ) ), MouseSpeed = 15, ShowRedFrame = true, monitor_mac = KvmProtocol.GetAddressfromID(mvGroup.ExtenderID), usb_dst_ip = KvmProtocol.GetAddressfromID(mvGroup.MvMonitors.FirstOrDefault(mvc => mvc.ID == secondIterator)?.PartnerAdress ?? 0) });
						pcsToAssign++;
					}
				}
				else
				{
					var copyMon = new VirtualMonitor();
					// A monitor that is not multiview goes into the new configuration with only
					// its id changed to the next free index.
					copyMon = (VirtualMonitor) conf.ConfiguredVirtualMonitors[i];
					copyMon.id = pcsToAssign;
					newConfig.ConfiguredVirtualMonitors.Add(copyMon);
					pcsToAssign++;
				}

			}

		}
		return newConfig;
	}

	/// <summary>
	/// Rebuilds the in-memory list from every stored configuration and its virtual monitors.
	/// Extenders are resolved by ID through the extender manager. The stored multicast address goes
	/// through the validating constructor, so it can be replaced.
	/// </summary>
	public static void LoadAllFromDatabase()
	{
		using (var db = new SwitchingManagerContext())
		{
			var mouseGlideAndSwitches = db.MouseGlideSwitchConfigurations.Include(mouseGlideAndSwitch => mouseGlideAndSwitch.VirtualMonitors).ToList();
			foreach (var mouseGlideAndSwitch in mouseGlideAndSwitches)
			{
				var mgsConfiguration = new MGSConfiguration(mouseGlideAndSwitch.Guid, mouseGlideAndSwitch.Name, mouseGlideAndSwitch.MgsMulticastAddress);

				foreach (var virtualMonitor in mouseGlideAndSwitch.VirtualMonitors)
				{
					var extender =
						KvmProtocol.ExtenderManager.GetAssociatedExtender(virtualMonitor.ExtenderId)
							as IMouseGlideNSwitchExtender;

					// The video and USB addresses start at 0 here; only geometry, speed, USB flag,
					// index and active state come from the database.
					var tmpVirtualMonitor = new VirtualMonitor { active = virtualMonitor.Active, Extender = extender, HasUsb = virtualMonitor.HasUsb, id = (byte) virtualMonitor.Index, monitor_mac = 0, MouseSpeed = virtualMonitor.MouseSpeed, ShowRedFrame = true, usb_dst_ip = 0, H = virtualMonitor.Height, W = virtualMonitor.Width, X = virtualMonitor.OffsetX, Y = virtualMonitor.OffsetY, IsScalableMonitor = virtualMonitor.IsScalableMonitor };

					// A monitor whose extender is not associated is kept but marked inactive, so
					// the layout survives until the extender returns.
					if (extender == null)
					{
						tmpVirtualMonitor.active = 0;
						_logger.Info("Extender with the id " + virtualMonitor.ExtenderId + " is missing and the virtual monitor will be inactive in the MGS configuration");
					}


					mgsConfiguration.ConfiguredVirtualMonitors.Add(tmpVirtualMonitor);
				}

				// Duplicate GUIDs in the database are skipped by AddMGSConfiguration.
				AddMGSConfiguration(mgsConfiguration, false);
			}
		}
	}

	/// <summary>
	/// Deletes the specifed configuration from the database, no other changes is made.
	/// Unlike <see cref="DeleteMGSConfiguration"/> it does not update any extender.
	/// </summary>
	/// <param name="conf">The configuration to delete</param>
	public static void DeleteFromDatabase(MGSConfiguration conf)
	{
		using (var db = new SwitchingManagerContext())
		{
			try
			{
				// All configurations are loaded with their monitors and then filtered in memory by
				// GUID; the child monitor rows are removed before their parent row.
				var existingConfig = db.MouseGlideSwitchConfigurations.Include(mouseGlideAndSwitch => mouseGlideAndSwitch.VirtualMonitors)
					.ToList().FirstOrDefault(x => x.Guid == conf.ID);
				if (existingConfig != null)
				{
					foreach (var valueModel in existingConfig.VirtualMonitors)
					{
						db.VirtualMonitors.Remove(valueModel);
					}

					db.MouseGlideSwitchConfigurations.Remove(existingConfig);
				}
			}
			catch (Exception e)
			{
				_logger.Error("MGS DeleteFromDatabase error");
				_logger.Error(e.Message);
			}
			finally
			{
				// Runs in finally, so any removals tracked before an exception are still saved;
				// errors are only logged, never rethrown.
				db.SaveChanges();
			}
		}
	}

	/// <summary>
	/// Writes conf into the database by GUID: it updates the existing row or creates a new one,
	/// upserts each monitor, and deletes stored monitors of this configuration that are no longer
	/// present. An empty GUID writes nothing. All exceptions are logged and swallowed.
	/// </summary>
	public static void AddOrUpdateDatabase(MGSConfiguration conf)
	{
		try
		{
			if (conf.ID == Guid.Empty)
				return;

			var tmpDbEntity = new Database.Model.MouseGlideSwitchConfiguration();
			tmpDbEntity.Guid = conf.ID;
			using (var db = new SwitchingManagerContext())
			{
				var dbConfiguration = db.MouseGlideSwitchConfigurations.Include(x => x.VirtualMonitors)
					.FirstOrDefault(x => x.Guid == conf.ID);
				if (dbConfiguration != null)
				{
					tmpDbEntity = dbConfiguration;
				}

				tmpDbEntity.Name = conf.Name;
				tmpDbEntity.MgsMulticastAddress = conf.MgsMulticastAddress;

				foreach (var virtualMonitor in conf.ConfiguredVirtualMonitors)
				{
					var virtualMonitorTmp = new Database.Model.VirtualMonitor();
					// Stored monitors are matched by ExtenderId, so a later monitor with the same
					// ExtenderId writes into the row found or created for the first one.
					var vmon = tmpDbEntity.VirtualMonitors.FirstOrDefault(x => x.ExtenderId == virtualMonitor.ExtenderId);
						
					if (vmon != null)
					{
						virtualMonitorTmp = vmon;
					}

					virtualMonitorTmp.Active = virtualMonitor.active;
					// The ExtenderId is only overwritten when a live extender is attached;
					// otherwise the existing value is kept.
					if (virtualMonitor.Extender != null)
						virtualMonitorTmp.ExtenderId = virtualMonitor.Extender.ExtenderID;
					virtualMonitorTmp.HasUsb = virtualMonitor.HasUsb;
					virtualMonitorTmp.Index = virtualMonitor.id;
					virtualMonitorTmp.MouseSpeed = virtualMonitor.MouseSpeed;
					virtualMonitorTmp.OffsetX = virtualMonitor.X;
					virtualMonitorTmp.OffsetY = virtualMonitor.Y;
					virtualMonitorTmp.ShowRedFrame = true;
					virtualMonitorTmp.UsbIp = virtualMonitor.usb_dst_ip;
					// The monitor_mac value is stored in the VideoIp column, and usb_dst_ip in
					// UsbIp.
					virtualMonitorTmp.VideoIp = virtualMonitor.monitor_mac;
					virtualMonitorTmp.Height = virtualMonitor.H;
					virtualMonitorTmp.Width = virtualMonitor.W;
					// The back-reference and the Add on both the parent collection and the DbSet
					// attach new rows to this configuration.
					virtualMonitorTmp.MouseGlideSwitchConfiguration = tmpDbEntity;
					virtualMonitorTmp.IsScalableMonitor = virtualMonitor.IsScalableMonitor;

					if (vmon == null)
					{
						tmpDbEntity.VirtualMonitors.Add(virtualMonitorTmp);
						db.VirtualMonitors.Add(virtualMonitorTmp);
					}
				}

				//If the configuration is new it is added to the database, otherwise the old is keept and the virtual monitors is removed and updated.
				if (dbConfiguration == null)
					db.MouseGlideSwitchConfigurations.Add(tmpDbEntity);
				else
				{
					// Scans every stored monitor and deletes only those owned by this
					// configuration whose ExtenderId no longer appears in conf. Monitors belonging
					// to other configurations are left alone.
					foreach (var vmon in db.VirtualMonitors.Include(x => x.MouseGlideSwitchConfiguration))
					{
						if (conf.ConfiguredVirtualMonitors.FirstOrDefault(x => (x.ExtenderId == vmon.ExtenderId)) ==
						    null && dbConfiguration.Id == vmon.MouseGlideSwitchConfiguration.Id)
						{
							db.VirtualMonitors.Remove(vmon);
						}
					}
				}
					
				db.SaveChanges();
			}
		}
		catch (Exception e)
		{
			_logger.Error("MGS AddOrUpdateDatabase error");
			_logger.Error(e.Message);
		}
	}

	/// <summary>
	/// Updates a configuration with new data and refresh the settings in all the used extenders.
	/// If there is no current configuration with the Guid no extender is updated.
	/// </summary>
	/// <param name="conf">The exisitng configuration that are going to update the current.</param>
	public static void UpdateMGSConfiguration(MGSConfiguration conf, bool updateExtender, bool isNewConfig = false,
		bool updateDatabase = true)
	{
		if (conf != null)
		{
			if (s_configurations.FindIndex(c => c.ID == conf.ID) >= 0)
			{
				var currentMGSConfiguration = s_configurations.FirstOrDefault(x => x.ID == conf.ID);

				if (updateExtender)
				{
					// Grouping by monitor_mac means each extender address is contacted once, even
					// when a multiview extender contributes four monitors.
					foreach (var virtualMonitor in
						conf.ConfiguredVirtualMonitors
							.GroupBy(x => x.monitor_mac)
							.Select(x => x.First()))
					{
						if (virtualMonitor.Extender != null)
						{
							var tmpVMon = virtualMonitor.id;
							var USBExtenderID = KvmProtocol.GetExtenderIdfromIP(virtualMonitor.usb_dst_ip);
							if (isNewConfig)
							{
								virtualMonitor.Extender.SetMgsDependantExtenderSettings(
									virtualMonitor.MouseSpeed,
									virtualMonitor.ShowRedFrame);
							}

							// Extenders with USB get the full configuration; the others get an
							// empty configuration, which carries no monitors.
							if (virtualMonitor.HasUsb)
							{
								virtualMonitor.Extender.SendMgsConfigurationToExtender(conf);
							}
							else
							{
								virtualMonitor.Extender.SendMgsConfigurationToExtender(new MGSConfiguration());
							}

							virtualMonitor.Extender.UsbHidMode = true;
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
	/// Activates and pushes the monitor belonging to one extender inside a loaded configuration,
	/// then optionally saves conf. Nothing is sent when the configuration is not loaded or the
	/// extender ID is 0.
	/// </summary>
	public static void UpdateMGSConfiguredMonitor(ulong extenderToUpdateId, MGSConfiguration conf, bool masterReboot = false, bool updateDatabase = true)
	{
		if (conf != null)
		{
			int currentMGSConfiguration = s_configurations.FindIndex(c => c.ID == conf.ID);
			var currentConfiguration =
				s_configurations.FirstOrDefault(x => x.ID == conf.ID);

			var usbConfigs = (from x in conf.ConfiguredVirtualMonitors
				where x.HasUsb
				select x).ToList();

			if (currentMGSConfiguration >= 0 && extenderToUpdateId != 0)
			{
				var mgsExtender = conf.ConfiguredVirtualMonitors.FirstOrDefault(x => x.ExtenderId == extenderToUpdateId);
				// The monitor's id is then used as a list index, so this relies on ids matching
				// list positions.
				byte tmpId = mgsExtender.id;
				var extenderId = KvmProtocol.GetExtenderIdfromIP(mgsExtender.usb_dst_ip);
				var extender = KvmProtocol.ExtenderManager.AssociatedExtenders.FirstOrDefault(x => (ulong) x.ExtenderID == (ulong) extenderId);
				// Sizes are computed for the extender found through the monitor's USB destination
				// address, starting at this monitor's index.
				conf.CalculateMultiheadVirtualMonitorSizes(extenderId!.Value, tmpId);
				if (extender != null && extender.IsMultihead)
				{
					if (extender.IsMultiheadMaster)
					{
						conf.ConfiguredVirtualMonitors[tmpId].active = 1;
						// A multihead master and its group occupy consecutive list positions
						// starting at tmpId, one per extender in the group.
						for (int i = 0; i < extender.MultiheadGroup.ExtenderCount; ++i)
						{
							if (conf.ConfiguredVirtualMonitors[tmpId + i].Extender != null)
							{
								var virtMon = conf.ConfiguredVirtualMonitors[tmpId + i];
								virtMon.Extender.SetMgsDependantExtenderSettings(virtMon.MouseSpeed, virtMon.ShowRedFrame);
								if (!virtMon.HasUsb)
									Task.Run(() => virtMon.Extender.SendMgsConfigurationToExtender(new MGSConfiguration()));

								virtMon.Extender.UsbHidMode = true;


								// USB masters either get the whole configuration synchronously
								// (masterReboot) or a background setup message for just this
								// monitor.
								foreach (var master in usbConfigs)
								{
									if (masterReboot)
									{
										master.Extender.SendMgsConfigurationToExtender(conf);
									}
									else
									{
										Task.Run(() => master.Extender.SendMgsSetupForVirtualMonitor(virtMon.id, virtMon, conf.MgsMulticastAddress, false));
									}
								}

							}
						}
					}
				}
				else if (mgsExtender.Extender != null)
				{	
					mgsExtender.active = 1;
					mgsExtender.Extender.SetMgsDependantExtenderSettings(mgsExtender.MouseSpeed, mgsExtender.ShowRedFrame);
					if (!mgsExtender.HasUsb)
						Task.Run(()=> mgsExtender.Extender.SendMgsConfigurationToExtender(new MGSConfiguration()));

					mgsExtender.Extender.UsbHidMode = true;

					foreach (var master in usbConfigs)
					{
						if (masterReboot)
						{
							master.Extender.SendMgsConfigurationToExtender(conf);
						}
						else
						{
							Task.Run(()=> master.Extender.SendMgsSetupForVirtualMonitor(mgsExtender.id, mgsExtender, conf.MgsMulticastAddress, false));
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
	/// Recomputes monitor sizes starting at id _mgsStartIndex and marks them active. Returns false
	/// without changes when fewer monitors remain from that index than the multihead group has
	/// extenders. A zero resolution counts as 1920x1080.
	/// </summary>
	public bool CalculateMultiheadVirtualMonitorSizes(ulong extenderID, byte _mgsStartIndex)
	{
		mutMgs.WaitOne();
		try
		{

		MultiheadGroup m = null;
		var exHandler =
			KvmProtocol.ExtenderManager.AssociatedExtenders.FirstOrDefault(x => x.ExtenderID.Value == extenderID);
		if (exHandler != null) m = exHandler.MultiheadGroup;

		if (m != null && exHandler.IsMultiheadMaster)
		{
			var extenders = m.Extenders;

			// Example: 5 monitors, start index 3, group of 3 extenders: 5 - 3 = 2 < 3, so the
			// method returns false.
			if ((ConfiguredVirtualMonitors.Count - _mgsStartIndex) < m.ExtenderCount)
			{
				mutMgs.ReleaseMutex();
				return false;
			}

			for (int i = 0; i < extenders.Count; i++)
			{
				var tmpVirtualMonitor =
					ConfiguredVirtualMonitors.FirstOrDefault(v => v.id == _mgsStartIndex + i);
				tmpVirtualMonitor.H = (ushort) ((extenders[i].VideoHeight == 0) ? 1080 : extenders[i].VideoHeight);
				tmpVirtualMonitor.W = (ushort) (extenders[i].VideoWidth == 0 ? 1920 : extenders[i].VideoWidth);
			}

			for (var i = 0; i < extenders.Count; i++)
			{
				var tmpVirtualMonitor =
					ConfiguredVirtualMonitors.FirstOrDefault(v => v.id == _mgsStartIndex + i);

				if (i == 0)
				{
					//Master monitor only
					for (int j = 1; j < extenders.Count; ++j)
					{
						var tmpSubMonitor =
							ConfiguredVirtualMonitors.FirstOrDefault(v => v.id == _mgsStartIndex + j);
						if (tmpVirtualMonitor.Y == tmpSubMonitor.Y && extenders[j].Active)
							tmpVirtualMonitor.W += (ushort) ((extenders[j].VideoWidth == 0)
								? 1920
								: extenders[j].VideoWidth);

						if (tmpVirtualMonitor.X == tmpSubMonitor.X && extenders[j].Active)
							tmpVirtualMonitor.H += (ushort) ((extenders[j].VideoHeight == 0)
								? 1080
								: extenders[j].VideoHeight);
					}
				}
				else
				{
					// Sub-monitors are reset to their own extender's resolution, overriding the
					// first pass.
					tmpVirtualMonitor.active = 1;
					tmpVirtualMonitor.H = (ushort) (tmpVirtualMonitor.Extender.VideoHeight == 0
						? 1080
						: tmpVirtualMonitor.Extender.VideoHeight);
					tmpVirtualMonitor.W = (ushort) (tmpVirtualMonitor.Extender.VideoWidth == 0
						? 1920
						: tmpVirtualMonitor.Extender.VideoWidth);
				}
			}
		}
		else
		{
			//Not master of multihead
			var defaultVmon = ConfiguredVirtualMonitors.FirstOrDefault(v => v.id == _mgsStartIndex);
			defaultVmon.H = (ushort) (defaultVmon.Extender.VideoHeight == 0 ? 1080 : defaultVmon.Extender.VideoHeight);
			defaultVmon.W = (ushort) (defaultVmon.Extender.VideoWidth == 0 ? 1920 : defaultVmon.Extender.VideoWidth);
			defaultVmon.active = 1;
		}
		}
		catch
		{
			// Releases the mutex before rethrowing so the lock is not left held.
			mutMgs.ReleaseMutex();
			throw;
		}

		mutMgs.ReleaseMutex();
		return true;
	}

	public static void UpdateIP(MGSConfiguration conf, ExtenderId extenderId)
	{
		// Only the first monitor bound to that extender gets its video address refreshed.
		var virtualMonitorToUpdate =
			conf.ConfiguredVirtualMonitors.FirstOrDefault(x => x.Extender != null && x.Extender.ExtenderID.Value == extenderId.Value);

		if (virtualMonitorToUpdate != null)
		{
			virtualMonitorToUpdate.monitor_mac = KvmProtocol.GetAddressfromID(extenderId);
		}
	}

	private static uint ConvertIpToUint(IPAddress address)
	{
		byte[] ipByteArray = address.GetAddressBytes();
		return (uint) (ipByteArray[3] << 24)
		       + (uint) (ipByteArray[2] << 16)
		       + (uint) (ipByteArray[1] << 8)
		       + ipByteArray[0];
	}

	/// <summary>
	/// Deletes the specifed configuration and updates any extender that uses this configuration.
	/// This also removes the association on the extenders.
	/// </summary>
	/// <param name="conf">The configuration that is going to be deleted</param>
	public static void DeleteMGSConfiguration(MGSConfiguration conf, bool updateExtender = true)

	{
		if (conf != null)
		{
			// Removal uses the loaded instance found by GUID, not conf itself, so the caller may
			// pass a different object with the same ID.
			MGSConfiguration dbMConfig = GetConfigurationByID(conf.ID);
			if (dbMConfig != null)
			{
				s_configurations.Remove(dbMConfig);
				if (updateExtender)
				{
					foreach (var virtualMonitor in
						conf.ConfiguredVirtualMonitors
							.GroupBy(x => x.monitor_mac)
							.Select(x => x.First()))
					{
						if (virtualMonitor.Extender != null)
						{
							// Each distinct extender first gets an empty configuration, then is
							// disconnected.
							virtualMonitor.Extender.SendMgsConfigurationToExtender(new MGSConfiguration(), false);
							virtualMonitor.Extender.Disconnect(true, true);
						}
					}
				}

				DeleteFromDatabase(dbMConfig);
			}
		}
	}

	/// <summary>
	/// Gets a configurtion by its GUID.
	/// Same Guid as the config.ID variable.
	/// </summary>
	/// <param name="id">The Id of the specifed configuration.</param>
	/// <returns>The configuration with the specifed GUID.</returns>
	public static MGSConfiguration GetConfigurationByID(Guid id)
	{
		return s_configurations.FirstOrDefault(cfg => cfg.ID == id);
	}

	/// <summary>
	/// Loops until the list is empty, removing the first entry each time; with updateExtender every
	/// extender is also cleared and disconnected, and every configuration is deleted from the
	/// database.
	/// </summary>
	internal static void DeleteAll(bool updateExtender)
	{
		while (s_configurations.Count > 0)
			DeleteMGSConfiguration(s_configurations.First(),updateExtender);
	}

	/// <summary>
	/// Clears the in-memory list and sends an empty configuration to each distinct extender, but
	/// neither deletes database rows nor disconnects extenders.
	/// </summary>
	public static void ClearAllConfigurations()
	{
		while (s_configurations.Count > 0)
		{
			var orgConfig = s_configurations.FirstOrDefault();
			if (orgConfig != null)
			{
				var dbMConfig = GetConfigurationByID(orgConfig.ID);
				if (dbMConfig != null)
				{
					s_configurations.Remove(dbMConfig);

					foreach (var virtualMonitor in
						orgConfig.ConfiguredVirtualMonitors
							.GroupBy(x => x.monitor_mac)
							.Select(x => x.First()))
					{
						if (virtualMonitor.Extender != null)
							virtualMonitor.Extender.SendMgsConfigurationToExtender(new MGSConfiguration(), false);
					}
				}
			}
		}
	}

	/// <summary>
	/// A null extender ends up false, either because no monitor is checked or because the resulting
	/// exception is caught.
	/// </summary>
	public static bool IsExtenderInConfig(IKvmExtender extender)
	{
		bool tmpBool = false;
		if (extender == null) tmpBool = false;
		try
		{
			tmpBool = AllMGSConfigurations.Any(mgs =>
				mgs.ConfiguredVirtualMonitors.Any(v => v.ExtenderId == extender.ExtenderID.Value));
		}
		catch
		{
			tmpBool = false;
		}

		return tmpBool;
	}

	public static MGSConfiguration GetMGSConfigurationByExtender(IMouseGlideNSwitchExtender extender)
	{
		return AllMGSConfigurations.FirstOrDefault(m =>
			m.ConfiguredVirtualMonitors.Any(v => v.Extender != null && v.Extender.ExtenderID.Value == extender.ExtenderID.Value));
	}

	public VirtualMonitor GetVMonByExtender(IMouseGlideNSwitchExtender extender)
	{
		return ConfiguredVirtualMonitors.FirstOrDefault(vm => vm.Extender == extender);
	}

	/// <summary>
	/// Reconciles every loaded configuration with live extender state. It drops monitors whose
	/// extender is gone, collapses or expands multiview groups when the mode changed, and resyncs
	/// USB destination addresses. A structural change (doWork) saves and reconfigures the
	/// extenders. A change to addresses alone sends per-monitor updates to the USB masters, and
	/// then saves without contacting the extenders again.
	/// </summary>
	internal static void RefreshConfigs()
	{

		// Iterates a snapshot because UpdateMGSConfiguration may be reached while the loop runs.
		foreach (var conf in s_configurations.ToList())
		{
			if (conf._disabledConfig == null)
			{
				bool mgsUpdated = false;
				bool doWork = false;
				// Monitors are kept only when some associated extender's ID equals their
				// monitor_mac value.
				var removed = conf.ConfiguredVirtualMonitors.RemoveAll(v =>
					!KvmProtocol.ExtenderManager.AssociatedExtenders.Any(e => e.ExtenderID.Value == v.monitor_mac));
				if (removed > 0)
					doWork = true;

				var associatedExtenders =
					new List<IMultiviewExtender>(conf.ConfiguredVirtualMonitors.Select(v => v.Extender)
						.Where(e => e.IsMultiviewSupported).Distinct().OfType<IMultiviewExtender>());
				foreach (var mv in associatedExtenders)
				{
					//This monitors belongs to a multiview device, calculate so we know if we sould remove or change monitors in this config.
					var mvMonitors = conf.ConfiguredVirtualMonitors.Where(v => v.Extender == mv).ToList();
					// Multiview switched off: the four tiles are replaced by one monitor at tile
					// 0's position, twice the tile size (960x540 tiles give 1920x1080), with the
					// USB address taken from the audio partner.
					if (mvMonitors.Count > 1 && !mv.IsMultiviewEnabled)
					{
						var masterMon = mvMonitors.First(v => v.id == 0);
						conf.ConfiguredVirtualMonitors.RemoveAll(v => mvMonitors.Contains(v));
						conf.ConfiguredVirtualMonitors.Add(new VirtualMonitor(mv, masterMon.HasUsb, false) {active = 1, id = 0, X = masterMon.X, Y = masterMon.Y, W = (ushort) (masterMon.W * 2), H = (ushort) (masterMon.H * 2), monitor_mac = KvmProtocol.GetAddressfromID(mv.ExtenderID), usb_dst_ip = KvmProtocol.GetAddressfromID(mv.AudioPartnerID)});

						doWork = true;
					}
					else if (mvMonitors.Count == 1 && mv.IsMultiviewEnabled)
					{
						var master = mvMonitors.First();
						ushort tmpW = (ushort) (master.W / 2);
						ushort tmpH = (ushort) (master.H / 2);
						conf.ConfiguredVirtualMonitors.Remove(master);
						for (byte i = 0; i < 4; ++i)
						{
							conf.ConfiguredVirtualMonitors.Add(new VirtualMonitor(mv, master.HasUsb, false) {active = 1, id = i, X = (ushort) (master.X + (i % 2 * tmpW)), Y = (ushort) (master.Y + ((double) i / 2 < 1 ? 0 : tmpH)), W = tmpW, H = tmpH, monitor_mac = KvmProtocol.GetAddressfromID(mv.ExtenderID), usb_dst_ip = KvmProtocol.GetAddressfromID(mv.MvMonitors.FirstOrDefault(m => m.ID == i)?.PartnerAdress ?? 0)});
						}

						doWork = true;
					}
				}


				//Update all monitors to see that they point to their correct association with MW and non MW extenders.
				for (int i = 0; i < conf.ConfiguredVirtualMonitors.Count; i++)
				{
					bool updateIP = false;
					var monitor = conf.ConfiguredVirtualMonitors[i];
					if (monitor.Extender is IMultiviewExtender multiviewExtender)
					{
						// A monitor counts as a multiview tile only when multiview is on and its
						// id matches one of the extender's multiview monitors; its USB address
						// must then equal one of their partner addresses.
						if (monitor.Extender.IsMultiviewEnabled && multiviewExtender.MvMonitors.Any(m => m.ID == monitor.id))
						{
							//is MW monitor and MW is in use

							if (!multiviewExtender.MvMonitors.Any(m => m.PartnerAdress == monitor.usb_dst_ip))
							{
								//IP out of sync;
								monitor.usb_dst_ip = KvmProtocol.GetAddressfromID(multiviewExtender.MvMonitors.FirstOrDefault(m=> m.ID == monitor.id)?.PartnerAdress ?? 0);
								updateIP = true;
							}
						}
						else if (!monitor.Extender.IsMultiviewEnabled && monitor.Extender.IsConnected)
						{
							//is MW, but MW is not in use, update IP to match AUDIO
							if (monitor.usb_dst_ip != monitor.Extender.AudioPartnerID)
							{
								monitor.usb_dst_ip = KvmProtocol.GetAddressfromID(monitor.Extender.AudioPartnerID);
								updateIP = true;
							}
						}
						else if (monitor.usb_dst_ip != 0)
						{
							//is not connnected but has load ip, clear it.
							monitor.usb_dst_ip = 0;
							updateIP = true;
						}
					}
					else if (!monitor.Extender.IsMultiviewEnabled && monitor.Extender.IsConnected)
					{
						//is not an MW extender but connected. check IP
						if (monitor.usb_dst_ip != (ulong)monitor.Extender.AudioPartnerID)
						{
							monitor.usb_dst_ip = KvmProtocol.GetAddressfromID(monitor.Extender.AudioPartnerID);
							updateIP = true;
						}
					}
					else if (monitor.usb_dst_ip != 0)
					{
						//not connected and still has IP
						monitor.usb_dst_ip = 0;
						updateIP = true;
					}

					// Per-monitor messages are skipped after a structural change, because
					// UpdateMGSConfiguration below then resends whole configurations. The last
					// argument is true only for the final monitor in the list.
					if (updateIP && !doWork) //Avoid doing work if we have removed or changed a monitor
					{
						mgsUpdated = true;
						var usbConfigs = conf.GetUsbMasterExtenders();
						foreach (var master in usbConfigs)
						{
							master.SendMgsSetupForVirtualMonitor((uint) i, monitor, conf.MgsMulticastAddress, i == conf.ConfiguredVirtualMonitors.Count - 1);
						}
					}
				}

				if (mgsUpdated || doWork)
				{
					// updateExtender is true only for structural changes.
					UpdateMGSConfiguration(conf, doWork, false, true);
				}


			}
		}
	}

	/// <summary>
	/// This helper will handle when extenders or monitors has changed in the background and will update the extenders with the new data but only if needed.
	/// </summary>
	/// <returns>true if new MGS settings were sent to the extender, otherwise false.</returns>
	public static bool HandleMgsSetupResponse(BaseKvmExtender extender, uint index, VirtualMonitor virtualMonitor)
	{
		// Handles an extender's report of the monitor it holds at index. For an extender in a
		// configuration, a match with the stored monitor, or an inactive report past the list end,
		// returns false. Any other case resends that extender's configuration and returns true.
		if (IsExtenderInConfig(extender))
		{
			foreach (var config in AllMGSConfigurations.Where(m =>
				         m.ConfiguredVirtualMonitors.Any(v => v.Extender == extender && v.HasUsb)))
			{
				// A report past the end of the list is fine when inactive. An active one is
				// checked against the next configuration, and if none matches, the configuration
				// is resent.
				if (index >= (uint) config.ConfiguredVirtualMonitors.Count)
				{
					if (virtualMonitor.active != 0)
						continue;
					else
						return false;
				}
				else
				{
					var monitor = config.ConfiguredVirtualMonitors[(int) index];
					if (virtualMonitor.id == monitor.id && virtualMonitor.monitor_mac == monitor.monitor_mac &&
					    virtualMonitor.usb_dst_ip == monitor.usb_dst_ip &&
					    virtualMonitor.X == monitor.X && virtualMonitor.Y == monitor.Y &&
					    virtualMonitor.W == monitor.W && virtualMonitor.H == monitor.H)
						return false;
				}
			}

			EnsureProperMgsConfigOnExtender(extender as IMouseGlideNSwitchExtender);
			return true;
		}
		else
		{
			//Get MW sub monitor
			if (extender.IsMultiviewEnabled)
			{
				// Outside any configuration, a multiview extender must report its own tiles. Tile
				// id n must sit at ((n%2)*width, (n/2)*height) with the full video size; for
				// 1920x1080, tile 3 is expected at (1920,1080).
				ushort mwHeight = (ushort) extender.VideoHeight;
				ushort mwWidth = (ushort) extender.VideoWidth;
				var multiviewExtender = (IMultiviewExtender) extender;
				//Check that MW monitor data is correct
				if (multiviewExtender.MvMonitors.All(m => m.ID != virtualMonitor.id) ||
				    (virtualMonitor.H != mwHeight || virtualMonitor.W != mwWidth ||
				     virtualMonitor.X !=
				     ((virtualMonitor.id % 2) * mwWidth) ||
				     virtualMonitor.Y != ((virtualMonitor.id / 2) * mwHeight) ||
				     virtualMonitor.monitor_mac != extender.ExtenderID ||
				     virtualMonitor.usb_dst_ip !=
				     multiviewExtender.MvMonitors.First(m => m.ID == virtualMonitor.id).PartnerAdress))
				{
					//Data was out of sync.
					multiviewExtender.SendCompleteMGSConfigurationForMultiview();
					return true;
				}
			}
			else
			{
				//Not multiview.
				if (virtualMonitor.active != 0)
				{
					//We should not have any active devices.
					EnsureProperMgsConfigOnExtender(extender as IMouseGlideNSwitchExtender);
					return true;
				}
			}
		}

		return false;
	}

	/// <summary>
	/// This will ensure proper MGS settings on an extender by using the first applicable MGS configuration on a given extender.
	/// </summary>
	[Obsolete("Should be reviewed when scalable line is going to be supported.")]
	public static void EnsureProperMgsConfigOnExtender(IMouseGlideNSwitchExtender extender)
	{
		// A null extender is ignored. Otherwise the first configuration in which this extender has
		// a USB monitor wins. With none, a multiview extender gets its own multiview layout and
		// any other extender gets an empty configuration.
		if (extender != null)
		{
			var validConfig = AllMGSConfigurations.FirstOrDefault(m =>
				m.ConfiguredVirtualMonitors.Any(v => v.Extender == extender && v.HasUsb));
			if (validConfig != null)
			{
				extender.SendMgsConfigurationToExtender(validConfig);
			}
			else
			{
				if (extender.IsMultiviewEnabled)
				{
					((IMultiviewExtender) extender).SendCompleteMGSConfigurationForMultiview();
				}
				else
				{
					extender.SendMgsConfigurationToExtender(new MGSConfiguration());
				}
			}
		}
	}
}
