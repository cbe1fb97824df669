/*
 * Sets a demand's state to NotProcessed with reason LicenseDemandReceived; it reads no data and
 * has no branches.
 */
using System.Diagnostics.CodeAnalysis;
using Valnonex.WorkProcess.Core.StateManager;
using talnerex.LicenseManager.BizLogic.Common.DataContracts;
using talnerex.LicenseManager.BizLogic.Components.Processes;

namespace talnerex.LicenseManager.BizLogic.Components.StateMachines.LicenseDemands
{
	[ExcludeFromCodeCoverage]
	public class InitDemandActionDescriptor : ObjectStateActionDescriptor<LicenseDemandState, LicenseDemandStateReason>
	{
		/// <summary>
		/// Creates an instance of a InitDemandActionDescriptor class.
		/// </summary>
		public InitDemandActionDescriptor()
			: base(StateManager.Instance)
		{
		}

		protected override void Run(ActivateStateEventArgs<LicenseDemandState, LicenseDemandStateReason> e)
		{
			// The event's process context is passed on to SetState unchanged.
			SetState(e.Context.ProcessContext, LicenseDemandState.NotProcessed, LicenseDemandStateReason.LicenseDemandReceived);
		}
	}
}
