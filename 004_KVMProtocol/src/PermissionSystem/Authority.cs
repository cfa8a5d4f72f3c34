/*
 * Keeps one static registry for every user and group. The registry enforces case-insensitive name
 * uniqueness and hands out automatic ids, and GetUsers, GetGroups and the Group lookups read from
 * it, so Restart and RemoveAuthority change what they return. Each authority also holds its
 * permitted extenders as live objects. Its permitted extender groups are kept only as ID records
 * and are matched against ExtenderGroup's list each time AllowedExtenderGroups is read.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;
using System.Reflection;
using System.Xml.Serialization;
using KVM.Protocol.Classes;
using KVM.Protocol.Classes.Extender;
using KVM.Protocol.Classes.Serialization;
using log4net;
using Newtonsoft.Json;

namespace KVM.Protocol.PermissionSystem
{
    public abstract class Authority
    {
        private static readonly ILog _logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Static and shared by all subclasses. Constructors append to it, and the name check and
        /// id auto-assignment read it.
        /// </summary>
        protected static List<Authority> _knownAuthorities = new List<Authority>();

        public int Id { get; set; }
        public string Name { get; set; }
        public bool ViewOnly { get; set; }

        protected List<IKvmExtender> _allowedExtenders = new List<IKvmExtender>();

        private ObservableCollection<SerializationExtender> _serializedAllowedExtenders = new ObservableCollection<SerializationExtender>();
        private ObservableCollection<SerializationExtenderGroup> _serializedAllowedExtenderGroups = new ObservableCollection<SerializationExtenderGroup>();
        
        [XmlIgnore]
        [JsonIgnore]
        public Dictionary<IKvmExtender, ExtenderChannelPermission> ChannelPerissions;

        /// <summary>
        /// The name check is case-insensitive, so "Admins" clashes with "admins", and a null name
        /// skips it. The id is set before this object is added, so auto-assignment does not count
        /// it.
        /// </summary>
        protected Authority(int id, string name, bool viewOnly)
        {
            if (name != null && _knownAuthorities.Count(x => x.Name.ToLower().Equals(name.ToLower())) > 0)
            {
                _logger.Error("User or Group with name: " + name + " already exists");
                throw new ArgumentException("User or Group with name: " + name + " already exists", "name");
            }

            SetId(id);
            Name = name;
            ViewOnly = viewOnly;

            _knownAuthorities.Add(this);
        }

        [XmlIgnore]
        [JsonIgnore]
        public List<IKvmExtender> AllowedExtenders
        {
            get { return _allowedExtenders; }
            set
            {
                _allowedExtenders = value;
            }
        }

        /// <summary>
        /// Assigns no id or name and registers nothing. It only hooks the handler that turns
        /// records added to the serialized extender list into live extenders; objects built through
        /// the (id, name, viewOnly) constructor don't get this handler.
        /// </summary>
        protected Authority()
        {
            _serializedAllowedExtenders.CollectionChanged += _serializedAllowedExtenders_CollectionChanged;
        }

        /// <summary>
        /// Objects built before the call keep working, but the lookups, the name check and id
        /// assignment no longer see them.
        /// </summary>
        public static void Restart()
        {
            _knownAuthorities = new List<Authority>();
        }

        /// <summary>
        /// Handles only Add actions, so removals and resets leave _allowedExtenders unchanged. An
        /// ID the extender manager can't resolve is logged and skipped.
        /// </summary>
        private void _serializedAllowedExtenders_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if(e.Action == NotifyCollectionChangedAction.Add)
            {
                foreach (SerializationExtender newItem in e.NewItems)
                {
                    //is the extender already in there?
                    if (!_allowedExtenders.Any(ext => ext.ExtenderID.Value == newItem.ID))
                    {
                        var kvmExt = KvmProtocol.ExtenderManager.GetAssociatedExtender(newItem.ID);
                        if (kvmExt == null)
                        {
                            _logger.Warn("Extender cannot be found -> will not be added to list.");
                            continue;
                        }
                        _allowedExtenders.Add(kvmExt);
                    }
                }
            }
        }

        /// <summary>
        /// An id of 0 means one more than the highest registered id, or 1 when none exist; with ids
        /// 1, 2 and 7 registered the new one gets 8. An explicit id is not checked for duplicates.
        /// </summary>
        private void SetId(int id)
        {
            if (id == 0)
            {
                Id = 1;

                if (_knownAuthorities.Count > 0)
                    Id = _knownAuthorities.Max(x => x.Id) + 1;
            }
            else
                Id = id;
        }




        /// <summary>
        /// Frees the name for reuse, and if this held the highest id, lets the next auto-assigned
        /// id repeat it.
        /// </summary>
        public static void RemoveAuthority(Authority auth)
        {
            _knownAuthorities.Remove(auth);
        }


        public static List<User> GetUsers()
        {
            return _knownAuthorities.OfType<User>().ToList();
        }

        public static List<Group> GetGroups()
        {
            return _knownAuthorities.OfType<Group>().ToList();
        }

        /// <summary>
        /// These are ids 1 and 2, which GetAdminsGroup and GetUsersGroup look up. Throws
        /// ArgumentException if either name is already registered.
        /// </summary>
        public static void InitDefaultGroups()
        {
            new Group(1, "admins", false);
            new Group(2, "users", false);
        }


        /// <summary>
        /// Returns the live list, so changes to it change this authority's permissions.
        /// </summary>
        public virtual List<IKvmExtender> GetAllAllowedExtenders()
        {
            return AllowedExtenders;
        }

        /// <summary>
        /// Duplicates are detected by id value, not by reference.
        /// </summary>
        public bool AddAllowedExtender(BaseKvmExtender extender)
        {
            if (AllowedExtenders.Any(ext => ext.ExtenderID.Value == extender.ExtenderID.Value))
                return false;

            AllowedExtenders.Add(extender);

            return true;
        }

        public bool RemoveAllowedExtender(BaseKvmExtender extender)
        {
            if (!AllowedExtenders.Any(ext => ext.ExtenderID.Value == extender.ExtenderID.Value))
                return false;

            AllowedExtenders.Remove(extender);

            return true;
        }    

        /// <summary>
        /// The IDs of the extender groups this authority may use. The groups themselves are
        /// looked up when asked for, so the IDs hold while the groups are loaded or replaced.
        /// </summary>
        public ObservableCollection<SerializationExtenderGroup> SerializedAllowedExtenderGroups
        {
            get { return _serializedAllowedExtenderGroups; }
        }

        [XmlIgnore]
        [JsonIgnore]
        public List<ExtenderGroup> AllowedExtenderGroups
        {
            // Rebuilt on every read. It keeps each loaded group whose ID has a record here, in
            // GetAllExtenderGroups order, and records with no loaded group are left out.
            get { return ExtenderGroup.GetAllExtenderGroups().Where(eg => _serializedAllowedExtenderGroups.Any(seg => seg.ID == eg.ID)).ToList(); }
        }

        /// <summary>
        /// Stores only the group's ID; returns false if that ID is already recorded.
        /// </summary>
        public bool AddAllowedExtenderGroup(ExtenderGroup extenderGroup)
        {
            if (_serializedAllowedExtenderGroups.Any(seg => seg.ID == extenderGroup.ID))
                return false;

            _serializedAllowedExtenderGroups.Add(new SerializationExtenderGroup { ID = extenderGroup.ID });

            return true;
        }

        public bool RemoveAllowedExtenderGroup(ExtenderGroup extenderGroup)
        {
            var toRemove = _serializedAllowedExtenderGroups.FirstOrDefault(seg => seg.ID == extenderGroup.ID);
            if (toRemove == null)
                return false;

            _serializedAllowedExtenderGroups.Remove(toRemove);

            return true;
        }
    }
}
