using System;
using System.Text;
using talnerex.LicenseManager.BizLogic.Common.DataContracts;
using talnerex.LicenseManager.BizLogic.Repository;

namespace talnerex.LicenseManager.BizLogic.Components.LicenseDemand.Consolidation
{
    /// <summary>
    /// Consolidate between software and software suite if they are assigned to the semi-related targets .  
    /// </summary>
    /// <remarks>
    /// Target of software demand B is related to target of suite demand A if target of B belongs to the
    /// computer/user related to target of A. In this relation, B is a "consolidation base line" of A, so
    /// perform closing A during consolidation .
    /// </remarks>
    internal class DifferentTargetSuiteConsolidator : SuiteBaseConsolidator
    {
        /// <summary>
        /// Get the filter expression for suite demands that are qualified for consolidation.
        /// </summary>
        /// <param name="suiteDemand">The consolidating software suite demand</param>
        /// <returns>The transaction expression for the consolidatable software demands </returns>
        /// <remarks>
        /// The Suite's consolidatable software (aka. Suite members) demands would be just like,
        ///	for software A, B in Suite S, the consolidating target of A is the computer that is assigned to the person 
        ///	that is the target of S. While A is the member, Software Suite S is the "consolidation baseline" of A and B 
        /// </remarks>
        protected override string GetConsolidateSuiteMemberFilter(LicenseDemandInfo suiteDemand)
        {
            // A suite demand whose license model is not for different targets matches no member
            // here; "1 = 0" is a filter that is always false, so nothing gets closed.
            if (suiteDemand.ConsolidationType != DemandConsolidationType.ForDifferentTarget)
                return "1 = 0";

            StringBuilder sb = new StringBuilder();
           
            // ignore state = ReadyForLicense(>101), state != IgnoredForLicense(105)
            sb.Append(string.Format("State IS NOT NULL AND State > {0} AND State <> {1}",
                              (int)LicenseDemandState.ReadyForLicense, (int)LicenseDemandState.IgnoredForLicense));

            // The bracket opened here covers the demand-base columns and is closed by the "]"
            // appended below, so every condition in between is evaluated against
            // LCMLicenseDemandClassBase.
            sb.Append(string.Format(" AND T(LCMLicenseDemandClassBase)[[ID] <> '{0}'", suiteDemand.ID));

            // Members flagged with PreventConsolidation never count as a reason to close the suite
            // demand, and a null flag is treated as not set.
            sb.Append(" AND ISNULL(PreventConsolidation, 0) <> 1");

            // filter by Target: (target doesn't have related ID in suite demand, but the license is for user or computer)            
            sb.Append(" AND ( " + GetSuiteMemberTargetFilter(suiteDemand)  + " )");


            // filter by Suite:  (target + suite software )
            sb.Append("]");
            // The relation table is read with SuiteSoftwares as the member and IncludedIntoSuite
            // as the suite, so only demands for software that belongs to this suite match.
            sb.Append(string.Format(" AND EXISTS(SUBQUERY({0} as s, s.id, s.SuiteSoftwares = base.T(LCMLicenseDemandClassBase).Software AND s.IncludedIntoSuite = '{1}'))", SuiteTableName, suiteDemand.Software));

            return sb.ToString();
        }

        /// <summary>
        /// Get the filter expression for software demands that qualified for consolidation as "baseline" of suite demand
        /// </summary>
        /// <param name="suiteMemberDemand">The consolidating software demand</param>
        /// <returns>The transaction expression for the consolidatable software suite demands </returns>
        /// <remarks>
        /// The Suite's consolidatable suite demands would be just like,
        ///	for software A, B in Suite S, the consolidating target of A/B S is the computer that is assigned to the person
        ///	that is the target of S.  A/B are the "consolidation baseline" of S 
        /// </remarks>
        protected override string GetConsolidateSuiteFilter(LicenseDemandInfo suiteMemberDemand)
        {
            StringBuilder sb = new StringBuilder();
            
            // Only demands whose state lies above ReadyForLicense and is not IgnoredForLicense can
            // become the base; a null state never qualifies.
            sb.Append(string.Format("State IS NOT NULL AND State > {0} AND State <> {1}",
                              (int)LicenseDemandState.ReadyForLicense, (int)LicenseDemandState.IgnoredForLicense));
            sb.Append(string.Format(" AND T(LCMLicenseDemandClassBase)[[ID] <> '{0}'", suiteMemberDemand.ID));
     
            // The candidate suite demand must itself use a different-target license model,
            // mirroring the check at the top of GetConsolidateSuiteMemberFilter.
            sb.Append(string.Format(" AND (LicenseModel.ConsolidationType = {0} ", (int)DemandConsolidationType.ForDifferentTarget));
            sb.Append(" AND (" + GetSuiteTargetFilter(suiteMemberDemand) + ")");
            // The first ")" closes the group opened with the ConsolidationType condition and "]"
            // closes the demand-base bracket, so adding a clause means keeping both in balance.
            sb.Append(")]");

            // This is the reverse direction of the member filter: the candidate's software must be
            // the suite and the member demand's software one of its parts.
            sb.Append(string.Format(" AND EXISTS(SUBQUERY({0} as s, s.id, s.IncludedIntoSuite = base.T(LCMLicenseDemandClassBase).Software AND s.SuiteSoftwares = '{1}'))", SuiteTableName, suiteMemberDemand.Software));

            return sb.ToString();
        }

        /// <summary>
        /// Get the filter expression for suite member software demand that consolidatable, which is different from suite target 
        /// but the software suite target is related to 
        /// </summary>
        /// <param name="suiteDemand">suite demand</param>
        /// <returns>the consolidatable suite member demands expression </returns>
        private string GetSuiteMemberTargetFilter(LicenseDemandInfo suiteDemand)
        {
            // The member demand must sit on a target other than the suite demand's own target;
            // demands on the same target are handled by SameTargetSuiteConsolidator.
            string suiteTargetFilter = String.Format("Target <> '{0}'", suiteDemand.Target);
            // A member on a computer assigned to the suite target's user qualifies only when the
            // member's own license model is not for different targets.
            string suiteMemberTargetFilter = string.Format("(Target.T(SPSAssetClassBase).AssignedUser.T(LCMDemandEntityClassBase).ID = '{0}' AND LicenseModel.ConsolidationType <> {1})", suiteDemand.Target, (int)DemandConsolidationType.ForDifferentTarget);
            // With an empty AssignedUser the user branch is left out, so only the computer branch
            // can match.
            if (suiteDemand.AssignedUser!= Guid.Empty)
            {
                // This also accepts a member demand whose target is the user recorded as
                // AssignedUser on the suite demand.
                suiteMemberTargetFilter += string.Format(" OR Target.T(SPSUserClassBase).ID = '{0}'", suiteDemand.AssignedUser);
            }

            return suiteTargetFilter + " AND (" + suiteMemberTargetFilter + ")";
        }

        /// <summary>
        /// Get the filter expression for software suite demand that is consolidatable, which is different from the suite
        /// member demand's target but related to the software member target
        /// </summary>
        /// <param name="suiteMemberDemand">suite member demand </param>
        /// <returns>the consolidatable suite demand expression</returns>
        private string GetSuiteTargetFilter(LicenseDemandInfo suiteMemberDemand)
        {
            string memberTargetFilter = string.Format("Target <> '{0}'", suiteMemberDemand.Target);
            string suiteTargetFilter = string.Format("Target.T(SPSAssetClassBase).AssignedUser.T(LCMDemandEntityClassBase).ID = '{0}'", suiteMemberDemand.Target);

            // A member that is itself licensed for different targets is matched only through its
            // target's assigned-user link, not through the user branch.
            if (suiteMemberDemand.ConsolidationType != DemandConsolidationType.ForDifferentTarget)
            {
                // AssignedUser is inserted even when it is Guid.Empty; in that case the branch
                // matches no real user.
                suiteTargetFilter += string.Format(" OR Target.T(SPSUserClassBase).ID = '{0}'", suiteMemberDemand.AssignedUser);
            }

            return memberTargetFilter + " AND (" + suiteTargetFilter + ")";
            
        }
    }
}
