/*
 * Keeps a process-wide registry of extender groups that form a tree through parent and child
 * links, and each group holds a list of extenders. Setting ParentExtenderGroupObject updates the
 * parent's child list and ParentExtenderGroupID together, and the static add, update and delete
 * methods rely on that setter. Persistence goes through FileSystemStorageHelper. Saving first
 * turns each group's extenders into entries that carry only IDs. When entries are added to
 * SerializedExtenders, the handler attached by the default constructor looks each ID up in the
 * extender manager, and loading then rebuilds the parent objects from the stored parent IDs.
 */
using KVM.Protocol.Classes.Extender;
using KVM.Protocol.Classes.Serialization;
using KVM.Protocol.Interfaces;
using KVM.Utilities;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reflection;
using System.Xml.Serialization;

namespace KVM.Protocol.Classes
{
    /// <summary>
    /// XmlInclude lets XmlSerializer handle the SerializationExtender type used in
    /// SerializedExtenders.
    /// </summary>
    [Serializable]
    [XmlInclude(typeof(SerializationExtender))]
    public class ExtenderGroup : IExtenderObject, IDisplayNameObject, ICloneable
    {
        #region "Static"

        private static readonly log4net.ILog _logger = log4net.LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        /// <summary>
        /// Shared by all static methods and replaced outright by LoadExtenderGroups. Neither
        /// constructor adds a group here; only AddExtenderGroup or a load does.
        /// </summary>
        private static List<ExtenderGroup> s_extenderGroups = new List<ExtenderGroup>();

        /// <summary>
        /// Always returns a new list, so callers can change it without touching the registry,
        /// though the groups in it are shared. Except compares by reference, since no Equals
        /// override is shown, and it also drops duplicates.
        /// </summary>
        public static List<ExtenderGroup> GetAllExtenderGroups(bool onlyRootNodes = false, IEnumerable<ExtenderGroup> groupsToExclude = null)
        {
            IEnumerable<ExtenderGroup> result;
            if (onlyRootNodes)
            {
                result = s_extenderGroups.Where(eg => !eg.ParentExtenderGroupID.HasValue);
            }
            else
            {
                result = s_extenderGroups;
            }

            if (groupsToExclude != null)
            {
                return result.Except(groupsToExclude).ToList();
            }
            else
            {
                return result.ToList();
            }
        }

        /// <summary>
        /// A group whose ID is already registered is ignored, even when it is a different instance
        /// such as a clone. Parent and child links are not touched.
        /// </summary>
        public static void AddExtenderGroup(ExtenderGroup extenderGroup)
        {
            if (!s_extenderGroups.Any(eg => eg.ID == extenderGroup.ID))
            {
                s_extenderGroups.Add(extenderGroup);
            }
        }

        public static void UpdateExtenderGroup(ExtenderGroup extenderGroup)
        {
            for (int i = 0; i < s_extenderGroups.Count; i++)
            {
                // Replaces every entry whose ID matches; the parent's child list and the children
                // take the new instance too, and a parent it left drops the old one.
                if (s_extenderGroups[i].ID == extenderGroup.ID)
                {
                    // The old instance is kept so it can be found in the child lists that still
                    // refer to it.
                    var replaced = s_extenderGroups[i];
                    s_extenderGroups[i] = extenderGroup;
                    var siblings = extenderGroup.ParentExtenderGroupObject?.ChildExtenderGroups;
                    if (siblings != null && siblings.Contains(replaced))
                    {
                        siblings[siblings.IndexOf(replaced)] = extenderGroup;
                    }
                    // Moved to another parent (or to the top): the old parent loses it.
                    if (replaced.ParentExtenderGroupObject != extenderGroup.ParentExtenderGroupObject)
                    {
                        replaced.ParentExtenderGroupObject?.ChildExtenderGroups.Remove(replaced);
                    }
                    // The field is written directly instead of through the setter, so no child
                    // list is edited. Each child's ParentExtenderGroupID already holds this ID.
                    extenderGroup.ChildExtenderGroups.ForEach(child => child._parentExtenderGroup = extenderGroup);
                }
            }
        }

        public static void DeleteExtenderGroup(ExtenderGroup toDelete)
        {
            if (s_extenderGroups.Any(eg => eg.ID == toDelete.ID))
            {
                // Remove matches by reference, so a clone with the same ID passes the check but
                // removes nothing. The group leaves its parent's child list, and its children move
                // up to that parent.
                s_extenderGroups.Remove(toDelete);
                // The parent is read before detaching, because the next line clears it.
                var parent = toDelete.ParentExtenderGroupObject;
                // The setter removes the group from its parent's child list and sets its
                // ParentExtenderGroupID to null.
                toDelete.ParentExtenderGroupObject = null;
                // A copy is needed because each child's setter removes that child from toDelete's
                // live child list, and List.ForEach throws if its list changes. Each child is
                // added to the grandparent's list. If there is no grandparent, the child becomes a
                // root with a null parent ID.
                toDelete.ChildExtenderGroups.ToList().ForEach(child => child.ParentExtenderGroupObject = parent);
            }
        }

        /// <summary>
        /// The helper's result is passed through. The callback rebuilds every group's
        /// SerializedExtenders from its current extenders, so what is stored is extender IDs.
        /// </summary>
        public static bool SaveExtenderGroups(string baseFolderPath, string fileName)
        {
            return FileSystemStorageHelper.Save(
                GlobalSettings.GetSettingsFilePath(baseFolderPath, fileName),
                typeof(List<ExtenderGroup>),
                s_extenderGroups,
                () => s_extenderGroups.ForEach(eg => eg.PrepareForSerialization()));
        }

        public static bool LoadExtenderGroups(string baseFolderPath, string fileName)
        {
            return FileSystemStorageHelper.Load(GlobalSettings.GetSettingsFilePath(baseFolderPath, fileName),
                typeof(List<ExtenderGroup>),
                deserializedData =>
                {
                    // The `as` cast yields null if the data is not a List<ExtenderGroup>.
                    s_extenderGroups = deserializedData as List<ExtenderGroup>;

                    //set parent group object
                    foreach (var g in GetAllExtenderGroups()
                        .Where(eg => eg.ParentExtenderGroupID.HasValue))
                    {
                        var currentParentGuid = g.ParentExtenderGroupID.Value;
                        // If no group has that ID, parentGroup is null. The setter then sees no
                        // change (null to null), so the stale ID stays and the group is not
                        // treated as a root.
                        var parentGroup = s_extenderGroups.FirstOrDefault(eg => eg.ID == currentParentGuid);
                        // The setter also adds g to the parent's ChildExtenderGroups. That list is
                        // not serialized, so this rebuilds it.
                        g.ParentExtenderGroupObject = parentGroup;
                    }
                });
        }

        /// <summary>
        /// The group gets a fresh ID and joins the given parent's child list. It is not registered,
        /// and it has no collection-changed handler.
        /// </summary>
        public ExtenderGroup(string name, ExtenderGroup parentExtenderGroup)
        {
            _id = Guid.NewGuid();
            _name = name;
            ParentExtenderGroupObject = parentExtenderGroup;
        }

        #endregion

        #region "Constants"

        private const string c_extenderObjectTypeString = "Extender Group";

        #endregion

        /// <summary>
        /// This is the constructor that deserializers and Clone use. ID is Guid.Empty until it is
        /// set, and only here does adding a serialized entry resolve an extender.
        /// </summary>
        public ExtenderGroup()
        {
            _id = Guid.Empty;
            _serializedExtenders.CollectionChanged += _serializedExtenders_CollectionChanged;
        }

        /// <summary>
        /// Counts resolved extenders, not serialized entries.
        /// </summary>
        [XmlIgnore]
        public int ExtenderCount { get { return _extenders.Count; } }

        private void PrepareForSerialization()
        {
            // Replaces the collection with a new one that holds only each extender's ID.
            _serializedExtenders = new ObservableCollection<SerializationExtender>(_extenders.Select(ext => new SerializationExtender
            {
                ID = ext.ExtenderID.Value
            }));
        }

        /// <summary>
        /// Reacts only to additions; removing entries leaves _extenders as it is.
        /// </summary>
        private void _serializedExtenders_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            if (e.Action == System.Collections.Specialized.NotifyCollectionChangedAction.Add)
            {
                foreach (SerializationExtender newItem in e.NewItems)
                {
                    // An ID that is already resolved is skipped, so the same extender is never
                    // added twice.
                    if (!_extenders.Any(ext => ext.ExtenderID.Value == newItem.ID))
                    {
                        var extenderObject = KvmProtocol.ExtenderManager.GetAssociatedExtender(newItem.ID);
                        if (extenderObject == null)
                        {
                            // An ID with no known extender is dropped after this warning, so that
                            // group's ExtenderCount comes out lower than its number of entries.
                            _logger.Warn("Extender cannot be found -> will not be added to list.");
                        }
                        else
                        {
                            _extenders.Add(extenderObject);
                        }
                    }
                }
            }
        }
        private List<IKvmExtender> _extenders = new List<IKvmExtender>();
        private ObservableCollection<SerializationExtender> _serializedExtenders = new ObservableCollection<SerializationExtender>();

        /// <summary>
        /// Walks up the parent chain, nearest parent first. For example, for C under B under A the
        /// result is [B, A]; for a root group it is empty.
        /// </summary>
        public List<ExtenderGroup> GetAllParentExtenderGroups()
        {
            List<ExtenderGroup> result = new List<ExtenderGroup>();
            var currentParent = ParentExtenderGroupObject;
            while (currentParent != null)
            {
                result.Add(currentParent);
                currentParent = currentParent.ParentExtenderGroupObject;
            }

            return result;
        }
        private Guid _id;
        private List<ExtenderGroup> _childExtenderGroups = new List<ExtenderGroup>();
        public Guid ID
        {
            get => _id;
            set => _id = value;
        }

        private string _name;
        public string Name
        {
            get => _name;
            set => _name = value;
        }

        /// <summary>
        /// This ID is the stored link; the parent object is rebuilt from it when loading.
        /// </summary>
        public Guid? ParentExtenderGroupID { get; set; }

        /// <summary>
        /// Not serialized; it is filled in only through the ParentExtenderGroupObject setter.
        /// </summary>
        [XmlIgnore]
        [JsonIgnore]
        public List<ExtenderGroup> ChildExtenderGroups
        {
            get
            {
                return _childExtenderGroups;
            }
            set
            {
                _childExtenderGroups = value;
            }
        }

        private ExtenderGroup _parentExtenderGroup;
        [XmlIgnore]
        [JsonIgnore]
        public ExtenderGroup ParentExtenderGroupObject
        {
            get { return _parentExtenderGroup; }

            // Setting the current parent again does nothing. Otherwise the group leaves the old
            // parent's child list, joins the new one's, and its ParentExtenderGroupID follows.
            set
            {
                if (_parentExtenderGroup != value)
                {
                    if (_parentExtenderGroup != null)
                    {
                        _parentExtenderGroup.ChildExtenderGroups.Remove(this);
                    }

                    if (value != null)
                    {
                        //add this instance to the child extender group list of the new parent
                        value.ChildExtenderGroups.Add(this);

                        //set guid of new parent
                        ParentExtenderGroupID = value.ID;
                    }
                    else
                    {
                        ParentExtenderGroupID = null;
                    }
                }

                _parentExtenderGroup = value;
            }
        }

        /// <summary>
        /// The Contains check skips an extender that is already in the list.
        /// </summary>
        public void AddExtenderToGroup(IKvmExtender extenderToAdd)
        {
            if (!Extenders.Contains(extenderToAdd))
            {
                Extenders.Add(extenderToAdd);
            }
        }

        /// <summary>
        /// Not serialized; SerializedExtenders carries these extenders as IDs.
        /// </summary>
        [XmlIgnore]
        [JsonIgnore]
        public List<IKvmExtender> Extenders
        {
            get
            {
                return _extenders;
            }
            set
            {
                _extenders = value;
            }
        }

        public ObservableCollection<SerializationExtender> SerializedExtenders
        {
            get
            {
                // If the collection was set to null, an empty one is created here; it has no
                // handler attached.
                if (_serializedExtenders == null)
                {
                    _serializedExtenders = new ObservableCollection<SerializationExtender>();
                }
                return _serializedExtenders;
            }

            set
            {
                _serializedExtenders = value;
            }
        }

        [XmlIgnore]
        public string DisplayName
        {
            get
            {
                // For example, a group named "Desk" shows as "Extender Group - Desk".
                return $"{c_extenderObjectTypeString} - {_name}";
            }
        }

        public IList<IKvmExtender> GetActualExtenders()
        {
            // Returns the live list, not a copy.
            return this.Extenders;
        }

        /// <summary>
        /// Shallow copy: extenders, children and parent (object and ID) are shared with the original,
        /// and the clone takes the original's place in the parent's child list only through
        /// UpdateExtenderGroup. The default constructor attaches the handler, so copying the
        /// serialized entries also fills in extenders that are not yet in the list.
        /// </summary>
        public Object Clone()
        {
            // The parent field is set directly, skipping the setter, so the clone is not added to
            // the parent's child list.
            var eg = new ExtenderGroup()
            {
                _name = this._name,
                _id = this._id,
                _parentExtenderGroup = this._parentExtenderGroup,
                ParentExtenderGroupID = this.ParentExtenderGroupID
            };

            // Extenders are copied first, so when serialized entries are copied below, the handler
            // finds their IDs already present and adds nothing for them.
            foreach (var ext in this._extenders)
            {
                eg._extenders.Add(ext);
            }

            foreach (var child in this._childExtenderGroups)
            {
                eg._childExtenderGroups.Add(child);
            }

            foreach (var serEx in this._serializedExtenders)
            {
                eg._serializedExtenders.Add(serEx);
            }

            return eg;
        }
    }
}
