using System;

namespace Valnonex.ServiceRepository.Contracts.Components.Monitoring
{
	/// <summary>
	/// Process management API exposed by internal service repository to the service repository itself
	/// </summary>
	public interface IProcessActivationManager
	{
		/// <summary>
		/// Resets process status. The where expression narrows which rows are affected.
		/// </summary>
		void ResetProcessStatus(string whereExpression = null);

		void ReportProcessSuccess(Guid processDefinitionId);
		
		/// <summary>
		/// Records a failure for a process definition together with its error text.
		/// </summary>
		void ReportProcessFailure(Guid processDefinitionId, string error);
	}
}
