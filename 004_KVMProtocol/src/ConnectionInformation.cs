using KVM.Protocol.Classes;
using KVM.Protocol.Classes.Extender;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace KVM.Protocol
{
    /// <summary>
    /// Element names here define the saved file format; renaming them stops existing files from
    /// loading. XmlInclude lists the derived extender types the serializer must accept in place of
    /// the base type.
    /// </summary>
    [XmlRoot("ConnectionSerializer")]
    [XmlInclude(typeof(ExtenderConnection))]
    [XmlInclude(typeof(Classes.Extender.MX.BaseMXKvmExtender))]
    [XmlInclude(typeof(Classes.Extender.MX.MXKvmLocalExtender))]
    [XmlInclude(typeof(Classes.Extender.MX.MXKvmRemoteExtender))]
    public class ConnectionInformation
    {
        [XmlArray("ConnectionList")]
        [XmlArrayItem("Connection")]
        public List<ExtenderConnection> _serconnections = new();

        [XmlArray("DisConnectionList")]
        [XmlArrayItem("DisConnection")]
        public List<BaseKvmExtender> _serdissconnected = new();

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
