using System;

namespace talnerex.SPS.Alerting.BizLogic
{
    /// <summary>
    /// Alerting (alert mails) as the web pages see it. The pages call InvalidateUser after a user's
    /// portal or mail language changed, so alert data cached for the user is read again. This build
    /// holds no alert engine and so keeps no alert data per user: there is nothing to drop.
    /// </summary>
    public static class Alert
    {
        public static void InvalidateUser(Guid userId)
        {
        }
    }
}
