/*
 * Handles license-management multi-tenancy. Enable and Disable wrap the tenant object ids in a
 * MultiTenancyInfo and hand them to MultiTenancyManager. Activate runs tenant recovery and then
 * custom software product normalization. A static lock lets only one activation in this process
 * run at a time, and an overlapping call logs and returns at once.
 */
using System;
using talnerex.LicenseManager.BizLogic.Common.ServiceContracts;
using talnerex.LicenseManager.BizLogic.Components.MultiTenancy;
using Valnonex.Contracts.Common.Services;

namespace talnerex.LicenseManager.BizLogic.Services
{
    /// <summary>
    /// This services should be used only from ADS1 tenant (HubService)
    /// </summary>
    public class LcmMultiTenancyService : ILcmMultiTenancy, IActivatable
    {
        public void Enable(Guid[] tenantObjIds)
            => MultiTenancyManager.Instance.EnableTenants(new MultiTenancyInfo(tenantObjIds));

        public void Disable(Guid[] tenantObjIds)
            => MultiTenancyManager.Instance.DisableTenants(new MultiTenancyInfo(tenantObjIds));

        /// <summary>
        /// Static, so the guard is shared by all instances of the service.
        /// </summary>
        private static readonly object Lock = new object();

        public void Activate()
        {
            if (System.Threading.Monitor.TryEnter(Lock))
            {
                try
                {
                    // Recovery and normalization sit in separate try blocks, so a recovery failure
                    // still lets normalization run. A CleanUp failure skips ReEnableTenants.
                    try
                    {
                        MultiTenancyRecoveryManager.Instance.CleanUp();
                        MultiTenancyRecoveryManager.Instance.ReEnableTenants();
                    }
                    catch (Exception e)
                    {
                        LogHelper.LogError("Error during activate MultiTenancyRecovery (LcmMultiTenancyService)", e);
                    }

                    try
                    {
                        MultiTenancyRecoveryManager.Instance.NormalizationCustomSoftwareProduct();
                    }
                    catch (Exception e)
                    {
                        LogHelper.LogError("Error during activate NormalizationCustomSoftwareProduct (LcmMultiTenancyService)", e);
                    }
                }
                finally
                {
                    // Released in finally, so an exception thrown by the logging in either catch
                    // cannot leave later activations locked out.
                    System.Threading.Monitor.Exit(Lock);
                }
            }
            else
            {
                LogHelper.LogInfo("LcmMultiTenancyWorker has been already activated");
            }
        }
    }
}
