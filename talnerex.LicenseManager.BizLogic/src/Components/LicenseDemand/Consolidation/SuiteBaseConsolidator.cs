using System;
using System.Data;
using talnerex.SPS.DataLayer;
using talnerex.LicenseManager.BizLogic.Common.DataContracts;
using talnerex.LicenseManager.BizLogic.Components.Utility;
using EntityRowParser = talnerex.LicenseManager.BizLogic.Components.Utility.EntityRowParser;
using talnerex.LicenseManager.BizLogic.Repository;

namespace talnerex.LicenseManager.BizLogic.Components.LicenseDemand.Consolidation
{
    /// <summary>
    /// Base class for consolidation between software and software suite.
    /// </summary>
    /// <remarks>
    /// Consolidation Strategy:
    /// 1. if demand object id is a suite demand, which suite member software has consolidatable software demand, 
    ///  1.1) closed the suite demand (CloseReason is SoftwareSuite) and update the consolidationBaseline of  suite member demand with the suite demand.
    ///  
    /// 2. if demand object id is a suite member software demand, which suite is consolidatable, 
    ///  2.1) update the consolidationbaseline of suite software demand.
    /// </remarks>
    internal abstract class SuiteBaseConsolidator
    {
        /// <summary>
        /// Get the filter expression for suite demands that are qualified for consolidation.
        /// </summary>
        /// <param name="suiteDemand">The consolidating software suite demand</param>
        /// <returns>The transaction expression for the consolidatable software demands </returns>
        protected abstract string GetConsolidateSuiteMemberFilter(LicenseDemandInfo suiteDemand);

        /// <summary>
        /// Get the filter expression for software demands that qualified for consolidation as "baseline" of suite demand
        /// </summary>
        /// <param name="suiteMemberDemand">The consolidating software demand</param>
        /// <returns>The transaction expression for the consolidatable software suite demands </returns>
        protected abstract string GetConsolidateSuiteFilter(LicenseDemandInfo suiteMemberDemand);


        /// <summary>
        /// Build suites consolidation relation by software demand, (in the principal, if software in suite, the license for the suite
        /// can cover license for the software. Therefore, we should set up the suite demand as the consolidation base line for the software demand) 
        /// If there's a software suite demand, we close it because suites licenses the target according to multiple software demands. 
        /// Suite demands do not get issues. 
        /// </summary>
        /// <param name="demandObjId"></param>
        /// <returns>True if the demand is included into suite and software suites relationship is updated.</returns>          
        public bool ConsolidateDemandForSoftwareSuites(Guid demandObjId)
        {
            LogHelper.LogDebug(String.Format("Consolidate demand '{0}' for software suites", demandObjId));

            bool updated = false;
            var demand = GetDemand(demandObjId);
            // A demand without software or target cannot be matched against suite relations.
            if (demand == null || demand.Anonymous || demand.Software == Guid.Empty || demand.Target == Guid.Empty)
                return false;

            bool isSoftwareIncludedIntoSuite = SoftwareSuiteRepository.IsSoftwareIncludedIntoSuite(demand.Software);
            if (isSoftwareIncludedIntoSuite)
            {
                UpdateBaseDemand(demand, out updated);
            }


            bool isSoftwareSuite = SoftwareSuiteRepository.IsSoftwareSuite(demand.Software);
            if (isSoftwareSuite)
            {
                // if the demand is a suite demand, which suite member software has consolidatable software demand, close the suite demand
                string filter = GetConsolidateSuiteMemberFilter(demand);
                // The suite demand is closed with SoftwareSuite as reason and this demand as base;
                // the return value reports only the member update.
                DemandConsolidationManager.CloseConsolidatedDemands(demand.ID, filter, LicenseDemandStateReason.SoftwareSuite);
            }

            return updated;
        }

        /// <summary>
        /// Get demand to consolidate
        /// </summary>
        /// <param name="demandObjId"></param>
        /// <returns></returns>
        private LicenseDemandInfo GetDemand(Guid demandObjId)
        {
            // AssignedUser falls back to the target's own ID when the target is a user, so user
            // demands also have a user to match.
            var queryResult = LicenseDemandRepository.GetRowByObjectId(demandObjId,
                                           @"RelatedLCMLicenseDemandClassBase.Anonymous as Anonymous, 
					RelatedLCMLicenseDemandClassBase.Software as Software, 
					RelatedLCMLicenseDemandClassBase.Target as Target,
					ISNULL(RelatedLCMLicenseDemandClassBase.Target.T(SPSAssetClassBase).AssignedUser, RelatedLCMLicenseDemandClassBase.Target.T(SPSUserClassBase).ID) as AssignedUser,
					RelatedLCMLicenseDemandClassBase.LicenseModel.ConsolidationType as ConsolidationType,
					RelatedLCMLicenseDemandClassBase.ID as ID,
					ISNULL(RelatedLCMLicenseDemandClassBase.PreventConsolidation, 0) AS PreventConsolidation");

            if (queryResult == null)
                return null;

            return EntityRowParser.ObjectReaderResultEntityParser.Convert<LicenseDemandInfo>(queryResult);
        }


        /// <summary>
        /// Update a demand with one of its suite member demand.
        /// </summary>
        /// <param name="demand">The demand to be updated with a consolidatable related suite demand</param>
        /// <param name="updated"></param>
        private void UpdateBaseDemand(LicenseDemandInfo demand, out bool updated)
        {
            updated = false;
            Guid suiteDemandId = GetSuiteBaseDemandId(demand);
            if (suiteDemandId == Guid.Empty)
                return;

            // The base is looked up first so its ID can be logged even when consolidation is
            // blocked.
            if (demand.PreventConsolidation)
            {
                LogHelper.LogDebug(String.Format("Skipped demand consolidation as software suite, Base demand : '{0}' is prevented from consolidation.", suiteDemandId));
                return;
            }

            LicenseDemandRepository.SetBaseDemand(demand.ID, suiteDemandId);
            updated = true;
            LogHelper.LogDebug(String.Format("Close demand as software suite, Base demand : {0}", suiteDemandId));

        }


        /// <summary>
        /// Get the consolidatable suite demand row id for suite member demand.
        /// </summary>
        /// <param name="suiteMemberDemand">suite memer demand</param>
        /// <returns>the record id of the suite demand expression </returns>
        private Guid GetSuiteBaseDemandId(LicenseDemandInfo suiteMemberDemand)
        {
            string filter = GetConsolidateSuiteFilter(suiteMemberDemand);

            // The query runs on the state class, which is why the filters put the demand-base
            // columns inside T(LCMLicenseDemandClassBase)[...].
            FragmentRequestReport demandDataRequest = new FragmentRequestReport(DataSchemaHelper.LCMLicenseDemandClassStateId,
                                                       @"T(LCMLicenseDemandClassBase).[ID] AS DemandID");
            demandDataRequest.Where = filter;
            // With TopClause 1 only one suite demand becomes the base even when several qualify.
            demandDataRequest.TopClause = 1;
            demandDataRequest.RestrictToTypeIds = new[] { DataSchemaHelper.LCMLicenseDemandTypeId };
            demandDataRequest.SuppressSecurityColumns = true;
            demandDataRequest.SuppressTypeIDHelperColumn = true;
            demandDataRequest.Load();

            DataTable demandTable = demandDataRequest.DataSet.Tables[demandDataRequest.SelectTableName];
            if (demandTable.Rows.Count > 0)
                return Valnonex.Common.ConvertHelper.ParseGuid(demandTable.Rows[0]["DemandID"]);

            return Guid.Empty;
        }

        /// <summary>
        /// This is the relation between software and suites that both subclasses query through
        /// their EXISTS subqueries.
        /// </summary>
        protected static string SuiteTableName = "[SchemaRelation-SPSSoftwareClassBase2SPSSoftwareClassBase2]";

    }
}
