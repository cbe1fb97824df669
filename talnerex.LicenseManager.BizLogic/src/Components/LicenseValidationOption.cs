using System;

namespace talnerex.LicenseManager.BizLogic.Components
{
	/// <summary>
	/// Each value is a distinct bit, so options combine with bitwise OR.
	/// </summary>
	[Flags]
	public enum LicenseValidationOption
	{
		/// <summary>
		/// Check only assigned software
		/// </summary>
		ValidateSoftwareAssociating = 1,

		/// <summary>
		/// Check if evidence exist
		/// </summary>
		ValidateEvidence = 2,

		/// <summary>
		/// Check that software is full license
		/// </summary>
		ValidateFullLicense	= 4,

		/// <summary>
		/// Check that software is oem license
		/// </summary>
		ValidateOEMLicense = 8,

		/// <summary>
		/// Check that software is update license
		/// </summary>
		ValidateUpdateLicense = 16,

		/// <summary>
		/// Check if maintenance is active
		/// </summary>
		ValidateMaintenance = 32,

		/// <summary>
		/// Validate that license period is ok
		/// </summary>
		ValidateLicensePeriod = 64,

		/// <summary>
		/// Validate that license is available and count is positive
		/// </summary>
		ValidateAvailability = 128,

		/// <summary>
		/// Validate licesnse model of software and assigned license
		/// </summary>
		ValidateLicenseModel = 256,

        /// <summary>
        /// Validate that license Company Code properties is correct according to software
        /// </summary>
        ValidateCompanyCode = 512,

        /// <summary>
        /// Validate that license Device Restriction properties is correct according to software
        /// </summary>
        ValidateDeviceRestriction = 1024,

        /// <summary>
        /// Check that software is correct license type
        /// </summary>
        ValidateLicenseType = 2048,

		/// <summary>
		/// This sums to 4095 (bits 1 through 2048). A new flag must be added here to be included.
		/// </summary>
		ValidateAll = ValidateSoftwareAssociating | ValidateEvidence | ValidateFullLicense
			| ValidateOEMLicense | ValidateUpdateLicense | ValidateMaintenance | ValidateLicensePeriod
			| ValidateAvailability | ValidateLicenseModel | ValidateCompanyCode | ValidateDeviceRestriction | ValidateLicenseType
	}
}
