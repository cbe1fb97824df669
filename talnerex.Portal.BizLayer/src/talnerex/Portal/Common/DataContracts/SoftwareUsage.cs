using System;

namespace talnerex.Portal.Common.DataContracts
{
    /// <summary>
    /// Metered use of one software on one computer, as shown beside a software booking.
    /// </summary>
    public class SoftwareUsage
    {
        public Guid SoftwareId { get; set; }

        public Guid ComputerId { get; set; }

        public string LastUsage { get; set; }

        public string EffectiveUsage { get; set; }

        public string OverallUsage { get; set; }
    }
}
