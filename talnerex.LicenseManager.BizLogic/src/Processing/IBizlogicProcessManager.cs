/*
 * Contract for queuing work or work items and for activating licenses, demands or described
 * objects within a given process id. Optional extra condition strings can be passed.
 */
using talnerex.LicenseManager.BizLogic.Components;
using Valnonex.WorkProcess.Core.Processing;

namespace talnerex.LicenseManager.BizLogic.Processing
{
    public interface IBizlogicProcessManager
    {
        void Add( IWork work );

		void Add( IWorkItem workItem );

		void ActivateLicenseWithinProcess(System.Guid processId, string additionalCondition = null);

		void ActivateDemandWithinProcess(System.Guid processId, string additionalCondition = null, bool forceActivation = false);

        /// <summary>
        /// Because of params, callers may pass any number of descriptors as separate arguments.
        /// </summary>
        void ActivateObjectWithinProcess( params ObjectActivationDescriptor[] descriptors );
    }
}
