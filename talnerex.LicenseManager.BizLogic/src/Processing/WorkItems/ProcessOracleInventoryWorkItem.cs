/*
 * Stateless work item that triggers Oracle inventory processing on the shared LicenseDemandManager
 * instance.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using Valnonex.WorkProcess.Core.Persistance;
using talnerex.LicenseManager.BizLogic.Components.LicenseDemand;

namespace talnerex.LicenseManager.BizLogic.Processing.WorkItems
{
    [Serializable]
    [ExcludeFromCodeCoverage]
    public class ProcessOracleInventoryWorkItem : ObjectWorkItem
    {
        protected override void PerformWork()
        {
            LicenseDemandManager.Instance.ProcessOracleInventory();
        }
    }
}
