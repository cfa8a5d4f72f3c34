namespace KVM.Protocol.Interfaces
{
    /// <summary>
    /// A settings status reply (sub command 2). Each extender family has its own layout; all of
    /// them carry the extender's name.
    /// </summary>
    public interface ISettingsStatus
    {
        string MyName { get; set; }
    }
}
