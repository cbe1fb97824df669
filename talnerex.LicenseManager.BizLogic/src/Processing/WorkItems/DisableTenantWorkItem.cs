/*
 * Work item that disables a tenant through the shared MultiTenancyManager, describing the tenant
 * by its ObjectId and the org unit type id.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using Valnonex.WorkProcess.Core.Persistance;
using talnerex.LicenseManager.BizLogic.Components.MultiTenancy;
using talnerex.LicenseManager.BizLogic.Components.Utility;

namespace talnerex.LicenseManager.BizLogic.Processing.WorkItems
{
    [Serializable]
    [ExcludeFromCodeCoverage]
    internal class DisableTenantWorkItem : ObjectWorkItem
    {
        public DisableTenantWorkItem(Guid tenantId)
        {
            // PerformWork reads the id back from ObjectId, so that property is what carries the
            // constructor argument to execution.
            ObjectId = tenantId;
            ObjectTypeId = DataSchemaHelper.SPSOrgUnitTypeId;
        }

        protected override void PerformWork()
        {
            MultiTenancyManager
                .Instance
                .DisableTenant(ObjectId);
        }

        /// <summary>
        /// Marked long running; no priority is set, so the base class default applies.
        /// </summary>
        public override bool IsLongRunningProcess => true;
    }
}
