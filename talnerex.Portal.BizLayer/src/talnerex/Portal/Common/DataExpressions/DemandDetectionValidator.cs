using System;
using talnerex.SPS.Contracts.Portal.DataContracts;
using talnerex.SPS.DataLayer;

namespace talnerex.Portal.Common.DataExpressions
{
    /// <summary>
    /// Checks a service's usage detection settings before the service is saved and gives the detection
    /// query, which the service keeps as SQL (UsageDetectionSQL, ObsoleteDetectionSQL).
    /// </summary>
    public static class DemandDetectionValidator
    {
        /// <summary>
        /// The missing-bookings query of the service; null when the service detects no usage. A custom
        /// rule (the custom mode, or UseCustomDetectionRule) needs its ASQL filter.
        /// </summary>
        public static DemandDetectionExpression ValidateUsageDetection(UsageDetectionData data, DemandDetectionExpressionSettings settings)
        {
            if (data.UsageDetectionMode <= DemandDetectionType.None)
                return null;

            bool customRule = data.UsageDetectionMode == DemandDetectionType.Custom || data.UseCustomDetectionRule == true;
            if (customRule && string.IsNullOrEmpty(settings.AsqlFilterStatement))
                throw new InvalidOperationException("The custom usage detection rule needs an ASQL filter statement.");
            if (!customRule)
                settings.AsqlFilterStatement = string.Empty; // the predefined rule; a filter left from a custom rule is not used

            return new DemandDetectionExpressionBuilder(settings, false).GetDetectionExpression();
        }

        /// <summary>The SQL text of a detection query (its ASQL translated by the data layer).</summary>
        public static string GetQuerySql(DemandDetectionExpression expression)
        {
            var request = new FragmentRequestReport(expression.ClassID, expression.Columns) { Where = expression.Where };
            return request.GetRequestSql(CreateSqlQueryParameters.Disable).FragmentRequestText;
        }
    }
}
