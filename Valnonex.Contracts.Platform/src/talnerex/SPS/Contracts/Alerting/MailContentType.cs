namespace talnerex.SPS.Contracts.Alerting
{
    /// <summary>
    /// Format of a mail body.
    /// </summary>
    public enum MailContentType
    {
        Html,
        Unformatted
    }
}
