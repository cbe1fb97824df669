/*
 * Defines the integer codes for the license manager's states, state reasons, filter kinds,
 * detection kinds, transfer options and journal actions. Every member has an explicit number, so
 * the numbers stay fixed when members are reordered or added. Several enums declare members out of
 * numeric order, and a few give one number two names. The schema constant classes in
 * SchemaValues.cs cast these members to int or short, so changing a number here also changes those
 * constants.
 */
using System;

namespace talnerex.LicenseManager.BizLogic.Common.DataContracts
{
	public enum ADSourceFilterType
	{
		ByADGroup = 0,
		BySoftware = 1,
		Ids = 2
	}

	public enum AssetType
	{
		AssetDevice = 0,
		AssetUser = 1
	}

	/// <summary>
	/// The numbers follow declaration order from 0 to 17. None (0) and NoConsolidation (16) are
	/// separate values, so a test against None alone does not catch NoConsolidation. Default (9) is
	/// an ordinary member; default(DemandConsolidationType) is None (0). Single (17) is what
	/// LicenseModelConsolidationType.Single reads.
	/// </summary>
	public enum DemandConsolidationType
	{
		None = 0,
		Advanced = 1,
		Consolidated = 2,
		ConsolidatedPerTreeStructure = 3,
		ConsolidatedPerUser = 4,
		ConsumerComputerPerInstallation = 5,
		ConsumerComputerRelevantForCompliance = 6,
		ConsumerComputerRelevantForCompliancePrincipalUserPreferred = 7,
		ConsumerPerson = 8,
		Default = 9,
		ForDifferentTarget = 10,
		ForIrrelevant = 11,
		ForSameTarget = 12,
		General = 13,
		Instance = 14,
		NamedUser = 15,
		NoConsolidation = 16,
		Single = 17
	}

	/// <summary>
	/// An unset field of this type holds Undefined (0), which LicenseDemandQualification.Unknown
	/// reads. Qualified (3) and Unqualified (4) are separate values, so "not Qualified" also covers
	/// Undefined, NoDecision and NotSatisfied.
	/// </summary>
	public enum DemandQualification
	{
		Undefined = 0,
		NoDecision = 1,
		NotSatisfied = 2,
		Qualified = 3,
		Unqualified = 4
	}

	public enum FingerprintClassificationResult
	{
		ClassifiedManually = 0,
		Compliant = 1,
		Ignored = 2,
		IgnoredManually = 3,
		MissingSoftwareMeets = 4,
		MissingSoftwareRequest = 5,
		NoMatch = 6,
		Success = 7,
		SurpResolvedLicenseMetric = 8
	}

	/// <summary>
	/// Values 12 to 15 are declared after Valid (11) and are what ApplicationState reads.
	/// MatchState.OldStateValue stores Ignored (7) as a short.
	/// </summary>
	public enum FingerprintState
	{
		Init = 0,
		Acknowledged = 1,
		Assigned = 2,
		Compliant = 3,
		FingerprintIgnored = 4,
		FingerprintMatched = 5,
		FingerprintNew = 6,
		Ignored = 7,
		Imported = 8,
		NonCompliant = 9,
		Recognized = 10,
		Valid = 11,
		Detected = 12,
		AssignedManually = 13,
		Hidden = 14,
		AutoCreateLicense = 15
	}

	/// <summary>
	/// ApplicationIsNotMatched (17), CategoryNotCommercial (18) and ConsiderRelevant (19) are cast
	/// to short by IgnoreReason. Ignored here is 6, not the 7 that FingerprintState.Ignored has.
	/// </summary>
	public enum FingerprintStateReason
	{
		None = 0,
		AutoImported = 1,
		ClassifiedManually = 2,
		Compliant_Qualified = 3,
		Error = 4,
		FingerprintNew = 5,
		Ignored = 6,
		IgnoredManually = 7,
		ManuallySet = 8,
		MatchFound = 9,
		Valid_Dispersed = 10,
		Valid_MleMissMeetsSwa = 11,
		Valid_MleSurpMeetsLeu = 12,
		Valid_MleSurpMeetsSwa = 13,
		Valid_Waiting = 14,
		UnclassifiedManually = 15,
		FingerprintWithoutReportAsApplication = 16,
		ApplicationIsNotMatched = 17,
		CategoryNotCommercial = 18,
		ConsiderRelevant = 19
	}

	public enum FragmentIdType
	{
		Allocation = 0,
		Asset = 1,
		FingerPrint = 2,
		HostingDemands = 3,
		Inventory = 4,
		ObjectId = 5,
		Singular = 6,
		Software = 7
	}

	/// <summary>
	/// The names match ApplicationDetectionType, but the numbers differ: AIXServer is 0 here and 3
	/// there. Converting between the two by number turns AIXServer into ASMDetected, while
	/// converting by name keeps them aligned. LicenseMetering (1) and OracleDatabase (2) have the
	/// same number in both enums.
	/// </summary>
	public enum InventoryDetectionType
	{
		AIXServer = 0,
		LicenseMetering = 1,
		OracleDatabase = 2
	}

	public enum InventoryFilterType
	{
		All = 0,
		AllWithExcludedComputers = 1,
		Asset = 2,
		CompanyCode = 3,
		Fingerprint = 4,
		Ids = 5,
		Installation = 6,
		LicenseDemand = 7,
		SoftwarePackage = 8,
		Unclassified = 9
	}

	public enum LicenseAvailabilityState
	{
		Unknown = 0,
		Expired = 1,
		NegotiationPeriod = 2
	}

	public enum LicenseClassificationResult
	{
		Assigned = 0,
		NotAssigned = 1
	}

	public enum LicenseDemandSource
	{
		ADGroup = 0,
		ActiveDirectory = 1,
		Anonymous = 2,
		Booking = 3,
		CloudSubscriber = 4,
		CloudSubscribers = 5,
		ComputerInventoryApplication = 6,
		CustomField = 7,
		Demand = 8,
		DemandRule = 9,
		Group = 10,
		Inventory = 11,
		Manual = 12,
		ProcessorEvent = 13,
		RecoveryObjects = 14,
		Reservation = 15,
		ServiceBooking = 16,
		SoftwareInstallation = 17,
		SourceRule = 18,
		LicenseContract = 19
	}

	/// <summary>
	/// Declaration order is not numeric order. Pending (101) sits between New (3) and Approved (4),
	/// Closed is 99 and Ordered is 100, and PendingAccepted and PendingDeclined are 105 and 106. No
	/// member has 102 to 104. Sorting or range checks by value therefore do not follow the listed
	/// order. The default is Undefined (0).
	/// </summary>
	public enum LicenseDemandState
	{
		Undefined = 0,
		Unknown = 1,
		Init = 2,
		New = 3,
		Pending = 101,
		Approved = 4,
		Assigned = 5,
		AssigningLicenses = 6,
		AwaitingLicenseAssignment = 7,
		Certificated = 8,
		Closed = 99,
		Completed = 9,
		Confirmed = 10,
		Consolidated = 11,
		Declined = 12,
		DemandConsolidated = 13,
		DemandValid = 14,
		Disposed = 15,
		Entitled = 16,
		Examination = 17,
		Excluded = 18,
		Ignored = 19,
		IgnoredForLicense = 20,
		Invalid = 21,
		InvalidOrRestrictedAssignmentFound = 22,
		LicenseRequired = 23,
		Licensed = 24,
		LicensingPending = 25,
		MarketingDataRequired = 26,
		NoAssignmentTargetFound = 27,
		NotLicensed = 28,
		NotNeeded = 29,
		NotProcessed = 30,
		Obsolete = 31,
		OpenRemainder = 32,
		Ordered = 100,
		PartiallyLicensed = 33,
		PartlyAssigned = 34,
		Processed = 35,
		Qualified = 36,
		Ready = 37,
		ReadyForLicense = 38,
		ReadyToConfirm = 39,
		Received = 40,
		Registered = 41,
		Render = 42,
		Retired = 43,
		Selected = 44,
		Unable = 45,
		Unconsolidated = 46,
		Unqualified = 47,
		UpdatingState = 48,
		Valid = 49,
		WaitingForConfirmation = 50,
		Querying = 51,
		PendingAccepted = 105,
		PendingDeclined = 106,
		Discovered = 52,
		Unassigned = 53,
		Changed = 54,
		Satisfied = 55,
		Unsatisfied = 56,
		Rejected = 57,
		ForApproval = 58,
		IncompleteCalculated = 59,
		NotAssigned = 60,
		LicenseConflict = 61,
		Fulfilled = 62,
		Checking = 63,
		Ended = 64,
		Consumed = 65,
		ToBeAssignedToNextConsumer = 66
	}

	/// <summary>
	/// The numbers run 0 to 73 in declaration order, and Initial (0) is the default. Several names
	/// also appear in LicenseDemandState with different numbers: Consolidated is 6 here and 11
	/// there, Unknown is 56 here and 1 there. So a reason and a state with the same name cannot be
	/// swapped by number.
	/// </summary>
	public enum LicenseDemandStateReason
	{
		Initial = 0,
		ActivationSuspended = 1,
		ApprovedForConfirmationMode = 2,
		AssignedLicensesMismatch = 3,
		AutoqualifyOff = 4,
		Compliant = 5,
		Consolidated = 6,
		ConsolidatedByDowngrades = 7,
		CountIsZero = 8,
		Deleted = 9,
		DemandDeleted = 10,
		DemandWithTargetIdentifcationFailure = 11,
		DeniedForConfirmationMode = 12,
		EstablishedAutomatically = 13,
		IgnoredAsBaseDemandRuleSatisfiedByDowngrades = 14,
		IgnoredAsNotRelevantForHosting = 15,
		Invalid_ChildCountNegative = 16,
		Invalid_ConsolidationFailure = 17,
		Invalid_NotValidated = 18,
		IrrelevantSameTargetHandling = 19,
		LicenseConsolidatedAsAdGroupHostingDevices = 20,
		LicenseConsolidatedAsConsumedByOtherDemand = 21,
		LicenseConsolidatedAsDowngradeVersion = 22,
		LicenseConsolidatedAsIncludedInSoftwareSuite = 23,
		LicenseConsolidatedAsNotRelevant = 24,
		LicenseConsolidatedAsSecondCopy = 25,
		LicenseDemandReceived = 26,
		LicenseDemandValid = 27,
		LicenseDetectionEldirEldirComboAndInstallablesNotDeleted = 28,
		LicenseDetectionEldirEldirComboOrInstallablesDeleted = 29,
		LicenseDetectionInactive = 30,
		LicenseModelChanged = 31,
		LowerLevelDemand = 32,
		NewImported = 33,
		PartiallyAssigned = 34,
		ProcessingError = 35,
		Reactivated = 36,
		RecalculatePending = 37,
		Recalculation = 38,
		RemovedFromConsolidation = 39,
		RequirementIgnoredByConsolidation = 40,
		RequirementOutOfCompliance = 41,
		RequirementRejected = 42,
		ResetOfConsolidation = 43,
		ResetOfNegativeDecisionOutcome = 44,
		ResetOfQualification = 45,
		SecondCopy = 46,
		SelectedAutomatically = 47,
		SelectedManually = 48,
		SideBySideConsolidation = 49,
		SoftwareSuite = 50,
		Split = 51,
		Valid_Qualified = 52,
		Valid_Unconfirmed = 53,
		Valid_Unqualified = 54,
		AlternativeAssignmentUnassigned = 55,
		Unknown = 56,
		Succeeded = 57,
		DecidedByLicenseModelComparison = 58,
		ConsumerLevelConsolidation = 59,
		Revoked = 60,
		WaitingReactivation = 61,
		ProtectiveLicense = 62,
		IsLicenseAssignment = 63,
		Manual = 64,
		LicenseModelChangedOther = 65,
		Excluded = 66,
		NOInClassificationForCancel = 67,
		IncompleteByLicenseCalculated = 68,
		IncompleteByDemandCalculator = 69,
		ApplicationUsageOpen = 70,
		ApplicationUsageClosed = 71,
		LicenseModelSelected = 72,
		ExcessExpression = 73
	}

	/// <summary>
	/// Most members are numbered in declaration order from 0 to 28. The exception is InActive,
	/// which is an alias and gets no number of its own. Planning (25) and Ordered (26) are read
	/// through AssetManagement.AssetClasses.LicenseState.Status, and ToBeRequestedCreated (28) is
	/// read by AssetClassLicenseStateValidityType.
	/// </summary>
	public enum LicenseState
	{
		New = 0,
		Pending = 1,
		Active = 2,
		Assigned = 3,
		AssignmentInvalid = 4,
		Available = 5,
		Expired = 6,
		FullyAssigned = 7,
		HardwareReferenceFail = 8,
		Inactive = 9,
		Invalid = 10,
		PartiallyAssigned = 11,
		Processed = 12,
		Retired = 13,
		Unused = 14,
		Unvalidated = 15,
		Used = 16,
		Valid = 17,
		ValidationSkipped = 18,
		ValidationUnavailable = 19,
		Initiated = 20,
		ChangeInProgress = 21,
		ValidationInProgress = 22,
		Cancelling = 23,
		UnderCapacity = 24,
		/// <summary>
		/// InActive and Inactive are both 9, so either spelling parses to the same value. ToString
		/// on 9 returns one of the two names, and which one is not fixed, so comparing the text
		/// against one spelling can fail.
		/// </summary>
		InActive = Inactive,
		Planning = 25,
		Ordered = 26,
		PartialUsed = 27,
		ToBeRequestedCreated = 28
	}

	/// <summary>
	/// WaitingToBeCreated (28) is read by AssetClassLicenseStateLocationType. It has the same
	/// number as LicenseState.ToBeRequestedCreated, but the two belong to different enums.
	/// </summary>
	public enum LicenseStateReason
	{
		Initial = 0,
		ACTIVATED = 1,
		ASSIGNMENTID_OK = 2,
		Assign = 3,
		AssignAndValidatbeDemandFailure = 4,
		AssignDemand = 5,
		BaseLicenseDeleted = 6,
		Classified = 7,
		DETACHED_BASE_LICENSES = 8,
		Imported = 9,
		InitiatedObject = 10,
		LicenseDataError = 11,
		LicenseDataUnavailable = 12,
		LicenseLease = 13,
		LicenseLeaseExpired = 14,
		LicenseRecursiveValidation = 15,
		LicenseRequirementsNotMet = 16,
		LicenseRestoration_NotEnoughUsageRights = 17,
		LicenseTransfer = 18,
		LicenseValid = 19,
		OverAssigned = 20,
		ResettingNotAssigned = 21,
		SoftwareAssetClassLicenseImport_SoftwareAssetClassLicenseIsInNegotiation = 22,
		SoftwareAssetClassLicenseImport_SoftwareAssetClassLicenseIsNotUsable = 23,
		SoftwareUnknown = 24,
		TerminatedMigratedToGreaterLicenseEdition = 25,
		UNVALIDATED = 26,
		VersionUpgrade = 27,
		WaitingToBeCreated = 28
	}

	public enum LicenseType
	{
		BaseOrSingle = 0,
		OEM = 1,
		OEMCertificateOfAuthenticity = 2,
		Upgrade = 3,
		/// <summary>
		/// Oem is an alias of OEM (1), so both names give the same value and compare equal.
		/// </summary>
		Oem = OEM
	}

	/// <summary>
	/// Each named bit is a separate power of two from 1 to 32768, so the results combine with "|".
	/// For example, MissingProof | MissingSoftware is 64 + 128 = 192. A single bit is tested with
	/// (value &amp; flag) != 0. None has no bits, so HasFlag(None) is true for every value.
	/// </summary>
	[Flags]
	public enum LicenseValidationDetails
	{
		None = 0,
		CompanyCodeMismatch = 1,
		ComplianceStatus = 2,
		ExpectedPeriodOfTime = 4,
		MissingLicenseModel = 8,
		MissingMaintenance = 16,
		MissingPeriodOfTime = 32,
		MissingProof = 64,
		MissingSoftware = 128,
		NotAvailable = 256,
		NotDeterminable = 512,
		NotInPeriodOfTime = 1024,
		OEM_DeviceAssignmentMissing = 2048,
		RequirementsNotMet = 4096,
		TenantUpdateCache = 8192,
		ValidationError = 16384,
		WrongMinorVersion = 32768,
		/// <summary>
		/// An alias of None (0). A result with no details equals both names.
		/// </summary>
		EmptyValidationDetails = None
	}

	/// <summary>
	/// An unset result holds NotCalculated (0), which is distinct from Unchecked (1) and
	/// NotValidated (4).
	/// </summary>
	public enum LicenseValidationResult
	{
		NotCalculated = 0,
		Unchecked = 1,
		Invalid = 2,
		NotAvailable = 3,
		NotValidated = 4,
		Valid = 5,
		ValidWithWarnings = 6,
		ValidationSkipped = 7,
		ValidationUnavailable = 8
	}

	public enum LisState
	{
		Changed = 0,
		Merged = 1,
		PossibleCatalogue = 2,
		UpToDate = 3,
		/// <summary>
		/// Uptodate is an alias of UpToDate (3). Undefined keeps 4, which LISState.Undefined reads.
		/// </summary>
		Uptodate = UpToDate,
		Undefined = 4,
		AutoNew = 5,
		Updated = 6,
		Deactivated = 7,
		NeedsFollowUp = 8
	}

	public enum ProcessStepState
	{
		Pending = 0,
		Failed = 1,
		Finished = 2,
		Running = 3
	}

	/// <summary>
	/// Declared out of numeric order: InProgress is 1 and ReconsoldationRequired is 2, though both
	/// are listed after ReconcilationProcess (5). Waiting (6) is read by
	/// LicenseDemandProcessingStatus.
	/// </summary>
	public enum ReconsolidationStatus
	{
		Unknown = 0,
		Archive = 3,
		Dirty = 4,
		ReconcilationProcess = 5,
		InProgress = 1,
		ReconsoldationRequired = 2,
		Waiting = 6
	}

	public enum SoftwareApprovalType
	{
		Automatic = 0,
		Manual = 1
	}

	public enum SoftwareUsageValidationResult
	{
		ReportedUsagesIsEmpty = 0,
		Success = 1,
		UsagesNotTracked = 2
	}

	public enum DataSource
	{
		GenericDataSource = 0,
		License = 1,
		LicenseItem = 2
	}

	/// <summary>
	/// Uses the same names as InventoryDetectionType, but with AIXServer at 3 and ASMDetected at 0.
	/// </summary>
	public enum ApplicationDetectionType
	{
		ASMDetected = 0,
		LicenseMetering = 1,
		OracleDatabase = 2,
		AIXServer = 3
	}

	public enum SoftwareProductGroup
	{
		Other = 0,
		Operatingsystem = 1,
		Ignored = 2
	}

	/// <summary>
	/// Journal entry types of the license management objects.
	/// </summary>
	public enum ActivityAction
	{
		/// <summary>
		/// The numbers run consecutively from 700 to 733. Zero has no name, so
		/// default(ActivityAction) prints as "0" and is not a defined action.
		/// </summary>
		ADLinkUnlink = 700,
		AnalyzeSetBaseline = 701,
		ApproveLicenseRequest = 702,
		Assigned = 703,
		AssignedFingerPrint = 704,
		CHANGE = 705,
		ChangeCount = 706,
		ChangeLISAutoSync = 707,
		ChangeLicenseModel = 708,
		ChangeManual = 709,
		ChangeRecalculation = 710,
		ChangeSoftwareManually = 711,
		DenyLicenseRequest = 712,
		Disconnected = 713,
		FingerprintLinkedToSoftware = 714,
		IgnoreOnList = 715,
		LISMerge = 716,
		LinkSoftware = 717,
		LinkToDemandRule = 718,
		LinkUnlinkDowngrade = 719,
		LinkUnlinkIncludedIntoSuite = 720,
		LinkUnlinkSuite = 721,
		LinkUnlinkWindowsVersion = 722,
		Merge = 723,
		ModifySoftwareUsageLog = 724,
		NewDataObjectReferenced = 725,
		ResetQualification = 726,
		SwitchDemandConfirmationMode = 727,
		SwitchReportingMode = 728,
		TrackConsolidationByDowngrades = 729,
		TrackRemote = 730,
		Transfer = 731,
		TransferNew = 732,
		TransferPartly = 733
	}

	public enum TransferBaseLicenses
	{
		WithBaseLicensesCompletely = 0,
		LeaseAsBaseLicense = 1,
		OwnByParent = 2
	}

	public enum TransferLicensesMode
	{
		Complete = 0,
		Partial = 1,
		MergeWithParent = 2
	}

	public enum EndOfMaintenanceLicenseOptions
	{
		CreateMaintenanceRenewal = 0,
		ConvertToOtherSoftware = 1,
		ConvertToOtherSoftwareAndCreateMaintenanceRenewal = 2
	}

	public enum ServiceBookingAcceptanceState
	{
		NotRequired = 0,
		Approved = 1
	}

	public enum ServiceBookingOrderType
	{
		Install = 0,
		Uninstall = 1
	}

	public enum ServiceBookingProvisioningState
	{
		Open = 0,
		Success = 1,
		NotAvailable = 2
	}

	/// <summary>
	/// The only member is Approved (1). An unset field holds 0, which has no name, and
	/// ApprovalState.Approved reads 1.
	/// </summary>
	public enum ServiceBookingApprovalState
	{
		Approved = 1
	}

	/// <summary>
	/// Active (0) is the default and is read by both SoftwareState.Active and StatusService.Active.
	/// InUse (1) and ControlledDisuse (2) are read through
	/// AssetManagement.AssetClasses.AssetState.Status.
	/// </summary>
	public enum CommonStatus
	{
		Active = 0,
		InUse = 1,
		ControlledDisuse = 2
	}
}
