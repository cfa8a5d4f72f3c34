/*
 * Holds a named group of extenders with an alignment value, kept in list order. The list order
 * drives SplitHeadMaster and the one-based position from GetExtenderIndex, while GetMaster instead
 * picks by each member's multihead group index. DisconnectAllConnections walks the members and
 * tears down their connections, and nested serializable classes describe the group's stored form.
 */
using KVM.Protocol.Classes.Extender;
using System;
using System.Collections.Generic;
using System.Linq;

namespace KVM.Protocol.Classes
{
    public class SplitHeadGroup
    {
        #region Add a Log for the class

        /// <summary>
        /// Static logger shared by all instances, named after the declaring type found by
        /// reflection.
        /// </summary>
        private static readonly log4net.ILog _logger = log4net.LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        #endregion Add a Log for the class

        #region Ctor

        public SplitHeadGroup(Guid id, string name, int alignment)
        {
            this.id = id;
            this.name = name;
            this.alignment = alignment;
            // Starts empty, so SplitHeadMaster and GetMaster both return null until a member is
            // added.
            this.extenders = new List<IKvmExtender>();
        }

        #endregion Ctor

        #region Fields

        private Guid id;
        private string name;
        private int alignment;
        private List<IKvmExtender> extenders;

        #endregion Fields

        #region Properties

        public Guid ID { get => id; set => id = value; }
        public string Name { get => name; set => name = value; }
        public int Alignment { get => alignment; set => alignment = value; }
        public List<IKvmExtender> Extenders { get => extenders; set => extenders = value; }

        /// <summary>
        /// Returns the first extender of the group, or null if the group is empty.
        /// </summary>
        public IKvmExtender SplitHeadMaster { get => extenders.FirstOrDefault(); }

        #endregion Properties

        #region Public Methods

        /// <summary>
        /// Adds a member to the split head group if it is not already contained.
        /// </summary>
        /// <param name="extender">Extender to be added</param>
        public void AddSplitHeadMember(IKvmExtender extender)
        {
            // Contains uses the extender's equality, so an extender equal to an existing member is
            // not added again.
            if (!extenders.Contains(extender))
            {
                extenders.Add(extender);
            }
        }

        /// <summary>
        /// Returns the member with the lowest MultiheadGroupIndex; on a tie the earlier member in
        /// the list wins. Only indexes below 99 qualify, so members with indexes 3, 1, 1 yield the
        /// second, while an empty group or one whose indexes are all 99 or more yields null.
        /// </summary>
        public IKvmExtender GetMaster()
        {
            IKvmExtender result = null;
            int actMinIndex = 99;
            foreach (var item in extenders)
            {
                if (actMinIndex > item.MultiheadGroupIndex)
                {
                    result = item;
                    actMinIndex = item.MultiheadGroupIndex;
                }
            }
            return result;
        }


        /// <summary>
        /// Gives the one-based list position, e.g. 1 for the first member; an extender not in the
        /// group gives 0 because IndexOf returns -1.
        /// </summary>
        internal int GetExtenderIndex(IKvmExtender kvmExtender)
        {
            return extenders.IndexOf(kvmExtender) + 1;
        }

        /// <summary>
        /// OfType drops null entries and ToList builds a new list, so changing the result leaves
        /// the group's list unchanged.
        /// </summary>
        public IList<IKvmExtender> GetActualExtenders()
        {
            return extenders.OfType<IKvmExtender>().ToList();
        }

        /// <summary>
        /// Remote members are disconnected directly; for local members only the passive extenders
        /// of their multicast group are disconnected, and local members without a group or passive
        /// list are left alone.
        /// </summary>
        public void DisconnectAllConnections()
        {
            // Counting down keeps the indexes still to be visited valid should a disconnect remove
            // entries from the list.
            for (int i = Extenders.Count - 1; i >= 0; i--)
            {
                if (Extenders[i].IsRemote == false)
                {
                    if (Extenders[i].MulticastGroup != null)
                    {
                        var passiveExtenders = Extenders[i].MulticastGroup.PassiveExtenders;
                        if (passiveExtenders != null)
                        {
                            for (int o = passiveExtenders.Count - 1; o >= 0; o--)
                            {
                                passiveExtenders[o].Disconnect(true, true);
                            }
                        }
                    }
                }
                else
                {
                    Extenders[i].Disconnect(true, true);
                }

            }
        }

        #endregion Public Methods

        #region Implement Serialization

        /// <summary>
        /// Serializable form of a group, holding its ID, name, group type, static partner ID and
        /// member records.
        /// </summary>
        [Serializable]
        public class Serial_SplitheadGroup
        {
            public Guid ID { get; set; }
            public string Name { get; set; }
            public int GroupType { get; set; }
            /// <summary>
            /// ID of split head group, which this group is statically connected.
            /// </summary>
            public Guid StaticPartnerID { get; set; }
            public List<Serial_SplitheadGroupExtender> Extenders { get; set; }
        }

        public class Serial_SplitheadGroupExtender : Serialization.SerializationExtender
        {
            public int Index;
        }
        #endregion Implement Serialization
    }

}
