/*
 * Keeps two sets of extenders: every one seen on the network or loaded from file, and the
 * associated subset that the licence allows. Handle is the entry for RESPONSE and INFORM_REQUEST
 * packets. It checks each packet for a repeat, runs any one-shot action waiting on the source
 * address, answers the peer manager's ActiveManagerRunning question and then dispatches by sub
 * command. A status reply finds or creates the extender under _createLock, so a reply and a file
 * load racing on the same id produce one object. Other replies and inform requests reach only
 * extenders already known. The manager also hands out multicast group ids from the bottom of the
 * range and saves the associated extenders to extenders.xml in the settings folder.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Net;
using System.Reflection;
using KVM.Protocol.Classes;
using KVM.Protocol.Classes.Extender;
using KVM.Protocol.Classes.Extender.FlexLine;
using KVM.Protocol.Classes.Extender.MC_Scalable;
using KVM.Protocol.Classes.Extender.MC_Scalable.MC;
using KVM.Protocol.Classes.Extender.MC_Scalable.Scalable;
using KVM.Protocol.Classes.Extender.MX;
using KVM.Protocol.Classes.Extender.Simulation;
using KVM.Protocol.Classes.Extender.UVX;
using KVM.Protocol.Commands;
using KVM.Protocol.ControlProtocolCommands;
using KVM.Protocol.ControlProtocolCommands.InformRequest;
using KVM.Protocol.ControlProtocolCommands.Response;
using KVM.Protocol.EnumCollection;
using KVM.Protocol.Interfaces;
using KVM.Protocol.PermissionSystem;
using KVM.Utilities;
using KVM.Utilities.CustomCollections;
using log4net;

namespace KVM.Protocol
{
    /// <summary>
    /// Owns the extenders: every extender seen on the network, and the associated ones the program
    /// works with (up to the licensed number of endpoints). It is also the receiver of the control
    /// protocol: a status reply creates the extender of the family its hardware word names, and
    /// every reply and inform request goes to the extender that sent it.
    /// </summary>
    public class KvmExtenderManager : IExtenderService, ICpuCommandHandler
    {
        private static readonly ILog _logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Resolved through GlobalSettings.GetSettingsFilePath, so the file sits in BaseFolderPath;
        /// ExportExtenderSettings zips every xml file there except settings.xml, so this file is
        /// included.
        /// </summary>
        private const string C_EXTENDERS_FILE = "extenders.xml";

        /// <summary>
        /// A group without members is given up once it is this old (a new group gets its local
        /// right after it is created).
        /// </summary>
        private static readonly TimeSpan s_unusedGroupAge = TimeSpan.FromSeconds(10);

        /// <summary>
        /// Guarded by a lock on the list itself; readers outside this class get copies through
        /// AllExtenders.
        /// </summary>
        private readonly List<BaseKvmExtender> _allExtenders = new List<BaseKvmExtender>();
        /// <summary>
        /// The value is the UTC time the group was created; CreateMulticastGroup compares it
        /// against s_unusedGroupAge. Every access locks the dictionary.
        /// </summary>
        private readonly Dictionary<MulticastGroup, DateTime> _multicastGroups = new Dictionary<MulticastGroup, DateTime>();
        /// <summary>
        /// Keyed by the IPv4 address as a uint. Handle removes the entry on the next packet from
        /// that address, so each registration fires at most once.
        /// </summary>
        private readonly ConcurrentDictionary<uint, Action<uint, ExtenderId>> _packetFromAddressActions = new ConcurrentDictionary<uint, Action<uint, ExtenderId>>();
        /// <summary>
        /// Makes the lookup and the create of an extender one step for HandleStatus and
        /// LoadExtendersFromFile; without it, two status replies from a new id could build two
        /// objects.
        /// </summary>
        private readonly object _createLock = new object();
        /// <summary>
        /// The previous packet of each sender id, as built by IsRepeatedPacket.
        /// </summary>
        private readonly ConcurrentDictionary<ulong, byte[]> _lastPackets = new ConcurrentDictionary<ulong, byte[]>();
        /// <summary>
        /// Makes calls into FloodSenderHandler.Handle run one at a time, since Handle can be
        /// entered by several receive threads.
        /// </summary>
        private readonly object _floodLock = new object();
        /// <summary>
        /// Read and set only inside the _multicastGroups lock, so the address limits load once, on
        /// the first group request.
        /// </summary>
        private bool _multicastLimitsLoaded;

        /// <summary>
        /// The scenarios of the program.
        /// </summary>
        public static ScenarioManager ScenarioManager { get; } = new ScenarioManager();

        /// <summary>
        /// Associate and ResetAssociatedExtenders lock this collection. ResetAssociatedExtenders
        /// calls Associate while holding the lock, which works because C# Monitor locks are
        /// reentrant on the same thread.
        /// </summary>
        public SynchronizedObservableCollection<BaseKvmExtender> AssociatedExtenders { get; } = new SynchronizedObservableCollection<BaseKvmExtender>();

        /// <summary>
        /// Every extender seen on the network or loaded from file, associated or not.
        /// </summary>
        public IList<BaseKvmExtender> AllExtenders
        {
            get
            {
                lock (_allExtenders)
                {
                    // A new list on each call. Callers may iterate it while extenders are removed,
                    // but changes to it never reach the manager.
                    return _allExtenders.ToList();
                }
            }
        }

        public List<InformRequestBaseCommand> InformRequestForwardList { get; } = new List<InformRequestBaseCommand>();

        public List<ResponseBaseCommand> ResponseForwardList { get; } = new List<ResponseBaseCommand>();

        /// <summary>
        /// Raised for every inform request of an extender; the sender is the extender.
        /// </summary>
        public event EventHandler<InformRequestBaseCommand> OnInformRequest;

        /// <summary>
        /// The manager's own 48-bit id, set with SetNewMac.
        /// </summary>
        public ExtenderId ManagerId { get; private set; }

        #region Extenders

        /// <summary>
        /// Asks every extender on the network for its status; the replies bring new extenders in.
        /// </summary>
        public void BroadcastStatusRequest()
        {
            // The replies come back through Handle and HandleStatus, which create and, with
            // ExtenderAutoAdd, associate any extender not yet known.
            KvmProtocol.Broadcast(KvmProtocol.S_UVXCommandFactory.MakeGetRequestStatusCommand());
        }

        /// <summary>
        /// The extender class the hardware word of a status reply names, or null.
        /// </summary>
        internal static Type GetExtenderType(uint hardware, bool isRemote)
        {
            // The checks run in this order and the first match wins, so a hardware word accepted
            // by two predicates gets the earlier class. MX is the only family where isRemote picks
            // the class; for the others Create stores IsRemote on the object.
            if (MCSpecialExtender.IsMcSpecialExtender(hardware))
                return typeof(MCSpecialExtender);
            if (MCBasicExtender.IsMcBasicExtender(hardware))
                return typeof(MCBasicExtender);
            if (SCProKvmExtender.IsScProExtender(hardware))
                return typeof(SCProKvmExtender);
            if (SCBasicKvmExtender.IsScBasicExtender(hardware))
                return typeof(SCBasicKvmExtender);
            if (BaseUVXKvmExtender.IsUvxExtender(hardware))
                return typeof(UVXKvmExtender);
            if (BaseFlexKvmExtender.IsFlexExtender(hardware))
                return typeof(BaseFlexKvmExtender);
            if (BaseMXKvmExtender.IsMxExtender(hardware))
                return isRemote ? typeof(MXKvmRemoteExtender) : typeof(MXKvmLocalExtender);
            return null;
        }

        /// <summary>
        /// Builds an extender of the given class (constructors (id, initTTL), (initTTL) or none)
        /// and adds it to all extenders.
        /// </summary>
        public BaseKvmExtender Create(Type extenderTypeToCreate, ulong address, bool isRemote, bool initTTLTimer, uint hardware)
        {
            BaseKvmExtender ext;
            // Constructors are tried from the richest down. The parameterless fallback goes
            // through Activator.CreateInstance, which throws MissingMethodException when the type
            // has no public parameterless constructor.
            ConstructorInfo ctor = extenderTypeToCreate.GetConstructor(new[] { typeof(ulong), typeof(bool) });
            if (ctor != null)
            {
                ext = (BaseKvmExtender)ctor.Invoke(new object[] { address, initTTLTimer });
            }
            else if ((ctor = extenderTypeToCreate.GetConstructor(new[] { typeof(bool) })) != null)
            {
                ext = (BaseKvmExtender)ctor.Invoke(new object[] { initTTLTimer });
            }
            else
            {
                ext = (BaseKvmExtender)Activator.CreateInstance(extenderTypeToCreate);
            }

            // Set on every path, including the one whose constructor already took the address, so
            // the id, side and hardware word are the same however the object was built.
            ext.ExtenderID = address;
            ext.IsRemote = isRemote;
            ext.Hardware = hardware;

            // Only the list of all extenders is filled; whether the new extender becomes
            // associated is left to the caller.
            lock (_allExtenders)
            {
                _allExtenders.Add(ext);
            }
            _logger.Info("New extender " + ext.ExtenderObjectTypeString + " " + ext.Id + (isRemote ? " (remote)" : " (local)"));
            return ext;
        }

        /// <summary>
        /// Adds the extender to the associated ones while the licence allows another endpoint.
        /// The first one fixes the default endpoint limit by its product.
        /// </summary>
        private bool Associate(BaseKvmExtender ext)
        {
            lock (AssociatedExtenders)
            {
                // A repeat association returns true before the count check, so it never uses up
                // another licensed endpoint.
                if (AssociatedExtenders.Contains(ext))
                {
                    return true;
                }
                // Runs again after ResetAssociatedExtenders clears the collection, so the first
                // extender of the new list fixes the limit anew.
                if (AssociatedExtenders.Count == 0)
                {
                    Licensing.SetAllowedEPAfterInit(ext.ProductType);
                }
                // For example, with AllowedEndpoints at 10 and ten extenders associated, the
                // eleventh is logged and refused. It stays in AllExtenders.
                if (AssociatedExtenders.Count >= Licensing.AllowedEndpoints)
                {
                    _logger.Warn("Extender " + ext.Id + " not added: the licence allows " + Licensing.AllowedEndpoints + " endpoints");
                    return false;
                }
                AssociatedExtenders.Add(ext);
                return true;
            }
        }

        public void Remove(BaseKvmExtender ext)
        {
            if (ext == null)
            {
                return;
            }
            // Nothing is saved here; DeleteAllOfflineExtenders saves after it has removed all of
            // them.
            AssociatedExtenders.Remove(ext);
            lock (_allExtenders)
            {
                _allExtenders.Remove(ext);
            }
            if (!(ext is BaseSimulationExtender))
            {
                // Simulation extenders skip the TTL timer stop; every other family has its timer
                // stopped before the token is cancelled.
                ext.StopTTlTimer();
            }
            // Cancelling Removed ends work tied to the token, such as the FlexLine settings reader
            // loop and its blocking Take.
            ext.Removed.Cancel();
        }

        public BaseKvmExtender GetAssociatedExtender(ExtenderId address)
        {
            // Compares the raw Value, so two ExtenderId instances holding the same number match.
            // The result is null when the id is not associated.
            return AssociatedExtenders.FirstOrDefault(x => x.ExtenderID.Value == address.Value);
        }

        private BaseKvmExtender GetKnownExtender(ExtenderId address)
        {
            lock (_allExtenders)
            {
                // Null when the id has never been seen or loaded. Reply handlers then ignore the
                // packet.
                return _allExtenders.FirstOrDefault(x => x.ExtenderID.Value == address.Value);
            }
        }

        /// <summary>
        /// Makes the given extenders the associated ones and saves them.
        /// </summary>
        public void ResetAssociatedExtenders(IList<BaseKvmExtender> associated, IList<BaseKvmExtender> available)
        {
            lock (AssociatedExtenders)
            {
                // Extenders left out of the new list stay in AllExtenders. Extenders beyond the
                // licence limit are refused by Associate and stay only there as well.
                AssociatedExtenders.Clear();
                foreach (BaseKvmExtender ext in associated)
                {
                    Associate(ext);
                }
            }
            // Called after the lock is released, so the saved list is the associated collection as
            // it stands when saving begins.
            SaveExtendersToFile();
        }

        /// <summary>
        /// Removes the inactive extenders of one side.
        /// </summary>
        public ServiceResult DeleteAllOfflineExtenders(bool remote, string username)
        {
            // Works on a snapshot so Remove can change the underlying list during the loop. Both
            // associated and unassociated inactive extenders of the chosen side are removed.
            List<BaseKvmExtender> offline = AllExtenders.Where(x => !x.Active && x.IsRemote == remote).ToList();
            foreach (BaseKvmExtender ext in offline)
            {
                Remove(ext);
            }
            _logger.Info(username + " deleted " + offline.Count + " offline " + (remote ? "remote" : "local") + " extenders");
            SaveExtendersToFile();
            return new ServiceResult(ServiceResultType.Success, offline.Count + " extenders deleted");
        }

        public void ResetExtendersTTLTimerIntervall()
        {
            // Iterates a snapshot, so extenders added meanwhile keep their current interval.
            foreach (BaseKvmExtender ext in AllExtenders)
            {
                ext.ResetTTLTimerIntervall();
            }
        }

        /// <summary>
        /// Runs the action once, for the next packet from that address, with the sender's id.
        /// </summary>
        public void OnPacketFromAddress(uint IP, Action<uint, ExtenderId> action)
        {
            // A second registration for the same address before a packet arrives is chained onto
            // the first. For example, two actions registered for one address both run once, in
            // order, on the next packet from it.
            _packetFromAddressActions.AddOrUpdate(IP, action, (ip, existing) => existing + action);
        }

        public List<SCKvmExtender> GetConnectedScalableExtenders(BaseKvmExtender local)
        {
            var remotes = new List<IKvmExtender>();
            // A missing group adds nothing. Both groups' passive extenders are taken, and Distinct
            // keeps a remote that watches both groups only once.
            remotes.AddRange(local.MulticastGroup?.PassiveExtenders ?? new List<IKvmExtender>());
            remotes.AddRange(local.MulticastGroupVideo1?.PassiveExtenders ?? new List<IKvmExtender>());
            return remotes.OfType<SCKvmExtender>().Distinct().ToList();
        }

        /// <summary>
        /// Sets the manager's own id from 12 hex digits.
        /// </summary>
        public void SetNewMac(string id12)
        {
            // Plain hex digits without a 0x prefix. For example, "0000000000FF" gives 255. A
            // non-hex string throws FormatException and leaves ManagerId as it was.
            ManagerId = ulong.Parse(id12, NumberStyles.HexNumber);
            _logger.Info("Manager id set to " + id12);
        }

        #endregion

        #region Multicast groups

        /// <summary>
        /// A multicast group with the lowest free id (not forbidden, below IdMax).
        /// </summary>
        public MulticastGroup CreateMulticastGroup()
        {
            lock (_multicastGroups)
            {
                if (!_multicastLimitsLoaded)
                {
                    MulticastGroup.LoadMCGAddressLimits();
                    _multicastLimitsLoaded = true;
                }

                DateTime now = DateTime.UtcNow;
                // An entry goes only when the group reports HasToBeDeleted, has no passive
                // extenders and is older than ten seconds. For example, a group created at t and
                // still empty at t+5s is kept; at t+11s it is dropped and its id can be given out
                // again. ToList is needed because the dictionary cannot change while it is being
                // enumerated.
                foreach (MulticastGroup unused in _multicastGroups
                    .Where(g => g.Key.HasToBeDeleted() && g.Key.PassiveExtenders.Count == 0 && now - g.Value > s_unusedGroupAge)
                    .Select(g => g.Key).ToList())
                {
                    _multicastGroups.Remove(unused);
                }

                // Counts up from 1, so id 0 is never given out and IdMax itself is excluded.
                // MgsMulticastService counts down from IdMax and adds its ids to ForbiddedIds, so
                // those are skipped here. For example, with 1 and 2 in use and 3 forbidden, the
                // new group gets 4.
                for (uint id = 1; id < MulticastGroup.IdMax; id++)
                {
                    if (!MulticastGroup.ForbiddedIds.Contains(id) && !_multicastGroups.Keys.Any(g => g.ID == id))
                    {
                        var group = new MulticastGroup { ID = id };
                        _multicastGroups.Add(group, now);
                        return group;
                    }
                }
            }
            // Reached only when every id from 1 to IdMax-1 is forbidden or in use.
            _logger.Error("No free multicast group left");
            return null;
        }

        public List<MulticastGroup> GetMCGroup()
        {
            lock (_multicastGroups)
            {
                // A copy taken under the lock; MgsMulticastService reads it to keep its addresses
                // apart from the video groups.
                return _multicastGroups.Keys.ToList();
            }
        }

        #endregion

        #region Persistence

        /// <summary>
        /// What is saved of an associated extender: enough to build it again before it answers.
        /// </summary>
        public class SavedExtender
        {
            public ulong ID { get; set; }
            /// <summary>
            /// The full type name, tried first on load; Hardware and IsRemote rebuild the class
            /// through GetExtenderType when the name no longer resolves.
            /// </summary>
            public string Type { get; set; }
            public uint Hardware { get; set; }
            public bool IsRemote { get; set; }
            public string Name { get; set; }
        }

        private static string ExtendersFilePath => GlobalSettings.GetSettingsFilePath(C_EXTENDERS_FILE);

        public bool SaveExtendersToFile()
        {
            // Only associated extenders are written; extenders that were seen but not associated
            // are not kept across restarts.
            List<SavedExtender> saved = AssociatedExtenders.Select(x => new SavedExtender
            {
                ID = x.ExtenderID.Value,
                Type = x.GetType().FullName,
                Hardware = x.Hardware,
                IsRemote = x.IsRemote,
                Name = x.Name
            }).ToList();
            // The result is FileSystemStorageHelper's success flag; nothing is logged here on
            // failure.
            return FileSystemStorageHelper.Save(ExtendersFilePath, typeof(List<SavedExtender>), saved, null);
        }

        /// <summary>
        /// Builds the saved extenders (inactive until they answer) and associates them.
        /// </summary>
        public bool LoadExtendersFromFile()
        {
            // The callback runs only when the helper has read a list, and the return value is the
            // helper's own result.
            return FileSystemStorageHelper.Load(ExtendersFilePath, typeof(List<SavedExtender>), result =>
            {
                foreach (SavedExtender saved in (List<SavedExtender>)result)
                {
                    BaseKvmExtender ext;
                    lock (_createLock)
                    {
                        // An extender that already answered before the load is reused, so the
                        // saved entry only renames and associates it.
                        ext = GetKnownExtender(saved.ID);
                        if (ext == null)
                        {
                            // Looked up in the assembly that defines BaseKvmExtender. A name that
                            // does not resolve there falls back to the hardware mapping, and an
                            // entry that matches neither is skipped.
                            Type type = typeof(BaseKvmExtender).Assembly.GetType(saved.Type) ?? GetExtenderType(saved.Hardware, saved.IsRemote);
                            if (type == null)
                            {
                                _logger.Warn("Saved extender " + saved.ID + " has no known type " + saved.Type);
                                continue;
                            }
                            ext = Create(type, saved.ID, saved.IsRemote, true, saved.Hardware);
                        }
                    }
                    // The name is only taken into the extender's store, not sent to the device.
                    ext.StopSendSettings = true;
                    ext.Name = saved.Name;
                    ext.StopSendSettings = false;
                    // Runs whatever ExtenderAutoAdd says, since these were associated when saved;
                    // the licence limit still applies.
                    Associate(ext);
                }
            });
        }

        #endregion

        #region ICpuCommandHandler

        /// <summary>
        /// Replies and inform requests; the legacy commands belong to the updaters.
        /// </summary>
        public bool CanHandle(CpuCommandType type)
        {
            // Every other command type is left to other handlers.
            return type == CpuCommandType.RESPONSE || type == CpuCommandType.INFORM_REQUEST;
        }

        public bool Handle(CpuCommandType cmd, ushort length, ICollection<byte> remainingBytes, IPAddress srcAddress,
            ExtenderId srcId, ushort packetId, UDPPort port)
        {
            // A repeat is only reported. The packet is still processed below as usual.
            if (IsRepeatedPacket(srcId, packetId, cmd, remainingBytes))
            {
                lock (_floodLock)
                {
                    KvmProtocol.FloodSenderHandler?.Handle(srcId);
                }
            }

            // Runs before the sub command is read. A packet that later fails to parse, or the
            // peer's ActiveManagerRunning question, still fires and consumes the waiting action.
            if (_packetFromAddressActions.TryRemove(srcAddress.ToUInt32(), out Action<uint, ExtenderId> action))
            {
                action(srcAddress.ToUInt32(), srcId);
            }

            // Reads the sub command word at the start of the payload; the parsers below get the
            // same byte collection.
            ushort sub = new ByteStream(remainingBytes).ReadUInt16();
            // This question comes from the failover peer, not an extender, so it is answered
            // before any extender lookup. AnswerPeer stays silent unless the licence is present
            // and the source is the configured peer.
            if (cmd == CpuCommandType.INFORM_REQUEST && sub == (ushort)InformRequestSubCommandType.ActiveManagerRunning)
            {
                InterMangerCom.AnswerPeer(srcAddress, port);
                return true;
            }
            try
            {
                if (cmd == CpuCommandType.RESPONSE)
                {
                    return HandleResponse((ResponseSubCommandType)sub, remainingBytes, srcId);
                }
                return HandleInformRequest((InformRequestSubCommandType)sub, remainingBytes, srcAddress, srcId);
            }
            catch (Exception e)
            {
                _logger.Error("Handling " + cmd + " " + sub + " from " + srcAddress + " failed", e);
                // A packet that throws while parsing or handling is logged and still counts as
                // handled.
                return true;
            }
        }

        /// <summary>
        /// True when the packet is the same as the sender's previous one (packet id, command and
        /// bytes): a flooding sender repeats its packets. A repeat is reported to the
        /// FloodSenderHandler, which disconnects the sender when repeats come too fast.
        /// </summary>
        private bool IsRepeatedPacket(ExtenderId srcId, ushort packetId, CpuCommandType cmd, ICollection<byte> bytes)
        {
            // The packet id and command are laid out in machine byte order, followed by the
            // payload with its sub command. For example, two packets with the same id but a
            // different payload are not repeats.
            byte[] packet = BitConverter.GetBytes(packetId).Concat(BitConverter.GetBytes((ushort)cmd)).Concat(bytes).ToArray();
            byte[] previous = null;
            // The first packet from a sender takes the add path, so previous stays null and the
            // check is false. Under contention the update delegate may run more than once;
            // previous then holds the value of its last run.
            _lastPackets.AddOrUpdate(srcId.Value, packet, (id, last) =>
            {
                previous = last;
                return packet;
            });
            return previous != null && previous.SequenceEqual(packet);
        }

        private static T Parse<T>(ExtenderId srcId, ICollection<byte> bytes) where T : BaseControlProtocolCommand
        {
            return BaseControlProtocolCommand.Deserialize<T>(srcId, bytes);
        }

        private bool HandleResponse(ResponseSubCommandType sub, ICollection<byte> bytes, ExtenderId srcId)
        {
            // Status replies are handled even from unknown senders, since they are what creates
            // extenders.
            if (sub == ResponseSubCommandType.Status)
            {
                HandleStatus(Parse<ResponseStatusCommand>(srcId, bytes), srcId);
                return true;
            }

            BaseKvmExtender ext = GetKnownExtender(srcId);
            if (ext == null)
            {
                // Any other reply from an unknown sender is not claimed and goes to the next
                // handler.
                return false;
            }
            switch (sub)
            {
                case ResponseSubCommandType.SettingsStatus:
                    // Null when the extender belongs to none of the four families with a layout.
                    // The reply is then dropped but still counted as handled.
                    ISettingsStatus status = ParseSettingsStatus(ext, srcId, bytes);
                    if (status != null)
                    {
                        ext.HandleResponse(status);
                    }
                    break;
                case ResponseSubCommandType.SetRequest:
                    ext.HandleResponse(Parse<ResponseSetRequestCommand>(srcId, bytes));
                    break;
                case ResponseSubCommandType.GetRequestDestination:
                    ext.HandleResponse(Parse<ResponseGetRequestDestinationCommand>(srcId, bytes));
                    break;
                case ResponseSubCommandType.GetRequestRegister:
                    ext.HandleResponse(Parse<ResponseGetRequestRegisterCommand>(srcId, bytes));
                    break;
                case ResponseSubCommandType.Login:
                    ext.HandleResponse(Parse<ResponseSetRequestLoginCommand>(srcId, bytes));
                    break;
                case ResponseSubCommandType.GetRequestSetting:
                    ext.HandleResponse(Parse<ResponseGetRequestSetting>(srcId, bytes));
                    break;
                case ResponseSubCommandType.GetRequestMvcSetup:
                    ext.HandleResponse(Parse<ResponseGetRequestMvcSetup>(srcId, bytes));
                    break;
                case ResponseSubCommandType.GetRequestMgsSetup:
                    ext.HandleResponse(Parse<ResponseGetRequestMgsSetup>(srcId, bytes));
                    break;
                case ResponseSubCommandType.GetRequestPreview:
                    ext.HandleResponse(Parse<ResponseGetRequestPreview>(srcId, bytes));
                    break;
                case ResponseSubCommandType.GetResponseVsfSetup:
                    ext.HandleResponse(Parse<ResponseGetRequestVsfSetup>(srcId, bytes));
                    break;
                default:
                    // Sub commands not listed are left to other handlers.
                    return false;
            }
            return true;
        }

        /// <summary>
        /// A status reply: the extender is found, or created as the family its hardware word names;
        /// a new one is associated when ExtenderAutoAdd is set.
        /// </summary>
        private void HandleStatus(ResponseStatusCommand cmd, ExtenderId srcId)
        {
            uint hardware = cmd.Record.Hardware;
            BaseKvmExtender ext;
            bool created = false;
            // The lookup and the create run under one lock, so a second status from the same new
            // id finds the first object.
            lock (_createLock)
            {
                ext = GetKnownExtender(srcId);
                if (ext == null)
                {
                    Type type = GetExtenderType(hardware, cmd.Record.IsRemote);
                    if (type == null)
                    {
                        _logger.Warn("Status from " + srcId + " with unknown hardware " + hardware.ToString("X8"));
                        // An unknown hardware word creates nothing, and the reply is dropped.
                        return;
                    }
                    ext = Create(type, srcId, cmd.Record.IsRemote, true, hardware);
                    created = true;
                }
            }

            // Only a newly created extender is associated here. A known but unassociated one stays
            // that way on later replies, and with ExtenderAutoAdd off a new one stays only in
            // AllExtenders.
            if (created && GlobalSettings.Current.ExtenderAutoAdd)
            {
                Associate(ext);
            }
            // Every status reply, from a new or a known extender, is passed to the extender, which
            // updates its state from the record.
            ext.HandleResponse(cmd);
        }

        /// <summary>
        /// The settings status in the layout of the extender's family.
        /// </summary>
        private static ISettingsStatus ParseSettingsStatus(BaseKvmExtender ext, ExtenderId srcId, ICollection<byte> bytes)
        {
            // Cases are tried top down, and the first base class the extender derives from picks
            // the layout.
            switch (ext)
            {
                case BaseMXKvmExtender _:
                    return Parse<ResponseGetRequestSettingsStatusMX>(srcId, bytes);
                case BaseMCSCKvmExtender _:
                    return Parse<ResponseGetRequestSettingsStatusMCSC>(srcId, bytes);
                case BaseUVXKvmExtender _:
                    return Parse<ResponseGetRequestSettingsStatusUVX>(srcId, bytes);
                case BaseFlexKvmExtender _:
                    return Parse<ResponseGetRequestSettingsStatusFlexLine>(srcId, bytes);
                default:
                    return null;
            }
        }

        /// <summary>
        /// An inform request goes to its extender's handler and to OnInformRequest. The local
        /// update replies are left to the updaters, and the discover request is offered to them
        /// too.
        /// </summary>
        private bool HandleInformRequest(InformRequestSubCommandType sub, ICollection<byte> bytes, IPAddress srcIp, ExtenderId srcId)
        {
            if (sub == InformRequestSubCommandType.LOCAL_UPDATE)
            {
                // Returning false leaves local update replies to the updaters.
                return false;
            }

            // May be null. Each case still parses the request; the handler call is skipped and no
            // event is raised.
            BaseKvmExtender ext = GetKnownExtender(srcId);
            InformRequestBaseCommand request;
            switch (sub)
            {
                case InformRequestSubCommandType.StatusChange:
                    var statusChange = Parse<InformRequestStatusChangeCommand>(srcId, bytes);
                    ext?.Handle_InformRequest_StatusChange(statusChange, srcIp);
                    request = statusChange;
                    break;
                case InformRequestSubCommandType.SettingChange:
                    var settingChange = Parse<InformRequestSettingChangedCommand>(srcId, bytes);
                    ext?.Handle_InformRequest_SettingChange(settingChange, srcIp);
                    request = settingChange;
                    break;
                case InformRequestSubCommandType.ACTION_NOTIFY:
                    var actionNotify = Parse<InformRequestActionNotifyCommand>(srcId, bytes);
                    ext?.Handle_InformRequest_ActionNotify(actionNotify, srcIp);
                    request = actionNotify;
                    break;
                case InformRequestSubCommandType.MessageFromExtender:
                    var message = Parse<InformRequestMessageFromExtenderCommand>(srcId, bytes);
                    ext?.Handle_InformRequest_MessageFromExtender(message, srcIp);
                    request = message;
                    break;
                case InformRequestSubCommandType.Logout:
                    var logout = Parse<InformRequestLogoutCommand>(srcId, bytes);
                    ext?.Handle_InformRequest_Logout(logout, srcIp);
                    request = logout;
                    break;
                case InformRequestSubCommandType.GetDeviceList:
                    var deviceList = Parse<InformRequestGetDeviceListCommand>(srcId, bytes);
                    ext?.Handle_InformRequest_GetDeviceList(deviceList, srcIp);
                    request = deviceList;
                    break;
                case InformRequestSubCommandType.DeviceSelect:
                    var deviceSelect = Parse<InformRequestDeviceSelectCommand>(srcId, bytes);
                    ext?.Handle_InformRequest_DeviceSelect(deviceSelect, srcIp);
                    request = deviceSelect;
                    break;
                case InformRequestSubCommandType.FavouriteSelect:
                    var favouriteSelect = Parse<InformRequestFavouriteSelectCommand>(srcId, bytes);
                    ext?.Handle_InformRequest_FavouriteSelect(favouriteSelect, srcIp);
                    request = favouriteSelect;
                    break;
                case InformRequestSubCommandType.SetFavourite:
                    var setFavourite = Parse<InformRequestSetFavouriteCommand>(srcId, bytes);
                    ext?.Handle_InformRequest_SetFavourite(setFavourite, srcIp);
                    request = setFavourite;
                    break;
                case InformRequestSubCommandType.GetUserList:
                    var userList = Parse<InformRequestGetUserListCommand>(srcId, bytes);
                    ext?.Handle_InformRequest_GetUserList(userList, srcIp);
                    request = userList;
                    break;
                case InformRequestSubCommandType.UserSellected:
                    var userSelect = Parse<InformRequestUserSelectCommand>(srcId, bytes);
                    ext?.Handle_InformRequest_UserSelect(userSelect, srcIp);
                    request = userSelect;
                    break;
                case InformRequestSubCommandType.SendMessage:
                    var sendMessage = Parse<InformRequestSendMessageCommand>(srcId, bytes);
                    ext?.Handle_InformRequest_SendMessage(sendMessage, srcIp);
                    request = sendMessage;
                    break;
                case InformRequestSubCommandType.GetShareList:
                    var shareList = Parse<InformRequestGetShareListCommand>(srcId, bytes);
                    ext?.Handle_InformRequest_GetShareList(shareList, srcIp);
                    request = shareList;
                    break;
                case InformRequestSubCommandType.ShareSelect:
                    var shareSelect = Parse<InformRequestShareSelectCommand>(srcId, bytes);
                    ext?.Handle_InformRequest_ShareSelect(shareSelect, srcIp);
                    request = shareSelect;
                    break;
                case InformRequestSubCommandType.VSFSelect:
                    var vsfSelect = Parse<InformRequestVsfSelectCommand>(srcId, bytes);
                    ext?.Handle_InformRequest_VsfSelect(vsfSelect, srcIp);
                    request = vsfSelect;
                    break;
                case InformRequestSubCommandType.VsfSaveScenario:
                    var vsfSave = Parse<InformRequestVsfSaveScenarioCommand>(srcId, bytes);
                    ext?.Handle_InformRequest_VsfSaveScenario(vsfSave, srcIp);
                    request = vsfSave;
                    break;
                case InformRequestSubCommandType.VsfLoadScenario:
                    var vsfLoad = Parse<InformRequestVsfLoadScenarioCommand>(srcId, bytes);
                    ext?.Handle_InformRequest_VsfLoadScenario(vsfLoad, srcIp);
                    request = vsfLoad;
                    break;
                case InformRequestSubCommandType.EDID:
                    var edid = Parse<InformRequestEDIDCommand>(srcId, bytes);
                    ext?.Handle_InformRequest_EDID(edid, srcIp);
                    request = edid;
                    break;
                case InformRequestSubCommandType.Discover:
                    var discover = Parse<InformRequestDiscoverCommand>(srcId, bytes);
                    if (ext != null)
                    {
                        ext.Handle_InformRequest_Discover(discover, srcIp);
                    }
                    else
                    {
                        // A new extender: its status reply brings it in.
                        KvmProtocol.SendbyAddress(srcIp, KvmProtocol.S_UVXCommandFactory.MakeGetRequestStatusCommand());
                    }
                    request = discover;
                    break;
                default:
                    // Other sub commands are parsed only as the base type, which goes to
                    // OnInformRequest without an extender handler.
                    request = Parse<InformRequestBaseCommand>(srcId, bytes);
                    break;
            }

            if (ext != null)
            {
                // Raised only for known extenders, after their own handler has run.
                OnInformRequest?.Invoke(ext, request);
            }
            // Discover is reported as not handled so the updaters get it as well; every other
            // request is claimed here.
            return sub != InformRequestSubCommandType.Discover;
        }

        #endregion
    }
}
