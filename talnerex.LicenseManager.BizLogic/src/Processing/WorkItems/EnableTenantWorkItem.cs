/*
 * Work item that enables a tenant through the shared MultiTenancyManager, identifying it by
 * ObjectId with the org unit type as ObjectTypeId.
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
    internal class EnableTenantWorkItem : ObjectWorkItem
    {
        public EnableTenantWorkItem(Guid tenantObjId)
        {
            // ObjectId is the only place the tenant id is kept, and PerformWork passes it
            // unchanged to EnableTenant.
            ObjectId = tenantObjId;
            ObjectTypeId = DataSchemaHelper.SPSOrgUnitTypeId;
        }

        protected override void PerformWork()
        {
            MultiTenancyManager
                .Instance
                .EnableTenant(ObjectId);
        }

        /// <summary>
        /// Marked long running, and with no priority assigned the base class default stays in
        /// effect.
        /// </summary>
        public override bool IsLongRunningProcess => true;
    }
}
