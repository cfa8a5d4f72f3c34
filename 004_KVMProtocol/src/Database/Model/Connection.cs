using Newtonsoft.Json;

namespace Database.Model
{
    /// <summary>
    /// One pair of a scenario and the channels it connects. The ids are extender ids as text,
    /// "0" for none; AccessMode is an AccessModes value.
    /// </summary>
    public class Connection
    {
        public ulong Id { get; set; }
        public string LocalId { get; set; }
        public string RemoteId { get; set; }
        public int AccessMode { get; set; }
        public bool ConnectVideo0 { get; set; }
        public bool ConnectVideo1 { get; set; }
        public bool ConnectUsb2 { get; set; }
        public bool ConnectUsbHid { get; set; }
        public bool ConnectSound { get; set; }
        public bool ConnectRs232 { get; set; }

        [JsonIgnore]
        public Scenario Scenario { get; set; }
    }
}
