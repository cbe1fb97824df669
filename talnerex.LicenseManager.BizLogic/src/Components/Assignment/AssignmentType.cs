namespace talnerex.LicenseManager.BizLogic.Components.Assignment
{
	/// <summary>
	///   Type of assignment
	/// </summary>
	public enum AssignmentType
	{
		/// <summary>
		/// Order matters because the unassignment handler compares these values numerically.
		/// </summary>
		DefaultLicense,
		AlternativeLicense
	}
}
