/*
 * Stores license demand rules through the SPS data layer and keeps the demands built from them in
 * step. Reads load one rule row by ObjectID and map its columns into a LicenseDemandRuleInfo.
 * Create and update write the rule inside a process context and transaction scope, then queue
 * background work that rebuilds the rule's demands, clearing invalid ones first on update.
 * Deletion drops the demand source rows that point at the rule, resets its DemandCount and removes
 * non-manual demands left without any source. RecalculateStatistics only builds a SQL command that
 * recomputes DemandCount per rule; the caller executes it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Data;
using talnerex.SPS.DataLayer;
using talnerex.SPS.DataLayer.DataReader;
using talnerex.SPS.DataLayer.Transaction;
using Command = talnerex.SPS.DataLayer.Command;
using talnerex.LicenseManager.BizLogic.Common.DataContracts;
using System.Collections;
using talnerex.LicenseManager.BizLogic.Components.Utility;
using talnerex.LicenseManager.BizLogic.Processing;
using Valnonex.WorkProcess.Core.Processing;
using talnerex.SPS.Security;
using talnerex.LicenseManager.BizLogic.Processing.WorkDescriptors;
using Valnonex.Contracts.Platform.Journal;

using talnerex.LicenseManager.BizLogic.Components.Processes.DemandRule.DemandsCreation;
using talnerex.LicenseManager.BizLogic.Components.LicenseDemand;
using talnerex.SPS.BizLayer.Services.Processes;
using System.Diagnostics;
using talnerex.LicenseManager.BizLogic.Components.Processes;
using talnerex.LicenseManager.BizLogic.Components.Processes.DemandRule;
using Valnonex.Resources;
using Type = System.Type;
using Valnonex.Common;

namespace talnerex.LicenseManager.BizLogic.Components
{
	public static class LicenseDemandRule
	{
		/// <summary>
		/// Gets info about LicenseDemandRule.
		/// </summary>
		public static LicenseDemandRuleInfo GetLicenseDemandRuleInfo(Guid demandRuleObjId)
		{
			// DerivedSoftware is read into TargetSoftware below. Source software is not a column
			// on this row and is loaded separately from the relation table.
			const string cols = @"Name, Description, FilterByName, FilterByInventoryNumber,
				FilterByEnvironment, ConditionCostCenter, ConditionLocation, ConditionOrgUnit,
				ConditionLanguage, Language, LicenseModel, DerivedSoftware, CombineCondition, EffectiveStatuses, DataQuery, QuerySchemaType";
			FragmentRequestBase frb = new FragmentRequestBase("LCMLicenseDemandRuleClassBase", ColumnSelectOption.ObjectIDColumn, cols);
			// The rule is matched by ObjectID. If no row matches, indexing Rows[0] below throws
			// instead of returning null.
			frb.Where = string.Format("[Expression-ObjectID]='{0}'", demandRuleObjId);
			frb.SuppressSecurityColumns = true;
			frb.SuppressTypeIDHelperColumn = true;
			frb.Load();
			DataRow r = frb.DataSet.Tables[frb.SelectTableName].Rows[0];

			LicenseDemandRuleInfo rule = new LicenseDemandRuleInfo();
			// Each column is parsed with an explicit fallback: an empty string for text columns
			// and Guid.Empty for reference columns.
			rule.Name = ConvertHelper.ParseString(r["Name"], string.Empty);
			rule.Description = ConvertHelper.ParseString(r["Description"], string.Empty);
			rule.FilterByName = ConvertHelper.ParseString(r["FilterByName"], string.Empty);
			rule.FilterByInventoryNumber = ConvertHelper.ParseString(r["FilterByInventoryNumber"], string.Empty);
			rule.FilterByEnvironment = ConvertHelper.ParseString(r["FilterByEnvironment"], string.Empty);
			rule.CombineCondition = ConvertHelper.ParseBool(r["CombineCondition"]);
			rule.EffectiveStatuses = ConvertHelper.ParseString(r["EffectiveStatuses"], string.Empty);

			rule.DataQuery = ConvertHelper.ParseGuid(r["DataQuery"], Guid.Empty);
			rule.QuerySchemaType = ConvertHelper.ParseString(r["QuerySchemaType"], string.Empty);

			rule.ConditionCostCenter = ConvertHelper.ParseGuid(r["ConditionCostCenter"], Guid.Empty);
			rule.ConditionLocation = ConvertHelper.ParseGuid(r["ConditionLocation"], Guid.Empty);
			rule.ConditionOrgUnit = ConvertHelper.ParseGuid(r["ConditionOrgUnit"], Guid.Empty);
			rule.LicenseModel = ConvertHelper.ParseGuid(r["LicenseModel"], Guid.Empty);
			rule.TargetSoftware = ConvertHelper.ParseGuid(r["DerivedSoftware"], Guid.Empty);

			// Fills rule.SourceSoftware in place with one entry per related software row.
			GetRelatedSourceSoftware(rule.SourceSoftware, demandRuleObjId);

			return rule;
		}

		/// <summary>
		/// Gets objectId of license demand rule.
		/// </summary>
		public static Guid GetObjectID(Guid demandRuleId)
		{
			// A null transaction makes the overload load outside any caller transaction.
			return GetObjectID(null, demandRuleId);
		}

		/// <summary>
		/// Gets objectId of license demand rule.
		/// </summary>
		public static Guid GetObjectID(SPSTransaction transaction, Guid demandRuleId)
		{
			// Maps a rule's ID to its ObjectID. The alias lets the result be read as
			// Rows[0]["ObjectID"].
			string cols = @"[Expression-ObjectID] AS ObjectID";
			FragmentRequestBase frb = new FragmentRequestBase("LCMLicenseDemandRuleClassBase", ColumnSelectOption.ObjectIDColumn, cols);
			frb.Where = string.Format("ID = '{0}'", demandRuleId);
			frb.SuppressSecurityColumns = true;
			frb.SuppressTypeIDHelperColumn = true;

			// With a transaction, the load runs through that transaction rather than on its own.
			if (transaction != null)
			{
				frb.Load(transaction);
			}
			else
			{
				frb.Load();
			}

			// Throws if no rule has this ID, because Rows[0] then does not exist.
			return (Guid)frb.DataSet.Tables[0].Rows[0]["ObjectID"];
		}
		/// <summary>
		///  Gets NEW Demands created as consumers of LRQ-based rule, 
		///  these demands are kept as special sources in the  LCMLicenseDemandRuleClassBase
		/// </summary>
		public static List<Guid> GetLrqRuleNewDemandsConsumers(Guid ruleObjId)
		{
			// The lookup is delegated to RuleSourceProvider, and its sequence is materialised into
			// a list.
			var ruleConsumerProvider = new RuleSourceProvider();
			return ruleConsumerProvider.GetSourceTargetList(ruleObjId).ToList();
		}

		/// <summary>
		///  Gets IDs of demands created from the license demand rule.
		/// </summary>
		public static List<Guid> GetDemandsCreatedFromRule(Guid ruleObjId)
		{
			// Follows the rule's LicenseDemands relation to each linked demand's ID.
			string cols = @"LicenseDemands.T(LCMLicenseDemandClassBase).ID as DemandId";
			FragmentRequestBase frb = new FragmentRequestBase(
				"LCMLicenseDemandRuleClassBase",
				ColumnSelectOption.ObjectIDColumn,
				cols);
			frb.Where = $"[Expression-ObjectID] = '{ruleObjId}'";
			frb.SuppressSecurityColumns = true;
			frb.SuppressTypeIDHelperColumn = true;

			frb.Load();

			DataRowCollection rows = frb.DataSet.Tables[0].Rows;

			// Rows with a DBNull DemandId are dropped before parsing, so Guid.Parse only sees real
			// values.
			return rows.Cast<DataRow>()
				.Where(x => x["DemandId"] != DBNull.Value)
				.Select(x => Guid.Parse(x["DemandId"].ToString()))
				.ToList();
		}

		/// <summary>
		/// Creates new license demand rule.
		/// </summary>
		/// <param name="demandRuleInfo"></param>
		/// <returns>ObjectID of new created rule.</returns>
		public static Guid CreateLicenseDemandRule(LicenseDemandRuleInfo demandRuleInfo)
		{
			// The ObjectID is generated first so that the same value tags the process context,
			// creates the object and is returned.
			Guid ruleObjectId = Guid.NewGuid();

			using (ProcessContext process = ProcessManager.Instance.CreateContext("Create License Demand Rule", ProcessHelper.CreateLicenseDemandRule, ruleObjectId))
			{
				// A rule is either query-based or software-based. Asking for both throws before
				// any transaction is opened, so nothing is written.
				if (demandRuleInfo.DataQuery != Guid.Empty && demandRuleInfo.SourceSoftware.Count > 0)
				{
					throw new Valnonex.Common.PandoraException(
						GRM.GetString(typeof(LicenseDemandRule), "Error.ConsumerDeterminationFailed"));

				}

				using (var transactionScope = process.CreateTransactionScope())
				{
					//create object
					SPSObject ruleObj = ObjectRequest.CreateObject(DataSchemaHelper.LCMLicenseDemandRuleTypeId, ruleObjectId);

					//assign data
					DataRow row = ruleObj["LCMLicenseDemandRuleClassBase"];
					row["Name"] = demandRuleInfo.Name;
					DataLayerHelper.SetField(row, "Description", demandRuleInfo.Description);
					DataLayerHelper.SetField(row, "DerivedSoftware", demandRuleInfo.TargetSoftware);
					DataLayerHelper.SetField(row, "LicenseModel", demandRuleInfo.LicenseModel);

					// In the software-based branch, conditions and filters are written only when
					// source software is given. With a DataQuery and no sources, only the query
					// reference and schema type are stored. With neither, just name, description,
					// target software and license model are set.
					if (demandRuleInfo.SourceSoftware.Count > 0)
					{
						//relation data
						foreach (FragmentInfo fragmentInfo in demandRuleInfo.SourceSoftware)
							ruleObj.Related["LCMLicenseDemandRuleClassBase", "BaseSoftware"].AddRef(fragmentInfo.FragmentId);

						row["CombineCondition"] = demandRuleInfo.CombineCondition;
						DataLayerHelper.SetField(row, "EffectiveStatuses", demandRuleInfo.EffectiveStatuses);

						DataLayerHelper.SetRef(ruleObj, "LCMLicenseDemandRuleClassBase", "ConditionCostCenter", demandRuleInfo.ConditionCostCenter);
						DataLayerHelper.SetRef(ruleObj, "LCMLicenseDemandRuleClassBase", "ConditionLocation", demandRuleInfo.ConditionLocation);
						DataLayerHelper.SetRef(ruleObj, "LCMLicenseDemandRuleClassBase", "ConditionOrgUnit", demandRuleInfo.ConditionOrgUnit);

						DataLayerHelper.SetField(row, "FilterByInventoryNumber", demandRuleInfo.FilterByInventoryNumber);
						DataLayerHelper.SetField(row, "FilterByEnvironment", demandRuleInfo.FilterByEnvironment);
						DataLayerHelper.SetField(row, "FilterByName", demandRuleInfo.FilterByName);

						foreach (FragmentInfo fragmentInfo in demandRuleInfo.FilterBySoftware)
							ruleObj.Related["LCMLicenseDemandRuleClassBase", "FilterBySoftware"].AddRef(fragmentInfo.FragmentId);
					}
					else if (demandRuleInfo.DataQuery != Guid.Empty)
					{
						DataLayerHelper.SetRef(ruleObj, "LCMLicenseDemandRuleClassBase", "DataQuery", demandRuleInfo.DataQuery);
						DataLayerHelper.SetField(row, "QuerySchemaType", demandRuleInfo.QuerySchemaType);
					}

					// The rule takes the target software's OU. GetSoftwareOrgUnitId falls back to
					// the global org unit, so only an empty result leaves OU untouched.
					Guid sfwOrgUnit = GetSoftwareOrgUnitId(demandRuleInfo.TargetSoftware);
					if (sfwOrgUnit != Guid.Empty)
					{
						DataRow commonRow = ruleObj["SPSCommonClassBase"];
						DataLayerHelper.SetField(commonRow, "OU", sfwOrgUnit);
					}

					ruleObj.Update();

					transactionScope.Complete();
				}
			}

			// The journal entry is written after the transaction scope has closed, so it is not
			// part of the rule's transaction.
			var journalParams = new JournalEntryParameterCollection();
			journalParams.Add(new JournalEntryResourceStringParameter("linkState", "Linked", typeof(Software)));
			journalParams.AddStringParameter("assocDependencies", demandRuleInfo.Name);

			// The journal is keyed by ObjectID, so the target software's fragment ID is first
			// resolved to its ObjectID. If that resolves to Guid.Empty, no entry is written.
			Guid targetSoftware = ConvertHelper.ParseGuid(ClassReader.GetValue
				("SPSSoftwareClassBase", demandRuleInfo.TargetSoftware, "[Expression-ObjectID]"));

			if (targetSoftware != Guid.Empty)
			{
				DataLayerHelper.AddEntryToJournal(DataSchemaHelper.SPSSoftwareTypeId, targetSoftware,
					ActivityAction.LinkToDemandRule, SpsPrincipal.Current.InteractivePrincipal.Identity.UserFragmentID, journalParams);
			}

			// A new rule has no demands yet, so justCreated=true skips the removal step and only
			// creates demands.
			RunCreateDemandsBasedOnRuleAsync(ruleObjectId, true);
			return ruleObjectId;
		}

		/// <summary>
		/// Unlike creation, every field, reference and relation is written whatever the rule's
		/// kind. Relations are reconciled against the given lists, and demands are then rebuilt in
		/// the background.
		/// </summary>
		public static void UpdateLicenseDemandRule(Guid demandRuleObjId, LicenseDemandRuleInfo demandRuleInfo)
		{
			using (ProcessContext process = ProcessManager.Instance.CreateContext("Update License Demand Rule", ProcessHelper.UpdateLicenseDemandRule, demandRuleObjId))
			{
				using (var transactionScope = process.CreateTransactionScope())
				{
					SPSObject demandRuleObj = ObjectRequest.GetSPSObject(DataSchemaHelper.LCMLicenseDemandRuleTypeId, demandRuleObjId);
					DataRow row = demandRuleObj["LCMLicenseDemandRuleClassBase"];
					DataLayerHelper.SetField(row, "LicenseModel", demandRuleInfo.LicenseModel);
					row["Name"] = demandRuleInfo.Name;
					DataLayerHelper.SetField(row, "Description", demandRuleInfo.Description);
					DataLayerHelper.SetField(row, "FilterByInventoryNumber", demandRuleInfo.FilterByInventoryNumber);
					DataLayerHelper.SetField(row, "FilterByEnvironment", demandRuleInfo.FilterByEnvironment);
					DataLayerHelper.SetField(row, "FilterByName", demandRuleInfo.FilterByName);

					DataLayerHelper.SetField(row, "DerivedSoftware", demandRuleInfo.TargetSoftware);
					DataLayerHelper.SetField(row, "EffectiveStatuses", demandRuleInfo.EffectiveStatuses);
					DataLayerHelper.SetField(row, "QuerySchemaType", demandRuleInfo.QuerySchemaType);
					row["CombineCondition"] = demandRuleInfo.CombineCondition;

					// Brings the FilterBySoftware relation to exactly the set in demandRuleInfo.
					// BaseSoftware is handled the same way below.
					UpdateNMRelations(
						demandRuleObj,
						demandRuleInfo.FilterBySoftware,
						"FilterBySoftware");

					DataLayerHelper.SetRef(demandRuleObj, "LCMLicenseDemandRuleClassBase", "DataQuery", demandRuleInfo.DataQuery);

					DataLayerHelper.SetRef(demandRuleObj, "LCMLicenseDemandRuleClassBase", "ConditionCostCenter", demandRuleInfo.ConditionCostCenter);
					DataLayerHelper.SetRef(demandRuleObj, "LCMLicenseDemandRuleClassBase", "ConditionLocation", demandRuleInfo.ConditionLocation);
					DataLayerHelper.SetRef(demandRuleObj, "LCMLicenseDemandRuleClassBase", "ConditionOrgUnit", demandRuleInfo.ConditionOrgUnit);
					UpdateNMRelations(
						demandRuleObj,
						demandRuleInfo.SourceSoftware,
						"BaseSoftware");

					Guid sfwOrgUnit = GetSoftwareOrgUnitId(demandRuleInfo.TargetSoftware);
					if (sfwOrgUnit != Guid.Empty)
					{
						DataRow commonRow = demandRuleObj["SPSCommonClassBase"];
						DataLayerHelper.SetField(commonRow, "OU", sfwOrgUnit);
					}

					demandRuleObj.Update();

					transactionScope.Complete();
				}
			}
			// justCreated is left false, so demands the changed rule no longer justifies are
			// removed before new ones are created.
			RunCreateDemandsBasedOnRuleAsync(demandRuleObjId);
		}

		/// <summary>
		/// Reconciles one N:M relation with the given list. Existing references missing from the
		/// list are removed, and listed IDs not yet referenced are added. Example: existing {A,B}
		/// and list {B,C} remove A, add C and leave B untouched.
		/// </summary>
		private static void UpdateNMRelations(SPSObject demandRuleObj, FragmentInfoCollection fragmrntList, string relationName)
		{
			ArrayList relatedFilterBySoftware = demandRuleObj.Related["LCMLicenseDemandRuleClassBase", relationName].GetRef();

			foreach (Guid guid in relatedFilterBySoftware)
			{
				bool remove = true;

				foreach (FragmentInfo fragmentInfo in fragmrntList)
				{
					if (fragmentInfo.FragmentId == guid)
					{
						remove = false;
						break;
					}
				}

				if (remove)
				{
					demandRuleObj.Related["LCMLicenseDemandRuleClassBase", relationName].RemoveRef(guid);
				}
			}

			foreach (FragmentInfo filterBySw in fragmrntList)
			{
				// The check uses the references read at the start, before any removals or
				// additions.
				if (!relatedFilterBySoftware.Contains(filterBySw.FragmentId))
				{
					demandRuleObj.Related["LCMLicenseDemandRuleClassBase", relationName].AddRef(filterBySw.FragmentId);
				}
			}
		}

		/// <summary>
		/// The work is handed to ProcessHelper.ActivateProcessAsync, so this returns before any
		/// demand exists. Inside it, removal always runs before creation.
		/// </summary>
		public static void RunCreateDemandsBasedOnRuleAsync(Guid demandRuleObjId, bool justCreated = false)
		{
			ProcessHelper.ActivateProcessAsync(() =>
			{
				if (!justCreated)
				{
					//clear demands before the rule
					RuleDemandsRemoveManager.RemoveInvalidDemands(demandRuleObjId);
				}
				//create demands from the rule
				RuleDemandsManager.Instance.CreateDemands(demandRuleObjId);
			});
		}

		/// <summary>
		/// Queues the removal on BizLogicProcessManager as a ProcessDemandsByDemandRuleWork with
		/// DemandAction.Remove instead of running it here.
		/// </summary>
		internal static void ProcessDeleteDemandRuleAsync(Guid demandRuleObjId)
		{
			RuleDemandsEventArgs eventArgs = new RuleDemandsEventArgs(demandRuleObjId);
			BizLogicProcessManager.Instance.Add(new ProcessDemandsByDemandRuleWork(eventArgs, DemandAction.Remove));
		}

		/// <summary>
		/// Remove all demands created using the demand rule.
		/// </summary>
		/// <param name="demandRuleObjId"></param>
		internal static void ProcessDeleteDemandRule(Guid demandRuleObjId)
		{
			// Runs RemoveDemandsByDemandRule inside its own process context and transaction scope.
			using (ProcessContext process = ProcessManager.Instance.CreateContext("Process Delete License Demand Rule", ProcessHelper.ProcessDeleteDemand, demandRuleObjId))
			{
				using (var transactionScope = process.CreateTransactionScope())
				{
					RemoveDemandsByDemandRule(demandRuleObjId);
					
					transactionScope.Complete();
				}
			}

		}
		/// <summary>
		/// Remove all demands created using the demand rule
		/// </summary>
		/// <param name="demandRuleObjId"></param>
		internal static void RemoveDemandsByDemandRule(Guid demandRuleObjId)
		{
			// The first command deletes the source rows that link demands to this rule. The
			// DemandCount reset to 0 is added to that same command, so both run in one Execute.
			Command.DeleteQueryCommand deleteDemandCommand = new Command.DeleteQueryCommand(SPSDataEngineSchemaReader.ClassGetIDFromName("LCMLicenseDemandClassSource"),
				string.Format("SourceDemandRule.[Expression-ObjectID] = '{0}'", demandRuleObjId));
			deleteDemandCommand.Add(UpdateStatistics(demandRuleObjId, 0));
			deleteDemandCommand.Execute();

			//we don't remove demands that don't have sources - manually created ones
			string deleteCondition =
				"(Manual = 0 AND NOT EXISTS(SUBQUERY(" +
				"LCMLicenseDemandClassSource" +
				" as s, s.id, s.[Expression-ObjectID] = base.[Expression-ObjectID])) )";

			// The condition is not limited to this rule: any demand with Manual = 0 and no
			// remaining source row is removed, including demands orphaned earlier.
			LicenseDemandManager.Instance.RemoveDemands(deleteCondition);
		}

		/// <summary>
		/// demandObjId is matched against the rule's ObjectID and the given count is written as its
		/// DemandCount. The command is returned unexecuted for the caller to add or run.
		/// </summary>
		internal static Command.CommandBase UpdateStatistics(Guid demandObjId, int count)
		{
			string commandString = string.Format(
								  @"
							UPDATE dr
							SET
								dr.DemandCount = {0}
							FROM LCMLicenseDemandRuleClassBase dr
							WHERE dr.[Expression-ObjectID] = '{1}'", count, demandObjId);

			Command.DirectDbCommand command = new Command.DirectDbCommand(commandString);

			return command;

		}

		internal static Command.CommandBase RecalculateStatistics()
		{
			// An empty array adds no WHERE clause, so every rule is recalculated.
			return RecalculateStatistics(new Guid[] { });
		}

		internal static Command.CommandBase RecalculateStatistics(Guid[] demandObjIds)
		{
			string ids = string.Empty;
			// Null or empty input also leaves the filter off; otherwise only the listed rule
			// ObjectIDs are updated.
			if (demandObjIds != null && demandObjIds.Length > 0)
			{
				ids = " WHERE " + DataLayerHelper.BuildInCondition("dr.[Expression-ObjectID]", demandObjIds);
			}

			// Sums Count per SourceDemandRule over demands whose state is not one of the five
			// excluded ones. The sum is joined on the rule's ID, not its ObjectID. The LEFT JOIN
			// plus ISNULL writes 0 for rules with no qualifying demand. Example: a rule with
			// demands of Count 3 and NULL in counted states, plus one Closed demand of 7, gets 3 +
			// 0 = 3.
			string commandString = string.Format(
								  @"
							UPDATE dr
							SET
								dr.DemandCount = ISNULL(ad.[Count], 0)
							FROM LCMLicenseDemandRuleClassBase dr with (nolock)
							LEFT JOIN 
							( 
								SELECT s.SourceDemandRule as SourceDemandRule,
										SUM(ISNULL(d.[Count], 0)) as [Count] 
								FROM LCMLicenseDemandClassBase d with (nolock)
								INNER JOIN LCMLicenseDemandClassSource s with (nolock) ON s.[Expression-ObjectID] = d.[Expression-ObjectID] 
								INNER JOIN LCMLicenseDemandClassState st with (nolock) ON st.[Expression-ObjectID] = d.[Expression-ObjectID] 
										AND st.State NOT IN ({0}, {1}, {2}, {3}, {4})
								GROUP BY s.SourceDemandRule
							) ad ON ad.SourceDemandRule = dr.ID 
							{5}"
							, (int)LicenseDemandState.Ordered ,		//100
							(int)LicenseDemandState.Pending,			//101
							(int)LicenseDemandState.PendingAccepted,	//105
							(int)LicenseDemandState.PendingDeclined,	//106
							(int)LicenseDemandState.Closed,			//99
							ids);

			// Returned unexecuted so the caller can combine it with other commands.
			Command.DirectDbCommand command = new Command.DirectDbCommand(commandString);

			return command;
		}

		/// <summary>
		/// -1 serves as the "no value" marker and is stored as DBNull; any other value is stored as
		/// given.
		/// </summary>
		private static void SetField(DataRow row, string field, int value)
		{
			if (value == -1)
			{
				row[field] = DBNull.Value;
			}
			else
			{
				row[field] = value;
			}
		}

		private static void GetRelatedSourceSoftware(FragmentInfoCollection fragmentInfoCollection, Guid demandRuleObjId)
		{
			// Reads the rule-to-software relation table. The BaseSoftware side is the rule, and
			// SourceInDemandRule is the related software. AllowDistinct collapses duplicate pairs.
			FragmentRequestBase frb = new FragmentRequestBase("SchemaRelation-LCMLicenseDemandRuleClassBase2SPSSoftwareClassBase", ColumnSelectOption.ObjectIDColumn,
				"SourceInDemandRule.[Expression-ObjectID] as ObjectId, SourceInDemandRule as FragmentId");

			frb.Where = string.Format("BaseSoftware.[Expression-ObjectID]='{0}'", demandRuleObjId);
			frb.SuppressSecurityColumns = true;
			frb.SuppressTypeIDHelperColumn = true;
			frb.AllowDistinct = true;
			frb.Load();

			DataRowCollection rows = frb.DataSet.Tables[frb.SelectTableName].Rows;
			foreach (DataRow row in rows)
			{
				// Each entry keeps both the software's ObjectID and its fragment ID.
				fragmentInfoCollection.Add(ConvertHelper.ParseGuid(row["ObjectId"]), ConvertHelper.ParseGuid(row["FragmentId"]));
			}
		}

		/// <summary>
		/// Looks up the OU of a software fragment ID, passing the global org unit as the fallback
		/// value. Rows[0] throws if no software has that ID.
		/// </summary>
		private static Guid GetSoftwareOrgUnitId(Guid softwareFragmentId)
		{
			DataRow row = FragmentRequestBase.SimpleLoad(DataSchemaHelper.SPSCommonClassBaseId, "OU",
					string.Format("T(SPSSoftwareClassBase).ID = '{0}'", softwareFragmentId)).Rows[0];
			return ConvertHelper.ParseGuid(row["OU"], LicenseTransfer.GlobalOrgUnitID);
		}
	}
}
