namespace talnerex.SPS.Contracts.Alerting
{
    /// <summary>
    /// How a mail recipient receives an alert.
    /// </summary>
    public enum ReceptionKind
    {
        To,
        Cc,
        Bcc
    }
}
