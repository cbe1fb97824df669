/*
 * Holds one license demand's data for validation, filled from the row columns aliased with the
 * same names in DemandValidationManager.GetDemands, plus helpers that classify the demand by
 * license model consolidation type and target.
 */
using System;
using talnerex.LicenseManager.BizLogic.Common.DataContracts;

namespace talnerex.LicenseManager.BizLogic.Components.LicenseDemand.Validation
{
    public class DemandValidationInfo
    {
        public Guid ObjectId { get; set; }
        public Guid Software { get; set; }
        public Guid SoftwareTenantId { get; set; }
        public Guid LicenseModel { get; set; }
        public DemandConsolidationType ConsolidationType { get; set; }
        public bool Manual { get; set; }
        public bool Anonymous { get; set; }
        public int Count { get; set; }
        public bool RecalculateCountAutomatically { get; set; }
        public Guid ComputerObjId { get; set; }
        public Guid UserObjId { get; set; }
        public Guid HostId { get; set; }
        public int HostState { get; set; }
        public int PrincipalUserState { get; set; }
        public bool PreventConsolidation { get; set; }
        public bool ComputerPowerStateCompliant { get; set; }
        public bool HostPowerStateCompliant { get; set; }
        public int ConsumerState { get; set; }

        /// <summary>
        /// A target counts as a user or a device by whether the matching id is non-empty; both can
        /// be false at once.
        /// </summary>
        public bool IsTargetUser
        {
            get { return UserObjId != Guid.Empty; }
        }

        public bool IsTargetDevice
        {
            get { return ComputerObjId != Guid.Empty; }
        }

        /// <summary>
        /// An empty UserObjId is treated as an asset target; ComputerObjId is not checked here.
        /// </summary>
        public bool IsNamedUserModelDemandWithAssetTarget()
        {
            return ConsolidationType == DemandConsolidationType.NamedUser && UserObjId == Guid.Empty;
        }

        /// <summary>
        /// Only Default and Advanced models with a host count as virtual machine demands, while
        /// IsAssetModelDemandWithUserTarget also accepts General.
        /// </summary>
        public bool IsVirtualMachineDemand()
        {
            return (ConsolidationType == DemandConsolidationType.Default || ConsolidationType == DemandConsolidationType.Advanced) && HostId != Guid.Empty;
        }

        public bool IsAssetModelDemandWithUserTarget()
        {
            return (ConsolidationType == DemandConsolidationType.Default || ConsolidationType == DemandConsolidationType.Advanced || ConsolidationType == DemandConsolidationType.General) && UserObjId != Guid.Empty;
        }
    }
}
