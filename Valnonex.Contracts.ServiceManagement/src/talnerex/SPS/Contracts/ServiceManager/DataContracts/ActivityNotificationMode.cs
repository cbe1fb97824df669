namespace talnerex.SPS.Contracts.ServiceManager.DataContracts
{
    /// <summary>
    /// How a ticket's responsible is notified. None (the default) means "not given", so the
    /// stored mode is left as it is.
    /// </summary>
    public enum ActivityNotificationMode
    {
        None = 0,
        Immediately = 1
    }
}
