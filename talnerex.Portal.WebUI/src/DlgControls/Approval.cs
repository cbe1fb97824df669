namespace talnerex.Portal.WebUI.DlgControls
{
	/// <summary>
	/// A task's decision on one booking, as the values of the pickup SVCServiceBookingPickupApprovalStatus:
	/// none (the task is no longer pending), approved by the task, rejected.
	/// </summary>
	public enum Approval
	{
		Undefined = 0,
		Approved = 1,
		Rejected = 2
	}
}
