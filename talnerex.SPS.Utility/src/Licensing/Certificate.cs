using System;
using Valnonex.Contracts.Platform.Licensing;
using talnerex.SPS.Licensing.Enumerations;

namespace talnerex.SPS.Licensing
{
    /// <summary>
    /// One product licence certificate as the licence server issued it.
    /// </summary>
    public class Certificate : ICertificate
    {
        public string ID { get; set; }
        public DateTime CreationDate { get; set; }
        public DateTime ValidUntil { get; set; }
        public string LicenseKey { get; set; }
        public string UniqueInstallationID { get; set; }
        public int Count { get; set; }
        public string Option { get; set; }
        public string Product { get; set; }
        public string CustomerName { get; set; }
        public LicenseMethod Method { get; set; }

        /// <summary>
        /// The last day of the certificate (its ValidUntil); null when the certificate names none.
        /// </summary>
        public DateTime? EndDate
        {
            get { return ValidUntil == default(DateTime) ? (DateTime?)null : ValidUntil; }
        }

        /// <summary>
        /// A certificate is in force up to and including its ValidUntil day.
        /// </summary>
        public bool IsValid(DateTime now)
        {
            return !string.IsNullOrEmpty(ID) && now.Date <= ValidUntil.Date;
        }
    }
}
