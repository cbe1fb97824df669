/*
 * Extends the portal ServiceInfo data contract with eight settable boolean flags, all false until
 * assigned.
 */
using talnerex.SPS.Contracts.Portal.DataContracts;

namespace talnerex.Portal.BizLayer.Components
{
    /// <summary>
    /// Being internal, this type is visible only inside this assembly, not to other users of
    /// ServiceInfo.
    /// </summary>
    internal class ServiceInfoInternal : ServiceInfo
    {
        public bool DetectUninstallationBookings { get; set; }
        public bool CoverageDetectionIgnoreInstallCharge { get; set; }
        public bool CoverageDetectionIgnoreUninstallCharge { get; set; }
        public bool IsCustomPriceStatementDefined { get; set; }
        public bool NotifyServiceRecipients { get; set; }
        public bool NotifyServiceRecipientsForUninstall { get; set; }
        public bool NotifyCostCenterDecider { get; set; }
        public bool NotifyCostCenterDeciderForUninstall { get; set; }
    }
}
