namespace talnerex.LicenseManager.BizLogic.Components.Assignment
{
	/// <summary>
	/// Enum that describes results of assignment attempt
	/// </summary>
	internal enum AssignmentAttemptResult
	{
		/// <summary>
		/// Object was successfully assigned
		/// </summary>
		Assigned,

		/// <summary>
		/// Assigned with license model change (e.g. from full license to virtual instance)
		/// </summary>
		AssignedWithLicenseModelChange,

		/// <summary>
		/// Can't be assigned
		/// </summary>
		NotAssigned,

		/// <summary>
		/// Can be assigned only after consolidation
		/// </summary>
		ConsolidationRequiredAfterModelChange,

		/// <summary>
		/// Impossible to change license model
		/// </summary>
		ModelChangeNotPossible
	}
}
