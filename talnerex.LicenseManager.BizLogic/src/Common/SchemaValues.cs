/*
 * Exposes enum members as int or short constants and schema class and attribute names as string
 * constants, grouped in static classes named after the schema. The constants are compile-time
 * values, so each number is fixed from the enum member when the assembly is built and changes only
 * if the enum number changes. Some groups read different enums under similar names, so the same
 * name can carry different numbers. Nested classes give dotted paths such as
 * AssetManagement.AssetClasses.AssetState.Status.InUse.
 */
using talnerex.LicenseManager.BizLogic.Common.DataContracts;

namespace talnerex.LicenseManager.BizLogic
{
    // The files name the pickup values of the schema under several names; each name here reads the
    // one value set in Common.DataContracts (LicenseDemandState, LicenseDemandStateReason, ...).
    // Class and attribute names are the schema's own names.

    internal static class DemandState
    {
        /// <summary>
        /// Valid reads 49, Ignored 19, and Unassigned to IncompleteCalculated read the run 53 to
        /// 59.
        /// </summary>
        public const int Valid = (int)LicenseDemandState.Valid;
        public const int Ignored = (int)LicenseDemandState.Ignored;
        public const int Unassigned = (int)LicenseDemandState.Unassigned;
        public const int Changed = (int)LicenseDemandState.Changed;
        public const int Satisfied = (int)LicenseDemandState.Satisfied;
        public const int Unsatisfied = (int)LicenseDemandState.Unsatisfied;
        public const int Rejected = (int)LicenseDemandState.Rejected;
        public const int ForApproval = (int)LicenseDemandState.ForApproval;
        public const int IncompleteCalculated = (int)LicenseDemandState.IncompleteCalculated;
    }

    internal static class DemandStates
    {
        /// <summary>
        /// Obsolete is 31, while Ended, Consumed and ToBeAssignedToNextConsumer are 64, 65 and 66.
        /// </summary>
        public const int Obsolete = (int)LicenseDemandState.Obsolete;
        public const int Ended = (int)LicenseDemandState.Ended;
        public const int Consumed = (int)LicenseDemandState.Consumed;
        public const int ToBeAssignedToNextConsumer = (int)LicenseDemandState.ToBeAssignedToNextConsumer;
    }

    internal static class LicenseDemandStateIds
    {
        /// <summary>
        /// NotAssigned is 60 and LicenseConflict is 61. Excluded reads the demand state 18, not the
        /// demand state reason Excluded (66) that DemandStateReasons.Excluded reads.
        /// </summary>
        public const int NotAssigned = (int)LicenseDemandState.NotAssigned;
        public const int LicenseConflict = (int)LicenseDemandState.LicenseConflict;
        public const int Excluded = (int)LicenseDemandState.Excluded;
        /// <summary>
        /// Consolidated is the demand state 11, while SatisfactionReason.Consolidation is the
        /// reason 6.
        /// </summary>
        public const int Consolidated = (int)LicenseDemandState.Consolidated;
    }

    internal static class eLCMLicenseDemandClassStates
    {
        /// <summary>
        /// Checking reads 63.
        /// </summary>
        public const int Checking = (int)LicenseDemandState.Checking;
    }

    internal static class LCMDemandAssignmentStateEnumInto
    {
        /// <summary>
        /// Fulfilled reads 62.
        /// </summary>
        public const int Fulfilled = (int)LicenseDemandState.Fulfilled;
    }

    internal static class LCMDemandAssignmentStateFulfilledReasonEnumInto
    {
        /// <summary>
        /// Reads the reason 59, not a demand state.
        /// </summary>
        public const int ConsumerLevelConsolidation = (int)LicenseDemandStateReason.ConsumerLevelConsolidation;
    }

    internal static class UnassignmentReasonType
    {
        /// <summary>
        /// Reads the reason Unknown (56), not LicenseDemandState.Unknown (1).
        /// </summary>
        public const int Unknown = (int)LicenseDemandStateReason.Unknown;
    }

    internal static class StatusReason
    {
        /// <summary>
        /// Succeeded is 57 and DecidedByLicenseModelComparison is 58.
        /// </summary>
        public const int Succeeded = (int)LicenseDemandStateReason.Succeeded;
        public const int DecidedByLicenseModelComparison = (int)LicenseDemandStateReason.DecidedByLicenseModelComparison;
    }

    internal static class eLCMLicenseDemandClassReasons
    {
        /// <summary>
        /// Revoked is 60 and WaitingReactivation is 61. These numbers equal
        /// LicenseDemandStateIds.NotAssigned and LicenseConflict, but they come from the reason
        /// enum.
        /// </summary>
        public const int Revoked = (int)LicenseDemandStateReason.Revoked;
        public const int WaitingReactivation = (int)LicenseDemandStateReason.WaitingReactivation;
    }

    internal static class DemandStateReasons
    {
        /// <summary>
        /// None reads Initial (0), so it equals an unset reason.
        /// </summary>
        public const int None = (int)LicenseDemandStateReason.Initial;
        public const int SecondCopy = (int)LicenseDemandStateReason.SecondCopy;
        public const int LicenseModelChanged = (int)LicenseDemandStateReason.LicenseModelChanged;
        public const int LicenseModelChangedOther = (int)LicenseDemandStateReason.LicenseModelChangedOther;
        public const int ProtectiveLicense = (int)LicenseDemandStateReason.ProtectiveLicense;
        public const int IsLicenseAssignment = (int)LicenseDemandStateReason.IsLicenseAssignment;
        public const int Manual = (int)LicenseDemandStateReason.Manual;
        public const int Excluded = (int)LicenseDemandStateReason.Excluded;
    }

    internal static class DemandReason
    {
        /// <summary>
        /// These read 67, 68 and 69.
        /// </summary>
        public const int NOInClassificationForCancel = (int)LicenseDemandStateReason.NOInClassificationForCancel;
        public const int IncompleteByLicenseCalculated = (int)LicenseDemandStateReason.IncompleteByLicenseCalculated;
        public const int IncompleteByDemandCalculator = (int)LicenseDemandStateReason.IncompleteByDemandCalculator;
    }

    internal static class DemandStateModifier
    {
        /// <summary>
        /// ApplicationUsageOpen is 70 and ApplicationUsageClosed is 71.
        /// </summary>
        public const int ApplicationUsageOpen = (int)LicenseDemandStateReason.ApplicationUsageOpen;
        public const int ApplicationUsageClosed = (int)LicenseDemandStateReason.ApplicationUsageClosed;
    }

    internal static class SatisfactionReason
    {
        /// <summary>
        /// Consolidation reads the reason Consolidated (6) and LicenseModelSelected reads 72.
        /// </summary>
        public const int Consolidation = (int)LicenseDemandStateReason.Consolidated;
        public const int LicenseModelSelected = (int)LicenseDemandStateReason.LicenseModelSelected;
    }

    internal static class LicenseDemandQualification
    {
        /// <summary>
        /// Unknown reads Undefined (0), the default qualification, and Qualified reads 3.
        /// </summary>
        public const int Unknown = (int)DemandQualification.Undefined;
        public const int Qualified = (int)DemandQualification.Qualified;
    }

    internal static class DemandSource
    {
        /// <summary>
        /// Reads 19.
        /// </summary>
        public const int LicenseContract = (int)LicenseDemandSource.LicenseContract;
    }

    internal static class LISState
    {
        public const int Undefined = (int)LisState.Undefined;
    }

    internal static class SoftwareState
    {
        /// <summary>
        /// These read LisState 5 to 8, which come after Undefined (4). Active reads CommonStatus 0,
        /// a different enum.
        /// </summary>
        public const int LISSoftwareProductClass_AutoNew = (int)LisState.AutoNew;
        public const int LISSoftwareProductClass_Updated = (int)LisState.Updated;
        public const int LISSoftwareProductClass_Deactivated = (int)LisState.Deactivated;
        public const int LISSoftwareProductClass_NeedsFollowUp = (int)LisState.NeedsFollowUp;
        public const int Active = (int)CommonStatus.Active;
    }

    internal static class StatusService
    {
        /// <summary>
        /// Same number (0) as SoftwareState.Active.
        /// </summary>
        public const int Active = (int)CommonStatus.Active;
    }

    internal static class ApplicationState
    {
        public const int Detected = (int)FingerprintState.Detected;
        public const int AssignedManually = (int)FingerprintState.AssignedManually;
        public const int Hidden = (int)FingerprintState.Hidden;
        public const int AutoCreateLicense = (int)FingerprintState.AutoCreateLicense;
    }

    internal static class ApplicationStateReason
    {
        public const int ClassifiedManually = (int)FingerprintStateReason.ClassifiedManually;
        public const int UnclassifiedManually = (int)FingerprintStateReason.UnclassifiedManually;
        public const int FingerprintWithoutReportAsApplication = (int)FingerprintStateReason.FingerprintWithoutReportAsApplication;
    }

    internal static class LicenseResource
    {
        internal static class LicenseStates
        {
            /// <summary>
            /// Used is 16 and PartialUsed is 27.
            /// </summary>
            public const int Used = (int)LicenseState.Used;
            public const int PartialUsed = (int)LicenseState.PartialUsed;
        }
    }

    internal static class AssetManagement
    {
        internal static class AssetClasses
        {
            internal static class LicenseState
            {
                internal static class Status
                {
                    /// <summary>
                    /// The full path is needed because inside AssetClasses the simple name
                    /// LicenseState binds to the nested class declared above, not to the enum. This
                    /// reads Planning as 25 and Ordered as 26.
                    /// </summary>
                    public const int Planning = (int)Common.DataContracts.LicenseState.Planning;
                    public const int Ordered = (int)Common.DataContracts.LicenseState.Ordered;
                }
            }

            internal static class AssetState
            {
                internal static class Status
                {
                    /// <summary>
                    /// InUse is 1 and ControlledDisuse is 2.
                    /// </summary>
                    public const int InUse = (int)CommonStatus.InUse;
                    public const int ControlledDisuse = (int)CommonStatus.ControlledDisuse;
                }
            }
        }
    }

    internal static class LicenseDemandProcessingStatus
    {
        /// <summary>
        /// Reads Waiting (6).
        /// </summary>
        public const int Waiting = (int)ReconsolidationStatus.Waiting;
    }

    internal static class LicenseModelConsolidationType
    {
        /// <summary>
        /// Reads 17.
        /// </summary>
        public const int Single = (int)DemandConsolidationType.Single;
    }

    internal static class AssetClassLicenseStateValidityType
    {
        /// <summary>
        /// Outside AssetManagement the simple name LicenseState binds to the enum through the using
        /// directive, giving ToBeRequestedCreated as 28.
        /// </summary>
        public const int ToBeRequestedCreated = (int)LicenseState.ToBeRequestedCreated;
    }

    internal static class AssetClassLicenseStateLocationType
    {
        /// <summary>
        /// Also 28, but taken from LicenseStateReason.
        /// </summary>
        public const int WaitingToBeCreated = (int)LicenseStateReason.WaitingToBeCreated;
    }

    /// <summary>
    /// Edition is 1 and no member has 0, so an unset value of this type has no name.
    /// </summary>
    internal enum OracleOptionType
    {
        Edition = 1
    }

    internal static class LCMLicenseDemandClassBase
    {
        /// <summary>
        /// Holds the same text as SPSLCMLicenseDemandClassBaseID.__ClassLogicalName, but the two
        /// are separate constants, so changing one does not change the other.
        /// </summary>
        public const string ClassName = "LCMLicenseDemandClassBase";
    }

    internal static class LCMLicenseDemandClassSource
    {
        public const string ClassName = "LCMLicenseDemandClassSource";
    }

    internal static class SPSAccountClassBase
    {
        public const string ClassName = "SPSAccountClassBase";
    }

    internal static class SPSLCMLicenseDemandClassBaseID
    {
        public const string __ClassLogicalName = "LCMLicenseDemandClassBase";
    }

    internal static class SPSLCMLicenseDemandClassStateID
    {
        /// <summary>
        /// __ClassLogicalName names the class, and the ClassCol constants name its State, Reason,
        /// MissingLicensesCount and AssignedLicensesCount columns.
        /// </summary>
        public const string __ClassLogicalName = "LCMLicenseDemandClassState";
        public const string ClassColState = "State";
        public const string ClassColReason = "Reason";
        public const string ClassColMissingLicensesCount = "MissingLicensesCount";
        public const string ClassColAssignedLicensesCount = "AssignedLicensesCount";
    }

    internal static class ServiceClass
    {
        internal static class Attributes
        {
            public const string Software = "Software";
        }
    }

    internal static class SoftwareClass
    {
        internal static class Attributes
        {
            public const string GlobalSoftware = "GlobalSoftware";
        }
    }

    internal static class MatchState
    {
        /// <summary>
        /// Cast to short from FingerprintState.Ignored (7). FingerprintStateReason.Ignored would be
        /// 6.
        /// </summary>
        public const short OldStateValue = (short)FingerprintState.Ignored;
    }

    internal static class IgnoreReason
    {
        /// <summary>
        /// The values 17, 18 and 19 fit in short.
        /// </summary>
        public const short ApplicationIsNotMatched = (short)FingerprintStateReason.ApplicationIsNotMatched;
        public const short CategoryNotCommercial = (short)FingerprintStateReason.CategoryNotCommercial;
        public const short ConsiderRelevant = (short)FingerprintStateReason.ConsiderRelevant;
    }

    internal static class ApprovalState
    {
        /// <summary>
        /// Reads the enum's only member, 1.
        /// </summary>
        public const int Approved = (int)ServiceBookingApprovalState.Approved;
    }

    internal static class SVCServiceBookingClassBase
    {
        public const string ClassName = "SVCServiceBookingClassBase";

        internal static class ProvisioningStates
        {
            /// <summary>
            /// Open is 0 and Success is 1. These read the same enum as
            /// SVCServiceBookingClass.ProvisioningStates, so the numbers match, but this group has
            /// no NotAvailable.
            /// </summary>
            public const int Open = (int)ServiceBookingProvisioningState.Open;
            public const int Success = (int)ServiceBookingProvisioningState.Success;
        }
    }

    internal static class SVCServiceBookingClass
    {
        internal static class Attributes
        {
            public const string AcceptanceStatus = "AcceptanceStatus";
            public const string ApprovalStatus = "ApprovalStatus";
            public const string Consumer = "Consumer";
            public const string OrderType = "OrderType";
            public const string ProvisioningStatus = "ProvisioningStatus";
            public const string Service = "Service";
            public const string Target = "Target";
            public const string Uninstalled = "Uninstalled";
        }

        internal static class AcceptanceStates
        {
            /// <summary>
            /// Approved is 1 and NotRequired is 0, so an unset acceptance equals NotRequired.
            /// </summary>
            public const int Approved = (int)ServiceBookingAcceptanceState.Approved;
            public const int NotRequired = (int)ServiceBookingAcceptanceState.NotRequired;
        }

        internal static class OrderTypeList
        {
            /// <summary>
            /// Install is 0, the default order type, and Uninstall is 1.
            /// </summary>
            public const int Install = (int)ServiceBookingOrderType.Install;
            public const int Uninstall = (int)ServiceBookingOrderType.Uninstall;
        }

        internal static class ProvisioningStates
        {
            public const int Open = (int)ServiceBookingProvisioningState.Open;
            public const int Success = (int)ServiceBookingProvisioningState.Success;
            /// <summary>
            /// NotAvailable is 2, which is available only in this group.
            /// </summary>
            public const int NotAvailable = (int)ServiceBookingProvisioningState.NotAvailable;
        }
    }

    /// <summary>
    /// The user or computer a request comes from, as the host resolves it.
    /// </summary>
    internal class IdentityInfo
    {
        public string Name { get; set; }

        public string Domain { get; set; }

        public string ClientIPAddress { get; set; }
    }
}
