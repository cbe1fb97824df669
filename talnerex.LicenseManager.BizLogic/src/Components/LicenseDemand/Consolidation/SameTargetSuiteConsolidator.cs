using System.Text;
using talnerex.LicenseManager.BizLogic.Common.DataContracts;

namespace talnerex.LicenseManager.BizLogic.Components.LicenseDemand.Consolidation
{
    /// <summary>
    /// Consolidator for those demands assigned to same target.
    /// </summary>
    /// <example>
    /// <pre>
    /// When software example Joomla9, Joomla6 in suite example SWS Jooma belongs to the same target, if ConsolidatableSoftwareId == Joomla6, software suite example SWS Jooma ==> CloseReason as SecondCopy
    /// When software example Joomla9, Joomla6 in suite example SWS Jooma belongs to the same target, if ConsolidatableSoftwareId == Joomla9, software suite example SWS Jooma ==> CloseReason as SecondCopy,
    /// Joomla6 demand satisfies criterias in ProductWiseConsolidateMethodProvider.ProductWiseConsolidateMethodProvider.NeedConsolidation
    /// it is final consolidating demand, ==> CloseReason as BetterOption
    /// when demand of Suite software SWS Jooma joomla6 exits ==> CloseReason as SecondCopy and BaseDemand set to demand of Suite software SWS Jooma joomla6 .
    /// 
    /// 
    /// When software example Joomla6 and suite example SWS Jooma demands satisfy criterias in ProductWiseConsolidateMethodProvider.ProductWiseConsolidateMethodProvider.NeedConsolidation, 
    /// ==> CloseReason as BetterOption
    /// When software example Joomla6 belongs to software suite example SWS Jooma, ==> CloseReason as SecondCopy, BaseDemand set to demand of Suite software SWS Jooma
    /// </pre>
    /// </example> 
    /// <remarks>
    /// criterias in <see cref="ProductWiseConsolidateMethodProvider.NeedConsolidation(talnerex.LicenseManager.BizLogic.Common.DataContracts.LicenseDemandInfo,out System.Guid,out talnerex.LicenseManager.BizLogic.Common.DataContracts.DemandConsolidationType)"/> 
    /// </remarks>
    internal class SameTargetSuiteConsolidator : SuiteBaseConsolidator
    {

        /// <summary>
        /// Get the filter expression for suite demands that are qualified for consolidation.
        /// </summary>
        /// <param name="suiteDemand">The consolidating software suite demand</param>
        /// <returns>The transaction expression for the consolidatable software demands </returns>
        protected override string GetConsolidateSuiteMemberFilter(LicenseDemandInfo suiteDemand)
        {
            StringBuilder sb = new StringBuilder();
            // ignore state = ReadyForLicense(>101), state != IgnoredForLicense(105)
            sb.Append(string.Format("State IS NOT NULL AND State > {0} AND State <> {1}",
                              (int)LicenseDemandState.ReadyForLicense, (int)LicenseDemandState.IgnoredForLicense));

            // The demand-base bracket opened here stays open until the "]" appended further down.
            sb.Append(string.Format(" AND T(LCMLicenseDemandClassBase)[[ID] <> '{0}'", suiteDemand.ID));
            // Members flagged with PreventConsolidation never close the suite demand, and a null
            // flag counts as not set.
            sb.Append(" AND ISNULL(PreventConsolidation, 0) <> 1");

            // Ignore related for product and full version that assigned to same target
            sb.Append(string.Format(" AND (Target = '{0}' AND NOT T(LCMLicenseDemandClassState)[State = {1} AND Reason = {2}])",
                                    suiteDemand.Target, (int) LicenseDemandState.Closed,
                                    (int) LicenseDemandStateReason.IrrelevantSameTargetHandling));


            // This closes the demand-base bracket opened with the ID condition above.
            sb.Append("]");
            // Only members of this suite qualify: SuiteSoftwares is the member software and
            // IncludedIntoSuite the suite.
            sb.Append(string.Format(" AND EXISTS(SUBQUERY({0} as s, s.id, s.SuiteSoftwares = base.T(LCMLicenseDemandClassBase).Software AND s.IncludedIntoSuite = '{1}'))", SuiteTableName, suiteDemand.Software));
            return sb.ToString();
        }


        /// <summary>
        /// Get the filter expression for software demands that qualified for consolidation as "baseline" of suite demand
        /// </summary>
        /// <param name="suiteMemberDemand">The consolidating software demand</param>
        /// <returns>The transaction expression for the consolidatable software suite demands </returns>
        protected override string GetConsolidateSuiteFilter(LicenseDemandInfo suiteMemberDemand)
        {
            StringBuilder sb = new StringBuilder();
            // ignore state = ReadyForLicense(>101), state != IgnoredForLicense(105)
            sb.Append(string.Format("State IS NOT NULL AND State > {0} AND State <> {1}",
                              (int)LicenseDemandState.ReadyForLicense, (int)LicenseDemandState.IgnoredForLicense));

            // A base suite demand must be on exactly the same target as the member demand; unlike
            // the member filter, no closed-reason check is applied here.
            sb.Append(string.Format(" AND T(LCMLicenseDemandClassBase)[[ID] <> '{0}' AND (Target = '{1}')]", suiteMemberDemand.ID, suiteMemberDemand.Target));

            // The candidate's software must be the suite that contains this member's software.
            sb.Append(string.Format(" AND EXISTS(SUBQUERY({0} as s, s.id, s.IncludedIntoSuite = base.T(LCMLicenseDemandClassBase).Software AND s.SuiteSoftwares = '{1}'))", SuiteTableName, suiteMemberDemand.Software));

            return sb.ToString();
        }

    }
}
