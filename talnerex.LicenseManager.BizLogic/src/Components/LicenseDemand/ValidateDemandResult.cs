/*
 * Outcome of demand validation: Valid, or the specific reason the demand failed.
 */
namespace talnerex.LicenseManager.BizLogic.Components.LicenseDemand
{
    public enum ValidateDemandResult
    {
        Valid,
        LicenseModelIsNotDefined,
        SoftwareIsNotDefined,
        InvalidConsumerConsolidation,
        NegativeCount,
    }
}
