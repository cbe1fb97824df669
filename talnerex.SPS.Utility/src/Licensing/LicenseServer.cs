// Stand-in for the licence server that issues and signs this product's certificates. That server
// is outside code and not on this machine: this stand-in always refuses, so no certificate is
// ever installed and every licence check reports "not licensed".
using System.Collections.Generic;

namespace talnerex.SPS.Licensing
{
    internal static class LicenseServer
    {
        /// <summary>
        /// Asks the licence server for the installed certificates; always refused here.
        /// </summary>
        public static bool TryGetCertificates(out IList<Certificate> certificates)
        {
            certificates = new List<Certificate>();
            return false;
        }
    }
}
