using System;

namespace talnerex.SPS.Contracts.Alerting
{
    /// <summary>
    /// Culture in which an alert mail is written.
    /// </summary>
    [Serializable]
    public class MailCultureInfo
    {
    }
}
