/*
 * Routes activation of license demands, licenses and fingerprints to one StateManager, calling
 * ActivateState with that kind's state and reason types and its schema type id. A process-wide
 * instance is built lazily from StateManager.Instance, while RegisterStateMachines adds the
 * demand, license and fingerprint state machines to a given StateManager and hands it back. Each
 * kind has an overload without and one with a ProcessContext. Only the demand overloads without a
 * context read the global configuration, which can divert a demand into the reconciliation
 * workflow instead of activating it.
 */
using System;
using Valnonex.WorkProcess.Core.StateManager;
using talnerex.LicenseManager.BizLogic.Common.DataContracts;
using talnerex.LicenseManager.BizLogic.Components.LicenseDemand;
using talnerex.LicenseManager.BizLogic.Components.StateMachines.Fingerprint;
using talnerex.LicenseManager.BizLogic.Components.StateMachines.LicenseDemands;
using talnerex.LicenseManager.BizLogic.Components.StateMachines.Licenses;
using talnerex.LicenseManager.BizLogic.Components.Utility;
using talnerex.SPS.BizLayer.Services.Processes;
using talnerex.SPS.Utility.GlobalConfiguration;

namespace talnerex.LicenseManager.BizLogic.Components
{
    /// <summary>
    /// Activates demands, licenses and fingerprints through their state machines.
    /// </summary>
    public class BizLogicStateManager
    {
        /// <summary>
        /// Lazy&lt;T&gt; in its default mode builds the instance once, on the first read of
        /// Instance, even when several threads read it at the same time.
        /// </summary>
        private static readonly Lazy<BizLogicStateManager> _instance = new Lazy<BizLogicStateManager>(() => new BizLogicStateManager(StateManager.Instance));

        private readonly StateManager _stateManager;

        public BizLogicStateManager(StateManager stateManager)
        {
            // Every activation goes through this StateManager. Because the constructor is public,
            // code can use a StateManager other than the lazily built default.
            _stateManager = stateManager;
        }

        /// <summary>
        /// Registers the demand, license and fingerprint state machines; StateManager.Instance is
        /// created with them.
        /// </summary>
        public static StateManager RegisterStateMachines(StateManager stateManager)
        {
            stateManager.RegisterStateMachine(new LicenseDemandStateMachine());
            stateManager.RegisterStateMachine(new LicenseStateMachine());
            stateManager.RegisterStateMachine(new FingerprintStateMachine());
            // Returning the argument lets the call be used inline wherever a StateManager is
            // expected.
            return stateManager;
        }

        public static BizLogicStateManager Instance
        {
            get { return _instance.Value; }
        }

        public void ActivateLicenseRequirement(Guid demandObjId)
        {
            // Passes forceActivation as false, so with the reconciliation workflow on this call
            // only marks the demand.
            ActivateLicenseRequirement(demandObjId, false);
        }

        /// <summary>
        /// With the reconciliation workflow on, a demand that is not forced is only marked for the
        /// next reconciliation run.
        /// </summary>
        public void ActivateLicenseRequirement(Guid demandObjId, bool forceActivation)
        {
            // A true forceActivation short-circuits before the configuration is read. With force
            // false and the workflow on, the demand is marked and the method returns with no state
            // change. With force false and the workflow off, or with force true, the demand is
            // activated at once.
            if (!forceActivation && GlobalConfigurationProvider.Instance.LicenseManagementConfiguration.UseComplianceReconciliationWorkflow)
            {
                ReconciliationWorkflowManager.MarkSingleDemandAsReconciliationRequired(demandObjId);
                return;
            }
            _stateManager.ActivateState<LicenseDemandState, LicenseDemandStateReason>(DataSchemaHelper.LCMLicenseDemandTypeId, demandObjId);
        }

        /// <summary>
        /// There is no configuration check here: with a process context the demand is always
        /// activated directly, even when the reconciliation workflow is on.
        /// </summary>
        public void ActivateLicenseRequirement(ProcessContext context, Guid demandObjId)
        {
            _stateManager.ActivateState<LicenseDemandState, LicenseDemandStateReason>(context, DataSchemaHelper.LCMLicenseDemandTypeId, demandObjId);
        }

        public void ActivateLicense(Guid licenseObjId)
        {
            _stateManager.ActivateState<LicenseState, LicenseStateReason>(DataSchemaHelper.SPSAssetTypeLicenseId, licenseObjId);
        }

        public void ActivateLicense(ProcessContext context, Guid licenseObjId)
        {
            _stateManager.ActivateState<LicenseState, LicenseStateReason>(context, DataSchemaHelper.SPSAssetTypeLicenseId, licenseObjId);
        }

        public void ActivateFingerprint(Guid fingerprintObjId)
        {
            // Fingerprints are addressed with the application type id, SPSApplicationTypeId, in
            // both fingerprint overloads.
            _stateManager.ActivateState<FingerprintState, FingerprintStateReason>(DataSchemaHelper.SPSApplicationTypeId, fingerprintObjId);
        }

        public void ActivateFingerprint(ProcessContext context, Guid fingerprintObjId)
        {
            _stateManager.ActivateState<FingerprintState, FingerprintStateReason>(context, DataSchemaHelper.SPSApplicationTypeId, fingerprintObjId);
        }
    }
}
