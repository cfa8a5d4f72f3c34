/*
 * Links a backup role to an extender by storing only its numeric ID. The Extender property is left
 * out of XML and JSON and is looked up by that ID through the global extender manager on every
 * read, so only the ID persists.
 */
using KVM.Protocol.Classes.Extender;
using Newtonsoft.Json;

namespace KVM.Protocol.Classes
{
    using System.Xml.Serialization;

    public class BackupExtenderConnection
    {
        public BackupExtenderConnection()
        { }
        public BackupConnectionType ConnectionType { get; set; }
        public ulong? ExtenderID { get; set; }

        [XmlIgnore]
        [JsonIgnore]
        public IKvmExtender Extender
        {
            get
            {
                if (ExtenderID != null)
                {
                    return KvmProtocol.ExtenderManager.GetAssociatedExtender(ExtenderID.Value);
                }
                return null;
            }
            set
            {
                ExtenderID = value?.ExtenderID;
            }
        }

        public enum BackupConnectionType
        {
            NormalConnect = 1,
            PassiveShare = 2,
            MainShare = 3,
            Multiview = 4
        }
    }
}
