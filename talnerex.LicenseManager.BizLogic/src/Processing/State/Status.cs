namespace talnerex.LicenseManager.BizLogic.Processing.State
{
	/// <summary>
	/// State of task
	/// </summary>
	public enum Status
	{
		/// <summary>
		/// Completed is zero, so it is the default for an unset status.
		/// </summary>
		Completed,
		InProgress
	}
}
