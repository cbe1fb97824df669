/*
 * Turns Active Directory group assignments into software license demands, and removes demand
 * sources that AD no longer supports. CreateDemands fetches computer targets and then user targets
 * in batches. Each batch comes from a recursive group-chain query and is passed to
 * LicenseDemandManager, and host-only consolidation work is queued at the end.
 * RemoveInvalidDemands runs its basic and tenant deletes first. It then builds a session temp
 * table of group chains, runs the computer and user deletes inside one transaction scope, and
 * finishes with RecoveryObjectsManager clean-ups. Both sides share the same chain logic, held in
 * the ActiveADGroups CTE text, and the same tenant rule for organisational units.
 */
using System;
using System.Collections.Generic;

using Valnonex.Common;

using talnerex.LicenseManager.BizLogic.Common.DataContracts;
using talnerex.LicenseManager.BizLogic.Components.LicenseDemand;
using talnerex.LicenseManager.BizLogic.Components.MultiTenancy;
using talnerex.LicenseManager.BizLogic.Components.Utility;
using talnerex.LicenseManager.BizLogic.Processing;
using talnerex.LicenseManager.BizLogic.Processing.WorkDescriptors;
using talnerex.LicenseManager.BizLogic.Processing.WorkItems;
using talnerex.SPS.DataLayer;
using talnerex.SPS.DataLayer.Command;
using talnerex.SPS.DataLayer.Transaction;

namespace talnerex.LicenseManager.BizLogic.Components.Processes
{
	/// <summary>
	/// AD specific demands manager which implements the demands entitlement for AD targets only.
	/// </summary>
	public class ADDemandsManager : DemandsManager<ADEventArgs>
	{
		/// <summary>
		/// Private, so SingletonProvider is the only place an instance is made.
		/// </summary>
		private ADDemandsManager()
		{
		}

		/// <summary>
		/// Gets the singleton instance.
		/// </summary>
		public static ADDemandsManager Instance
		{
			// SingletonProvider's field is built when that nested class is first used, so every
			// caller gets this one shared object.
			get { return SingletonProvider.Instance; }
		}

		/// <summary>
		/// Gets the create lock name mutex.
		/// </summary>
		/// <value>
		/// The create lock name.
		/// </value>
		protected override string CreateLockName
		{
			// The Global\ prefix puts the name in the machine-wide Windows kernel object
			// namespace, so a mutex with this name is shared across sessions. It must stay
			// distinct from RemoveLockName.
			get { return "Global\\37A806A6-377A-464D-877D-7E15EBDC38FD"; }
		}

		/// <summary>
		/// Gets the remove lock name mutex.
		/// </summary>
		/// <value>
		/// The remove lock name.
		/// </value>
		protected override string RemoveLockName
		{
			// Kept separate from CreateLockName so create runs and remove runs each get their own
			// lock.
			get { return "Global\\BF79C12E-17BB-4878-BFE0-6F93D7BA89DA"; }
		}

		/// <summary>
		/// The process to remove invalid demands.
		/// </summary>
		protected override void RemoveInvalidDemandsProcess()
		{
			// An empty id array adds no AD group restriction, so this checks every AD-sourced
			// demand.
			RemoveInvalidDemands(new Guid[0]);
		}

		/// <summary>
		/// The process to create demands.
		/// </summary>
		protected override void CreateDemandsProcess()
		{
			// With an empty id array the filter type is ignored, because GetADDemand*Sources only
			// looks at filterBy when ids is non-empty.
			CreateDemands(ADSourceFilterType.BySoftware, new Guid[0]);
		}

		/// <summary>
		/// The process to create demands.
		/// </summary>
		protected override void CreateDemandsProcess(ADEventArgs eventArgs)
		{
			// Event-driven runs narrow the query to the given AD groups or software objects,
			// depending on eventArgs.Filter.
			CreateDemands(eventArgs.Filter, eventArgs.Ids);
		}

		/// <summary>
		/// The process to remove invalid demands.
		/// </summary>
		/// <param name="eventArgs">The event args.</param>
		protected override void RemoveInvalidDemandsProcess(ADEventArgs eventArgs)
		{
			// The ids are treated as AD group ids and go into an IN condition on sg.ADGroup.
			RemoveInvalidDemands(eventArgs.Ids);
		}
		/// <summary>
		/// The process to create demands.
		/// </summary>
		public void CreateDemands(ADSourceFilterType filterBy, Guid[] ids)
		{
			// Collects the results of every LicenseDemandManager.CreateDemands call across both
			// loops, so the closing log line can report a total.
			List<Guid> result = new List<Guid>();

			// The batch number is used only in log messages.
			int batch = 1;
			int count;
			do
            {
                // Each query returns at most BatchSize rows and leaves out software/target/group
                // combinations that already have an AD-sourced demand. Once a batch is created,
                // those rows drop out of the next query, and the loop ends when a query returns
                // zero rows.
                LicenseDemandInfoCollection sources = GetADDemandComputerSources(filterBy, ids, BatchSize);
				count = sources.Count;
				// A count of 0 is the exit condition, so an empty first batch ends the loop
				// without logging anything.
				if (count > 0)
				{
					LogHelper.WriteLog(string.Format("Batch #{0}: {1} AD records for computer target were found for creating demands.", batch, count), LogType.INFO);
					// The demands must be written before the next query runs, because the query's
					// NOT EXISTS clause is what moves the loop past these rows.
					result.AddRange(LicenseDemandManager.Instance.CreateDemands(sources));
					++batch;
				}
			}
			while (count > 0);

			// The counter is reset so the user-target batches are numbered again from 1 in the
			// log.
			batch = 1;
            do
            {
                // Runs the same batching pattern for user targets, reached through their AD
                // accounts' group membership.
                LicenseDemandInfoCollection sources = GetADDemandsUserSources(filterBy, ids, BatchSize);

                count = sources.Count;
                if (count > 0)
                {
                    LogHelper.WriteLog(string.Format("Batch #{0}: {1} AD records for user target were found for creating demands.", batch, count), LogType.INFO);
                    result.AddRange(LicenseDemandManager.Instance.CreateDemands(sources));
                    ++batch;
                }
            }
            while (count > 0);
			// Queues consolidation for host-only licences with an empty id array instead of
			// running it inline. The work is queued after both loops, so it sees every demand
			// created above.
			BizLogicProcessManager.Instance.Add(new BatchWorkItem(new ConsolidateDemandForHostOnlyWork(new Guid[0])));
            LogHelper.WriteLog(string.Format("{0} demands were created from AD.", result.Count), LogType.INFO);
		}

		/// <summary>
		/// Removes the demands which should not exist anymore.
		/// </summary>
		public void RemoveInvalidDemands(Guid[] adGroupIds)
		{
			// Deletes AD sources whose demand has no target, software or source group. This runs
			// before the tenant and chain checks.
			RemoveInvalidDemandsByBasicCondition();

			// The tenant OU check only applies when company codes are in use.
			if (MultiTenancyManager.Instance.IsCompanyCodeUsed)
				RemoveInvalidDemandsByCompanyCode();

			// Keeps the temp table build and both chain-based deletes in one scope. Complete is
			// reached only if all three commands succeed, because an exception skips it.
			using (SPSTransactionScope scope = new SPSTransactionScope())
			{
				string whereClauseM = "";
				// When ids are given, the IN condition ends in " AND " so it can be spliced
				// straight in front of the next predicate in both DELETE statements. When no ids
				// are given it stays empty and adds no restriction.
				if(adGroupIds.Length != 0)
				{
					whereClauseM = DataLayerHelper.BuildInCondition("sg.ADGroup", adGroupIds) + " AND ";
				}
				// Must run before the two deletes, because both select from TempTableName.
				CreateTempTableActiveADGroups();

				// Computers are handled first. The order does not matter to each other's results,
				// since each DELETE is limited to its own kind of target.
				RemoveInvalidDemandsForComputers(whereClauseM);
				RemoveInvalidDemandsForUsers(whereClauseM);
				// Reached only after both deletes have finished without throwing.
				scope.Complete();
			}
			//remove demands which are entitled by ad but the groups aren't in the scope of the db anymore
			RecoveryObjectsManager.Instance.RemoveDemandsWithoutSources();
			//reset all consolidation data for licenses with license model hosting only, to avoid that a wrong ammount of licenses will be taken into account.
			RecoveryObjectsManager.Instance.ResetInvalidConsolidatedHostingOnlyDemands();
			//reset all consolidation data for licenses with license model with downgrade rights, 
			//to avoid that a wrong ammount of licenses will be taken into account.
			RecoveryObjectsManager.Instance.ResetDemandsThatCanBeConsolidatedByDowngrades();
			// These recovery steps run after the scope, so they work on the sources as they stand
			// once the deletes above are done.
			RecoveryObjectsManager.Instance.ResetInvalidConsolidatedByDowngradesDemands();
		}

		/// <summary>
		/// Wraps raw SQL text in a DirectDbCommand and runs it through DataLayerHelper with no
		/// parameters, so all values must already be in the text.
		/// </summary>
		private void ExecuteCommand(string sql)
		{
			DirectDbCommand cmd = new DirectDbCommand(sql);
			DataLayerHelper.ExecuteCommand(cmd);
		}
		
                /// <summary>
                /// Builds the query for user demand sources. A user qualifies when one of their AD
                /// accounts belongs to a group at the end of an active chain that contains a group
                /// assigned to the software. The text keeps a {0} placeholder, which
                /// GetADDemandSources fills with the column list.
                /// </summary>
                private LicenseDemandInfoCollection GetADDemandsUserSources(ADSourceFilterType filterBy, Guid[] ids, int batchSize)
                {
					string condition = "1 = 1";
                    // With no ids the condition stays "1 = 1". A filter value other than the two
                    // cases below also leaves it unchanged.
                    if (ids.Length != 0)
                    {
                        switch (filterBy)
						{
							// Matches the ids against both the group reached (AD) and its
							// predecessor in the chain (ParentAD).
							case ADSourceFilterType.ByADGroup:
								condition = string.Format(
									"({0} OR {1})",
									DataLayerHelper.BuildInCondition("ADs.ParentAD", ids),
									DataLayerHelper.BuildInCondition("ADs.AD", ids));
								break;
									 
							// Filters on the software object id instead of on groups.
							case ADSourceFilterType.BySoftware:
								condition = DataLayerHelper.BuildInCondition("soft.[Expression-ObjectID]", ids);
								break;
						}
                    }

					// Appends the base class's ExcludingCondition with the software and user
					// object ids, so any pair that matches it is skipped.
					condition = condition + " AND NOT " + string.Format(
							DemandsManager<ADEventArgs>.ExcludingCondition,
							"soft.[Expression-ObjectID]",
							"u.[Expression-ObjectID]");

				// The recursive CTE starts from every group assigned to software and keeps
				// following the relation from MembersGroup to MemberOf. Chain collects each group
				// id as text, and IsActive stays 1 only while every group on the path has state
				// 2080. For example, if A is assigned to software and a relation has MembersGroup
				// = A and MemberOf = B, the row for B has Chain "A"+"B", so a member of B matches
				// A through CHARINDEX. The WHERE clause stops a path from revisiting a group
				// already in its Chain. Because the text later goes through string.Format, any
				// literal brace spliced into it would break that call.
				string sqlM = @"
              WITH ActiveADGroups (AD, ParentAD, IsActive, Chain, Cycled, [Level]) AS(
				SELECT  
						ad.ADGroup as AD, rel.MemberOf as ParentAD, 
						CASE WHEN adcomm.State = 2080 THEN 1 ELSE 0 END as IsActive, 
						CONVERT(VARCHAR(MAX), ad.ADGroup) as Chain, 0 as Cycled, 1 as [Level]
					FROM SPSSoftwareClassADGroup ad with (nolock)
					INNER JOIN SPSSecurityGroupClassAD sg with (nolock) ON ad.ADGroup = sg.ID
					INNER JOIN SpsCommonClassBase adcomm with (nolock) ON adcomm.[Expression-ObjectID] = sg.[Expression-ObjectID]
					LEFT JOIN [SchemaRelation-SPSSecurityGroupClassAD2SPSSecurityGroupClassAD] rel with (nolock) ON rel.MemberOf = sg.ID
				UNION ALL 
				SELECT rel.MemberOf, rel.MembersGroup, CASE WHEN active.IsActive = 1 AND comm.State = 2080 THEN 1 ELSE 0 END as IsActive
				,active.Chain + CONVERT(VARCHAR(MAX), MemberOf)
				,CASE WHEN  active.Level > 1 AND CHARINDEX(CONVERT(VARCHAR(MAX), MemberOf), active.Chain) > 0 THEN 1 ELSE 0 END, active.Level + 1
				FROM SPSSecurityGroupClassAD sg	with (nolock)
				INNER JOIN ActiveADGroups active ON sg.ID = active.AD
				INNER JOIN [SchemaRelation-SPSSecurityGroupClassAD2SPSSecurityGroupClassAD] rel with (nolock) ON active.AD = rel.MembersGroup	
				INNER JOIN SPSSecurityGroupClassAD sgAD with (nolock) ON rel.MemberOf = sgAD.ID
				INNER JOIN SpsCommonClassBase comm with (nolock) ON comm.[Expression-ObjectID] = sgAD.[Expression-ObjectID]
				WHERE active.Cycled = 0 AND NOT(active.Level > 1 AND CHARINDEX(CONVERT(VARCHAR(MAX), MemberOf), active.Chain) > 0)
			)               
			    SELECT DISTINCT TOP(" + batchSize + @") 
                    {0}
                FROM ActiveADGroups ADs
                INNER JOIN [SchemaRelation-SPSSecurityGroupClassAD2SPSAccountClassAD] sru with (nolock) ON sru.Members = ADs.AD 
                INNER JOIN SPSSecurityGroupClassAD ad with (nolock) ON sru.Members = ad.ID
                INNER JOIN SPSSoftwareClassADGroup sg with (nolock) ON ADs.IsActive = 1 AND CHARINDEX(CONVERT(VARCHAR(MAX), sg.ADGroup), ADs.Chain) > 0 
				INNER JOIN SPSSoftwareClassBase soft with (nolock) ON soft.[Expression-ObjectID] = sg.[Expression-ObjectID] 

                INNER JOIN SpsCommonClassBase softCommon with (nolock) ON soft.[Expression-ObjectId] = softCommon.[Expression-ObjectId] AND ISNULL(softCommon.State, 160) IN " + RelevantForSoftwareStatuses + @"
                INNER JOIN [Schema-SPSOrgUnitType-SPSCommonClassBase-OU] tenantPath	with (nolock) ON tenantPath.IdBase = softCommon.Ou
 
                INNER JOIN LCMLicenseModelClassBase lm with (nolock) ON lm.ID = soft.LicenseModel 
                INNER JOIN SPSAccountClassAD accountAD with (nolock) ON accountAD.ID = sru.MemberOf
                INNER JOIN SPSAccountClassBase account with (nolock) ON account.[Expression-ObjectID] = accountAD.[Expression-ObjectID]
                INNER JOIN SPSUserClassBase u with (nolock) ON u.[ID] = account.Owner
                INNER JOIN SPSCommonClassBase accountComm with (nolock) ON account.[Expression-ObjectID] = accountComm.[Expression-ObjectID] AND ISNULL(accountComm.State, 0) <> 2004
				INNER JOIN SPSCommonClassBase comm with (nolock) ON comm.[Expression-ObjectID] = u.[Expression-ObjectID] AND comm.State IN " + RelevantForCompliancePersonStatuses + @"
                INNER JOIN [Schema-SPSOrgUnitType-SPSCommonClassBase-OU] targetOUPath with (nolock) ON targetOUPath.IdBase = comm.Ou

                INNER JOIN LCMDemandEntityClassBase target with (nolock) ON target.[Expression-ObjectID] = u.[Expression-ObjectID]
               
				WHERE " + condition + @" AND
                        (
			                (softCommon.OU = '" + LicenseTransfer.GlobalOrgUnitID + @"' 
				                AND NOT EXISTS(
					                SELECT pathHelper1.IdBase 
					                FROM [Schema-SPSOrgUnitType-SPSCommonClassBase-OU] pathHelper1 with (nolock) 
					                INNER JOIN SPSOrgUnitClassBase ou with (nolock) ON ou.ID = pathHelper1.IdBase
					                WHERE 
						                targetOUPath.[Path] LIKE pathHelper1.path + '%' AND ou.IsTenant = 1)
			                )
			                OR
			                (softCommon.OU <> '" + LicenseTransfer.GlobalOrgUnitID + @"' 
				                AND	EXISTS(
					                SELECT pathHelper2.IdBase 
					                FROM [Schema-SPSOrgUnitType-SPSCommonClassBase-OU] pathHelper2 with (nolock) 
					                WHERE 
						                pathHelper2.path LIKE tenantPath.[Path]+'%' AND comm.OU = pathHelper2.IdBase)
			                )
		                )
                        AND NOT EXISTS
					    (SELECT '' FROM LCMLicenseDemandClassBase as d with (nolock) 
				        INNER JOIN LCMLicenseDemandClassSource s with (nolock) ON s.[Expression-ObjectID] = d.[Expression-ObjectID]
						WHERE   
						 (d.Software = soft.ID OR ISNULL(d.SoftwareChanged, 0) = 1) AND d.Target = target.ID AND
                             s.Source = " + ((Int32)LicenseDemandSource.ActiveDirectory) + @" AND s.SourceGroup = sg.ID)";

                    // The SQL text, including the {0} placeholder, is passed on whole.
                    // GetADDemandSources treats it as a format template.
                    return GetADDemandSources(sqlM);
                }
		
		 /// <summary>
		 /// This is the computer version of the user query. Computers are matched through the
		 /// computer-to-group relation (src.Groups) and must have a state in RelevantStatuses. They
		 /// use the same chain, software state and tenant rules.
		 /// </summary>
		 private LicenseDemandInfoCollection GetADDemandComputerSources(ADSourceFilterType filterBy, Guid[] ids, int batchSize)
                {
					string condition = "1 = 1";
                    if (ids.Length != 0)
                    {
                        switch (filterBy)
						{
							case ADSourceFilterType.ByADGroup:
								condition = string.Format(
									"({0} OR {1})",
									DataLayerHelper.BuildInCondition("ADs.ParentAD", ids),
									DataLayerHelper.BuildInCondition("ADs.AD", ids));
								break;
							
							case ADSourceFilterType.BySoftware:
								condition = DataLayerHelper.BuildInCondition("soft.[Expression-ObjectID]", ids);
								break;
						}
                    }

					// The same exclusion as for users, this time paired with the computer's object
					// id.
					condition = condition + " AND NOT " + string.Format(
							DemandsManager<ADEventArgs>.ExcludingCondition,
							"soft.[Expression-ObjectID]",
							"comp.[Expression-ObjectID]");

                    // The tenant rule matches the user query. Software in the global OU qualifies
                    // only if the target's OU path is not under any tenant OU. Any other software
                    // qualifies only if the target's OU lies under the software's OU path.
                    string sqlM = @"
              WITH ActiveADGroups (AD, ParentAD, IsActive, Chain, Cycled, [Level]) AS(
				SELECT  
						ad.ADGroup as AD, rel.MemberOf as ParentAD, 
						CASE WHEN adcomm.State = 2080 THEN 1 ELSE 0 END as IsActive, 
						CONVERT(VARCHAR(MAX), ad.ADGroup) as Chain, 0 as Cycled, 1 as [Level]
					FROM SPSSoftwareClassADGroup ad with (nolock)
					INNER JOIN SPSSecurityGroupClassAD sg with (nolock) ON ad.ADGroup = sg.ID
					INNER JOIN SpsCommonClassBase adcomm with (nolock) ON adcomm.[Expression-ObjectID] = sg.[Expression-ObjectID]
					LEFT JOIN [SchemaRelation-SPSSecurityGroupClassAD2SPSSecurityGroupClassAD] rel with (nolock) ON rel.MemberOf = sg.ID
				UNION ALL 
				SELECT rel.MemberOf, rel.MembersGroup, CASE WHEN active.IsActive = 1 AND comm.State = 2080 THEN 1 ELSE 0 END as IsActive
				,active.Chain + CONVERT(VARCHAR(MAX), MemberOf)
				,CASE WHEN  active.Level > 1 AND CHARINDEX(CONVERT(VARCHAR(MAX), MemberOf), active.Chain) > 0 THEN 1 ELSE 0 END, active.Level + 1
				FROM SPSSecurityGroupClassAD sg	with (nolock)
				INNER JOIN ActiveADGroups active ON sg.ID = active.AD
				INNER JOIN [SchemaRelation-SPSSecurityGroupClassAD2SPSSecurityGroupClassAD] rel with (nolock) ON active.AD = rel.MembersGroup	
				INNER JOIN SPSSecurityGroupClassAD sgAD with (nolock) ON rel.MemberOf = sgAD.ID
				INNER JOIN SpsCommonClassBase comm with (nolock) ON comm.[Expression-ObjectID] = sgAD.[Expression-ObjectID]
				WHERE active.Cycled = 0 AND NOT(active.Level > 1 AND CHARINDEX(CONVERT(VARCHAR(MAX), MemberOf), active.Chain) > 0)
			)              
                SELECT DISTINCT TOP(" + batchSize + @") 
		                {0}
		        FROM ActiveADGroups ADs
                INNER JOIN [SchemaRelation-SPSComputerClassAD2SPSSecurityGroupClassAD] src with (nolock) ON src.Groups = ADs.AD 
                INNER JOIN SPSSecurityGroupClassAD ad with (nolock) ON src.Groups = ad.ID
                INNER JOIN SPSComputerClassAD compAD with (nolock) ON compAD.ID = src.MemberOf 
                INNER JOIN SPSComputerClassBase comp with (nolock) ON comp.[Expression-ObjectID] = compAD.[Expression-ObjectID]
				INNER JOIN SPSCommonClassBase comm with (nolock) ON comm.[Expression-ObjectID] = comp.[Expression-ObjectID] AND comm.State IN " + RelevantStatuses + @"
                INNER JOIN [Schema-SPSOrgUnitType-SPSCommonClassBase-OU] targetOUPath with (nolock) ON targetOUPath.IdBase = comm.Ou
                INNER JOIN LCMDemandEntityClassBase target with (nolock) ON target.[Expression-ObjectID] = comp.[Expression-ObjectID] 
                INNER JOIN SPSSoftwareClassADGroup sg with (nolock) ON ADs.IsActive = 1 AND CHARINDEX(CONVERT(VARCHAR(MAX), sg.ADGroup), ADs.Chain) > 0 
				INNER JOIN SPSSoftwareClassBase soft with (nolock) ON soft.[Expression-ObjectID] = sg.[Expression-ObjectID]
                
                INNER JOIN SpsCommonClassBase softCommon with (nolock) ON soft.[Expression-ObjectId] = softCommon.[Expression-ObjectId] AND ISNULL(softCommon.State, 160) IN " + RelevantForSoftwareStatuses + @"

				INNER JOIN [Schema-SPSOrgUnitType-SPSCommonClassBase-OU] tenantPath	with (nolock) ON tenantPath.IdBase = softCommon.Ou

                INNER JOIN LCMLicenseModelClassBase lm with (nolock) ON lm.ID = soft.LicenseModel 
						WHERE " + condition + @"
                            AND 
                            (
				                (softCommon.OU = '" + LicenseTransfer.GlobalOrgUnitID + @"' 
					                AND NOT EXISTS(
						                SELECT pathHelper1.IdBase 
						                FROM [Schema-SPSOrgUnitType-SPSCommonClassBase-OU] pathHelper1 with (nolock)
						                INNER JOIN SPSOrgUnitClassBase ou with (nolock) ON ou.ID = pathHelper1.IdBase
						                WHERE 
							                targetOUPath.[Path] LIKE pathHelper1.path + '%' AND ou.IsTenant = 1)
				                )
				                OR
				                (softCommon.OU <> '" + LicenseTransfer.GlobalOrgUnitID + @"' 
					                AND	EXISTS(
						                SELECT pathHelper2.IdBase 
						                FROM [Schema-SPSOrgUnitType-SPSCommonClassBase-OU] pathHelper2 with (nolock) 
						                WHERE 
							                pathHelper2.path LIKE tenantPath.[Path]+'%' AND comm.OU = pathHelper2.IdBase)
				                )
			                )
                            AND NOT EXISTS (SELECT '' FROM LCMLicenseDemandClassBase as d with (nolock)
							INNER JOIN LCMLicenseDemandClassSource s with (nolock) ON s.[Expression-ObjectID] = d.[Expression-ObjectID]
							WHERE  
							 (d.Software = soft.ID OR ISNULL(d.SoftwareChanged, 0) = 1) AND d.Target = target.ID AND
                             s.Source = " + ((Int32)LicenseDemandSource.ActiveDirectory) + @" AND s.SourceGroup = sg.ID)";

				return GetADDemandSources(sqlM);
			}

			/// <summary>
			/// The parameter holds a whole query template, not a WHERE condition. Its {0} is
			/// replaced with the column list below, and each result row becomes a LicenseDemandInfo
			/// marked as coming from Active Directory.
			/// </summary>
			private LicenseDemandInfoCollection GetADDemandSources(string condition)
			{
				// comm refers to the target's common record in both source queries, so cost
				// center, location and OU are taken from the computer or user, not from the
				// software.
				string sql =
				@"
	            sg.ID as SourceID,
	            soft.ID as SoftwareID,
	            soft.LicenseModel as LicenseModel,
	            soft.[Language] as [Language],
	            target.ID as TargetID,  
	            comm.CostCenter as CostCenter,
	            comm.Location as Location,
	            comm.OU as OrgUnit";

				LicenseDemandInfoCollection retVal = new LicenseDemandInfoCollection();
				// string.Format fills the SELECT DISTINCT TOP(n) column slot with the column list
				// above.
				System.Data.DataRowCollection rows = DataLayerHelper.GetValuesCollection(string.Format(condition, sql));
				// Loads every licence model's CountExpression once per call, so rows are matched
				// in memory and not with one query each.
				System.Data.DataTable countExpressionTable = SPS.DataLayer.CompositeFragmentRequest.SimpleLoad(DataSchemaHelper.LCMLicenseModelClassBaseId, "ID, CountExpression", "1 = 1");
				
				foreach (System.Data.DataRow row in rows)
				{
					LicenseDemandInfo licenseDemandInfo = new LicenseDemandInfo();
					// Values that are null or cannot be parsed become Guid.Empty, or 0 for
					// Language, and do not throw.
					licenseDemandInfo.CostCenter = ConvertHelper.ParseGuid(row["CostCenter"], Guid.Empty);
					licenseDemandInfo.Location = ConvertHelper.ParseGuid(row["Location"], Guid.Empty);
					licenseDemandInfo.OU = ConvertHelper.ParseGuid(row["OrgUnit"], Guid.Empty);
					licenseDemandInfo.Target = ConvertHelper.ParseGuid(row["TargetID"], Guid.Empty);
					licenseDemandInfo.SourceID = ConvertHelper.ParseGuid(row["SourceID"], Guid.Empty);
					licenseDemandInfo.Software = ConvertHelper.ParseGuid(row["SoftwareID"], Guid.Empty);
					licenseDemandInfo.LicenseModel = ConvertHelper.ParseGuid(row["LicenseModel"], Guid.Empty);
					licenseDemandInfo.Language = ConvertHelper.ParseInt(row["Language"], 0);
					licenseDemandInfo.Source = LicenseDemandSource.ActiveDirectory;

					// If no loaded licence model matches, CountExpression is not set.
					System.Data.DataRow[] dataRows = countExpressionTable.Select(string.Format("ID = '{0}'", licenseDemandInfo.LicenseModel));
					if (dataRows.Length != 0)
					{
						licenseDemandInfo.CountExpression = ConvertHelper.ParseString(dataRows[0]["CountExpression"], string.Empty);
					}

					// Entries are keyed by the info's own ID property.
					retVal.Add(licenseDemandInfo.ID, licenseDemandInfo);
				}
				return retVal;
			}

			/// <summary>
			/// Deletes AD source rows for user targets where the demand is past its entitlement
			/// period and no active chain still links any of the user's AD accounts, not in state
			/// 2004, to that source's software group.
			/// </summary>
			private void RemoveInvalidDemandsForUsers(string additionalWhereClause)
			{
				// The period check works like this: a demand created 10 days ago with an
				// EntitlementPeriod of 30 gives 10 >= 30, which is false, so it is kept. A NULL
				// CreateDate always qualifies. {1} is the optional AD group filter and sits
				// directly before NOT EXISTS. {2} is the temp table built by
				// CreateTempTableActiveADGroups. The nested joins inside NOT EXISTS put all the
				// sru conditions into one combined ON clause.
				string whereClauseM =
				string.Format(@"                
                DELETE s
                FROM LCMLicenseDemandClassSource s 
                INNER JOIN LCMLicenseDemandClassBase d ON d.[Expression-ObjectID] = s.[Expression-ObjectID]
                LEFT JOIN SPSSoftwareClassADGroup sg ON sg.ID = s.SourceGroup 
                INNER JOIN SPSSoftwareClassBase soft ON d.Software = soft.ID
                
  				INNER JOIN LCMDemandEntityClassBase target ON target.ID = d.Target AND Target.UsedInTypeSPSUserType IS NOT NULL 
				INNER JOIN SPSUserClassBase u ON u.[Expression-ObjectID] = target.[Expression-ObjectID]

				WHERE s.Source = {0} 	
					AND (d.CreateDate IS NULL OR DATEDIFF(day, d.CreateDate, getdate()) >= soft.EntitlementPeriod)
					AND {1} NOT EXISTS(SELECT '' FROM {2} ads 
											INNER JOIN SPSSoftwareClassADGroup sad with (nolock) ON ads.IsActive = 1 AND CHARINDEX(CONVERT(VARCHAR(MAX), sad.ADGroup), ads.Chain) > 0 
											INNER JOIN [SchemaRelation-SPSSecurityGroupClassAD2SPSAccountClassAD] sru with (nolock) 
											INNER JOIN SPSAccountClassBase account with (nolock) ON u.[ID] = account.Owner 
											INNER JOIN SPSAccountClassAD accountAD with (nolock) ON account.[Expression-ObjectID] = accountAD.[Expression-ObjectID]
											INNER JOIN SpsCommonClassBase accountComm with (nolock) ON accountComm.[Expression-ObjectID] = account.[Expression-ObjectID] 
												ON sru.Members = ADs.AD
													AND ISNULL(accountComm.State, 0) <> 2004
													AND sru.MemberOf = accountAD.ID
													AND sg.[ID] = sad.ID 
													AND (soft.[Expression-ObjectID] = sg.[Expression-ObjectID] OR ISNULL(d.SoftwareChanged, 0) = 1)   
							)",
					(Int32)LicenseDemandSource.ActiveDirectory,
					additionalWhereClause,
					TempTableName);

				ExecuteCommand(whereClauseM);
			}

			/// <summary>
			/// Deletes AD source rows for computer targets on the same terms as the user version.
			/// The target is required to be an asset (asset.ID IS NOT NULL), and the chain must
			/// reach the same computer through its group relation.
			/// </summary>
			private string RemoveInvalidDemandsForComputers(string additionalWhereClause)
			{
				// soft is left-joined here, so if the software row is missing EntitlementPeriod is
				// NULL. The DATEDIFF comparison is then not true, and only rows with a NULL
				// CreateDate pass.
				string whereClauseM = 
				string.Format(@"				
                DELETE s
				FROM LCMLicenseDemandClassSource s 
				INNER JOIN LCMLicenseDemandClassBase d ON d.[Expression-ObjectID] = s.[Expression-ObjectID]
				LEFT JOIN SPSSoftwareClassADGroup sg  ON sg.ID = s.SourceGroup 
				LEFT JOIN SPSSoftwareClassBase soft  ON d.Software = soft.ID

				LEFT JOIN LCMDemandEntityClassBase target ON target.ID = d.Target
				LEFT JOIN SPSAssetClassBase asset ON target.[Expression-ObjectId] = asset.[Expression-ObjectId]
                WHERE s.Source = {0} 
					AND (d.CreateDate IS NULL OR DATEDIFF(day, d.CreateDate, getdate()) >= soft.EntitlementPeriod)
					AND {1} asset.ID IS NOT NULL 
					AND NOT EXISTS(SELECT '' FROM {2} ads 
									INNER JOIN SPSSoftwareClassADGroup sad with (nolock) ON ads.IsActive = 1 AND CHARINDEX(CONVERT(VARCHAR(MAX), sad.ADGroup), ads.Chain) > 0 
									INNER JOIN [SchemaRelation-SPSComputerClassAD2SPSSecurityGroupClassAD] src with (nolock) 
										ON src.Groups = ADs.AD
											   AND sg.[ID] = sad.ID 
											   AND (soft.[Expression-ObjectID] = sg.[Expression-ObjectID] OR ISNULL(d.SoftwareChanged, 0) = 1)   
									INNER JOIN SPSSecurityGroupClassAD ad with (nolock) ON src.Groups = ad.ID
									INNER JOIN SPSComputerClassAD compAD with (nolock) ON compAD.ID = src.MemberOf 
									INNER JOIN SPSComputerClassBase comp with (nolock) 
										ON comp.[Expression-ObjectID] = compAD.[Expression-ObjectID] AND comp.[Expression-ObjectID] = target.[Expression-ObjectID]
								)
					",
					(Int32)LicenseDemandSource.ActiveDirectory,
					additionalWhereClause,
					TempTableName);

				ExecuteCommand(whereClauseM);
				// The executed SQL text is returned, but RemoveInvalidDemands does not read it.
				return whereClauseM;
			}

			/// <summary>
			/// Removes AD sources that break the tenant rule, which is the reverse of the rule used
			/// when sources are created. A global-OU software whose demand OU lies under a tenant
			/// OU is removed, and so is a non-global software whose demand OU is outside the
			/// software's OU path.
			/// </summary>
			private void RemoveInvalidDemandsByCompanyCode()
			{
				// comm is joined on the demand's own object id, so the OU tested is the demand's.
				// The global OU id fills both {1} and {2}.
				string whereClauseM = 
				string.Format(@"
					DELETE s
					FROM LCMLicenseDemandClassSource s with (nolock) 
					INNER JOIN LCMLicenseDemandClassBase d with (nolock) ON d.[Expression-ObjectID] = s.[Expression-ObjectID]
					LEFT JOIN SPSSoftwareClassBase soft with (nolock) ON d.Software = soft.ID

					INNER JOIN SpsCommonClassBase comm with (nolock) ON comm.[Expression-ObjectID] = d.[Expression-ObjectID]
					LEFT JOIN [Schema-SPSOrgUnitType-SPSCommonClassBase-OU] targetOUPath with (nolock) ON targetOUPath.IdBase = comm.Ou

					LEFT JOIN SpsCommonClassBase softCommon with (nolock) ON soft.[Expression-ObjectId] = softCommon.[Expression-ObjectId]
					LEFT JOIN [Schema-SPSOrgUnitType-SPSCommonClassBase-OU] tenantPath	with (nolock) ON tenantPath.IdBase = softCommon.Ou

					WHERE s.Source = {0} 
					AND (d.CreateDate IS NULL OR DATEDIFF(day, d.CreateDate, getdate()) >= soft.EntitlementPeriod)
					AND ( 
							(softCommon.OU = '{1}' 
								AND EXISTS(
									SELECT pathHelper1.IdBase 
									FROM [Schema-SPSOrgUnitType-SPSCommonClassBase-OU] pathHelper1 with (nolock) 
									INNER JOIN SPSOrgUnitClassBase ou with (nolock) ON ou.ID = pathHelper1.IdBase
									WHERE 
										targetOUPath.[Path] LIKE pathHelper1.path + '%' AND ou.IsTenant = 1)
							)
							OR (softCommon.OU <> '{2}' 
								AND NOT	EXISTS(
									SELECT pathHelper2.IdBase 
									FROM [Schema-SPSOrgUnitType-SPSCommonClassBase-OU] pathHelper2 with (nolock) 
									WHERE 
										pathHelper2.path LIKE tenantPath.[Path]+'%' AND comm.OU = pathHelper2.IdBase)
							)
					)",
					(Int32)LicenseDemandSource.ActiveDirectory,
					LicenseTransfer.GlobalOrgUnitID,
					LicenseTransfer.GlobalOrgUnitID);

				ExecuteCommand(whereClauseM);
			}

			/// <summary>
			/// This is the first clean-up step. It removes AD sources whose demand is missing its
			/// target, software or source group, but only once the entitlement period check passes.
			/// </summary>
			private void RemoveInvalidDemandsByBasicCondition()
			{
				// If d.Software is NULL, the left-joined period is NULL as well, so such rows are
				// deleted only when CreateDate is NULL.
				string whereClauseM =
				string.Format(@"
				DELETE s
				FROM LCMLicenseDemandClassSource s
				INNER JOIN LCMLicenseDemandClassBase d ON d.[Expression-ObjectID] = s.[Expression-ObjectID]
				LEFT JOIN SPSSoftwareClassBase soft  ON d.Software = soft.ID
				WHERE s.Source = {0} 
				AND (d.CreateDate IS NULL OR DATEDIFF(day, d.CreateDate, getdate()) >= soft.EntitlementPeriod)
				AND (
					   d.Target IS NULL 
					OR d.Software IS NULL 
					OR s.SourceGroup IS NULL 
				)
			",
			(Int32)LicenseDemandSource.ActiveDirectory);

				ExecuteCommand(whereClauseM);
			}

		/// <summary>
		/// The '#' prefix makes this a SQL Server temp table that is local to the session, so the
		/// deletes must run on the same connection that created it.
		/// </summary>
		private const string TempTableName = "#TempTableActiveADGroups";

		/// <summary>
		/// This is the same recursive chain CTE that appears inline in both source queries. Here it
		/// is stored on its own so CreateTempTableActiveADGroups can materialise it.
		/// </summary>
		private const string ActiveADGroups = @"
              WITH ActiveADGroups (AD, ParentAD, IsActive, Chain, Cycled, [Level]) AS(
				SELECT  
						ad.ADGroup as AD, rel.MemberOf as ParentAD, 
						CASE WHEN adcomm.State = 2080 THEN 1 ELSE 0 END as IsActive, 
						CONVERT(VARCHAR(MAX), ad.ADGroup) as Chain, 0 as Cycled, 1 as [Level]
					FROM SPSSoftwareClassADGroup ad with (nolock)
					INNER JOIN SPSSecurityGroupClassAD sg with (nolock) ON ad.ADGroup = sg.ID
					INNER JOIN SpsCommonClassBase adcomm with (nolock) ON adcomm.[Expression-ObjectID] = sg.[Expression-ObjectID]
					LEFT JOIN [SchemaRelation-SPSSecurityGroupClassAD2SPSSecurityGroupClassAD] rel with (nolock) ON rel.MemberOf = sg.ID
				UNION ALL 
				SELECT rel.MemberOf, rel.MembersGroup, CASE WHEN active.IsActive = 1 AND comm.State = 2080 THEN 1 ELSE 0 END as IsActive
				,active.Chain + CONVERT(VARCHAR(MAX), MemberOf)
				,CASE WHEN  active.Level > 1 AND CHARINDEX(CONVERT(VARCHAR(MAX), MemberOf), active.Chain) > 0 THEN 1 ELSE 0 END, active.Level + 1
				FROM SPSSecurityGroupClassAD sg	with (nolock)
				INNER JOIN ActiveADGroups active ON sg.ID = active.AD
				INNER JOIN [SchemaRelation-SPSSecurityGroupClassAD2SPSSecurityGroupClassAD] rel with (nolock) ON active.AD = rel.MembersGroup	
				INNER JOIN SPSSecurityGroupClassAD sgAD with (nolock) ON rel.MemberOf = sgAD.ID
				INNER JOIN SpsCommonClassBase comm with (nolock) ON comm.[Expression-ObjectID] = sgAD.[Expression-ObjectID]
				WHERE active.Cycled = 0 AND NOT(active.Level > 1 AND CHARINDEX(CONVERT(VARCHAR(MAX), MemberOf), active.Chain) > 0)
			)";

		/// <summary>
		/// Materialises the chain rows once, so both removal DELETEs read them from TempTableName
		/// and do not evaluate the recursion in each subquery.
		/// </summary>
		private void CreateTempTableActiveADGroups()
		{
			// SELECT INTO creates the table and fills it in a single step, so no table with this
			// name may already exist in the session.
			string sql = string.Format(@"{0}
				SELECT AD, ParentAD, IsActive, Chain, Cycled, [Level]
				INTO {1}
				FROM ActiveADGroups
			", ActiveADGroups, TempTableName);
			ExecuteCommand(sql);

		}

		/// <summary>
		/// The static readonly field in this nested class is initialised by the runtime the first
		/// time Instance is read, and that initialisation is thread-safe.
		/// </summary>
		private static class SingletonProvider
		{
			internal static readonly ADDemandsManager Instance = new ADDemandsManager();
		}
		}
}
