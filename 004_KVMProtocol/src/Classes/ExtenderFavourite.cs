/*
 * Holds a favourite slot made of a positive index and an extender. The extender is skipped by XML
 * and JSON serialization and travels instead as a SerializationExtender. That property's setter
 * resolves the ID back to a live extender through the global extender manager, so extenders must
 * be registered before favourites are read, or Extender ends up null.
 */
using System.Linq;
using KVM.Protocol.Classes.Extender;
using KVM.Protocol.Classes.Serialization;
using Newtonsoft.Json;
using log4net;
using System.Reflection;

namespace KVM.Protocol.Classes
{
    using System;
    using System.Xml.Serialization;

    [Serializable]
    public class ExtenderFavourite
    {
        private static readonly ILog _logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        private int _index;


        public int Index
        {
            get { return this._index; }
            // Zero, negative or unchanged values are ignored, so a new favourite keeps index 0
            // until it is given a positive number; setting -3 leaves it at 0.
            set
            {
                if (this.Index != value && value > 0)
                {
                    this._index = value;
                }
            }
        }

        [XmlIgnore()]
        [JsonIgnore]
        public BaseKvmExtender Extender { get; set; }

        public SerializationExtender SerializeExtender
        {
            get
            {
                return this.Extender?.AsSerializationExtender();
            }
            set
            {
                if (value != null)
                {
                    var extender = KvmProtocol.ExtenderManager.GetAssociatedExtender(value.ID);
                    if (extender == null)
                    {
                        _logger.Warn("Favourite Extender should not be null!! Extenders Collection may not initialized yet.");
                    }
                    Extender = extender;
                }
                else
                {
                    _logger.Warn("value should never be null!! value comes from serializer.");
                }
            }
        }
    }
}
