/*
 * Runs inventory-driven demand maintenance. Activate tries to take a machine-wide named mutex
 * through ThreadingHelper.TryEnterMutex. When it succeeds, it removes expired uninstalled
 * applications, then invalid inventory demands, and then creates demands from computer inventory.
 * If it fails, it only logs. The single-step methods delegate to manager singletons and do not
 * take the mutex themselves.
 */
using System;
using System.Threading;
using talnerex.LicenseManager.BizLogic.Common.DataContracts;
using talnerex.LicenseManager.BizLogic.Common.ServiceContracts;
using talnerex.LicenseManager.BizLogic.Components;
using talnerex.LicenseManager.BizLogic.Components.Processes;
using Valnonex.Contracts.Common.Services;
using talnerex.LicenseManager.BizLogic.Components.Utility.Helper;

namespace talnerex.LicenseManager.BizLogic.Services
{
    public class InventoryDemandsService: IInventoryDemandsWorker, IActivatable
    {
        /// <summary>
        /// The Global prefix shares this mutex across all sessions on the machine. The field is
        /// public and writable, so changing it changes which processes exclude each other.
        /// </summary>
        public static string GlobalSyncName = "Global\\AFFF18E0-D68F-470c-93E2-CE84C0912BAA";
        
        public void RemoveInvalidInventoryDemands() => InventoryDemandsManager.Instance.RemoveInvalidDemands();
        public void RemoveExpiredUninstalledApplications() => RecoveryObjectsManager.Instance.RemoveExpiredUninstalledApplications();
        public void CreateDemandsFromComputerInventory()  => InventoryDemandsManager.Instance.CreateDemands();
        /// <summary>
        /// Limits creation to the given computers through InventoryFilterType.Asset.
        /// </summary>
        public void CreateDemandsFromComputerInventory(Guid[] computerObjIds) => InventoryDemandsManager.Instance.CreateDemands(InventoryFilterType.Asset, computerObjIds);
        
        // IActivatable
        public void Activate()
        {
            using (var mutex = new Mutex(false, GlobalSyncName))
            {
                if (ThreadingHelper.TryEnterMutex(mutex))
                {
                    try
                    {

                        RemoveExpiredUninstalledApplications();
                        RemoveInvalidInventoryDemands();
                        CreateDemandsFromComputerInventory();
                    }
                    catch (Exception ex)
                    {
                        // An exception stops the remaining steps, but it is logged and swallowed,
                        // so the mutex is still released below.
                        LogHelper.LogError($"Exception occurred: {ex}");
                    }

                    mutex.ReleaseMutex();
                }
                else
                {
                    LogHelper.LogInfo("Inventory Demand Processor: Unable to activate process. Another process is already in progress.");
                }
            }
        }
    }
}
