/*
 * Leases, transfers, splits, merges and resets software licenses. It loads license objects through
 * fragment requests, edits their data rows and writes them back inside process contexts and
 * transaction scopes. The public entry points register a process id, stamp it as SourceProcess on
 * the rows they touch and run the per-license work. On success they pass the process id to the
 * process manager for activation; on any exception they unregister it and rethrow. A license row
 * holds a current pool and date window plus a "Delayed" pool and window, and the lease and reset
 * methods move values between the two as dates pass. Partial transfers copy a license, cut the
 * source's purchased count and share base-license rows or device restrictions out to the copies.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Text;

using Valnonex.Common;
using Valnonex.Contracts.Platform.Journal;
using Valnonex.Resources;
using Valnonex.WorkProcess.Core.Components;
using Valnonex.WorkProcess.Core.StateManager;
using talnerex.LicenseManager.BizLogic.Common;
using talnerex.LicenseManager.BizLogic.Common.DataContracts;
using talnerex.LicenseManager.BizLogic.Components.License;
using talnerex.LicenseManager.BizLogic.Components.License.Assignment;
using talnerex.LicenseManager.BizLogic.Components.Utility;
using talnerex.LicenseManager.BizLogic.Processing;
using talnerex.SPS.BizLayer.Services.Processes;
using talnerex.SPS.DataLayer;
using talnerex.SPS.DataLayer.Command;
using talnerex.SPS.DataLayer.DataReader;
using talnerex.SPS.DataLayer.Transaction;
using talnerex.SPS.Security;

namespace talnerex.LicenseManager.BizLogic.Components
{
	/// <summary>
	/// One shared instance, reached through Instance. All per-call state travels in parameters, so
	/// the only instance field is the optional process manager override.
	/// </summary>
	public class LicenseTransfer
	{
		/// <summary>
		/// Fixed ids passed as the last argument to DataLayerHelper.SetField in
		/// SetLicenseOwnership. GetTenantSoftware also compares a target org unit with
		/// GlobalOrgUnitID and then keeps the global software instead of looking up a tenant copy.
		/// </summary>
		public static Guid GlobalCostCenterID = new Guid("816361e3-13e6-4b44-96a9-fb44c63a8e36");
		public static Guid GlobalOrgUnitID = new Guid("4df735f2-b4bc-4ce8-92ee-60f40fcf5653");
		public static Guid GlobalLocationID = new Guid("cf060d4d-5c47-462f-b5d1-7df6c865fd91");

		/// <summary>
		/// Stays null unless the property setter is used, in which case BizlogicProcessManager
		/// returns this object instead of the default singleton.
		/// </summary>
		private IBizlogicProcessManager _processManager;

		/// <summary>
		/// The nested type's static field creates the single LicenseTransfer, and the private
		/// constructor below keeps other code from making more.
		/// </summary>
		private class SingletonProvider
		{
			internal static readonly LicenseTransfer Instance = new LicenseTransfer();
		}

		private LicenseTransfer()
		{

		}

		public static LicenseTransfer Instance
		{
			get { return SingletonProvider.Instance; }
		}

		[ExcludeFromCodeCoverage]
		public virtual IBizlogicProcessManager BizlogicProcessManager
		{
			// Falls back to BizLogicProcessManager.Instance whenever no override has been set, so
			// the activation calls at the end of the public methods always have a manager.
			get { return _processManager ?? BizLogicProcessManager.Instance; }
			set { _processManager = value; }
		}

		/// <summary>
		/// Returns the org unit, location and cost center ids of the common row whose UsedInType
		/// equals the given id; a null column becomes Guid.Empty.
		/// </summary>
		[ExcludeFromCodeCoverage]
		public virtual LicenseOwner GetLicenseOwner(Guid licenseObjId)
		{
			var frag = new FragmentRequestBase("SPSCommonClassBase", ColumnSelectOption.IncludeKeyColumns, "OU.ID AS OrgUnit, Location.ID AS Location, CostCenter.ID AS CostCenter");
			frag.Where = String.Format("UsedInType = '{0}'", licenseObjId);
			frag.SuppressSecurityColumns = true;
			frag.SuppressTypeIDHelperColumn = true;
			frag.Load();

			// Rows[0] throws when the filter matches nothing, so the caller must pass an id that
			// has a common row.
			var dataRow = frag.DataSet.Tables[frag.SelectTableName].Rows[0];
			var orgUnit = ConvertHelper.ParseGuid(dataRow["OrgUnit"], Guid.Empty);
			var location = ConvertHelper.ParseGuid(dataRow["Location"], Guid.Empty);
			var costCenter = ConvertHelper.ParseGuid(dataRow["CostCenter"], Guid.Empty);
			return new LicenseOwner(orgUnit, location, costCenter);
		}

		/// <summary>
		/// Builds a LicenseTargetUsage from one license row: current pool and dates, delayed pool
		/// and dates, the pools' inheritance flags and the availability state.
		/// </summary>
		[ExcludeFromCodeCoverage]
		public virtual LicenseTargetUsage GetLicenseUsage(Guid licenseObjId)
		{
			var frag = new FragmentRequestBase("SPSAssetClassLicense", ColumnSelectOption.IncludeKeyColumns, @"
					UsageValidFrom,	UsageValidUntil, 
					LicensePool, DelayedLicensePool,
					LicensePool.FullHierarchyLocation AS AllowInheritanceByLocation, 
					LicensePool.FullHierarchyOU AS AllowInheritanceByOrgUnit, 
					DelayedLicensePool.FullHierarchyLocation AS DelayedAllowInheritanceByLocation, 
					DelayedLicensePool.FullHierarchyOU AS DelayedAllowInheritanceByOrgUnit, 
					DelayedUsageValidFrom, DelayedUsageValidUntil, Availability as ReleaseStatus");
			frag.Where = String.Format("[Expression-ObjectID] = '{0}'", licenseObjId);
			frag.SuppressSecurityColumns = true;
			frag.SuppressTypeIDHelperColumn = true;
			frag.Load();

			var dataRow = frag.DataSet.Tables[frag.SelectTableName].Rows[0];
			var licensePool = ConvertHelper.ParseGuid(dataRow["LicensePool"], Guid.Empty);
			// The inheritance flags come from the pool's FullHierarchy columns and default to true
			// when the license has no pool and the join yields null.
			var allowInheritByL = ConvertHelper.ParseBool(dataRow["AllowInheritanceByLocation"], true);
			var allowInheritByOU = ConvertHelper.ParseBool(dataRow["AllowInheritanceByOrgUnit"], true);
			var result = new LicenseTargetUsage(licensePool);
			// Null date columns leave FromDate, ToDate and the delayed dates at whatever
			// LicenseTargetUsage starts with, rather than setting a sentinel value.
			if (dataRow["UsageValidFrom"] != DBNull.Value)
			{
				result.FromDate = (DateTime)dataRow["UsageValidFrom"];
			}
			if (dataRow["UsageValidUntil"] != DBNull.Value)
			{
				result.ToDate = (DateTime)dataRow["UsageValidUntil"];
			}
			result.Usage.AllowInheritanceByLocation = allowInheritByL;
			result.Usage.AllowInheritanceByOrgUnit = allowInheritByOU;
			result.Usage.DelayedLicensePool = ConvertHelper.ParseGuid(dataRow["DelayedLicensePool"], Guid.Empty);
			result.Usage.DelayedAllowInheritanceByLocation = ConvertHelper.ParseBool(dataRow["DelayedAllowInheritanceByLocation"], true);
			result.Usage.DelayedAllowInheritanceByOrgUnit = ConvertHelper.ParseBool(dataRow["DelayedAllowInheritanceByOrgUnit"], true);
			if(dataRow["DelayedUsageValidFrom"] != DBNull.Value)
			{
				result.Usage.DelayedUsageValidFrom = (DateTime)dataRow["DelayedUsageValidFrom"];
			}
			if (dataRow["DelayedUsageValidUntil"] != DBNull.Value)
			{
				result.Usage.DelayedUsageValidUntil = (DateTime)dataRow["DelayedUsageValidUntil"];
			}
			result.Usage.Availability = (LicenseAvailabilityState)ConvertHelper.ParseInt(dataRow["ReleaseStatus"]);

			return result;
		}

		/// <summary>
		/// Leases every listed license to the same target usage. It stamps the process and
		/// availability in one batch, leases each license in its own process context and journals
		/// each one, then activates licenses and demands for the whole process at once.
		/// </summary>
		public virtual void LeaseLicenses(Guid[] licenseObjIds, ProvideLicenseInfo provideLicenseInfo)
		{
			var processId = ProcessSessionManager.RegisterProcess();
			try
			{
				var availabilityState = provideLicenseInfo.Usage.Usage.Availability;
				// Stamps SourceProcess on the common rows reached through the Licenses relation
				// for the given ids; the availability and state commands are chained onto this
				// same command so one ExecuteCommand call runs them all.
				var query = new UpdateQueryCommand(DataSchemaHelper.SPSCommonClassBaseId, "SourceProcess", String.Format("'{0}' AS SourceProcess", processId), DataLayerHelper.BuildInCondition("T(SPSSoftwareClassBase).Licenses.[Expression-ObjectID]", licenseObjIds));
				query.Add(SetLicenseAvailabilityState(processId, licenseObjIds, availabilityState));
				DataLayerHelper.ExecuteCommand(query);
				foreach (var licenseObjId in licenseObjIds)
				{
					// Writes the usage window and may reset the state and remove assignments, each
					// in its own transaction, before the row is read back for the journal.
					LeaseLicenseComplete(processId, licenseObjId, provideLicenseInfo.Usage);

					// Reloaded after the lease so the journal shows the values
					// LeaseLicenseComplete actually stored; ReleaseStatus here is the display text
					// of Availability, not its number.
					var row = FragmentRequestBase.SimpleLoad(DataSchemaHelper.SPSAssetClassLicenseId, @"LicensePool, DelayedLicensePool,
							DelayedUsageValidFrom, DelayedUsageValidUntil, Availability.DisplayValue as ReleaseStatus", String.Format("[Expression-ObjectID] = '{0}'", licenseObjId)).Rows[0];
					var journalParameters = new JournalEntryParameterCollection();
					var licensePool = ConvertHelper.ParseGuid(row["LicensePool"], Guid.Empty);
					// Guid.Empty and DateTime.MinValue stand for null columns, so only pools and
					// dates that are set become journal parameters; releaseStatus is always added,
					// as an empty string when null.
					if (licensePool != Guid.Empty)
					{
						journalParameters.Add(new JournalEntryDataObjectParameter("licensePool", DataSchemaHelper.LCMLicensePoolClassBaseId, licensePool));
					}
					var delayedLicensePool = ConvertHelper.ParseGuid(row["DelayedLicensePool"], Guid.Empty);
					if (delayedLicensePool != Guid.Empty)
					{
						journalParameters.Add(new JournalEntryDataObjectParameter("delayedLicensePool", DataSchemaHelper.LCMLicensePoolClassBaseId, delayedLicensePool));
					}
					var delayedFrom = ConvertHelper.ParseDateTime(row["DelayedUsageValidFrom"], DateTime.MinValue);
					if (delayedFrom != DateTime.MinValue)
					{
						journalParameters.AddDateTimeParameter("delayedUsageValidFrom", delayedFrom);
					}
					var delayedTo = ConvertHelper.ParseDateTime(row["DelayedUsageValidUntil"], DateTime.MinValue);
					if (delayedTo != DateTime.MinValue)
					{
						journalParameters.AddDateTimeParameter("delayedUsageValidUntil", delayedTo);
					}
					var releaseStatus = ConvertHelper.ParseString(row["ReleaseStatus"], string.Empty);
					journalParameters.AddStringParameter("releaseStatus", releaseStatus);

					DataLayerHelper.AddEntryToJournal(DataSchemaHelper.SPSAssetTypeLicenseId, licenseObjId, ActivityAction.Assigned, SpsPrincipal.Current.InteractivePrincipal.Identity.UserFragmentID, journalParameters);
				}
			}
			catch (Exception)
			{
				ProcessSessionManager.UnregisterProcess(processId);
				throw;
			}
			// Runs once after every license has been handled, outside the try, so an exception
			// thrown here does not unregister the process.
			BizlogicProcessManager.ActivateObjectWithinProcess(new LicenseActivationDescriptor(processId), new DemandActivationDescriptor(processId));
		}

		/// <summary>
		/// Builds a chained command. First it sets the license state to Active with reason
		/// LicenseRestoration_NotEnoughUsageRights, then sets Availability, both only for licenses
		/// whose Availability differs from the target. It then also resets over-assigned related
		/// licenses and finally removes all assignments tagged with the process.
		/// </summary>
		private CommandBase SetLicenseAvailabilityState(Guid processId, Guid[] licenseObjIds, LicenseAvailabilityState availabilityState)
		{
			var result = new UpdateQueryCommand(DataSchemaHelper.SPSAssetClassLicenseStateId, "State, Reason, SourceProcess",
			                         String.Format("{0} AS State, {1} AS Reason, '{2}' AS SourceProcess", (int)LicenseState.Active, (int)LicenseStateReason.LicenseRestoration_NotEnoughUsageRights, processId),
									 "[Expression-ObjectID] IN (@licenseObjIds) AND T(SPSAssetClassLicense).Availability <> @availabilityState");
			result.AsqlParameters.Add("@licenseObjIds", licenseObjIds);
			result.AsqlParameters.Add("@availabilityState", (int)availabilityState);
			
			var setState = new UpdateQueryCommand(DataSchemaHelper.SPSAssetClassLicenseId, "Availability",
										 String.Format("{0} AS Availability", (int)availabilityState),
										 "[Expression-ObjectID] IN (@licenseObjIds) AND Availability <> @availabilityState");
			setState.AsqlParameters.Add("@licenseObjIds", licenseObjIds);
			setState.AsqlParameters.Add("@availabilityState", (int)availabilityState);
			result.Add(setState);

			var additionalIdList = new List<Guid>();
			// Selects licenses whose UpdateLicenses relation points at the given ids; an empty
			// string is passed when BuildInCondition returns null.
			var loadedLicenseTable = FragmentRequestBase.SimpleLoad(DataSchemaHelper.SPSAssetClassLicenseId, "ID", DataLayerHelper.BuildInCondition("UpdateLicenses.[Expression-ObjectID]", licenseObjIds) ?? "");

			var licenseRows = loadedLicenseTable.Rows;
			if (licenseRows.Count > 0)
			{
				foreach (DataRow row in licenseRows)
				{
					var id = ConvertHelper.ParseGuid(row["ID"]);
					// Each related license that is over-assigned gets its state reset even though
					// its own Availability is not changed.
					if (ExistsInvalidDemandAssignments(id))
					{
						additionalIdList.Add(id);
					}
				}
			}

			if (additionalIdList.Count > 0)
			{
				var setStateWhereNeeded = new UpdateQueryCommand(DataSchemaHelper.SPSAssetClassLicenseStateId, "State, Reason, SourceProcess",
										 String.Format("{0} AS State, {1} AS Reason, '{2}' AS SourceProcess", (int)LicenseState.Active, (int)LicenseStateReason.LicenseRestoration_NotEnoughUsageRights, processId),
										 "T(SPSAssetClassLicense).ID IN (@additionalIdList)");
				setStateWhereNeeded.AsqlParameters.Add("@additionalIdList", additionalIdList);
				result.Add(setStateWhereNeeded);
			}

			// The processId-only overload returns a command rather than running it, so assignment
			// removal is done in the same ExecuteCommand call as the updates above.
			result.Add(UnAssignmentLicenseManager.Instance.RemoveAllAssignments(processId));

			return result;
		}

		/// <summary>
		/// Reports whether demand assignments exceed what remains after base-license use. For
		/// example, Count 10 with base-license rows using 4 and assignments totalling 7 gives 7
		/// &gt; 6, which is true. Infinite licenses always return false.
		/// </summary>
		private bool ExistsInvalidDemandAssignments(Guid licenseId)
		{
			// ISNULL around both SUM and each Count makes a license with no rows yield 0, so the
			// cast to Int32 does not meet a null.
			var assignmentsCount = (Int32)DataLayerHelper.GetValue("LCMLicenseDemandClassLicenseAssignment a", "ISNULL(SUM(ISNULL(a.[Count], 0)), 0) as [Count]", string.Format("a.AssignedLicense = '{0}'", licenseId));
			var baseLicenseCount = (Int32)DataLayerHelper.GetValue("SPSAssetClassLicenseBaseLicense b", "ISNULL(SUM(ISNULL(b.[Count], 0)), 0) as [Count]", string.Format("b.BaseLicense = '{0}'", licenseId));

			var license = ClassReader.GetValues(DataSchemaHelper.SPSAssetClassLicenseId, licenseId, "T(SPSAssetClassLicenseState).[Count] as [Count], T(SPSAssetClassLicenseState).CountInfinite as [CountInfinite]");
			var availableCount = ConvertHelper.ParseInt(license["Count"], 0);
			var countInfinite = ConvertHelper.ParseBool(license["CountInfinite"], false);
			var result = false;
			if (!countInfinite)
			{
				result = assignmentsCount > (availableCount - baseLicenseCount);
			}
			return result;
		}

		/// <summary>
		/// Transfers each listed license with the same TransferLicenseInfo and returns the new
		/// licenses created by partial transfers; complete and merge modes add nothing to the
		/// result.
		/// </summary>
		public virtual LicenseObjectInfoCollection TransferLicenses(Guid[] licenseObjIds, TransferLicenseInfo transferLicenseInfo)
		{
			var result = new LicenseObjectInfoCollection();
			var processId = ProcessSessionManager.RegisterProcess();
			try
			{
				var query = new UpdateQueryCommand(SPSDataEngineSchemaReader.ClassGetIDFromName("SPSCommonClassBase"), "SourceProcess", String.Format("'{0}' AS SourceProcess", processId), DataLayerHelper.BuildInCondition("T(SPSSoftwareClassBase).Licenses.[Expression-ObjectID]", licenseObjIds));
				// Unlike LeaseLicenses, the SourceProcess stamp runs at once and is not batched
				// with later commands.
				query.Execute();

				foreach (var licenseObjId in licenseObjIds)
				{
					// The same transferLicenseInfo object is reused for every id, so changes made
					// to it in one iteration, such as the merge-mapping rewrite, carry over to the
					// next.
					var transferredLicenses = TransferLicense(processId, licenseObjId, transferLicenseInfo);
					foreach (var license in transferredLicenses)
					{
						result.Add(license);
					}
				}
			}
			catch (Exception)
			{
				ProcessSessionManager.UnregisterProcess(processId);
				throw;
			}
			BizlogicProcessManager.ActivateObjectWithinProcess(new LicenseActivationDescriptor(processId), new DemandActivationDescriptor(processId));
			return result;
		}

		/// <summary>
		/// Picks the work for the transfer mode and runs it in a process context named for that
		/// action and keyed by the license id. Only Partial fills the returned collection; an
		/// unknown mode is logged and returns an empty collection without throwing.
		/// </summary>
		private LicenseObjectInfoCollection TransferLicense(Guid processId, Guid licenseObjId, TransferLicenseInfo transferLicenseInfo)
		{
			var result = new LicenseObjectInfoCollection();
			if (transferLicenseInfo.TransferLicensesMode == TransferLicensesMode.MergeWithParent)
			{
				using (ProcessContext processContext = ProcessManager.Instance.CreateContext("Merge License to Parent", ProcessHelper.MergeLicenseToParent, licenseObjId))
				{
					MergeLicenseToParent(processContext, processId, licenseObjId, transferLicenseInfo);
				}
			}
			else if (transferLicenseInfo.TransferLicensesMode == TransferLicensesMode.Partial)
			{
				using (ProcessContext processContext = ProcessManager.Instance.CreateContext("Transfer License Partly", ProcessHelper.TransferLicensePartly, licenseObjId))
				{
					result = TransferLicensePartly(processContext, processId, licenseObjId, transferLicenseInfo);
				}
			}
			else if (transferLicenseInfo.TransferLicensesMode == TransferLicensesMode.Complete)
			{
				using (ProcessContext processContext = ProcessManager.Instance.CreateContext("Transfer License", ProcessHelper.TransferLicense, licenseObjId))
				{
					TransferLicenseComplete(processContext, processId, licenseObjId, transferLicenseInfo);

					// Read after the transfer so the journal records the new owner; empty ids are
					// left out of the parameters.
					var commonRow = FragmentRequestBase.SimpleLoad(DataSchemaHelper.SPSCommonClassBaseId, "Location, CostCenter, OU", String.Format("[Expression-ObjectID] = '{0}'", licenseObjId)).Rows[0];
					var journalParameters = new JournalEntryParameterCollection();
					var orgUnit = ConvertHelper.ParseGuid(commonRow["OU"], Guid.Empty);
					var costCenter = ConvertHelper.ParseGuid(commonRow["CostCenter"], Guid.Empty);
					var location = ConvertHelper.ParseGuid(commonRow["Location"], Guid.Empty);

					if (orgUnit != Guid.Empty)
					{
						journalParameters.Add(new JournalEntryDataObjectParameter("orgUnit", DataSchemaHelper.SPSOrgUnitClassBaseId, orgUnit));
					}
					if (costCenter != Guid.Empty)
					{
						journalParameters.Add(new JournalEntryDataObjectParameter("costCenter", DataSchemaHelper.SPSCostCenterClassBaseId, costCenter));
					}
					if (location != Guid.Empty)
					{
						journalParameters.Add(new JournalEntryDataObjectParameter("location", DataSchemaHelper.SPSLocationClassBaseId, location));
					}

					DataLayerHelper.AddEntryToJournal(DataSchemaHelper.SPSAssetTypeLicenseId, licenseObjId, ActivityAction.Transfer, SpsPrincipal.Current.InteractivePrincipal.Identity.UserFragmentID, journalParameters);
				}
			}
			else
			{
				LogHelper.WriteLog("License Transfer: Failed to start transfer, transfer mode is unknown.", LogType.ERROR);
			}
			return result;
		}

		/// <summary>
		/// Promotes or ends delayed leases first, so licenses whose delayed window is swapped in
		/// already carry new usage dates when the expired-lease query runs next.
		/// </summary>
		public virtual void ResetLicensesWithExpiredLeasePeriod()
		{
			ResetAllDelayedLicensesWhichCanLease();
			ResetLicensesWithExpiredLease();
		}

		/// <summary>
		/// Finds licenses to reset: those flagged TenantUpdateCache that have a maintenance row
		/// valid today, and Valid or Pending maintenance or subscription licenses whose maintenance
		/// row has ended or not yet begun. Each one is reset in its own process.
		/// </summary>
		public virtual void ResetExpiredLicenses()
		{
			// Local midnight converted to UTC is used as both bounds; in a zone two hours ahead of
			// UTC this is 22:00 UTC on the previous day.
			var validFrom = DateTime.Now.Date.ToUniversalTime();
			var validUntil = validFrom;
			var condSb = new StringBuilder();
			condSb.Append(String.Format(@"( (ValidationDetails & {0}) = {1} 
							 AND (T(SPSAssetClassLicenseMaintenance)[ValidFrom <= #{2:yyyy-MM-dd HH:mm:ss}# AND (ValidUntil IS NULL OR ValidUntil > #{3:yyyy-MM-dd HH:mm:ss}#)]))",
			                              (int)LicenseValidationDetails.TenantUpdateCache,
			                              (int)LicenseValidationDetails.TenantUpdateCache,
										  validFrom, validUntil));
			condSb.Append(String.Format(@"OR ( T(SPSAssetClassLicenseState).State IN ({0}, {1}) 
								AND (Type.IsMaintenance = 1 OR Type.IsSubscription = 1) 
								AND (T(SPSAssetClassLicenseMaintenance)[ValidUntil <= #{2:yyyy-MM-dd HH:mm:ss}# OR ValidFrom > #{3:yyyy-MM-dd HH:mm:ss}#]))",
										  (int)LicenseState.Valid,
										  (int)LicenseState.Pending,
										  validFrom, validUntil));

			var frag = new FragmentRequestBase("SPSAssetClassLicense", ColumnSelectOption.IncludeKeyColumns, "[Expression-ObjectID] as ObjID");
			frag.Where = condSb.ToString();
			frag.SuppressSecurityColumns = true;
			frag.SuppressTypeIDHelperColumn = true;
			frag.Load();
			DataTable dt = frag.DataSet.Tables[frag.SelectTableName];
			foreach (DataRow dr in dt.Rows)
			{
				// A failure in ResetExpiredLicense stops this loop, so any later rows are left
				// unprocessed.
				Guid objId = (Guid)dr["ObjID"];
				ResetExpiredLicense(objId);
			}
		}

		#region FragmentCopy
		/// <summary>
		/// We must not copy the UnitOfWork and licence assignments (demand to lic or lic to lic) fragments 
		/// because we only moved the fragment and should not duplicate.
		/// </summary>
		/// <param name="name"></param>
		/// <returns>false if we don't want a fragment to be copied</returns>
		static bool CopyLicenseFragmentsCallback(string name)
		{
			return name != "LCMLicenseDemandClassLicenseAssignment"
				   && name != "SPSAssetClassLicenseBaseLicense"
				   && name != "SPSActivityClassUnitOfWork";
		}
		#endregion
		/// <summary>
		/// Moves the source license's base-license rows onto the new licenses in list order. When a
		/// new license can hold round(Count*Factor), for example Count 4 and Factor 0.5 giving 2 on
		/// a license of quantity 3, the whole row moves and 1 is left. Otherwise a new row of
		/// round(quantity/Factor) is added and Count drops by that quantity; for example Count 4,
		/// Factor 2 and quantity 3 gives a row of round(1.5) = 2 and leaves Count 1.
		/// </summary>
		private static void SplitAssocForLeasedPartlyUpdateLicense(Guid licenseObjId, LicenseObjectInfoCollection newlicenseCollection)
		{
			var objRequest = new ObjectRequest(DataSchemaHelper.SPSAssetTypeLicenseId, licenseObjId, FragmentSelectOption.IncludeNeededFragments);
			var frag = new FragmentRequestBase("SPSAssetClassLicenseBaseLicense", ColumnSelectOption.IncludeKeyColumns | ColumnSelectOption.IncludeMetaInformation,
											"[Count], Factor, BaseLicense, BaseLicense.T(SPSAssetClassLicenseState).CountInfinite as Unlimited");
			objRequest.FragmentRequestList.Add(frag);
			objRequest.Load();

			DataTable baseLicenseTable = frag.DataSet.Tables["SPSAssetClassLicenseBaseLicense"];
			foreach (DataRow baseLic in baseLicenseTable.Rows)
			{
				var count = (int)baseLic["Count"];
				var factor = (decimal)baseLic["Factor"];
				var unlimited = ConvertHelper.ParseBool(baseLic["Unlimited"]);
				var baseLicenseId = ConvertHelper.ParseGuid(baseLic["BaseLicense"]);
				// An unlimited row never takes the first branch, so the loop keeps adding rows
				// until every new license has been used up.
				while (newlicenseCollection.Count > 0 && ((count > 0) || unlimited))
				{
					var updateLicense = newlicenseCollection[0];
					var updateCount = updateLicense.Count;
					var licenseCount = (int)Math.Round((decimal)count * factor);
					if (updateCount >= licenseCount && !unlimited)
					{
						ReAssignBaseLicenseToUpdate(baseLic, updateLicense.ObjectId);

						updateLicense.Count -= licenseCount;
						if (updateLicense.Count == 0)
						{
							newlicenseCollection.RemoveAt(0);
						}
						count = 0;
					}
					else
					{
						AssignBaseLicenseToUpdate(updateLicense.ObjectId, baseLicenseId, (int)Math.Round((decimal)updateCount / factor), factor);
						count -= updateCount;
						newlicenseCollection.RemoveAt(0);
					}
				}
				// Only a positive remainder is written back to the source row; rows moved whole
				// are already marked deleted.
				if (count > 0)
				{
					baseLic["Count"] = count;
				}
			}

			// One update saves the deletions and count changes made to the source object's
			// base-license rows.
			objRequest.SpsObject.Update();
		}

		/// <summary>
		/// Spreads the rows of licenses that use this license as their base over the original
		/// license and its new copies. The original is put first with its own purchased count, so
		/// it keeps its share before any copy. For example, base count 5 and a using row of Count 8
		/// keep 5 on the original row; the other 3 go to the next copy as a new row, and that
		/// copy's count drops by 3.
		/// </summary>
		private static void SplitAssocForBaseLicense(Guid licenseObjId, LicenseObjectInfoCollection newlicenseCollection)
		{
			var frag = new FragmentRequestBase("SPSAssetClassLicenseBaseLicense", ColumnSelectOption.IncludeKeyColumns,
											@"
					ID, [Count], Factor, BaseLicense, [Expression-ObjectID] as UpdateLicenseObjID, BaseLicense.PurchasedCountInfinite as Unlimited, 
					ISNULL(BaseLicense.PurchasedCount, 0) as BaseCount");
			frag.Where = String.Format("BaseLicense.[Expression-ObjectID] = '{0}'", licenseObjId);
			frag.SuppressSecurityColumns = true;
			frag.AllowDistinct = true;
			frag.SuppressTypeIDHelperColumn = true;
			frag.Load();

			DataTable table = frag.DataSet.Tables["SPSAssetClassLicenseBaseLicense"];
			// With no using rows there is nothing to split, and the original is never inserted
			// into the collection.
			if (table.Rows.Count == 0) return;

			bool unlimited = ConvertHelper.ParseBool(table.Rows[0]["Unlimited"]);
			if (unlimited) return; //Dont split license 10(unlimited includes all licences for one software)

			var first = false;
			var id = (Guid)table.Rows[0]["BaseLicense"];
			var baseCount = (int)table.Rows[0]["BaseCount"];
			var licenseInfo = new LicenseObjectInfo(id, licenseObjId, baseCount);
			// The caller passes a clone, so this insert and the removals below do not change the
			// caller's result list.
			newlicenseCollection.Insert(0, licenseInfo);

			foreach (DataRow baseLic in table.Rows)
			{
				var licenseObjectId = (Guid)baseLic["UpdateLicenseObjID"];
				var count = (int)baseLic["Count"];
				var factor = (decimal)baseLic["Factor"];
				var baseObjectId = (Guid)baseLic["ID"];
				// Each using row is loaded again as a fragment so its Count and Factor can be
				// changed and saved on its own at the end of the loop.
				SPSFragment baseLicense = FragmentRequest.GetSPSFragment(DataSchemaHelper.SPSAssetClassLicenseBaseLicenseId, baseObjectId, "[Count], Factor");
				while (newlicenseCollection.Count > 0 && count > 0)
				{
					var updateLicense = newlicenseCollection[0];
					baseCount = updateLicense.Count;
					//if all licences fits to the license copy
					if (count >= baseCount)
					{
						//Always assigned to the original license the first time
						if (!first)
						{
							// The first full fit rewrites the existing row in place when the
							// target is the original license; otherwise the row is moved to the
							// copy and the old one is marked deleted.
							if (id != updateLicense.Id)
							{
								ReAssignBaseLicenseToUpdate(baseLicense.FragmentTable.Rows[0], licenseObjectId, updateLicense.Id, baseCount, factor);
							}
							else
							{
								baseLicense["Count"] = baseCount;
								baseLicense["Factor"] = factor;
							}
						}
						else
						{
							AssignBaseLicenseToUpdate(licenseObjectId, updateLicense.Id, baseCount, factor);
						}
						newlicenseCollection.RemoveAt(0);
						count -= baseCount;
						first = true;
					}
					else
					{
						//assign the original count and id to the newCopy
						if (id != updateLicense.Id)
						{
							AssignBaseLicenseToUpdate(licenseObjectId, updateLicense.Id, count, factor);
						}
						// A copy that gets only part of what it can hold stays at the front of the
						// list with a lower count, ready for the next using row.
						updateLicense.Count -= count;
						count = 0;
					}
				}
				baseLicense.Update();
			}
		}

		/// <summary>
		/// Leases one license in its own process context and transaction. It writes the usage or
		/// delayed window, stamps the process and saves. A Pending license whose lease starts now
		/// is set to Active with reason LicenseLease and loses its assignments; in every other case
		/// software statistics are recalculated for the process.
		/// </summary>
		private static void LeaseLicenseComplete(Guid processId, Guid licenseObjId, LicenseTargetUsage target)
		{
			using (ProcessContext processContext = ProcessManager.Instance.CreateContext("Lease License", ProcessHelper.LeaseLicense, licenseObjId))
			{
				using (SPSTransactionScope transactionScope = processContext.CreateTransactionScope())
				{
					var objRequest = new ObjectRequest(DataSchemaHelper.SPSAssetTypeLicenseId, licenseObjId, FragmentSelectOption.IncludeNeededFragments);
					var frag = new FragmentRequestBase("SPSAssetClassLicense", ColumnSelectOption.IncludeKeyColumns | ColumnSelectOption.IncludeMetaInformation, @"
						LicensePool, Software, Availability,
						UsageValidFrom, UsageValidUntil, DelayedLicensePool, 
						DelayedUsageValidFrom, DelayedUsageValidUntil");
					objRequest.FragmentRequestList.Add(frag);
					frag = new FragmentRequestBase("SPSAssetClassLicenseState", ColumnSelectOption.IncludeKeyColumns | ColumnSelectOption.IncludeMetaInformation, "State, SourceProcess");
					objRequest.FragmentRequestList.Add(frag);
					objRequest.Load();

					DataRow license = objRequest.SpsObject["SPSAssetClassLicense"];
					DataRow licenseState = objRequest.SpsObject["SPSAssetClassLicenseState"];
					// target.Usage is the owner, and its delayed dates are the window;
					// SetLicenseUsage decides from that start date whether the current or the
					// Delayed columns get written.
					SetLicenseUsage(license, target.Usage, target.Usage.DelayedUsageValidFrom, target.Usage.DelayedUsageValidUntil);
					licenseState["SourceProcess"] = processId;
					objRequest.SpsObject.Update();
					// The state is read from the loaded row, so the check sees the state the
					// license had before this lease.
					var licenseState_ENUM = (LicenseState)licenseState["State"];
					if (!IsDelayedLease(target.FromDate) && licenseState_ENUM == LicenseState.Pending)
					{
						StateManager.Instance.InitState<LicenseState, LicenseStateReason>(processContext, DataSchemaHelper.SPSAssetTypeLicenseId, licenseObjId, LicenseState.Active, LicenseStateReason.LicenseLease);
						RemoveAllAssignments(processId, licenseObjId);
					}
					else
					{
						var cmd = Software.Instance.GetRecalculateStatisticsQuery(processId);
						cmd.Execute();
					}
					transactionScope.Complete();
				}
			}
		}

		/// <summary>
		/// Moves one license to the target owner inside a transaction. It sets ownership, switches
		/// the pool and clears the usage dates when the pool changes, stamps the process and saves.
		/// It then sets the state to Active with reason LicenseTransfer, and handles base licenses
		/// as TransferBaseLicenses says.
		/// </summary>
		private static void TransferLicenseComplete(ProcessContext processContext, Guid processId, Guid licenseObjId, TransferLicenseInfo transferLicenseInfo)
		{
			using (SPSTransactionScope transactionScope = processContext.CreateTransactionScope())
			{
				var objRequest = new ObjectRequest(DataSchemaHelper.SPSAssetTypeLicenseId, licenseObjId, FragmentSelectOption.IncludeNeededFragments);
				var frag = new FragmentRequestBase("SPSCommonClassBase", ColumnSelectOption.IncludeKeyColumns | ColumnSelectOption.IncludeMetaInformation, "OU, Location, CostCenter");
				objRequest.FragmentRequestList.Add(frag);
				frag = new FragmentRequestBase("SPSAssetClassLicenseState", ColumnSelectOption.IncludeKeyColumns | ColumnSelectOption.IncludeMetaInformation, "State, SourceProcess");
                objRequest.FragmentRequestList.Add(frag);
				frag = new FragmentRequestBase("SPSAssetClassLicense", ColumnSelectOption.IncludeKeyColumns | ColumnSelectOption.IncludeMetaInformation, @"
						Software, LicensePool, 
						UsageValidFrom, UsageValidUntil, LicensePool.FullHierarchyLocation as AllowInheritanceByLocation, LicensePool.FullHierarchyOU as AllowInheritanceByOrgUnit,
						DelayedLicensePool, 
						DelayedUsageValidFrom, DelayedUsageValidUntil, Type");
				objRequest.FragmentRequestList.Add(frag);
				//load base licenses to transfer also it
				frag = new FragmentRequestBase("SPSAssetClassLicenseBaseLicense", ColumnSelectOption.IncludeKeyColumns | ColumnSelectOption.IncludeMetaInformation, "BaseLicense, BaseLicense.[Expression-ObjectId] as BaseLicenseObjectId");
				objRequest.FragmentRequestList.Add(frag);
				objRequest.Load();

				var license = objRequest.SpsObject["SPSAssetClassLicense"];
				var common = objRequest.SpsObject["SPSCommonClassBase"];
				var licenseState = objRequest.SpsObject["SPSAssetClassLicenseState"];
				var baseLicenses = objRequest.SpsObject.ObjectDataSet.Tables["SPSAssetClassLicenseBaseLicense"];
				SetLicenseOwnership(common, license, transferLicenseInfo.Target.Owner);

				// Ending the lease is needed only when the pool changes; an unchanged pool keeps
				// its usage dates.
				if (ConvertHelper.ParseGuid(license["LicensePool"], Guid.Empty) != transferLicenseInfo.LicensePool)
				{
					CustomTerminateLicenseLease(license, transferLicenseInfo.LicensePool);
				}

				licenseState["SourceProcess"] = processId;
				objRequest.SpsObject.Update();

				// Captured before InitState so the choice between removing assignments and
				// recalculating statistics uses the state from before the transfer.
				var licenseState_ENUM = (LicenseState)licenseState["State"];
				StateManager.Instance.InitState<LicenseState, LicenseStateReason>(processContext, DataSchemaHelper.SPSAssetTypeLicenseId, licenseObjId, LicenseState.Active, LicenseStateReason.LicenseTransfer);

				if (licenseState_ENUM == LicenseState.Pending)
				{
					RemoveAllAssignments(processId, licenseObjId);
				}
				else
				{
					var cmd = Software.Instance.GetRecalculateStatisticsQuery(processId);
					cmd.Execute();
				}
				var licenseType = (LicenseType)license["Type"];
				var needsBaseLicense = License.LicenseManager.Instance.GetLicenseTypeDetails(licenseType).NeedsBaseLicense;
				//with base licenses
				if (needsBaseLicense)
				{
					if (transferLicenseInfo.TransferBaseLicenses == TransferBaseLicenses.WithBaseLicensesCompletely)
					{
						foreach (DataRow row in baseLicenses.Rows)
						{
							var baseLicenseObjectId = (Guid)row["BaseLicenseObjectId"];
							// Each base license is transferred completely with the same target
							// owner and pool. The recursive call opens its own scope from the same
							// process context, so base licenses that need base licenses of their
							// own go down the chain as well.
							TransferLicenseComplete(processContext, processId, baseLicenseObjectId, transferLicenseInfo);
						}
					}
					else if (transferLicenseInfo.TransferBaseLicenses == TransferBaseLicenses.OwnByParent)
					{
						// OwnByParent leaves the base licenses where they are and only drops their
						// relations to this license.
						License.LicenseManager.Instance.RemoveBaseLicenseRelations(licenseObjId);
					}
				}

				transactionScope.Complete();
			}
		}

		/// <summary>
		/// Splits off the target quantity as a new license. The source is reset and loses its
		/// assignments, then it is copied without assignment and unit-of-work fragments. The copy
		/// gets the quantity, the new owner and pool, and a Parent link to the source. The source's
		/// purchased count is then reduced, both licenses are journaled, and base licenses or OEM
		/// devices are shared out.
		/// </summary>
		private static LicenseObjectInfoCollection TransferLicensePartly(ProcessContext processContext, Guid processId, Guid licenseObjId, TransferLicenseInfo transferLicenseInfo)
		{
			var result = new LicenseObjectInfoCollection();
			using (SPSTransactionScope transactionScope = processContext.CreateTransactionScope())
			{
				var createdLicenses = new LicenseTargetOwnerCollection();
				//clear all old licences simply switch the state of the license
				StateManager.Instance.InitState<LicenseState, LicenseStateReason>(processContext, DataSchemaHelper.SPSAssetTypeLicenseId, licenseObjId, LicenseState.Active, LicenseStateReason.LicenseTransfer);
				RemoveAllAssignments(processId, licenseObjId);
				// Loaded after the state reset and assignment removal, so the counts and state
				// read below come from the updated rows.
				var originObj = ObjectRequest.GetSPSObject(DataSchemaHelper.SPSAssetTypeLicenseId, licenseObjId);
				var originLicense = originObj["SPSAssetClassLicense"];
				var originCommon = originObj["SPSCommonClassBase"];
				var originState = originObj["SPSAssetClassLicenseState"];
				originState["SourceProcess"] = processId;
				originObj.Update();

				var originCountInfinite = ConvertHelper.ParseBool(originState["CountInfinite"], false);
				//Take the original unlimited status because this license can be a partly assignment and the ''
				var purchasedBaseCountInfinite = ConvertHelper.ParseBool(originLicense["PurchasedCountInfinite"], false);
				var purchasedCount = ConvertHelper.ParseInt(originLicense["PurchasedCount"], 0);
				var freeCount = ConvertHelper.ParseInt(originState["FreeCount"], 0);
				var originState_ENUM = (LicenseState)ConvertHelper.ParseInt(originState["State"]);
				var parentMatrix = (LicenseType)ConvertHelper.ParseInt(originLicense["Type"], 0);
				var previousId = ConvertHelper.ParseGuid(originLicense["ID"], Guid.Empty);
				// For these states the transferable amount is the purchased count and its infinite
				// flag. Other states use FreeCount and CountInfinite from the state row.
				if (originState_ENUM == LicenseState.Active || originState_ENUM == LicenseState.Inactive || originState_ENUM == LicenseState.Invalid || originState_ENUM == LicenseState.Expired)
				{
					originCountInfinite = purchasedBaseCountInfinite;
					freeCount = purchasedCount;
				}

				SPSObject copyLicenseObj = DataLayerHelper.CopyObject(originObj, CopyLicenseFragmentsCallback);
				var license = copyLicenseObj["SPSAssetClassLicense"];
				var common = copyLicenseObj["SPSCommonClassBase"];
				var licenseState = copyLicenseObj["SPSAssetClassLicenseState"];
				var assetBase = copyLicenseObj["SPSAssetClassBase"];
				var copyLicenseId = (Guid)license["ID"];
				// The copy is always finite and holds exactly the requested quantity; its state
				// counts are zeroed, and TransferedLicenses points back to the source license.
				license["PurchasedCount"] = transferLicenseInfo.Target.Quantity;
				license["PurchasedCountInfinite"] = false;
				license["TransferedLicenses"] = previousId;

				licenseState["Count"] = DBNull.Value;
				licenseState["FreeCount"] = 0;
				licenseState["AvailableCount"] = 0;
				licenseState["CountInfinite"] = false;
				licenseState["State"] = (int)LicenseState.Active;
				licenseState["Reason"] = (int)LicenseStateReason.LicenseTransfer;
				licenseState["SourceProcess"] = processId;

				// Attach the new license to the parent license
				assetBase["ObjectID"] = DBNull.Value;

				// The Parent reference uses the source's license row ID, not its object id.
				copyLicenseObj.AddRef("SPSAssetClassLicense", "Parent", (Guid)originLicense["ID"]);

				
				//Reassign (fix) all software contrctitems relations
				var contractIds = originObj.Related["SPSAssetClassBase", "ContractItems"].GetRef();
				// Each contract item id of the source is also added to the copy.
				foreach (Guid id in contractIds)
				{
					copyLicenseObj.Related["SPSAssetClassBase", "ContractItems"].AddRef(id);
				}

				SetLicenseOwnership(common, license, transferLicenseInfo.Target.Owner);

				if (ConvertHelper.ParseGuid(license["LicensePool"], Guid.Empty) != transferLicenseInfo.LicensePool)
				{
					CustomTerminateLicenseLease(license, transferLicenseInfo.LicensePool);
				}
				copyLicenseObj.Update();

				// result carries the copy for the caller, while createdLicenses also pairs it with
				// owner and quantity for the base-license split below.
				result.Add(new LicenseObjectInfo(copyLicenseId, copyLicenseObj.ObjectID, transferLicenseInfo.Target.Quantity));
				createdLicenses.Add(new LicenseObjectInfo(copyLicenseId, copyLicenseObj.ObjectID, transferLicenseInfo.Target.Quantity), transferLicenseInfo.Target.Owner, transferLicenseInfo.Target.Quantity);

				//If it is not infinite calc license count for the source license
				if (!originCountInfinite)
				{
					// With purchased 10 in an Active state, moving 4 leaves 6; moving 12 throws,
					// Complete is never reached and the transaction is not committed.
					originLicense["PurchasedCount"] = GetSourceLicenseCount(freeCount, purchasedCount, transferLicenseInfo.Target.Quantity);
					originObj.Update();
				}

				// Two entries are written: TransferNew on the copy refers to the source license,
				// and TransferPartly on the source refers to the copy.
				var journalParameters = new JournalEntryParameterCollection();
				journalParameters.AddIntParameter("usageRightsAmount", transferLicenseInfo.Target.Quantity);
				journalParameters.Add(new JournalEntryDataObjectParameter("licenseID", DataSchemaHelper.SPSAssetClassLicenseId, (Guid)originLicense["ID"]));
				DataLayerHelper.AddEntryToJournal(DataSchemaHelper.SPSAssetTypeLicenseId, copyLicenseObj.ObjectID, ActivityAction.TransferNew, SpsPrincipal.Current.InteractivePrincipal.Identity.UserFragmentID, journalParameters);

				journalParameters = new JournalEntryParameterCollection();
				journalParameters.AddIntParameter("usageRightsAmount", transferLicenseInfo.Target.Quantity);
				journalParameters.Add(new JournalEntryDataObjectParameter("licenseID", DataSchemaHelper.SPSAssetClassLicenseId, (Guid)license["ID"]));
				DataLayerHelper.AddEntryToJournal(DataSchemaHelper.SPSAssetTypeLicenseId, licenseObjId, ActivityAction.TransferPartly, SpsPrincipal.Current.InteractivePrincipal.Identity.UserFragmentID, journalParameters);

				// The source's license type decides what follows. Types that need base licenses
				// use the chosen base option; OEM certificates move device restrictions; any other
				// type, when moved WithBaseLicensesCompletely, shares out the rows of licenses
				// that use it as base.
				var needsBaseLicence = License.LicenseManager.Instance.GetLicenseTypeDetails(parentMatrix).NeedsBaseLicense;

				if (needsBaseLicence)
				{
					if (transferLicenseInfo.TransferBaseLicenses == TransferBaseLicenses.WithBaseLicensesCompletely)
					{
                        //with base licenses
						SplitAssocForTransferedPartlyUpdateLicense(processContext, processId, licenseObjId, transferLicenseInfo, createdLicenses);
					}
					else if (transferLicenseInfo.TransferBaseLicenses == TransferBaseLicenses.OwnByParent)
					{
						License.LicenseManager.Instance.RemoveBaseLicenseRelations(licenseObjId);
					}
					else if (transferLicenseInfo.TransferBaseLicenses == TransferBaseLicenses.LeaseAsBaseLicense)
					{
						// SplitAssocForLeasedPartlyUpdateLicense works on plain infos, so the
						// owner and quantity pairing is dropped here.
						var listLeasedLicenses = new LicenseObjectInfoCollection();
						foreach (var createdLic in createdLicenses)
						{
							listLeasedLicenses.Add(createdLic.Info);
						}
						SplitAssocForLeasedPartlyUpdateLicense(licenseObjId, listLeasedLicenses);
					}
				}
				else if (parentMatrix == LicenseType.OEMCertificateOfAuthenticity)
				{
					SplitOemLicense(originObj, createdLicenses);
				}
				else
				{
					//with base licenses
					if (transferLicenseInfo.TransferBaseLicenses == TransferBaseLicenses.WithBaseLicensesCompletely)
					{
						SplitAssocForBaseLicense(licenseObjId, (LicenseObjectInfoCollection)result.Clone());
					}
				}
				transactionScope.Complete();
			}
			return result;
		}


		/// <summary>
		/// Shares the source's base-license rows out to the new licenses. When a new license can
		/// hold round(Count*Factor), the base license is transferred completely if Count equals its
		/// purchased count, otherwise partly. The row then moves to the new license. Otherwise a
		/// partial copy of round(quantity/Factor) is made and attached. For example, Count 4 and
		/// Factor 1 against quantity 6 moves the whole row and leaves 2.
		/// </summary>
		private static void SplitAssocForTransferedPartlyUpdateLicense(ProcessContext processContext, Guid processId, Guid licenseObjId, TransferLicenseInfo transferLicenseInfo, LicenseTargetOwnerCollection createdLicenses)
		{
			var frag = new FragmentRequestBase("SPSAssetClassLicenseBaseLicense", ColumnSelectOption.IncludeKeyColumns | ColumnSelectOption.IncludeMetaInformation,
											@"
					[Count], Factor, BaseLicense, BaseLicense.[Expression-ObjectId] as BaseObjectId,  
					BaseLicense.Type as Type, BaseLicense.PurchasedCount as PurchasedCount, BaseLicense.T(SPSAssetClassLicenseState).CountInfinite as Unlimited");
			frag.Where = String.Format("[Expression-ObjectID] = '{0}'", licenseObjId);
			frag.SuppressSecurityColumns = true;
			frag.AllowDistinct = true;
			frag.SuppressTypeIDHelperColumn = true;
			frag.Load();

			DataTable table = frag.DataSet.Tables["SPSAssetClassLicenseBaseLicense"];
			foreach (DataRow baseLic in table.Rows)
			{
				var baseLicObjectId = (Guid)baseLic["BaseObjectId"];
				var objectId = (Guid)baseLic["ID"];
				var count = (int)baseLic["Count"];
				var factor = (decimal)baseLic["Factor"];
				var unlimited = ConvertHelper.ParseBool(baseLic["Unlimited"]);
				var purchasedCount = ConvertHelper.ParseInt(baseLic["PurchasedCount"], 0);
				// A row that uses the whole purchased count of its base license lets that base
				// license move completely instead of being copied.
				var purchasedCountIsEqual = count == purchasedCount;
				var baseLicenseType = (LicenseType)ConvertHelper.ParseInt(baseLic["Type"]);
				var baseNeedsBaseLicense = License.LicenseManager.Instance.GetLicenseTypeDetails(baseLicenseType).NeedsBaseLicense;
				SPSFragment baseLicense = FragmentRequest.GetSPSFragment(DataSchemaHelper.SPSAssetClassLicenseBaseLicenseId, objectId, "[Count], Factor, BaseLicense");
				while (createdLicenses.Count > 0 && ((count > 0) || unlimited))
				{
					var updateLicense = createdLicenses[0];
					var updateCount = updateLicense.Quantity;
					// A base license that needs no base licenses of its own is handed
					// LeaseAsBaseLicense, so the nested call does not ask for a deeper base split.
					var transferBaseLicenses = baseNeedsBaseLicense ? transferLicenseInfo.TransferBaseLicenses : TransferBaseLicenses.LeaseAsBaseLicense;

					var licenseCount = (int)Math.Round((decimal)count * factor);

					if (updateCount >= licenseCount && !unlimited)
					{
						var transferLicense = new TransferLicenseInfo();
						transferLicense.LicensePool = transferLicenseInfo.LicensePool;
						transferLicense.TransferBaseLicenses = transferBaseLicenses;
						transferLicense.Target = updateLicense;
						transferLicense.TransferLicensesMode = purchasedCountIsEqual ? TransferLicensesMode.Complete : TransferLicensesMode.Partial;
						if (purchasedCountIsEqual)
						{
							TransferLicenseComplete(processContext, processId, baseLicObjectId, transferLicense);
							ReAssignBaseLicenseToUpdate(baseLicense.FragmentTable.Rows[0], updateLicense.Info.ObjectId);
						}
						else
						{
							var transferredLicenses = TransferLicensePartly(processContext, processId, baseLicObjectId, transferLicense);
							ReAssignBaseLicenseToUpdate(baseLicense.FragmentTable.Rows[0], updateLicense.Info.ObjectId, transferredLicenses[0].Id, count, factor);
						}

						updateLicense.Quantity -= licenseCount;
						if (updateLicense.Quantity == 0)
							createdLicenses.RemoveAt(0);
						count = 0;
					}
					else //copy the license and only set the new count
					{
						var newBaseCopyCount = (int)Math.Round((decimal)updateCount / factor);

						var updateTransferInfo = new TransferLicenseInfo();
						updateTransferInfo.LicensePool = transferLicenseInfo.LicensePool;
						updateTransferInfo.TransferBaseLicenses = transferBaseLicenses;
						updateTransferInfo.Target = updateLicense;
						// Target is the same object as createdLicenses[0], so this overwrites its
						// Quantity just before the entry is removed.
						updateTransferInfo.Target.Quantity = newBaseCopyCount;
						updateTransferInfo.TransferLicensesMode = TransferLicensesMode.Partial;
						var newBaseCopy = TransferLicensePartly(processContext, processId, baseLicObjectId, updateTransferInfo);
						AssignBaseLicenseToUpdate(updateLicense.Info.ObjectId, newBaseCopy[0].Id, newBaseCopyCount, factor);

						count -= newBaseCopyCount;
						createdLicenses.RemoveAt(0);
					}
				}
				if (count > 0)
				{
					baseLicense["Count"] = count;
				}
				baseLicense.Update();
			}
		}

		/// <summary>
		/// Moves one restricted device per unit of quantity from the source to the new licenses in
		/// order. For example, quantities 2 and 1 with four devices put two devices on the first
		/// license and one on the second, and the fourth stays on the source.
		/// </summary>
		private static void SplitOemLicense(SPSObject licenseObj, LicenseTargetOwnerCollection createdLicenses)
		{
			var ids = licenseObj.Related["SPSAssetClassLicense", "RestrictedOnDevices"].GetRef();
			for (int i = 0; i < ids.Count && createdLicenses.Count > 0; i++)
			{
				var deviceId = (Guid)ids[i];
				var updateLicense = createdLicenses[0];
				var updateObjectId = updateLicense.Info.ObjectId;
				//move device to new license
				licenseObj.Related["SPSAssetClassLicense", "RestrictedOnDevices"].RemoveRef(deviceId);
				var updateLicenseObject = ObjectRequest.GetSPSObject(DataSchemaHelper.SPSAssetTypeLicenseId, updateObjectId);
				updateLicenseObject.Related["SPSAssetClassLicense", "RestrictedOnDevices"].AddRef(deviceId);
				updateLicenseObject.Update();

				updateLicense.Quantity--;
				if (updateLicense.Quantity == 0)
					createdLicenses.RemoveAt(0);
			}
			// The source is saved once after all moves, while each target license is saved inside
			// the loop.
			licenseObj.Update();
		}

		/// <summary>
		/// Selects licenses whose usage end is before today's date and resets each one in its own
		/// process.
		/// </summary>
		private void ResetLicensesWithExpiredLease()
		{
			var validUntil = DateTime.Now.Date.ToUniversalTime();

			var frag = new FragmentRequestBase("SPSAssetClassLicense", ColumnSelectOption.IncludeKeyColumns, "[Expression-ObjectID] as ObjID");
			// Only the date part of the UTC value is formatted. In a zone ahead of UTC, local
			// midnight becomes the previous UTC day, so the comparison date is that earlier day.
			frag.Where = String.Format("UsageValidUntil < #{0:yyyy-MM-dd}#", validUntil);
			frag.SuppressSecurityColumns = true;
			frag.SuppressTypeIDHelperColumn = true;
			frag.Load();

			var dt = frag.DataSet.Tables[frag.SelectTableName];
			foreach (DataRow dr in dt.Rows)
			{
				var objId = (Guid)dr["ObjID"];
				ResetLicenseWithExpiredLease(objId);
			}
		}

		/// <summary>
		/// Ends an expired lease in its own process and transaction. The pool stays, the usage
		/// dates are cleared and an ended delayed window is dropped. The state is set to Active
		/// with reason LicenseLeaseExpired and assignments are removed. Only after commit are the
		/// license and the process's demand statistics activated.
		/// </summary>
		private void ResetLicenseWithExpiredLease(Guid licenseObjId)
		{
			var processId = ProcessSessionManager.RegisterProcess();
			try
			{
				using (ProcessContext processContext = ProcessManager.Instance.CreateContext("Reset License With Expired Lease", ProcessHelper.ResetLicenseWithExpiredLease, licenseObjId))
				{
					using (SPSTransactionScope transactionScope = processContext.CreateTransactionScope())
					{
						var objRequest = new ObjectRequest(DataSchemaHelper.SPSAssetTypeLicenseId, licenseObjId, FragmentSelectOption.IncludeNeededFragments);
						var frag = new FragmentRequestBase("SPSAssetClassLicense", ColumnSelectOption.IncludeKeyColumns | ColumnSelectOption.IncludeMetaInformation, @"Software, LicensePool, UsageValidFrom, UsageValidUntil, 
							 LicensePool.FullHierarchyLocation as AllowInheritanceByLocation, LicensePool.FullHierarchyOU as AllowInheritanceByOrgUnit");
						objRequest.FragmentRequestList.Add(frag);
						var objSps = objRequest.SpsObject;
						var license = objSps["SPSAssetClassLicense"];

						TerminateLicenseLease(license);
						objSps.Update();

						StateManager.Instance.InitState<LicenseState, LicenseStateReason>(processContext, DataSchemaHelper.SPSAssetTypeLicenseId, licenseObjId, LicenseState.Active, LicenseStateReason.LicenseLeaseExpired);
						RemoveAllAssignments(processId, licenseObjId);
						transactionScope.Complete();
					}
				}
			}
			catch (Exception)
			{
				// Failure unregisters the process and rethrows, so the activations below run only
				// after a committed reset.
				ProcessSessionManager.UnregisterProcess(processId);
				throw;
			}

			BizLogicStateManager.Instance.ActivateLicense(licenseObjId);
			// update demand statistics
			BizlogicProcessManager.ActivateDemandWithinProcess(processId);
		}

		/// <summary>
		/// Selects licenses with a delayed window that has begun, starts after the current one and
		/// has not ended. It also selects licenses whose current lease has ended while a delayed
		/// window is still open. Each one goes to ResetDelayedLicenseWhichCanLease.
		/// </summary>
		private void ResetAllDelayedLicensesWhichCanLease()
		{
			var validFrom = DateTime.Now.Date.ToUniversalTime();

			var frag = new FragmentRequestBase("SPSAssetClassLicense", ColumnSelectOption.IncludeKeyColumns, "[Expression-ObjectID] as ObjID");
			frag.Where = String.Format(@"
				(DelayedUsageValidFrom <= #{0:yyyy-MM-dd}#
					  AND (DelayedUsageValidFrom > UsageValidFrom OR UsageValidFrom IS NULL)
					  AND (DelayedUsageValidUntil > #{0:yyyy-MM-dd}# OR DelayedUsageValidUntil IS NULL)) 
					  OR 
					  (UsageValidUntil < #{0:yyyy-MM-dd}# AND (DelayedUsageValidUntil > #{0:yyyy-MM-dd}# OR DelayedUsageValidUntil IS NULL))", validFrom);
			frag.SuppressSecurityColumns = true;
			frag.SuppressTypeIDHelperColumn = true;
			frag.Load();

			var dt = frag.DataSet.Tables[frag.SelectTableName];
			foreach (DataRow dr in dt.Rows)
			{
				var objId = (Guid)dr["ObjID"];
				ResetDelayedLicenseWhichCanLease(objId);
			}
		}

		/// <summary>
		/// Swaps a due delayed lease into the current lease, or ends the lease when there is no
		/// delayed pool or its window has ended. Then it sets the state to Active with reason
		/// LicenseLeaseExpired, removes assignments and activates after commit.
		/// </summary>
		private void ResetDelayedLicenseWhichCanLease(Guid licenseObjId)
		{
			var processId = ProcessSessionManager.RegisterProcess();
			try
			{
				using (ProcessContext processContext = ProcessManager.Instance.CreateContext("ResetDelayedLicenseWhichCanLease", ProcessHelper.ResetDelayedLicenseWhichCanLease, licenseObjId))
				{
					using (SPSTransactionScope transactionScope = processContext.CreateTransactionScope())
					{
						var objRequest = new ObjectRequest(DataSchemaHelper.SPSAssetTypeLicenseId, licenseObjId, FragmentSelectOption.IncludeNeededFragments);
						var frag = new FragmentRequestBase("SPSAssetClassLicense", ColumnSelectOption.IncludeKeyColumns | ColumnSelectOption.IncludeMetaInformation, @"
							Software, LicensePool, UsageValidFrom, UsageValidUntil,
							LicensePool.FullHierarchyLocation as AllowInheritanceByLocation, LicensePool.FullHierarchyOU as AllowInheritanceByOrgUnit, 
							DelayedLicensePool, 
							DelayedUsageValidFrom, DelayedUsageValidUntil");
                        objRequest.FragmentRequestList.Add(frag);
						objRequest.Load();
						var objSps = objRequest.SpsObject;
						var license = objSps["SPSAssetClassLicense"];

						var delayedLicensePool = ConvertHelper.ParseGuid(license["DelayedLicensePool"], Guid.Empty);
						var delayedValidFrom = ConvertHelper.ParseDateTime(license["DelayedUsageValidFrom"], DateTime.MinValue);
						var delayedValidUntil = ConvertHelper.ParseDateTime(license["DelayedUsageValidUntil"], DateTime.MinValue);

						if (delayedLicensePool != Guid.Empty && (delayedValidUntil == DateTime.MinValue || delayedValidUntil > DateTime.UtcNow))
						{
							// Old values are read before SetField overwrites them, because they
							// become the new delayed window.
							var oldLicensePool = ConvertHelper.ParseGuid(license["LicensePool"], Guid.Empty);
							var validUntilDate = ConvertHelper.ParseDateTime(license["UsageValidUntil"], DateTime.MinValue);
							DataLayerHelper.SetField(license, "LicensePool", delayedLicensePool);
							DataLayerHelper.SetField(license, "UsageValidFrom", delayedValidFrom);
							DataLayerHelper.SetField(license, "UsageValidUntil", delayedValidUntil);
							// When the delayed lease has an end, the old pool is queued to follow
							// it from the next day. With old end day 20 and delayed end day 15,
							// the new delayed window runs from day 16 to day 20. An old end of day
							// 12, or none, is earlier than day 16, so the new delayed window has
							// no end.
							if (delayedValidUntil != DateTime.MinValue)
							{
								DataLayerHelper.SetField(license, "DelayedLicensePool", oldLicensePool);
								DataLayerHelper.SetField(license, "DelayedUsageValidFrom", delayedValidUntil.AddDays(1));
								DataLayerHelper.SetField(license, "DelayedUsageValidUntil", validUntilDate < delayedValidUntil.AddDays(1) ? (Nullable<DateTime>)null : validUntilDate);
							}
							else
							{
								DataLayerHelper.SetField(license, "DelayedLicensePool", Guid.Empty);
								DataLayerHelper.SetField(license, "DelayedUsageValidFrom", null);
								DataLayerHelper.SetField(license, "DelayedUsageValidUntil", null);
							}
						}
						else
						{
							TerminateLicenseLease(license);
						}
						objSps.Update();

						StateManager.Instance.InitState<LicenseState, LicenseStateReason>(processContext, DataSchemaHelper.SPSAssetTypeLicenseId, licenseObjId, LicenseState.Active, LicenseStateReason.LicenseLeaseExpired);
						RemoveAllAssignments(processId, licenseObjId);
						transactionScope.Complete();
					}
				}
			}
			catch (Exception)
			{
				ProcessSessionManager.UnregisterProcess(processId);
				throw;
			}

			BizLogicStateManager.Instance.ActivateLicense(licenseObjId);
			// update demand statistics
			BizlogicProcessManager.ActivateDemandWithinProcess(processId);
		}

		/// <summary>
		/// Sets the state to Active with reason LicenseLeaseExpired and removes assignments,
		/// without touching pool or dates. The license and the demand statistics are activated only
		/// after commit.
		/// </summary>
		private void ResetExpiredLicense(Guid licenseObjId)
		{
			var processId = ProcessSessionManager.RegisterProcess();
			try
			{
				using (ProcessContext processContext = ProcessManager.Instance.CreateContext("Reset Expired License", ProcessHelper.ResetExpiredLicense, licenseObjId))
				{
					using (SPSTransactionScope transactionScope = processContext.CreateTransactionScope())
					{
						StateManager.Instance.InitState<LicenseState, LicenseStateReason>(processContext, DataSchemaHelper.SPSAssetTypeLicenseId, licenseObjId, LicenseState.Active, LicenseStateReason.LicenseLeaseExpired);
						RemoveAllAssignments(processId, licenseObjId);

						transactionScope.Complete();
					}
				}
			}
			catch (Exception)
			{
				ProcessSessionManager.UnregisterProcess(processId);
				throw;
			}

			BizLogicStateManager.Instance.ActivateLicense(licenseObjId);
			// update demand statistics
			BizlogicProcessManager.ActivateDemandWithinProcess(processId);
		}

		/// <summary>
		/// Returns the source's new purchased count when the available amount covers the request.
		/// For example, available 7, purchased 10 and required 4 gives 6; required 8 throws with
		/// the localized UnableSplitError message formatted with 7.
		/// </summary>
		private static int GetSourceLicenseCount(int minAvailableCount, int purchasedCount, int requiredCount)
		{
			if (minAvailableCount >= requiredCount)
			{
				return purchasedCount - requiredCount;
			}
			throw new Exception(String.Format(Valnonex.Resources.GRM.GetString(typeof(LicenseTransfer), "UnableSplitError"), minAvailableCount));
		}

		/// <summary>
		/// Keeps the current pool but clears the usage dates. The delayed window is cleared only
		/// when it has an end that is already past; an open or future delayed window is kept for a
		/// later run.
		/// </summary>
		private static void TerminateLicenseLease(DataRow license)
		{

			var delayedUntil = ConvertHelper.ParseDateTime(license["DelayedUsageValidUntil"], DateTime.MinValue);
			var delayedTargetOwnership = new LicenseOwner();
			delayedTargetOwnership.OverrideCostCenter = true;
			delayedTargetOwnership.OverrideLocation = true;
			delayedTargetOwnership.OverrideOrgUnit = true;
			CustomTerminateLicenseLease(license, ConvertHelper.ParseGuid(license["LicensePool"], Guid.Empty));

			if (delayedUntil != DateTime.MinValue && delayedUntil < DateTime.UtcNow)
			{
				DataLayerHelper.SetField(license, "DelayedLicensePool", Guid.Empty);
				DataLayerHelper.SetField(license, "DelayedUsageValidFrom", null);
				DataLayerHelper.SetField(license, "DelayedUsageValidUntil", null);
			}
		}

		/// <summary>
		/// Sets the given pool and clears both usage dates; transfers pass a different pool, while
		/// TerminateLicenseLease passes the current one.
		/// </summary>
		private static void CustomTerminateLicenseLease(DataRow license, Guid licensePool)
		{
			DataLayerHelper.SetField(license, "LicensePool", licensePool);
			license["UsageValidFrom"] = DBNull.Value;
			license["UsageValidUntil"] = DBNull.Value;
		}


		/// <summary>
		/// Each Override flag controls one field; unflagged fields stay as they are. Only an org
		/// unit change looks up tenant software for the new unit, and when none is found
		/// (Guid.Empty) the license keeps its current software.
		/// </summary>
		private static void SetLicenseOwnership(DataRow common, DataRow license, LicenseOwner newOwner)
		{
			if (newOwner.OverrideOrgUnit)
			{
				DataLayerHelper.SetField(common, "OU", newOwner.OrgUnit, GlobalOrgUnitID);
				var software = ConvertHelper.ParseGuid(license["Software"], Guid.Empty);
				var tenantSoftware = GetTenantSoftware(software, newOwner.OrgUnit);

				if (software != tenantSoftware)
				{
					if (tenantSoftware != Guid.Empty)
					{
						license["Software"] = tenantSoftware;
					}
					else
					{
						license["Software"] = software;
					}
				}
			}

			if (newOwner.OverrideLocation)
			{
				DataLayerHelper.SetField(common, "Location", newOwner.Location, GlobalLocationID);
			}
			if (newOwner.OverrideCostCenter)
			{
				DataLayerHelper.SetField(common, "CostCenter", newOwner.CostCenter, GlobalCostCenterID);
			}
		}

		/// <summary>
		/// A start after today writes the Delayed columns and ends the current lease the day before
		/// the start. Otherwise it writes the current columns, and if the new lease ends before the
		/// old expiry, the old pool is queued as delayed from the day after. For example, old
		/// expiry day 30 and new end day 10 give delayed days 11 to 30; with no old expiry the
		/// delayed window has no end. Both branches take the pool from newOwner.DelayedLicensePool.
		/// </summary>
		private static void SetLicenseUsage(DataRow license, LicenseOwner newOwner, Nullable<DateTime> validFrom, Nullable<DateTime> validTo)
		{
			// Read before OverrideUsageDelayed overwrites UsageValidUntil, because the queued
			// delayed window is built from the old expiry.
			var expireDate = ConvertHelper.ParseDateTime(license["UsageValidUntil"], DateTime.MinValue);
			if (IsDelayedLease(validFrom))
			{
				OverrideUsageDelayed(license, "Delayed", newOwner, validFrom, validTo);
				license["UsageValidUntil"] = validFrom.Value.AddDays(-1);
			}
			else//now lease
			{
				var licensePool = ConvertHelper.ParseGuid(license["LicensePool"], Guid.Empty);
				OverrideUsageDelayed(license, "", newOwner, validFrom, validTo);
				if (validTo.HasValue && validTo != DateTime.MinValue && (expireDate == DateTime.MinValue || expireDate > (validTo.Value.AddDays(1))))
				{
					Nullable<DateTime> overExpire = null;
					var ending = validTo.Value.AddDays(1);
					if (expireDate > ending)
					{
						overExpire = expireDate;
					}
					//set delayed
					DataLayerHelper.SetField(license, "DelayedLicensePool", licensePool);
					DataLayerHelper.SetField(license, "DelayedUsageValidFrom", ending);
					//over expire
					DataLayerHelper.SetField(license, "DelayedUsageValidUntil", overExpire);
				}
				else
				{
					DataLayerHelper.SetField(license, "DelayedLicensePool", Guid.Empty);
					DataLayerHelper.SetField(license, "DelayedUsageValidFrom", null);
					DataLayerHelper.SetField(license, "DelayedUsageValidUntil", null);
				}
			}
		}

		/// <summary>
		/// Resolves the global software first, then its tenant version for the org unit; for
		/// GlobalOrgUnitID the global software itself is returned.
		/// </summary>
		private static Guid GetTenantSoftware(Guid software, Guid ou)
		{
			var globalSoftware = Software.Instance.GetGlobalSoftware(software);
			var targetSoftware = ou == GlobalOrgUnitID ? globalSoftware : Software.Instance.GetTenantSoftware(globalSoftware, ou);
			return targetSoftware;
		}

		/// <summary>
		/// Null means the lease starts now. Otherwise the start date is compared with local
		/// midnight converted to UTC, and only a later start counts as delayed.
		/// </summary>
		private static bool IsDelayedLease(Nullable<DateTime> validFrom)
		{
			return validFrom != null && DateTime.Compare(validFrom.Value.Date, DateTime.Now.Date.ToUniversalTime()) > 0;
		}

		/// <summary>
		/// The prefix chooses the column set: "" writes LicensePool, UsageValidFrom and
		/// UsageValidUntil, and "Delayed" writes their Delayed counterparts.
		/// </summary>
		private static void OverrideUsageDelayed(DataRow license, string prefix, LicenseOwner newOwner, Nullable<DateTime> validFrom, Nullable<DateTime> validTo)
		{
			DataLayerHelper.SetField(license, prefix + "LicensePool", newOwner.DelayedLicensePool);
			DataLayerHelper.SetField(license, prefix + "UsageValidFrom", validFrom);
			DataLayerHelper.SetField(license, prefix + "UsageValidUntil", validTo);
		}

		/// <summary>
		/// Adds a new base-license row with the given count, factor and base license to the target
		/// license and saves it at once, separate from any caller's pending changes.
		/// </summary>
		private static void AssignBaseLicenseToUpdate(Guid updateLicenseObjId, Guid baseLicenseId, int count, decimal factor)
		{
			var updateLic = new ObjectRequest(DataSchemaHelper.SPSAssetTypeLicenseId, updateLicenseObjId, FragmentSelectOption.IncludeNeededFragments);
			var frag = new FragmentRequestBase("SPSAssetClassLicenseBaseLicense", ColumnSelectOption.IncludeKeyColumns | ColumnSelectOption.IncludeMetaInformation, "[Count], Factor, BaseLicense");
			updateLic.FragmentRequestList.Add(frag);
			updateLic.Load();

			DataRow row = updateLic.SpsObject.CreateFragment("SPSAssetClassLicenseBaseLicense");
			row["Count"] = count;
			row["Factor"] = factor;
			row["BaseLicense"] = baseLicenseId;
			updateLic.SpsObject.AddFragment("SPSAssetClassLicenseBaseLicense", row);
			updateLic.SpsObject.Update();
		}

		/// <summary>
		/// Copies the row's own count, factor and base license onto the target, then marks the
		/// source row deleted. The deletion is saved only when the caller updates the object or
		/// fragment that owns the row.
		/// </summary>
		private static void ReAssignBaseLicenseToUpdate(DataRow currentBaseLicense, Guid updateLicenseObjId)
		{
			var count = ConvertHelper.ParseInt(currentBaseLicense["Count"]);
			var currentBaseLicenseId = ConvertHelper.ParseGuid(currentBaseLicense["BaseLicense"]);
			var factor = (decimal)currentBaseLicense["Factor"];
			AssignBaseLicenseToUpdate(updateLicenseObjId, currentBaseLicenseId, count, factor);
			currentBaseLicense.Delete();
		}

		/// <summary>
		/// Same as the overload above, but with the count, factor and base license chosen by the
		/// caller instead of read from the row.
		/// </summary>
		private static void ReAssignBaseLicenseToUpdate(DataRow currentBaseLicense, Guid updateLicenseObjId, Guid baseLicenseId, int count, decimal factor)
		{
			AssignBaseLicenseToUpdate(updateLicenseObjId, baseLicenseId, count, factor);
			currentBaseLicense.Delete();
		}

		/// <summary>
		/// Runs the removal at once, unlike the processId-only overload in
		/// SetLicenseAvailabilityState, which is chained into a batch.
		/// </summary>
		private static void RemoveAllAssignments(Guid processId, Guid licenseObjId)
		{
			var cmd = UnAssignmentLicenseManager.Instance.RemoveAllAssignments(processId, licenseObjId);
			cmd.Execute();
		}

		/// <summary>
		/// Points every license whose Parent is the old id at the new parent and sets
		/// TransferedLicenses to it as well; equal ids do nothing.
		/// </summary>
		private static void ReassignParentRelation(Guid originalParentLicenseId, Guid currentParentLicenseId)
		{
			if (originalParentLicenseId != currentParentLicenseId)
			{
				var updateCmd = new UpdateQueryCommand(DataSchemaHelper.SPSAssetClassLicenseId, "Parent, TransferedLicenses", 
					String.Format("'{0}' AS Parent, '{1}' AS TransferedLicenses", currentParentLicenseId, currentParentLicenseId), 
					String.Format("Parent = '{0}'", originalParentLicenseId));
				updateCmd.Execute();
			}
		}

		/// <summary>
		/// Merges a child license into its mapped parent inside one transaction. The child's
		/// purchased count is added unless the parent is infinite or the child has none. The merge
		/// is journaled on the parent, and the child's children are pointed at the parent. The
		/// mapping is rewritten, then the child is deleted and the parent loses its assignments and
		/// is set to Active.
		/// </summary>
		private static void MergeLicenseToParent(ProcessContext processContext, Guid processId, Guid licenseObjId, TransferLicenseInfo transferLicenseInfo)
		{
			using (SPSTransactionScope transactionScope = processContext.CreateTransactionScope())
			{
				var parentObjectId = transferLicenseInfo.LicensesChildToParentMapping[licenseObjId];

				var childLicenseObj = ObjectRequest.GetSPSObject(DataSchemaHelper.SPSAssetTypeLicenseId, licenseObjId);
				var parentLicenseObj = ObjectRequest.GetSPSObject(DataSchemaHelper.SPSAssetTypeLicenseId, parentObjectId);

				var isPurchasedCountInfinite = ConvertHelper.ParseBool(parentLicenseObj["SPSAssetClassLicense"]["PurchasedCountInfinite"], false);
				var childPurchasedCount = ConvertHelper.ParseInt(childLicenseObj["SPSAssetClassLicense"]["PurchasedCount"], 0);

				if (!isPurchasedCountInfinite && childPurchasedCount > 0)
				{
					var parentPurchasedCount = ConvertHelper.ParseInt(parentLicenseObj["SPSAssetClassLicense"]["PurchasedCount"], 0);
					parentPurchasedCount += childPurchasedCount;
					parentLicenseObj["SPSAssetClassLicense"]["PurchasedCount"] = parentPurchasedCount;
					parentLicenseObj.Update();
				}

				// The child's display expression is read as text because the child is deleted
				// below, so the journal cannot refer to it as an object.
				var childLicenseFragment = FragmentRequestBase.SimpleLoad(
					SPSDataEngineSchemaReader.ClassGetIDFromName("SPSAssetClassLicense"),
					SPSDataEngineSchemaReader.ClassGetMetaInfo("SPSAssetClassLicense", "DisplayExpression") + " AS LicenseDisplayExpression",
					String.Format("[Expression-ObjectID] = '{0}'", licenseObjId)
				).Rows[0];
				var journalParameters = new JournalEntryParameterCollection();
				journalParameters.AddIntParameter("usageRightsAmount", childPurchasedCount);
				journalParameters.Add(new JournalEntryDataObjectParameter("parentLicenseID", DataSchemaHelper.SPSAssetClassLicenseId, (Guid)parentLicenseObj["SPSAssetClassLicense"]["ID"]));
				journalParameters.AddStringParameter("childLicenseID", ConvertHelper.ParseString(childLicenseFragment["LicenseDisplayExpression"], string.Empty));

				DataLayerHelper.AddEntryToJournal(DataSchemaHelper.SPSAssetTypeLicenseId, parentLicenseObj.ObjectID, ActivityAction.Merge, SpsPrincipal.Current.InteractivePrincipal.Identity.UserFragmentID, journalParameters);

				var originalChildLicenseId = ConvertHelper.ParseGuid(childLicenseObj["SPSAssetClassLicense"]["ID"]);
				var currentParentLicenseId = ConvertHelper.ParseGuid(parentLicenseObj["SPSAssetClassLicense"]["ID"]);
				ReassignParentRelation(originalChildLicenseId, currentParentLicenseId);

				// Entries that named this child as parent are pointed at the parent instead. With
				// C1 to C2 and C2 to P, merging C2 first rewrites C1 to P, so a later merge of C1
				// finds a license that still exists.
				transferLicenseInfo.LicensesChildToParentMapping = transferLicenseInfo.LicensesChildToParentMapping.ToDictionary(l => l.Key, l => l.Value == licenseObjId ? parentObjectId : l.Value);
				License.LicenseManager.Instance.ProcessDeletedLicense(childLicenseObj);
				childLicenseObj.Delete();
				License.LicenseManager.Instance.StartPostProcessDeletedLicenses();

				// Assignments are removed and the state reset on the parent, which now holds the
				// merged count.
				RemoveAllAssignments(processId, parentObjectId);
				StateManager.Instance.InitState<LicenseState, LicenseStateReason>(processContext, DataSchemaHelper.SPSAssetTypeLicenseId, parentObjectId, LicenseState.Active, LicenseStateReason.LicenseTransfer);
				transactionScope.Complete();
			}
		}
	}
}
