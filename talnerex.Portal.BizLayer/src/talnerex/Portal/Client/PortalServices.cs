using Valnonex.Hosting.Contracts.DependencyResolver;

using talnerex.SPS.Contracts.Portal.ServiceContracts;

namespace talnerex.Portal.Client
{
    /// <summary>
    /// The portal's business services for the web pages, taken from the container the portal's
    /// DependencyRegistrator fills. A contract with no registration throws on resolving.
    /// </summary>
    public static class PortalServices
    {
        public static ISelfServiceOrder GetOrderService()
        {
            return ServiceLocator.Current.GetInstance<ISelfServiceOrder>();
        }

        public static IShoppingCart GetShoppingCartService()
        {
            return ServiceLocator.Current.GetInstance<IShoppingCart>();
        }

        public static IServiceBooking GetBookingService()
        {
            return ServiceLocator.Current.GetInstance<IServiceBooking>();
        }

        public static IApprovalWorkflow GetApprovalWorkflowService()
        {
            return ServiceLocator.Current.GetInstance<IApprovalWorkflow>();
        }

        public static IPortalProvisioningService GetPortalProvisioningService()
        {
            return ServiceLocator.Current.GetInstance<IPortalProvisioningService>();
        }

        /// <summary>
        /// The mobile device management connector's service (the connector registers it).
        /// </summary>
        public static talnerex.SPS.Contracts.AssetManager.IMobileService GetMobileDeviceService()
        {
            return ServiceLocator.Current.GetInstance<talnerex.SPS.Contracts.AssetManager.IMobileService>();
        }
    }
}
