namespace KVM.Protocol.EnumCollection
{
    /// <summary>
    /// Scenario index of a live read-out of a scalable extender's windows (not a stored layout).
    /// </summary>
    public enum MonitorScenarios
    {
        Secession = -5
    }
}
