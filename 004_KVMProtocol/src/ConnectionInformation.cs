using KVM.Protocol.Classes;
using KVM.Protocol.Classes.Serialization;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace KVM.Protocol
{
    /// <summary>
    /// Element names here define the saved file format; renaming them stops existing files from
    /// loading. The disconnected extenders are written by id only: the XML of whole extenders
    /// cannot be written for every family, and the reading side looks them up by id.
    /// </summary>
    [XmlRoot("ConnectionSerializer")]
    [XmlInclude(typeof(ExtenderConnection))]
    public class ConnectionInformation
    {
        [XmlArray("ConnectionList")]
        [XmlArrayItem("Connection")]
        public List<ExtenderConnection> _serconnections = new();

        [XmlArray("DisConnectionList")]
        [XmlArrayItem("DisConnection")]
        public List<SerializationExtender> _serdissconnected = new();

        [XmlArray("MouseGlideSwitchList")]
        [XmlArrayItem("MouseGlideSwitch")]
        public List<MgsConfig> _mgsconfigurations = new();

        /// <summary>
        /// XmlSerializer needs a public parameterless constructor.
        /// </summary>
        public ConnectionInformation()
        {
        }
    }
}
