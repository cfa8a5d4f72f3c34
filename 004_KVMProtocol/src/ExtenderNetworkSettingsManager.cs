/*
 * Saves the associated extenders to an XML file and restores their names one by one as the
 * extenders reappear. SaveNetworkSettings serializes the current list.
 * IsLoadNatworkSettingsAsyncWorking is called repeatedly. Its first call loads the file, clears
 * the service's list and subscribes ExtenderChanged. Later calls step through the loaded
 * extenders, prompting through Info and waiting for each new extender to be added. ExtenderChanged
 * gives each added extender the stored name.
 */
using KVM.Protocol.Classes.Extender;
using KVM.Protocol.EnumCollection;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Xml.Serialization;

namespace KVM.Protocol
{
    public class ExtenderNetworkSettingsManager
    {
        private IExtenderService _extservice;
        public static string FilePath { get; set; }
        public string Info { get; private set; }
        private int _extenderIndex;
        BaseKvmExtender[] _extarray;
        bool Iswaiting;
        public List<BaseKvmExtender> _extenders;
        public List<BaseKvmExtender> _loadextenders;
        string _name;

        public ExtenderNetworkSettingsManager(IExtenderService ExtService)
        {
            this._extservice = ExtService;
            this._extenders = new List<BaseKvmExtender>();
            // Each construction resets the shared static FilePath to this fixed default,
            // overriding any value set earlier.
            FilePath = "C:\\temp\\settings_def.xml";
        }

        public void SaveNetworkSettings()
        {
            StreamWriter writer = new(FilePath);
            var serializer = new XmlSerializer(typeof(NetworkSettingsInformation));

            foreach (BaseKvmExtender ext in _extservice.AssociatedExtenders)
            {
                _extenders.Add(ext);
            }

            NetworkSettingsInformation netInfo = new()
            {
                _ext = _extenders
            };
            serializer.Serialize(writer, netInfo);
            writer.Close();
            // _extenders is only a staging list, and clearing it keeps the next save from
            // including this save's entries.
            _extenders.Clear();
            Info = KvmProtocol.LocalizationProvider?.GetResourceString("Saved");
        }

        /// <summary>
        /// Returns true while stored extenders remain. With stored extenders A and B: call 1 loads
        /// and sets Info to the prompt plus A; call 2 finds that prompt, waits for an added
        /// extender, names it A and moves to index 1; call 3 sets the prompt for B; call 4 waits
        /// and names B; call 5 resets the state and returns false.
        /// </summary>
        public bool IsLoadNatworkSettingsAsyncWorking()
        {
            if (_extarray == null)
            {
                LoadNetworkSetting();
            }
            string resourceText = KvmProtocol.LocalizationProvider?.GetResourceString("NetworkSettingsConnectExtenderMessage");
            if (_extenderIndex < _extarray.Length)
            {
                _name = _extarray[_extenderIndex].Name;
                if (Info == resourceText + _name)
                {
                    // This spin blocks the calling thread until ExtenderChanged clears the flag,
                    // so the Add event must come from another thread.
                    Iswaiting = true;
                    do
                    {
                    } while (Iswaiting);
                    _extenderIndex++;
                }
                else
                {
                    Info = resourceText + _name;
                }
                return true;
            }
            _extenderIndex = 0;
            _extarray = null;
            Info = KvmProtocol.LocalizationProvider?.GetResourceString("RenamedAllExtenders");
            return false;
        }

        private void LoadNetworkSetting()
        {
            Info = KvmProtocol.LocalizationProvider?.GetResourceString("NetworkSettingsLoadMessage");
            StreamReader reader = new(FilePath);
            var serializer = new XmlSerializer(typeof(NetworkSettingsInformation));
            NetworkSettingsInformation netInfo = new();
            netInfo = (NetworkSettingsInformation)serializer.Deserialize(reader);
            this._loadextenders = netInfo._ext;
            _extarray = _loadextenders.ToArray();
            reader.Close();
            this._extservice.AssociatedExtenders.Clear();
            // Because the list is cleared before subscribing, extenders that appear afterwards
            // arrive as Add events.
            this._extservice.AssociatedExtenders.CollectionChanged += new NotifyCollectionChangedEventHandler(ExtenderChanged);
        }

        private void ExtenderChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (e.Action == NotifyCollectionChangedAction.Add)
            {
                // Only an Add seen while waiting renames. Any Add still clears the flag and
                // updates Info, and the changed Info is what makes the next call show the
                // following prompt.
                if (Iswaiting)
                {
                    foreach (BaseKvmExtender ext in e.NewItems)
                    {
                        ext.Name = _name;
                    }
                }
                Iswaiting = false;

                Info = KvmProtocol.LocalizationProvider?.GetResourceString("LoadingNextExtender");
            }
        }
    }

    /// <summary>
    /// The XmlInclude attributes let the serializer write and read these MX extender types inside
    /// the base-typed list. Other derived types are not declared here.
    /// </summary>
    [XmlRoot("SettingsSerializer")]
    [XmlInclude(typeof(Classes.Extender.MX.BaseMXKvmExtender))]
    [XmlInclude(typeof(Classes.Extender.MX.MXKvmLocalExtender))]
    [XmlInclude(typeof(Classes.Extender.MX.MXKvmRemoteExtender))]
    public class NetworkSettingsInformation
    {
        [XmlArray("ExtenderList")]
        [XmlArrayItem("Extender")]
        public List<BaseKvmExtender> _ext = new();
    }
}
