namespace KVM.Protocol.Classes.Extender
{
    /// <summary>
    /// The active video resolution an extender reports in its settings status.
    /// </summary>
    public class VideoParameters
    {
        public uint HActive { get; set; }
        public uint VActive { get; set; }
    }
}
