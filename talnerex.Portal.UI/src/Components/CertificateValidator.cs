using talnerex.SPS.Licensing;

namespace talnerex.Portal.UI.Components
{
    /// <summary>
    /// Validation provider for certificates and licenses
    /// </summary>
    public class CertificateValidator
    {
        /// <summary>
        /// Provides validation method for serive Desk certificate (Service Manager)
        /// </summary>
        /// <returns></returns>
        public static bool IsSvmCertificateValid()
        {
            // The licence name is fixed here. IsLicensed decides on it alone.
            var CertificateNeeded = "m42ServiceDesk";
            var Result = SPS.Licensing.Provider.Instance.IsLicensed(CertificateNeeded);

            return Result;
        }

        /// <summary>
        /// Provides validation method for serive Catalog certificate (Service Catalog)
        /// </summary>
        /// <returns></returns>
        public static bool IsSvcCertificateValid()
        {
            // This checks the service catalog licence the same way.
            var CertificateNeeded = "m42ServiceCatalog";
            var Result = SPS.Licensing.Provider.Instance.IsLicensed(CertificateNeeded);

            return Result;
        }

        /// <summary>
        /// Provides validation method for Mobile Device Management certificate
        /// </summary>
        /// <returns></returns>
        public static bool IsMDMCertificateValid()
        {
            // This checks the mobile device management licence the same way.
            var CertificateNeeded = "m42MobileDeviceManagement";
            var Result = SPS.Licensing.Provider.Instance.IsLicensed(CertificateNeeded);

            return Result;
        }
    }
}
