using talnerex.SPS.Contracts.Portal.DataContracts;

namespace talnerex.Portal.WebUI.DlgControls
{
	/// <summary>
	/// States (SPSCommonClassBase.State) of an approval task that the booking and approval tabs test for:
	/// the task still waits for its decision.
	/// </summary>
	public enum HardcodedBookingState
	{
		PendingApproval = ApprovalTaskState.Open
	}
}
