/*
 * Keeps a process-wide registry of multihead groups and mirrors them to the database through
 * SwitchingManagerContext. Each group is a set of KVM extenders identified by a 1-based position.
 * LoadAllFromDatabase rebuilds the groups and attaches the extenders that the extender manager
 * finds. Add, Delete and AddOrUpdateDatabase change the registry and the stored rows together.
 * Connection and static-partner methods pair the extenders of two groups by their
 * MultiheadGroupIndex, so equal positions form the links. StaticPartner resolves the stored
 * partner ID through the same registry.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Xml.Serialization;
using Database;
using Database.Model;
using KVM.Protocol.Classes.Extender;
using KVM.Protocol.Classes.Serialization;
using KVM.Protocol.EnumCollection;
using KVM.Protocol.Interfaces;
using Microsoft.EntityFrameworkCore;
using Newtonsoft.Json;
using log4net;
using System.Reflection;


namespace KVM.Protocol.Classes
{
    public class MultiheadGroup : IExtenderObject, IDisplayNameObject, IStaticPartnerEnabledObject
    {
        private static readonly ILog _logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        /// <summary>
        /// Shared by all instances and static methods; lookups by ID or extender address only see
        /// groups that were loaded or added here.
        /// </summary>
        private static List<MultiheadGroup> s_multiheadGroups = new List<MultiheadGroup>();
        private MultiheadGroupType _type;

        /// <summary>
        /// A new group starts with an empty ID and the Remote type until a caller assigns real
        /// values.
        /// </summary>
        public MultiheadGroup()
        {
            ID = Guid.Empty;
            Type = MultiheadGroupType.Remote;
            Extenders = new List<IKvmExtender>();
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// CallerMemberName fills in the name when it is omitted. The static-partner methods pass
        /// "StaticPartner" explicitly because that value is derived from
        /// StaticPartnerMultiheadGroupID.
        /// </summary>
        public void OnPropertyChanged([System.Runtime.CompilerServices.CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        public Guid ID { get; set; }
        public string Name { get; set; }
        public int Alignment { get; set; }

        public MultiheadGroupType Type
        {
            get => _type;
            set => _type = value;
        }

        /// <summary>
        /// Null when no localization provider is set.
        /// </summary>
        public string TypeUI => KvmProtocol.LocalizationProvider?.GetEnumResourceString(_type);
        public Guid StaticPartnerMultiheadGroupID { get; set; }

        [XmlIgnore] [JsonIgnore]
        public List<IKvmExtender> Extenders { get; set; }

        [XmlIgnore] public int ExtenderCount => Extenders.Count;
        [XmlIgnore] public string DisplayName => Name;

        /// <summary>
        /// An empty Guid means no static partner is assigned.
        /// </summary>
        [XmlIgnore] public bool IsStaticPartnerMode => StaticPartnerMultiheadGroupID != Guid.Empty;

        /// <summary>
        /// Resolved on every read by searching the registry; null when no registered group has the
        /// stored ID.
        /// </summary>
        [XmlIgnore] [JsonIgnore]
        public IStaticPartnerEnabledObject StaticPartner => GetMultiHeadGroupByID(StaticPartnerMultiheadGroupID);

        public object GetAddressForStaticPartner()
        {
            return ID;
        }

        /// <summary>
        /// Only a MultiheadGroup partner is accepted; any other type is ignored without changing
        /// state. Each extender here is paired with the partner's extender at the same
        /// MultiheadGroupIndex, and extenders with no counterpart keep their previous partner.
        /// Example: indices 1, 2, 3 against a partner with 1, 2 pair 1-1 and 2-2 and leave 3
        /// unchanged.
        /// </summary>
        public void SetStaticPartner(IStaticPartnerEnabledObject staticPartnerObject)
        {
            if (staticPartnerObject is MultiheadGroup)
            {
                MultiheadGroup staticPartnerMulitheadGroup = (MultiheadGroup)staticPartnerObject;
                IList<IKvmExtender> current = GetActualExtenders();
                IList<IKvmExtender> newStaticPartners = staticPartnerMulitheadGroup.GetActualExtenders();
                foreach (IKvmExtender desExtender in current)
                {
                    IKvmExtender partner = newStaticPartners.FirstOrDefault(eg =>
                        eg.MultiheadGroupIndex == desExtender.MultiheadGroupIndex);
                    if (partner != null)
                        desExtender.SetStaticPartner(partner);
                }

                // GetAddressForStaticPartner returns the group's Guid boxed as object, so the
                // unboxing cast holds for MultiheadGroup partners.
                StaticPartnerMultiheadGroupID = (Guid) staticPartnerObject.GetAddressForStaticPartner();
                OnPropertyChanged("StaticPartner");
            }
        }

        /// <summary>
        /// Clears the partner on every member, not only on those paired by SetStaticPartner, then
        /// marks the group as having no partner.
        /// </summary>
        public void ResetStaticPartner()
        {
            foreach (IKvmExtender ext in GetActualExtenders())
            {
                ext.ResetStaticPartner();
            }

            StaticPartnerMultiheadGroupID = Guid.Empty;
            OnPropertyChanged("StaticPartner");
        }

        /// <summary>
        /// Returns the registry list itself, so changes made by callers affect every later lookup.
        /// </summary>
        public static List<MultiheadGroup> GetAllMultiHeadGroups()
        {
            return s_multiheadGroups;
        }

        public static MultiheadGroup GetMultiHeadGroupByID(Guid id)
        {
            return GetAllMultiHeadGroups().FirstOrDefault(mhg => mhg.ID == id);
        }

        /// <summary>
        /// Returns the first registered group holding an extender whose ExtenderID value equals the
        /// address, or null.
        /// </summary>
        public static MultiheadGroup GetMultiHeadGroupByExtenderAddress(ulong address)
        {
            foreach (MultiheadGroup mhg in GetAllMultiHeadGroups())
            {
                foreach (IKvmExtender ext in mhg.Extenders)
                {
                    if (ext.ExtenderID.Value == address)
                    {
                        return mhg;
                    }
                }
            }
            return null;
        }

        #region Serialization / Database Loading

        /// <summary>
        /// GroupType carries the group type as an integer.
        /// </summary>
        [Serializable]
        public class Serial_MultiheadGroup
        {
            public Guid ID { get; set; }
            public string Name { get; set; }
            public int GroupType { get; set; }
            public Guid StaticPartnerID { get; set; }
            public List<Serial_MultiheadGroupExtender> Extenders { get; set; }
        }

        public class Serial_MultiheadGroupExtender : SerializationExtender
        {
            public int Index;
        }

        /// <summary>
        /// Disconnect branches on this: Remote groups run the disconnect logic on every member,
        /// Local groups disconnect single remote extenders or the passive extenders of their
        /// multicast groups.
        /// </summary>
        public enum MultiheadGroupType
        {
            Remote = 1,
            Local = 2
        }

        /// <summary>
        /// Reads every group with its extender index rows eagerly loaded and rebuilds each one.
        /// Each stored extender and position is handed to SetMultiheadGroup. Groups are appended to
        /// the registry as they are built and are also returned.
        /// </summary>
        public static List<MultiheadGroup> LoadAllFromDatabase()
        {
            using (SwitchingManagerContext dbContext = new SwitchingManagerContext())
            {
                List<Database.Model.MultiheadGroup> allMultiheadGroups = dbContext.MultiheadGroups.Include(extenderIndices => extenderIndices.ExtenderIndices).ToList();
                List<MultiheadGroup> output = new List<MultiheadGroup>();
                foreach (Database.Model.MultiheadGroup model in allMultiheadGroups)
                {
                    MultiheadGroup multiheadGroup = new MultiheadGroup()
                    {
                        ID = model.Guid,
                        Name = model.Name,
                        Type = model.Type,
                        Alignment = model.Alignment
                    };

                    foreach (ExtenderIndex extenderIndex in model.ExtenderIndices)
                    {
                        BaseKvmExtender baseKvmExtender =
                            KvmProtocol.ExtenderManager.GetAssociatedExtender(extenderIndex.ExtenderId);
                        // Extenders the manager does not know are logged and skipped; the group is
                        // still registered, possibly with fewer members.
                        if (baseKvmExtender != null)
                        {
                            baseKvmExtender.SetMultiheadGroup(multiheadGroup, extenderIndex.Index);
                        }
                        else
                        {
                            _logger.Info("Extender with the id " + extenderIndex.ExtenderId +
                                             " is missing and cannot be added to the Multihead group " + model.Name);
                        }
                    }

                    s_multiheadGroups.Add(multiheadGroup);
                    output.Add(multiheadGroup);
                }

                return output;
            }
        }

        /// <summary>
        /// Loads all groups and then filters by ID in memory. Index rows are removed explicitly
        /// before the group row. The registry is not touched. SaveChanges runs even when no row
        /// matched, and then has nothing to write.
        /// </summary>
        public static void DeleteFromDatabase(MultiheadGroup multiheadGroup)
        {
            using (SwitchingManagerContext dbContext = new SwitchingManagerContext())
            {
                Database.Model.MultiheadGroup multiheadGroupModel = dbContext.MultiheadGroups
                    .Include(extenderIndices => extenderIndices.ExtenderIndices)
                    .ToList()
                    .FirstOrDefault(x => x.Guid == multiheadGroup.ID);
                if (multiheadGroupModel != null)
                {
                    foreach (ExtenderIndex extenderIndex in multiheadGroupModel.ExtenderIndices)
                    {
                        dbContext.ExtenderIndexes.Remove(extenderIndex);
                    }

                    dbContext.MultiheadGroups.Remove(multiheadGroupModel);
                }

                dbContext.SaveChanges();
            }
        }
        /// <summary>
        /// Removes only the first index row of this group whose ExtenderId, as a string, equals the
        /// extender's Id. The extender stays in the group's in-memory list.
        /// </summary>
        public static void DeleteExtenderIndicesFromDatabase(BaseKvmExtender extender, MultiheadGroup multiheadGroup)
        {
            using (SwitchingManagerContext dbContext = new SwitchingManagerContext())
            {
                Database.Model.MultiheadGroup multiheadGroupModel = dbContext.MultiheadGroups
                    .Include(extenderIndices => extenderIndices.ExtenderIndices)
                    .ToList()
                    .FirstOrDefault(x => x.Guid == multiheadGroup.ID);
                if (multiheadGroupModel != null)
                {
                    foreach (ExtenderIndex extenderIndex in multiheadGroupModel.ExtenderIndices)
                    {
                        if (extender.Id == extenderIndex.ExtenderId.ToString())
                        {
                            dbContext.ExtenderIndexes.Remove(extenderIndex);
                            break;
                        }
                    }
                }

                dbContext.SaveChanges();
            }
        }
        /// <summary>
        /// Detaches every stored extender from its group in memory and empties the registry.
        /// Nothing is saved, so the database rows remain and LoadAllFromDatabase would rebuild the
        /// groups from them.
        /// </summary>
        public static void ClearAllConfigurations()
        {
            using (SwitchingManagerContext dbContext = new SwitchingManagerContext())
            {
                List<Database.Model.MultiheadGroup> allMultiheadGroups = dbContext.MultiheadGroups.Include(extenderIndices => extenderIndices.ExtenderIndices).ToList();
                foreach (Database.Model.MultiheadGroup model in allMultiheadGroups)
                {
                    foreach (ExtenderIndex extenderIndex in model.ExtenderIndices)
                    {
                        BaseKvmExtender baseKvmExtender = KvmProtocol.ExtenderManager.GetAssociatedExtender(extenderIndex.ExtenderId);
                        if (baseKvmExtender != null)
                        {
                            baseKvmExtender.RemoveFromMultiheadGroup();
                        }
                    }
                }

                s_multiheadGroups.Clear();
            }
        }

        /// <summary>
        /// Works as a replace: DeleteFromDatabase removes an existing row with this ID and commits
        /// in its own context, then a fresh row with new index rows is inserted.
        /// </summary>
        public static void AddOrUpdateDatabase(MultiheadGroup multiheadGroup)
        {
            using (SwitchingManagerContext dbContext = new SwitchingManagerContext())
            {
                Database.Model.MultiheadGroup dbMultiheadGroup =
                    dbContext.MultiheadGroups.FirstOrDefault(x => x.Guid == multiheadGroup.ID);
                if (dbMultiheadGroup != null)
                {
                    DeleteFromDatabase(multiheadGroup);
                }

                Database.Model.MultiheadGroup insertMultiheadGroup = new Database.Model.MultiheadGroup()
                {
                    Guid = multiheadGroup.ID,
                    Name = multiheadGroup.Name,
                    Alignment = multiheadGroup.Alignment,
                    Type = multiheadGroup.Type
                };

                // Positions are renumbered from 1 in list order, so three extenders get 1, 2 and 3
                // whatever their earlier indices were. GetActualExtenders returns a copy, so
                // SetMultiheadGroup changing Extenders does not disturb this loop.
                int index = 1;
                foreach (IKvmExtender extender in multiheadGroup.GetActualExtenders())
                {
                    extender.SetMultiheadGroup(multiheadGroup, index);

                    // The stored Index is read back from MultiheadGroupIndex after
                    // SetMultiheadGroup has run.
                    ExtenderIndex extenderIndex = new ExtenderIndex()
                    {
                        ExtenderId = extender.ExtenderID.Value,
                        Index = extender.MultiheadGroupIndex
                    };

                    insertMultiheadGroup.ExtenderIndices.Add(extenderIndex);
                    index++;
                }

                dbContext.MultiheadGroups.Add(insertMultiheadGroup);
                dbContext.SaveChanges();
            }
        }

        /// <summary>
        /// A group whose ID is already registered is ignored; it is neither replaced nor saved.
        /// </summary>
        public static void Add(MultiheadGroup selectedMultiheadGroupModel)
        {
            MultiheadGroup mhg = s_multiheadGroups.FirstOrDefault(eg => eg.ID == selectedMultiheadGroupModel.ID);
            if (mhg == null)
            {
                s_multiheadGroups.Add(selectedMultiheadGroupModel);
                AddOrUpdateDatabase(selectedMultiheadGroupModel);
            }
        }

        /// <summary>
        /// Removes the group from the registry and deletes its rows only when its ID is registered.
        /// </summary>
        public static void Delete(MultiheadGroup toDelete)
        {
            MultiheadGroup mhg = s_multiheadGroups.FirstOrDefault(eg => eg.ID == toDelete.ID);
            if (mhg != null)
            {
                s_multiheadGroups.Remove(toDelete);
                DeleteFromDatabase(toDelete);
            }
        }

        #endregion

        /// <summary>
        /// Picks the member with the lowest MultiheadGroupIndex. Because 99 is the starting bound,
        /// only indices below 99 qualify, and an empty group returns null. Ties keep the earlier
        /// list entry. Example: indices 3, 1, 2 select the extender with index 1.
        /// </summary>
        public IKvmExtender GetMaster()
        {
            IKvmExtender master = null;
            int currBestId = 99;
            foreach (IKvmExtender extender in Extenders)
            {
                if (currBestId > extender.MultiheadGroupIndex)
                {
                    master = extender;
                    currBestId = extender.MultiheadGroupIndex;
                }
            }
            return master;
        }

        /// <summary>
        /// Connects each member to the partner extender at the same MultiheadGroupIndex. Positions
        /// without a partner, or where either side is inactive, are skipped. Members must be
        /// BaseKvmExtender instances for the cast.
        /// </summary>
        internal void DoConnect(IExtenderObject multiheadGroupOrExtender)
        {
            List<IKvmExtender> current = Extenders;
            IList<IKvmExtender> partnerList = multiheadGroupOrExtender.GetActualExtenders();
            foreach (IKvmExtender desExtender in current)
            {
                IKvmExtender partner = partnerList.FirstOrDefault(eg =>
                    eg.MultiheadGroupIndex == desExtender.MultiheadGroupIndex);
                if (partner != null && desExtender.Active && partner.Active)
                    ((BaseKvmExtender) desExtender).ConnectExtenderToExtender(partner);
            }
        }

        /// <summary>
        /// Verbindet eine dual Konfiguration mit einem Remote Extender
        /// </summary>
        /// <param name="dualExtender"></param>
        internal void DoConnectToDual(BaseKvmExtender dualExtender)
        {
            // Needs at least two members: the first is linked over the video channel and the
            // second over video 1, both to the same dual extender. The dual extender's flags are
            // set again before each connection because the same object serves both links. A remote
            // dual extender is the target of the calls; otherwise it makes them.
            if (dualExtender.IsRemote)
            {
                // verbinden
                ((BaseKvmExtender)Extenders[0]).ConnectChanelVideo = true;
                ((BaseKvmExtender)Extenders[0]).ConnectChanelVideo1 = false;
                dualExtender.ConnectChanelVideo = true;
                dualExtender.ConnectChanelVideo1 = false;
                ((BaseKvmExtender)Extenders[0]).ConnectExtenderToExtender(dualExtender);
                ((BaseKvmExtender)Extenders[1]).ConnectChanelVideo = false;
                ((BaseKvmExtender)Extenders[1]).ConnectChanelVideo1 = true;
                dualExtender.ConnectChanelVideo = false;
                dualExtender.ConnectChanelVideo1 = true;
                ((BaseKvmExtender)Extenders[1]).ConnectExtenderToExtender(dualExtender);
            }
            else
            {
                // verbinden
                ((BaseKvmExtender)Extenders[0]).ConnectChanelVideo = true;
                ((BaseKvmExtender)Extenders[0]).ConnectChanelVideo1 = false;
                dualExtender.ConnectChanelVideo = true;
                dualExtender.ConnectChanelVideo1 = false;
                dualExtender.ConnectExtenderToExtender((BaseKvmExtender)Extenders[0]);
                ((BaseKvmExtender)Extenders[1]).ConnectChanelVideo = false;
                ((BaseKvmExtender)Extenders[1]).ConnectChanelVideo1 = true;
                dualExtender.ConnectChanelVideo = false;
                dualExtender.ConnectChanelVideo1 = true;
                dualExtender.ConnectExtenderToExtender((BaseKvmExtender)Extenders[1]);
            }
        }

        public void DisconnectAllConnections()
        {
            // Walking backwards leaves the entries still to be visited in place if a Disconnect
            // call removes the current one.
            for (int i = Extenders.Count - 1; i >= 0; i--)
            {
                // Local members end their links through the passive extenders of their multicast
                // group; remote members disconnect themselves.
                if (!Extenders[i].IsRemote)
                {
                    if (Extenders[i].MulticastGroup != null)
                    {
                        List<IKvmExtender> passiveExtenders = Extenders[i].MulticastGroup.PassiveExtenders;
                        if (passiveExtenders != null)
                            for (int j = passiveExtenders.Count - 1; j >= 0; j--)
                            {
                                passiveExtenders[j].Disconnect(true, true);
                            }
                    }
                }
                else
                {
                    Extenders[i].Disconnect(true, true);
                }
            }
        }

        /// <summary>
        /// Disconnect multihead group from partner
        /// </summary>
        /// <param name="remExtender">(Optional) Give a remote Extender of this Extender and only this connection will be canceled</param>
        internal void Disconnect(bool resetLastPartnerExtender, BaseKvmExtender remExtender = null)
        {
            if (Type == MultiheadGroupType.Remote)
            {
                // Iterates a snapshot from ToList, so members leaving Extenders during the call do
                // not break the loop. Each member must be a BaseKvmExtender.
                foreach (BaseKvmExtender desExtender in Extenders.ToList())
                {
                    desExtender.SpezificDisconnectLogic(true, true);
                }
            }
            else
            {
                // Local groups cancel only the given remote extender's connection, or all
                // connections when none is given.
                if (remExtender != null)
                {
                    remExtender.Disconnect(true, true);
                }
                else
                {
                    DisconnectAllConnections();
                }
            }
        }

        /// <summary>
        /// 1-based position in Extenders; an extender not in the list gives 0.
        /// </summary>
        internal int GetExtenderIndex(IKvmExtender kvmExtender)
        {
            return Extenders.IndexOf(kvmExtender) + 1;
        }

        /// <summary>
        /// Returns a new list, so callers may change it freely; OfType also drops null entries.
        /// </summary>
        public IList<IKvmExtender> GetActualExtenders()
        {
            return Extenders.OfType<IKvmExtender>().ToList();
        }

        /// <summary>
        /// Asks every member extender to request its status.
        /// </summary>
        internal void Refresh()
        {
            Extenders.ForEach(ext =>
            {
                ext.RequestStatus();
            });
        }
    }
}
