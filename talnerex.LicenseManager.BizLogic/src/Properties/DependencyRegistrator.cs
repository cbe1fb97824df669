using Valnonex.Hosting.Contracts;
using talnerex.LicenseManager.BizLogic.Common.ServiceContracts;
using talnerex.LicenseManager.BizLogic.Services;

namespace talnerex.LicenseManager.BizLogic.Properties
{
    /// <summary>
    /// Registers the licence management services against their contracts (the engines resolve them, e.g. the
    /// inventory demands worker queued after the LIS update).
    /// </summary>
    public sealed class DependencyRegistrator : IDependencyRegistrator
    {
        public void Register(IDependencyContainer container, IDependencyResolver resolver)
        {
            container.RegisterType<IInventoryDemandsWorker, InventoryDemandsService>();
            container.RegisterType<IFingerprint, FingerprintService>();
            container.RegisterType<IMeteringInventoryService, MeteringInventoryService>();
            container.RegisterType<ILicense, LicenseService>();
            container.RegisterType<ILicenseDemand, LicenseDemandService>();
            container.RegisterType<ISoftware, SoftwareService>();
            container.RegisterType<ILisUpdateManager, LisUpdateManagerService>();
            container.RegisterType<ILcmMultiTenancy, LcmMultiTenancyService>();
            container.RegisterType<ILicenseDemandRule, LicenseDemandRuleService>();

            // The platform's web API client (background notifications), a stand-in here; kept when the host
            // registered the real one first.
            container.RegisterType<IWebApiClient, WebApiClientStandIn>(false);
        }
    }
}
