/*
 * Builds and prunes license demands whose source is a computer inventory application record.
 * InventoryEventArgs carries an id kind, the ids and a filter into the DemandsManager overrides,
 * which forward to CreateDemands or RemoveInvalidDemands; the parameterless overrides pass empty
 * id arrays, which means no id restriction. Creation either pulls matching inventory rows in
 * batches and hands them to LicenseDemandManager, or delegates to a factory when the compliance
 * reconciliation workflow is on. Removal deletes demand source rows that no longer qualify and
 * then clears demands left without sources.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Text;
using Valnonex.Common;
using Valnonex.WorkProcess.Core;
using Valnonex.WorkProcess.Core.Components;
using talnerex.LicenseManager.BizLogic.Common.DataContracts;
using talnerex.LicenseManager.BizLogic.Common.ServiceContracts;
using talnerex.LicenseManager.BizLogic.Components.LicenseDemand;
using talnerex.LicenseManager.BizLogic.Components.Utility;
using talnerex.SPS.DataLayer;
using talnerex.SPS.DataLayer.Command;

namespace talnerex.LicenseManager.BizLogic.Components.Processes
{
    /// <summary>
    /// Payload for the inventory demand events. The two shorter constructors default the filter to
    /// All, or the id kind to Inventory.
    /// </summary>
    [Serializable]
    public class InventoryEventArgs : EventArgs
    {
        private FragmentIdType _idType;
        private Guid[] _ids;
        private InventoryFilterType _filter;

        public InventoryEventArgs(FragmentIdType idType, Guid[] ids, InventoryFilterType filter)
        {
            _idType = idType;
            _ids = ids;
            _filter = filter;
        }

        public InventoryEventArgs(FragmentIdType idType, Guid[] ids)
            : this(idType, ids, InventoryFilterType.All)
        {
        }

        public InventoryEventArgs(InventoryFilterType filter, Guid[] ids)
            : this(FragmentIdType.Inventory, ids, filter)
        {
        }

        public FragmentIdType IdType
        {
            get { return _idType; }
            set { _idType = value; }
        }

        public Guid[] Ids
        {
            get { return _ids; }
            set { _ids = value; }
        }

        public InventoryFilterType Filter
        {
            get { return _filter; }
            set { _filter = value; }
        }
    }

    /// <summary>
    /// One shared instance, reached through Instance and created inside the nested
    /// SingletonProvider class.
    /// </summary>
    public class InventoryDemandsManager : DemandsManager<InventoryEventArgs>
    {
        private InventoryDemandsManager()
        {
        }

        public static InventoryDemandsManager Instance
        {
            get { return SingletonProvider.Instance; }
        }

		/// <summary>
		/// Fixed lock names handed to the base class. Creation and removal use different names.
		/// </summary>
		protected override string CreateLockName
		{
            get { return @"Global\15A9877D-A8FC-4702-91B1-EBBB23EA15E9"; }
		}

		protected override string RemoveLockName
		{
            get { return @"Global\F31FB178-AC4E-41CB-9DF1-109C29824680"; }
		}

        protected override void RemoveInvalidDemandsProcess()
        {
            // Empty ids make GenerateIdsFilter return an empty string, so every inventory demand
            // source is checked.
            RemoveInvalidDemands(FragmentIdType.Asset, new Guid[0], InventoryFilterType.Installation);
        }

        protected override void CreateDemandsProcess()
        {
            CreateDemands(InventoryFilterType.All, new Guid[0]);
        }

        protected override void RemoveInvalidDemandsProcess(InventoryEventArgs eventArgs)
        {
            RemoveInvalidDemands(eventArgs.IdType, eventArgs.Ids, eventArgs.Filter);
        }

        protected override void CreateDemandsProcess(InventoryEventArgs eventArgs)
        {
            // Inventory ids are used as they are, and other id kinds are first mapped to
            // fingerprint fragment ids.
            Guid[] ids = GetIdArrayFromArgs(eventArgs);            
            CreateDemands(eventArgs.Filter, ids);
        }

		public void CreateDemands(InventoryFilterType filterType, Guid[] ids)
		{
		    // Checked first, so a disabled configuration returns before any query runs.
		    if (!ConfigHelper.EnableLongRunningPocesses)
		    {
		        LogHelper.Log.Info("Unable to run Create Demands process. See 'talnerex.LicenseManager-disableLCM' settings in SPS.config.");
                return;
		    }
			if(!UseComplianceReconciliationWorkflow)
				CreateDemandInBatches(filterType, ids);
			else
			{
				IDemandsDirectFactory factory = DemandsDirectFactoryProvider.GetDemandsDirectFactory();
				// Only this factory path recalculates the license demand count here; the batch
				// path does not.
				factory.CreateDemands(RelevantStatusesList, RelevantForSoftwareStatusesList, filterType, ids);
                LicenseDemandManager.Instance.RecalculateLicenseDemandCount();
			}
		}

        public void RemoveInvalidDemands(FragmentIdType objIdType, Guid[] objectIds,
        								 InventoryFilterType filter = InventoryFilterType.Installation)
        {
        	// Example: non-empty ids with SoftwarePackage and Asset give an IN condition on
        	// SourceInventory.ReportedApplication.ReportAs.[Expression-ObjectID]. Empty ids give
        	// an empty string, and no " AND " is added.
        	string idsFilter = GenerateIdsFilter(objIdType, objectIds, filter);
			if (idsFilter.Length > 0) idsFilter = " AND " + idsFilter;
        	// Targets source rows of kind ComputerInventoryApplication. A row is deleted when its
        	// application is missing, unreported, not relevant for licensing, or not auto-created,
        	// or when its inventory state is outside RelevantStatuses. It is also deleted when the
        	// same object's demand is past its entitlement period (or has none, or no create date)
        	// and either points at a different target or, without the SoftwareChanged flag, at
        	// different software.
        	string deleteWhereCondition = string.Format(
        		@"(Source = {0} 
					{1}
					AND (
							(
								SourceInventory.ReportedApplication.DetectionType.RelevantForLicensing = 0 OR
								SourceInventory.ReportedApplication.ReportAs.AutoCreateLRQForFingerprint = 0 OR
								SourceInventory.ReportedApplication.ReportAs IS NULL OR
								SourceInventory.ReportedApplication IS NULL OR 
								SourceInventory.T(SPSCommonClassBase).State NOT IN {2} OR
								EXISTS(SUBQUERY(LCMLicenseDemandClassBase as d, d.id, 
									d.[Expression-ObjectID] = base.[Expression-ObjectID] 
									AND (d.Software.EntitlementPeriod IS NULL OR d.CreateDate IS NULL OR DATEDIFF(day, d.CreateDate, getdate()) >= d.Software.EntitlementPeriod)
									AND ((ISNULL(d.SoftwareChanged, 0) = 0 AND base.SourceInventory.ReportedApplication.ReportAs <> d.Software) OR
									 base.SourceInventory.[Expression-ObjectID] <> d.Target.[Expression-ObjectID]) ))
						)    )
				)", (int)LicenseDemandSource.ComputerInventoryApplication,
				  				 idsFilter, RelevantStatuses);

			// We need to remove inactive sources, but only those with license demand
        	DirectDbCommand removeInactiveSourcesCmd =
				new DirectDbCommand("exec usp_LCM_NormalizeInventoryApplications");
			// The delete is added to the stored procedure command, so both are sent in a single
			// ExecuteCommand call.
			DeleteQueryCommand deleteDemandCommand = new DeleteQueryCommand(SPSDataEngineSchemaReader.ClassGetIDFromName("LCMLicenseDemandClassSource"), deleteWhereCondition);
			removeInactiveSourcesCmd.Add(deleteDemandCommand);
            DataLayerHelper.ExecuteCommand(removeInactiveSourcesCmd);
            // Called after the command has run, so demands whose sources were just deleted are
            // visible to it.
            RecoveryObjectsManager.Instance.RemoveDemandsWithoutSources();
        }

        internal LicenseDemandInfoCollection GetComputerInventoryDemandSources(InventoryFilterType filterType, Guid[] sourceIds, int batchSize)
        {
            // Returns at most batchSize rows. Each row becomes one LicenseDemandInfo keyed by its
            // own ID.
            DataTable inventories = DownloadInventories(filterType, sourceIds, batchSize);
            var demandTargets = new LicenseDemandInfoCollection();
            foreach (DataRow row in inventories.Rows)
            {
                var target = CreateDemandInfo(row);
                demandTargets.Add(target.ID, target);
            }
            return demandTargets;
        }

        private string GenerateIdsFilter(FragmentIdType objIdType, Guid[] objectIds, InventoryFilterType filter)
        {
        	if (objectIds.Length == 0) return string.Empty;
			
			// The path to the id column grows with the arguments. ReportAs switches it from the
			// application to its software, and Asset compares object IDs instead of IDs.
			string ids = "SourceInventory.ReportedApplication";
			if (filter == InventoryFilterType.SoftwarePackage)
			{
				ids += ".ReportAs";
			}
			
			if (objIdType == FragmentIdType.Asset)
			{
				ids += ".[Expression-ObjectID]";
			}

			return DataLayerHelper.BuildInCondition(ids, objectIds);
        }

        private string GetComputerInventoryDemandSourcesWhereExpression(InventoryFilterType filterType, ICollection<Guid> ids)
        {
            var whereExpression = new StringBuilder();
            AppendIdsFilter(whereExpression, filterType, ids);
            // AppendIdsFilter may already have written a condition ending in " AND ", so these
            // clauses follow it. The NOT EXISTS subquery skips inventory rows that already have a
            // ComputerInventoryApplication demand source. A null software state is replaced with a
            // fixed default before its status check.
            whereExpression.AppendFormat(
                @" 				  
				   ReportedApplication.ReportAs IS NOT NULL
				   AND ReportedApplication.ReportAs.LicenseModel IS NOT NULL
				   AND ReportedApplication.ReportAs.AutoCreateLRQForFingerprint = 1
				   AND Installed = 1                   
				   AND ISNULL(ReportedApplication.DetectionType.RelevantForLicensing, 1) = 1
                   AND T(SPSCommonClassBase).State IN " + RelevantStatuses + @" 	
				   AND NOT " + string.Format(ExcludingConditionAsql, "base.ReportedApplication.ReportAs.[Expression-ObjectID]", "base.T(SPSAssetClassBase).[Expression-ObjectID]") + @"					
				   AND NOT EXISTS(SUBQUERY(LCMLicenseDemandClassSource as s, s.id, s.SourceInventory = base.ID AND s.Source = {0}))
				   AND ISNULL(ReportedApplication.ReportAs.T(SPSCommonClassBase).State, 160) IN " + RelevantForSoftwareStatuses,
                (int)LicenseDemandSource.ComputerInventoryApplication);
            return whereExpression.ToString();
        }

        private static LicenseDemandInfo CreateDemandInfo(DataRow row)
        {
            // Each column is parsed with a fallback of Guid.Empty, 0 or an empty string. Source is
            // fixed to ComputerInventoryApplication whatever the row holds.
            var target = new LicenseDemandInfo
            {
                CostCenter = ConvertHelper.ParseGuid(row["CostCenter"], Guid.Empty),
                Location = ConvertHelper.ParseGuid(row["Location"], Guid.Empty),
                OU = ConvertHelper.ParseGuid(row["OrgUnit"], Guid.Empty),
                Target = ConvertHelper.ParseGuid(row["TargetID"], Guid.Empty),
                Software = ConvertHelper.ParseGuid(row["SoftwareID"], Guid.Empty),
                LicenseModel = ConvertHelper.ParseGuid(row["LicenseModel"], Guid.Empty),
				Language = ConvertHelper.ParseInt(row["Language"], 0),
                SourceID = ConvertHelper.ParseGuid(row["SourceID"], Guid.Empty),
                Source = LicenseDemandSource.ComputerInventoryApplication,
                CountExpression = ConvertHelper.ParseString(row["CountExpression"], String.Empty),
                Notes = ConvertHelper.ParseString(row["Notes"], String.Empty)
            };
            return target;
        }

        private DataTable DownloadInventories(InventoryFilterType filterType, Guid[] sourceIds, int batchSize)
        {
            // CostCenter, Location and OU come from the inventory record itself, or from the
            // common base class when the record's value is null.
            var request = new FragmentRequestReport(DataSchemaHelper.SPSInventoryClassApplicationId,
                                                  @"ID as SourceID,                    
					ReportedApplication.ReportAs.ID as SoftwareID,
					ReportedApplication.ReportAs.LicenseModel as LicenseModel,
                    ReportedApplication.ReportAs.LicenseModel.CountExpression as CountExpression,
					ReportedApplication.ReportAs.[Language] as Language,
					T(LCMDemandEntityClassBase).ID as TargetID,
					ISNULL(CostCenter, T(SPSCommonClassBase).CostCenter) as CostCenter,
					ISNULL(Location, T(SPSCommonClassBase).Location) as Location,
					ISNULL(OU, T(SPSCommonClassBase).OU) as OrgUnit,
					OracleLicenseEntry.Decision As Notes")
            {
                SuppressSecurityColumns = true,
                SuppressTypeIDHelperColumn = true,
                TopClause = batchSize,
                Where = GetComputerInventoryDemandSourcesWhereExpression(filterType, sourceIds)
            };
            request.Load();
            return request.DataSet.Tables[request.SelectTableName];
        }

        private void AppendIdsFilter(StringBuilder whereExpression, InventoryFilterType filterType, ICollection<Guid> ids)
        {
            // With no ids nothing is appended. The All filter, or any type not listed below, also
            // adds nothing, so the ids are then ignored.
            if (!(ids.Count > 0)) return;

            switch (filterType)
            {
                case InventoryFilterType.SoftwarePackage:
                    whereExpression.Append(DataLayerHelper.BuildInCondition("ReportedApplication.ReportAs.[Expression-ObjectID]", ids) + " AND ");
                    break;
                case InventoryFilterType.Installation:
                    whereExpression.Append(DataLayerHelper.BuildInCondition("ReportedApplication.ID", ids) + " AND ");
                    break;
                case InventoryFilterType.Asset:
                    whereExpression.Append(DataLayerHelper.BuildInCondition("[Expression-ObjectID]", ids) + " AND ");
                    break;
            }
        }

        /// <summary>
        /// Each batch is queried again from the start rather than paged. Progress depends on the
        /// NOT EXISTS clause in the where expression dropping inventory rows that already have a
        /// demand source of this kind.
        /// </summary>
        private Guid[] CreateDemandInBatches(InventoryFilterType filterType, Guid[] ids)
        {
            var demandIds = new List<Guid>();
            int batchNumber = 1;
            int rowCount;
            do
            {
                LicenseDemandInfoCollection sourceTargets = GetComputerInventoryDemandSources(filterType, ids, BatchSize);
                rowCount = sourceTargets.Count;
                // In a do-while, continue jumps to the condition, so an empty batch ends the loop
                // without logging.
                if (rowCount <= 0)
                    continue;
                LogHelper.LogInfo(String.Format("Inventory demand manager: batch #{0}, {1} inventory records for computer target were found for creating demands", batchNumber, rowCount));
                demandIds.AddRange(
                    LicenseDemandManager.Instance.CreateDemands(sourceTargets));
                LogHelper.LogInfo(String.Format("Inventory demand manager: #{0}, {1} demands were created from inventory.", batchNumber, rowCount));
                ++batchNumber;
            } while (rowCount > 0);
            return demandIds.ToArray();
        }

        private Guid[] GetIdArrayFromArgs(InventoryEventArgs eventArgs)
        {
            return eventArgs.IdType == FragmentIdType.Inventory ? 
                eventArgs.Ids : 
                Fingerprint.Instance.GetFingerprintFragmentIDs(eventArgs.Ids);
        }

        private static class SingletonProvider
        {
            internal static readonly InventoryDemandsManager Instance = new InventoryDemandsManager();
        }
    }
}
