/*
 * Holds a favourite's position and the Scenario it points to; XML and JSON serialization skip the
 * Scenario.
 */
using Database.Model;
using System.Text.Json.Serialization;
using System.Xml.Serialization;
using log4net;
using System.Reflection;

namespace KVM.Protocol.Classes
{
    public class ScenarioFavourite
    {
        private static readonly ILog _logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        private int _index;
        public int Index
        {
            get => _index;
            set
            {
                // Zero, negative or unchanged values are ignored, so Index stays 0 until a
                // positive number is assigned.
                if (Index != value && value > 0)
                    _index = value;
            }
        }

        [XmlIgnore]
        [JsonIgnore]
        public Scenario Scenario { get; set; }
    }
}
