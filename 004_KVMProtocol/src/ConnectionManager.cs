/*
 * Captures which local extenders are connected to which remotes, writes that picture to an XML
 * file and later restores it. SaveConnections first calls GetExtenderNetworkState to rebuild the
 * saved lists from the extender service. It then serializes those lists, together with the current
 * MGS configurations, as a ConnectionInformation. LoadConnections reads such a file into the
 * loaded lists, merges its MGS configurations into the manager and calls ResetConnections.
 * ResetConnections disconnects everything named in the file, waits, and connects each stored pair
 * again. Failures in saving or loading are logged rather than thrown.
 */
using KVM.Protocol.Classes;
using KVM.Protocol.Classes.Extender;
using KVM.Protocol.Classes.Extender.UVX;
using KVM.Protocol.Classes.Features;
using KVM.Protocol.Classes.Serialization;
using log4net;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Xml.Serialization;

namespace KVM.Protocol
{
    public class ConnectionManager
    {
        private static readonly ILog _logger = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        private IExtenderService _extenderservice;
        /// <summary>
        /// Filled by GetExtenderNetworkState and written by SaveConnections. They are cleared at
        /// the start of each capture, so they hold only the latest one.
        /// </summary>
        private List<ExtenderConnection> _savedConnections;
        private List<BaseKvmExtender> _savedDisconnectedExtenders;

        /// <summary>
        /// Set only by LoadConnections and read by ResetConnections. They stay null until a file
        /// has been loaded, so ResetConnections needs a prior LoadConnections.
        /// </summary>
        private List<ExtenderConnection> _loadedConnections;
        private List<SerializationExtender> _loadedDisconnectedExtenders;
        private List<MgsConfig> _loadedMgsConfigurations;


        public ConnectionManager(IExtenderService ExtService)
        {
            this._extenderservice = ExtService;
            _savedConnections = new List<ExtenderConnection>();
            _savedDisconnectedExtenders = new List<BaseKvmExtender>();
        }

        public void GetExtenderNetworkState()
        {
            _logger.Debug("Get the Connections...");
            _savedConnections.Clear();
            _savedDisconnectedExtenders.Clear();

            // Every extender that is not connected is recorded, local or remote, so a later
            // restore can disconnect it.
            foreach (BaseKvmExtender ext in _extenderservice.AssociatedExtenders.Where(e => !e.IsConnected))
            {
                _savedDisconnectedExtenders.Add(ext);
            }

            foreach (BaseKvmExtender ext in _extenderservice.AssociatedExtenders.Where(e => !e.IsRemote && e.IsConnected))
            {
                // One connection is recorded for each other member of a connected local extender's
                // multicast group; e.g. a group holding the local plus remotes R1 and R2 yields
                // two entries.
                foreach (IKvmExtender share in ext.MulticastGroup.GetExtenders().Where(e => e != null && !e.Equals(ext)))
                {
                    if (share != null)
                        _savedConnections.Add(new ExtenderConnection(ext, (BaseKvmExtender)share));
                }

            }
            foreach (ExtenderConnection connection in _savedConnections)
            {
                // Passive multicast remotes are added as shares to every connection whose local
                // partners them, so they are shared again once the main link is restored. Local is
                // resolved through KvmProtocol.ExtenderManager, not through the injected service.
                foreach (BaseKvmExtender passiveExtender in _extenderservice.AssociatedExtenders.Where(e => e.IsRemote && e.IsPassiveMulticast))
                {
                    if (connection.Local?.IsPartner(passiveExtender) == true)
                        connection.AddShare(passiveExtender);
                }
            }
        }

        /// <summary>
        /// Works in three steps whose order matters. First it disconnects the extenders listed as
        /// disconnected, then both ends of every stored connection, and after a pause it reconnects
        /// the stored pairs.
        /// </summary>
        public void ResetConnections()
        {
            //Disconnect all Extenders
            foreach (SerializationExtender ext in _loadedDisconnectedExtenders)
            {
                // Ids from the file that no longer match an associated extender are skipped.
                BaseKvmExtender stored = _extenderservice.GetAssociatedExtender(ext.ID);
                if (stored != null)
                {
                    // A multiview extender is emptied by disconnecting its monitors one at a time
                    // and then saving its video settings, and it skips the plain Disconnect call
                    // below. The while loop ends only as DisconnectMvMonitor removes entries from
                    // MvMonitors.
                    if (stored.IsMultiviewEnabled && stored is IMultiviewExtender)
                    {
                        IMultiviewExtender mv = (IMultiviewExtender)stored;
                        while (mv.MvMonitors.Count > 0)
                            mv.DisconnectMvMonitor(true, mv.MvMonitors.First().ID, false);
                        mv.SaveSettings(UvxSaveType.VIDEO_SETTINGS, true);
                        continue;
                    }
                    stored.Disconnect(true, false);
                }
            }
            //Disconnect all shares and local/remotes
            foreach (ExtenderConnection connection in _loadedConnections)
            {
                connection.Local?.Disconnect(true, false);
                connection.Remote?.Disconnect(true, false);
            }
            //wait for disconnect
            Thread.Sleep(600);
            _logger.Debug("Reset Connections...");
            foreach (ExtenderConnection extCon in _loadedConnections)
            {
                // Only pairs whose two ids both resolve are reconnected. The 600 ms sleep before
                // this point blocks the calling thread so that the disconnects come first.
                if (extCon.Local != null && extCon.Remote != null)
                {
                    extCon.Connect();
                }
            }
        }

        /// <summary>
        /// Any exception, such as a failure to open filePath, is logged and not rethrown, so the
        /// caller gets no sign of failure.
        /// </summary>
        public void SaveConnections(string filePath)
        {
            try
            {
                GetExtenderNetworkState();
                using (StreamWriter writer = new(filePath))
                {
                    var serializer = new XmlSerializer(typeof(ConnectionInformation));
                    ConnectionInformation connInfo = new()
                    {
                        _serconnections = _savedConnections,
                        _serdissconnected = _savedDisconnectedExtenders.Select(ext => ext.AsSerializationExtender()).ToList(),
                        _mgsconfigurations = KvmProtocol.MgsConfigManager.MgsConfigurations
                    };

                    serializer.Serialize(writer, connInfo);
                }
            }
            catch (Exception e)
            {
                _logger.Error("Saving Connections failed", e);
            }
        }

        /// <summary>
        /// Reads a file written by SaveConnections and restores it: its MGS configurations take
        /// the place of those with the same id, then ResetConnections disconnects and reconnects.
        /// Errors, including a missing file, are logged and not rethrown.
        /// </summary>
        public void LoadConnections(string filePath)
        {
            try
            {
                ConnectionInformation connInfo;
                using (StreamReader reader = new(filePath))
                {
                    connInfo = (ConnectionInformation)new XmlSerializer(typeof(ConnectionInformation)).Deserialize(reader);
                }
                _loadedConnections = connInfo._serconnections;
                _loadedDisconnectedExtenders = connInfo._serdissconnected;
                _loadedMgsConfigurations = connInfo._mgsconfigurations;

                foreach (MgsConfig conf in _loadedMgsConfigurations)
                {
                    // Matching is by ID. A configuration with the same ID is replaced, any other
                    // is added, and configurations absent from the file are left as they are.
                    if (KvmProtocol.MgsConfigManager.MgsConfigurations.Any(c => c.ID == conf.ID))
                    {
                        KvmProtocol.MgsConfigManager.ReplaceMGSConfiguration(conf);
                    }
                    else
                    {
                        KvmProtocol.MgsConfigManager.AddMGSConfiguration(conf);
                    }
                }
                ResetConnections();
            }
            catch (Exception e)
            {
                _logger.Error("Loading Connections failed", e);
            }
        }

    }
}
