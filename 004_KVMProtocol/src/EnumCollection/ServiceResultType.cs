namespace KVM.Protocol.EnumCollection
{
    /// <summary>
    /// Refers to the ServiceResultType in KvmRest.Web
    /// </summary>
    public enum ServiceResultType
    {
        /// <summary>
        /// Success is 0 and therefore the default.
        /// </summary>
        Success,
        Error,
        Warning,
        NotFound,
        WrongInput
    }
}
