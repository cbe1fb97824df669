/*
 * Maintains license records and their derived statistics: it changes a license's software or
 * model, validates licenses, recomputes free and available counts, walks upgrade and base license
 * chains, closes out maintenance licenses and looks up catalog items by SKU. Many state changes
 * follow one sequence: register a process id, chain commands that stamp the affected
 * SPSAssetClassLicenseState rows with it as SourceProcess and remove their assignments, execute
 * the chain, then hand the id to the process manager for activation. Per-license counts live in
 * SPSAssetClassLicenseState, and several methods also adjust per-software totals through
 * Software.Instance. One shared instance serves all callers.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Security.Principal;
using System.Text;
using talnerex.LicenseManager.BizLogic.Common;
using talnerex.LicenseManager.BizLogic.Common.DataContracts;
using talnerex.LicenseManager.BizLogic.Components.License.Assignment;
using talnerex.LicenseManager.BizLogic.Components.Processes;
using talnerex.LicenseManager.BizLogic.Components.Utility;
using talnerex.LicenseManager.BizLogic.Processing;
using talnerex.LicenseManager.BizLogic.Processing.WorkItems;
using Valnonex.Common;
using ConvertHelper = talnerex.SPS.Utility.ConvertHelper;
using Valnonex.DataLayer.Common;
using Valnonex.Resources;
using Valnonex.WorkProcess.Core;
using Valnonex.WorkProcess.Core.Components;
using Valnonex.WorkProcess.Core.StateManager;
using Valnonex.WorkProcess.Core.Processing;
using talnerex.SPS.DataLayer;
using talnerex.SPS.DataLayer.Command;
using talnerex.SPS.DataLayer.DataReader;
using talnerex.SPS.DataLayer.Transaction;
using talnerex.SPS.Instrumentation;
using talnerex.SPS.Security;
using talnerex.SPS.BizLayer.Services.Processes;

namespace talnerex.LicenseManager.BizLogic.Components.License
{
	/// <summary>
	/// Single shared instance; the private constructor and the nested SingletonProvider make
	/// Instance the only way to obtain it.
	/// </summary>
	public class LicenseManager
	{
		private LicenseManager()
		{
		}

		public static LicenseManager Instance
		{
			get { return SingletonProvider._instance; }
		}

		/// <summary>
		/// Overrides the process manager used by the BizlogicProcessManager property; while it is
		/// null the property returns the shared BizLogicProcessManager.Instance.
		/// </summary>
		private IBizlogicProcessManager _processManager = null;

		[System.Diagnostics.CodeAnalysis.ExcludeFromCodeCoverage]
		public virtual IBizlogicProcessManager BizlogicProcessManager
		{
			get
			{
				// Only calls made through this property honour an override;
				// StartPostProcessDeletedLicenses, ApplyChangesAsync and the reinitialization
				// queueing in ActivateLicense call BizLogicProcessManager.Instance directly.
				return _processManager ?? BizLogicProcessManager.Instance;
			}
			set { _processManager = value; }
		}

		/// <summary>
		/// Points every given license at softwareId, or clears the link when softwareId is
		/// Guid.Empty, and puts the licenses back through activation. The org-unit check runs first
		/// and throws ArgumentException before any process is registered. All database changes are
		/// chained under one command and executed once; journal entries and activation follow only
		/// if that execution returns normally. A null array throws already on the debug log line.
		/// </summary>
		public void SetSoftware(Guid[] licenseObjIds, Guid softwareId)
		{
			LogHelper.LogDebug(string.Format("Setting software for {0} license ", licenseObjIds.Length));

			if(!ValidateCompanyCode(licenseObjIds, softwareId))
			{
				throw new ArgumentException(GRM.GetString(typeof(LicenseManager), "Error.SetSoftware.ValidateCompanyCode"));
			}

			// The process id is written as SourceProcess on the rows changed below, and the same
			// id is handed to activation at the end.
			Guid processId = ProcessSessionManager.RegisterProcess();
			// State and reason are formatted into the expression as integer literals, while the
			// process id and the license ids travel as parameters.
			UpdateQueryCommand companyCommand = new UpdateQueryCommand(
				SPSDataEngineSchemaReader.ClassGetIDFromName("SPSAssetClassLicenseState"),
				"State, Reason, SourceProcess",
				string.Format("{0} AS State, {1} AS Reason, @SourceProcess AS SourceProcess",
				(int)LicenseState.Active, (int)LicenseStateReason.ASSIGNMENTID_OK),
				"[Expression-ObjectID] in (@IDs)");

			companyCommand.AsqlParameters.Add("@SourceProcess", processId);
			companyCommand.AsqlParameters.Add("@IDs", licenseObjIds);

			// Tags software objects whose Licenses relation contains any of these licenses with
			// the same process id.
			UpdateQueryCommand companyProcessCommand = new UpdateQueryCommand(
				SPSDataEngineSchemaReader.ClassGetIDFromName("SPSCommonClassBase"),
				"SourceProcess",
				"@Process AS SourceProcess",
				"T(SPSSoftwareClassBase).Licenses.[Expression-ObjectID] in (@IDs)");
			companyProcessCommand.AsqlParameters.Add("@Process", processId);
			companyProcessCommand.AsqlParameters.Add("@IDs", licenseObjIds);
			companyCommand.Add(companyProcessCommand);

			UpdateQueryCommand symUpdCommand;
			// An empty id writes NULL instead of an all-zero Guid, and only the clearing variant
			// omits the @ID parameter.
			if (softwareId == Guid.Empty)
			{
				symUpdCommand = new UpdateQueryCommand(
					SPSDataEngineSchemaReader.ClassGetIDFromName("SPSAssetClassLicense"),
					"Software",
					"NULL AS Software",
					"[Expression-ObjectID] in (@IDs)");
				symUpdCommand.AsqlParameters.Add("@IDs", licenseObjIds);
			}
			else
			{
				symUpdCommand = new UpdateQueryCommand(
					SPSDataEngineSchemaReader.ClassGetIDFromName("SPSAssetClassLicense"),
					"Software",
					"@ID AS Software",
					"[Expression-ObjectID] in (@IDs)");
				symUpdCommand.AsqlParameters.Add("@IDs", licenseObjIds);
				symUpdCommand.AsqlParameters.Add("@ID", softwareId);
			}
			companyCommand.Add(symUpdCommand);

			// The assignment removal built for this process id is appended to the same chain, so
			// it runs within the single ExecuteCommand call.
			companyCommand.Add(UnAssignmentLicenseManager.Instance.RemoveAllAssignments(processId));

			DataLayerHelper.ExecuteCommand(companyCommand);

			// One parameter collection is shared by every journal entry; it stays empty when the
			// software was cleared, so those entries record only a change.
			Valnonex.Contracts.Platform.Journal.JournalEntryParameterCollection parameters = new Valnonex.Contracts.Platform.Journal.JournalEntryParameterCollection();

			if(softwareId != Guid.Empty)
			{
				parameters.Add(new Valnonex.Contracts.Platform.Journal.JournalEntryDataObjectParameter(
					"software", DataSchemaHelper.SPSSoftwareClassBaseId, softwareId));
			}

			foreach(Guid licenseObjId in licenseObjIds)
			{
				DataLayerHelper.AddEntryToJournal(DataSchemaHelper.SPSAssetTypeLicenseId, licenseObjId,
					ActivityAction.CHANGE, SpsPrincipal.Current.InteractivePrincipal.Identity.UserFragmentID,
					parameters);
			}

			// Runs last; the demand and license descriptors are both built from the same
			// processId.
			BizlogicProcessManager.ActivateObjectWithinProcess(new DemandActivationDescriptor(processId), new LicenseActivationDescriptor(processId));
		}

		[System.Diagnostics.CodeAnalysis.ExcludeFromCodeCoverage]
		public Guid GetSoftware(Guid licenseObjId)
		{
			// Reads the Software reference through the related license fragment; a missing or
			// unparseable value yields Guid.Empty.
			return ConvertHelper.ParseGuid(ObjectReader.GetValue(DataSchemaHelper.SPSAssetTypeLicenseId, licenseObjId, "RelatedSPSAssetClassLicense.Software"), Guid.Empty);
		}

		/// <summary>
		/// Returns false when assigning softwareId would leave any listed license outside the
		/// software's org-unit scope, and true otherwise, which is always the case when softwareId
		/// is Guid.Empty. It queries for offending licenses and treats any returned row as a
		/// conflict.
		/// </summary>
		internal bool ValidateCompanyCode(System.Guid[] licenseObjIds, System.Guid softwareId)
		{
			bool valid = true;
			if(softwareId != System.Guid.Empty)
			{
				// Software without an OU value counts as global, because
				// LicenseTransfer.GlobalOrgUnitID is the fallback for the parse.
				Guid softwareOu = ConvertHelper.ParseGuid(ClassReader.GetValue("SPSSoftwareClassBase", softwareId, "T(SPSCommonClassBase).OU"),
					LicenseTransfer.GlobalOrgUnitID);

				string idExpression = DataLayerHelper.BuildInCondition("[Expression-ObjectID]", licenseObjIds);

				string commonWhereExpression;
				// Tenant-bound software: a license conflicts when its OU is not among the children
				// recorded for the software's OU in the OU parent-child relation. Example:
				// software in OU A and a license in OU B where no relation row has Parent A and
				// Child B, so the license is returned and validation fails.
				if(softwareOu != LicenseTransfer.GlobalOrgUnitID)
				{
					commonWhereExpression = string.Format(
						@"{0} 
							AND T(SPSCommonClassBase).OU NOT IN SUBQUERY([Schema-PC-SPSOrgUnitType-SPSCommonClassBase-OU] AS ou," +
							" ou.Child, ou.Parent = '{1}')", idExpression, softwareOu);
				}
				else
				{
					// Global software: a license conflicts when any parent of its OU in that
					// relation is an org unit flagged ISTenant = 1, so licenses held inside a
					// tenant cannot take global software.
					commonWhereExpression = idExpression + 
						@" 
							AND EXISTS(SUBQUERY(SPSOrgUnitClassBase as ou, ou.ID, ou.ISTenant = 1 AND ou.ID IN SUBQUERY([Schema-PC-SPSOrgUnitType-SPSCommonClassBase-OU] AS ou1, ou1.Parent, ou1.Child = base.T(SPSCommonClassBase).OU)))";
				}

				// Only the row count matters; one offending license makes the whole batch invalid.
				DataTable dt = FragmentRequestBase.SimpleLoad(DataSchemaHelper.SPSAssetClassLicenseId, "ID", commonWhereExpression);
				if(dt.Rows.Count > 0)
				{
					valid = false;
				}
			}
			return valid;
		}

		/// <summary>
		/// Reads the software id, the unlimited flag and the available count from the deleted
		/// license's fragments, defaulting to Guid.Empty, false and 0, and forwards them to the
		/// overload that corrects the software totals.
		/// </summary>
		public void ProcessDeletedLicense(SPSObject license)
		{
			DataRow row = license["SPSAssetClassLicense"];

			Guid softwareID = ConvertHelper.ParseGuid(row["Software"], Guid.Empty);

			//Read license availability statistics from the license
			bool unlimited = ConvertHelper.ParseBool(license["SPSAssetClassLicenseState"]["CountInfinite"], false);
			int availableCount = ConvertHelper.ParseInt(license["SPSAssetClassLicenseState"]["AvailableCount"], 0);
			ProcessDeletedLicense(softwareID, unlimited, availableCount);
		}

		/// <summary>
		/// A limited license subtracts exactly what it contributed: availableCount 5 becomes
		/// UpdateLicenseCount(softwareId, -5). An unlimited license has no count to subtract, so
		/// the software's total is recalculated instead.
		/// </summary>
		public void ProcessDeletedLicense(Guid softwareId, bool unlimited, int availableCount)
		{
			if(!unlimited)
			{
				Software.Instance.UpdateLicenseCount(softwareId, (-1) * availableCount);
			}
			else
				Software.Instance.RecalculateLicenseCount(softwareId);
		}

		/// <summary>
		/// Builds the tree of licenses that use the given license as base: rows in
		/// SPSAssetClassLicenseBaseLicense whose BaseLicense is the license, followed to the
		/// license owning each row. The id is compared with lic.ID, the license fragment id. With
		/// recursive set, a common table expression walks further upgrades of each found license;
		/// otherwise one level is read. FillCollection then folds the flat rows into nested
		/// collections.
		/// </summary>
		public LicenseUpdateInfoCollection GetUpgradeLicenseHierarchy(Guid licenseObjId, bool recursive)
		{
			StringBuilder query = new StringBuilder();
			if(recursive)
			{
				// Anchor rows at recLevel 0 use left joins, so a license without upgrades still
				// yields a row with a null RelID, which FillCollection later skips.
				query.Append(@"WITH Licenses(ID, AID, RelID, recLevel) AS 
									(SELECT lic.ID as ID, 
											asoc.ID as AID, 
											updLic.ID as RelID,
												        0 AS recLevel
											from SPSAssetClassLicense lic
											Left join SPSAssetClassLicenseBaseLicense asoc on lic.ID = asoc.BaseLicense
											left join SPSAssetClassLicense updLic on asoc.[Expression-ObjectID] = updLic.[Expression-ObjectID] ");
				// Guid.Empty leaves the anchor unfiltered, so every license becomes a root of the
				// hierarchy.
				if(licenseObjId != Guid.Empty)
				{
					query.Append(@"WHERE lic.ID = @licID");
				}
				// The recursive step joins back on RelID, so each found upgrade license becomes
				// the next base; recLevel < 20 stops the walk at a fixed depth even if the
				// relations form a loop. RelSoftware is composed from manufacturer, name and
				// version, with ISNULL dropping a missing manufacturer or version: manufacturer M,
				// name S, version 2 gives 'M, S 2', and no manufacturer gives 'S 2'.
				query.Append(@" UNION ALL
											SELECT lic.ID as ID,
											        asoc.ID as AID, 
											     	updLic.ID as RelID, 
											     recLevel + 1 as recLevel
											from SPSAssetClassLicense lic
											inner join SPSAssetClassLicenseBaseLicense asoc on lic.ID = asoc.BaseLicense
											inner join SPSAssetClassLicense updLic on asoc.[Expression-ObjectID] = updLic.[Expression-ObjectID]
											inner JOIN Licenses l on lic.ID = l.RelID
											where recLevel < 20
										)
										SELECT DISTINCT
													   l.ID as ID, 
													   l.AID as AID,
													   lic.Type as LicenseType,
												       sft.Name as Software, 
													   lm.Name as LicenseModel,
													   lics.AvailableCount as AvaiableUsageRights,
													   base.ObjectID as ItemID,
													   base.name as LicenseName, 
													   baseOrder.ManufacturerOrderNumber as LicenseSKU, 
												       lic.PurchasedCount as LicensePurchasedCount,
													   asoc.[Count] as AssignedCount,
													   l.RelID as RelID,
												       updt.[Expression-ObjectID] as RelObjectID,
												       updComm.TypeID as RelTypeID,
												       ISNULL(spl.Name + ', ', '') + updsft.Name + ISNULL(' ' + updsft.Version, '') as RelSoftware,
													   updlm.Name as RelLicenseModel,
													   updLics.AvailableCount as RelAvaiableUsageRights,
													   updLics.CountInfinite as RelAvaiableUnlimited, 
												       updt.ObjectID as RelItemID,
												       updLic.Type as [RelType], 
												       updt.Name as RelName, 
												       updOrder.ManufacturerOrderNumber as RelSKU, 
													   updLic.PurchasedCount as RelPurchasedCount,
												       updLic.PurchasedCountInfinite as RelPurchasedCountInfinite,
												       l.recLevel AS recLevel
 										FROM Licenses l 
												left join SPSAssetClassLicense lic on lic.ID = l.ID 
												left join SPSAssetClassLicenseState lics on lic.[Expression-ObjectID] = lics.[Expression-ObjectID] 
												Left join SPSAssetClassLicenseBaseLicense asoc on l.AID = asoc.ID
												left join SPSSoftwareClassBase sft on sft.ID = lic.Software  
												left join LCMLicenseModelClassBase lm on lm.ID = lic.LicenseModel   
												left join SPSAssetClassLicense updLic on asoc.[Expression-ObjectID] = updLic.[Expression-ObjectID] 
												left join SPSAssetClassLicenseState updLics on updLic.[Expression-ObjectID] = updLics.[Expression-ObjectID] 
												left join SPSAssetClassBase base on base.[Expression-ObjectID] = lic.[Expression-ObjectID]
												left join SPSAssetClassOrder baseOrder on baseOrder.[Expression-ObjectID] = lic.[Expression-ObjectID] 
												left join SPSAssetClassBase updt on updt.[Expression-ObjectID] = updlic.[Expression-ObjectID]
												left join SPSSoftwareClassBase updsft on updsft.ID = updlic.Software
												left join SPSSupplierClassBase spl on spl.ID = updsft.Manufacturer
												left join LCMLicenseModelClassBase updlm on updlm.ID = updlic.LicenseModel
												left join SPSCommonClassBase updComm on updComm.[Expression-ObjectID] = updlic.[Expression-ObjectID]
												left join SPSAssetClassOrder updOrder on updOrder.[Expression-ObjectID] = lic.[Expression-ObjectID]");
			}
			else
			{
				// Single-level variant with the same columns; every row is at recLevel 0 and
				// becomes a root, and deeper levels in FillCollection only find rows whose ID
				// matches a related license within this same result.
				query.Append(@"SELECT lic.ID as ID, 
									   asoc.ID as AID,	
									   lic.Type as LicenseType,
								       sft.Name as Software, 
									   lm.Name as LicenseModel,
									   lics.AvailableCount as AvaiableUsageRights,
									   base.ObjectID as ItemID,
									   base.name as LicenseName, 
									   baseOrder.ManufacturerOrderNumber as LicenseSKU, 
								       lic.PurchasedCount as LicensePurchasedCount,
									   asoc.[Count] as AssignedCount,
									   updLic.ID as RelID,
								       updt.[Expression-ObjectID] as RelObjectID,
								       updComm.TypeID as RelTypeID,
								       updLic.Type as RelType,
								       updsft.Name as RelSoftware,
								       ISNULL(spl.Name + ', ', '') + updsft.Name + ISNULL(' ' + updsft.Version, '') as RelSoftware,
									   updlm.Name as RelLicenseModel,
									   updLics.AvailableCount as RelAvaiableUsageRights, 
									   updLics.CountInfinite as RelAvaiableUnlimited, 
								       updt.ObjectID as RelItemID,
								       updt.Name as RelName, 
								       updOrder.ManufacturerOrderNumber as RelSKU, 
									   updLic.PurchasedCount as RelPurchasedCount,
								       updLic.PurchasedCountInfinite as RelPurchasedCountInfinite,
								       0 AS recLevel
								from SPSAssetClassLicense lic
								left join SPSAssetClassLicenseState lics on lic.[Expression-ObjectID] = lics.[Expression-ObjectID] 
								Left join SPSAssetClassLicenseBaseLicense asoc on lic.ID = asoc.BaseLicense
								left join SPSSoftwareClassBase sft on sft.ID = lic.Software  
								left join LCMLicenseModelClassBase lm on lm.ID = lic.LicenseModel   
								left join SPSAssetClassLicense updLic on asoc.[Expression-ObjectID] = updLic.[Expression-ObjectID] 
								left join SPSAssetClassLicenseState updLics on updLic.[Expression-ObjectID] = updLics.[Expression-ObjectID] 
								left join SPSAssetClassBase base on base.[Expression-ObjectID] = lic.[Expression-ObjectID]
								left join SPSAssetClassOrder baseOrder on baseOrder.[Expression-ObjectID] = lic.[Expression-ObjectID] 
								left join SPSAssetClassBase updt on updt.[Expression-ObjectID] = updlic.[Expression-ObjectID]
								left join SPSSoftwareClassBase updsft on updsft.ID = updlic.Software
								left join SPSSupplierClassBase spl on spl.ID = updsft.Manufacturer
								left join LCMLicenseModelClassBase updlm on updlm.ID = updlic.LicenseModel
								left join SPSAssetClassOrder updOrder on updOrder.[Expression-ObjectID] = lic.[Expression-ObjectID] ");
				if(licenseObjId != Guid.Empty)
				{
					query.Append(@"WHERE lic.ID = @licID");
				}
			}

			DataSet ds = new DataSet();

			// The command timeout comes from a configuration setting, with 300 as the fallback
			// value.
			DirectDbCommand.FillDataSet(sqlCommand =>
			{
				sqlCommand.CommandTimeout = talnerex.SPS.Config.Provider.Settings.GetInt("talnerex.LicenseManager.Calculation-databaseCommandTimeout", 300);
				sqlCommand.CommandType = CommandType.Text;
				sqlCommand.CommandText = query.ToString();
				// The parameter is added under the same condition that appended the WHERE clause,
				// keeping the text and the parameters in step.
				if(licenseObjId != Guid.Empty)
				{
					sqlCommand.AddParameter("@licID", licenseObjId);
				}
			}, ds);

			bool exitRecursion = false;
			// Starts at level 0 with no parent id; FillCollection raises the level to 1 and reads
			// the recLevel = 0 rows as roots. exitRecursion is not checked here, so a truncated
			// tree is returned as is.
			LicenseUpdateInfoCollection licensesCollection = FillCollection(ds.Tables[0], System.Guid.Empty, 0, ref exitRecursion);

			return licensesCollection;
		}

		public LicenseUpdateInfoCollection GetBaseLicenseHierarchy(Guid licenseObjId, bool recursive)
		{
			StringBuilder query = new StringBuilder();
			if(recursive)
			{
				query.Append(@"WITH Licenses(ID, AID, RelID, recLevel) AS 
								  (SELECT lic.ID as ID,
								  asoc.ID as AID, 
								   baseLic.ID as RelID,
												0 AS recLevel
								   from SPSAssetClassLicense lic
								   left join SPSAssetClassLicenseBaseLicense asoc on lic.[Expression-ObjectID] = asoc.[Expression-ObjectID]
								   left join SPSAssetClassLicense baseLic on asoc.BaseLicense = baseLic.ID ");
				if(licenseObjId != Guid.Empty)
				{
					query.Append(@"WHERE lic.ID = @licID");
				}
				query.Append(@" UNION ALL
								SELECT lic.ID as ID,
									   asoc.ID as AID, 
									   baseLic.ID as RelID, 
									   recLevel + 1 as recLevel
								from SPSAssetClassLicense lic
								inner join SPSAssetClassLicenseBaseLicense asoc on lic.[Expression-ObjectID] = asoc.[Expression-ObjectID]
								inner join SPSAssetClassLicense baseLic on asoc.BaseLicense = baseLic.ID 
								inner JOIN Licenses l on lic.ID = l.RelID
								where recLevel < 20
							)
							SELECT DISTINCT
										   l.ID as ID, 
										   l.AID as AID,
										   lic.Type as LicenseType,
										   sft.Name as Software,
										   lm.Name as LicenseModel,
										   lics.AvailableCount as AvaiableUsageRights,
										   updt.ObjectID as ItemID,
										   updt.Name as LicenseName, 
										   updOrder.ManufacturerOrderNumber as LicenseSKU, 
										   lic.PurchasedCount as LicensePurchasedCount,
										   asoc.[Count] as AssignedCount,
										   l.RelID as RelID, 
										   baseLic.[Expression-ObjectID] as RelObjectID,
										   baseComm.[TypeID] as RelTypeID,   
										   baseLic.Type as [RelType],
										   ISNULL(spl.Name + ', ', '') + basesft.Name + ISNULL(' ' + basesft.Version, '') as RelSoftware,
										   baselm.Name as RelLicenseModel,
										   baseLics.AvailableCount as RelAvaiableUsageRights,  
										   baseLics.CountInfinite as RelAvaiableUnlimited, 
										   base.ObjectID as RelItemID, 
										   base.name as RelName,
										   baseOrder.ManufacturerOrderNumber as RelSKU, 
										   baseLic.PurchasedCount as RelPurchasedCount,
										   baseLic.PurchasedCountInfinite as RelPurchasedCountInfinite,
										   l.recLevel as recLevel
 
								FROM Licenses l 
									left join SPSAssetClassLicense lic on l.ID = lic.ID
									left join SPSAssetClassLicenseState lics on lic.[Expression-ObjectID] = lics.[Expression-ObjectID] 
									Left join SPSAssetClassLicenseBaseLicense asoc on l.AID = asoc.ID
									left join SPSSoftwareClassBase sft on sft.ID = lic.Software
									left join LCMLicenseModelClassBase lm on lm.ID = lic.LicenseModel   
									left join SPSAssetClassLicense baseLic on asoc.BaseLicense = baseLic.ID 
									left join SPSAssetClassLicenseState baseLics on baseLic.[Expression-ObjectID] = baseLics.[Expression-ObjectID] 
									left join SPSAssetClassBase base on base.[Expression-ObjectID] = baseLic.[Expression-ObjectID]
									left join SPSCommonClassBase baseComm on baseComm.[Expression-ObjectID] = baselic.[Expression-ObjectID]
									left join SPSAssetClassOrder baseOrder on baseOrder.[Expression-ObjectID] = baseLic.[Expression-ObjectID] 
									left join SPSAssetClassBase updt on updt.[Expression-ObjectID] = lic.[Expression-ObjectID]
									left join SPSSoftwareClassBase basesft on basesft.ID = baseLic.Software
									left join SPSSupplierClassBase spl on spl.ID = basesft.Manufacturer
									left join LCMLicenseModelClassBase baselm on baselm.ID = baseLic.LicenseModel
									left join SPSAssetClassOrder updOrder on updOrder.[Expression-ObjectID] = lic.[Expression-ObjectID]");
			}
			else
			{
				query.Append(@"SELECT lic.ID as ID, 
									   asoc.ID as AID,	
									   lic.Type as LicenseType,
									   sft.Name as Software,
									   lm.Name as LicenseModel,
									   lics.AvailableCount as AvaiableUsageRights, 
									   updt.ObjectID as ItemID,
									   updt.Name as LicenseName, 
									   updOrder.ManufacturerOrderNumber as LicenseSKU, 
									   lic.PurchasedCount as LicensePurchasedCount,
									   asoc.[Count] as AssignedCount,
									   baseLic.ID as RelID,
									   baseLic.[Expression-ObjectID] as RelObjectID,
									   baseComm.[TypeID] as RelTypeID,  
									   baseLic.Type as [RelType], 
									   ISNULL(spl.Name + ', ', '') + basesft.Name + ISNULL(' ' + basesft.Version, '') as RelSoftware,
									   baselm.Name as RelLicenseModel,
									   baseLics.AvailableCount as RelAvaiableUsageRights, 
									   baseLics.CountInfinite as RelAvaiableUnlimited,
									   base.ObjectID as RelItemID,
									   base.name as RelName,
									   baseOrder.ManufacturerOrderNumber as RelSKU, 
									   baseLic.PurchasedCount as RelPurchasedCount,
									   baseLic.PurchasedCountInfinite as RelPurchasedCountInfinite,
									   0 AS recLevel
								from SPSAssetClassLicense lic
								left join SPSAssetClassLicenseState lics on lic.[Expression-ObjectID] = lics.[Expression-ObjectID] 
								Left join SPSAssetClassLicenseBaseLicense asoc on lic.[Expression-ObjectID] = asoc.[Expression-ObjectID]
								left join SPSSoftwareClassBase sft on sft.ID = lic.Software  
								left join LCMLicenseModelClassBase lm on lm.ID = lic.LicenseModel   
								left join SPSAssetClassLicense baseLic on asoc.BaseLicense = baseLic.ID 
								left join SPSAssetClassLicenseState baseLics on baseLic.[Expression-ObjectID] = baseLics.[Expression-ObjectID] 
								left join SPSAssetClassBase base on base.[Expression-ObjectID] = baseLic.[Expression-ObjectID]
								left join SPSCommonClassBase baseComm on baseComm.[Expression-ObjectID] = baselic.[Expression-ObjectID]
								left join SPSAssetClassOrder baseOrder on baseOrder.[Expression-ObjectID] = baseLic.[Expression-ObjectID] 
								left join SPSSoftwareClassBase basesft on basesft.ID = baseLic.Software
								left join SPSSupplierClassBase spl on spl.ID = basesft.Manufacturer
								left join LCMLicenseModelClassBase baselm on baselm.ID = baseLic.LicenseModel
								left join SPSAssetClassBase updt on updt.[Expression-ObjectID] = lic.[Expression-ObjectID]
								left join SPSAssetClassOrder updOrder on updOrder.[Expression-ObjectID] = lic.[Expression-ObjectID] ");
				if(licenseObjId != Guid.Empty)
				{
					query.Append(@"WHERE lic.ID = @licID");
				}
			}

			DataSet ds = new DataSet();
			DirectDbCommand.FillDataSet(sqlCommand =>
			{
				sqlCommand.CommandTimeout = talnerex.SPS.Config.Provider.Settings.GetInt("talnerex.LicenseManager.Calculation-databaseCommandTimeout", 300);;
				sqlCommand.CommandType = CommandType.Text;
				sqlCommand.CommandText = query.ToString();
				if(licenseObjId != Guid.Empty)
				{
					sqlCommand.AddParameter("@licID", licenseObjId);
				}
			}, ds);

			bool exitRecursion = false;
			LicenseUpdateInfoCollection licensesCollection = FillCollection(ds.Tables[0], System.Guid.Empty, 0, ref exitRecursion);

			return licensesCollection;
		}

		/// <summary>
		/// Applies template data to the target license.
		/// </summary>
		[System.Diagnostics.CodeAnalysis.ExcludeFromCodeCoverage]
		internal void ApplyLISTemplateData(System.Guid licenseId, string sku, System.Guid softwareId, System.Guid licenseModelId, int licenseType, int language)
		{
			// Loads the whole license, overwrites SKU, software, license model, type and language,
			// and saves with Update; no process is registered and nothing is reactivated here.
			SPSObject license = ObjectBroker.GetObject(DataSchemaHelper.SPSAssetTypeLicenseId, licenseId);

			DataRow orderFragment = license["SPSAssetClassOrder"];
			DataRow licenseFragment = license["SPSAssetClassLicense"];

			orderFragment["ManufacturerOrderNumber"] = sku;
			licenseFragment["Software"] = softwareId;
			licenseFragment["LicenseModel"] = licenseModelId;
			licenseFragment["Type"] = licenseType;
			licenseFragment["Language"] = language;

			license.Update();
		}

		/// <summary>
		/// Recursively turns the flat hierarchy rows into nested collections. Level 1 takes the
		/// recLevel = 0 rows; each deeper level takes the rows whose ID equals the related license
		/// of the row above, so each call descends one relation. Every row with a related license
		/// adds a LicenseInfo for that license, with the relation id AID, the assigned count and
		/// the collection built for the next level. curLevel is a copy per call, while
		/// exitRecursion is shared by reference across the whole recursion.
		/// </summary>
		[System.Diagnostics.CodeAnalysis.ExcludeFromCodeCoverage]
		private LicenseUpdateInfoCollection FillCollection(DataTable tblPlain, Guid relID, int curLevel, ref bool exitRecursion)
		{
			LicenseUpdateInfoCollection collection = new LicenseUpdateInfoCollection();

			curLevel = curLevel + 1;

			DataRow[] rows;

			if(curLevel == 1)
			{
				rows = tblPlain.Select("recLevel = 0");
			}
			else
			{
				rows = tblPlain.Select(String.Format("ID = '{0}'", relID));
			}

			foreach(DataRow row in rows)
			{
				int assignedCount = ConvertHelper.ParseInt(row["AssignedCount"], 0);
				Guid itemRelID = ConvertHelper.ParseGuid(row["RelID"], Guid.Empty);
				Guid itemAID = ConvertHelper.ParseGuid(row["AID"], Guid.Empty);
				Guid relObjectID = ConvertHelper.ParseGuid(row["RelObjectID"], Guid.Empty);
				LicenseType relType = (LicenseType)ConvertHelper.ParseInt(row["RelType"], 0);
				int relPurchasedCount = ConvertHelper.ParseInt(row["RelPurchasedCount"], 0);
				bool relPurchasedCountInfinite = ConvertHelper.ParseBool(row["RelPurchasedCountInfinite"], false);
				string relName = ConvertHelper.ParseString(row["RelName"], "");
				string relSKU = ConvertHelper.ParseString(row["RelSKU"], "");
				Guid relTypeID = ConvertHelper.ParseGuid(row["RelTypeID"], Guid.Empty);
				string relSoftware = ConvertHelper.ParseString(row["RelSoftware"], string.Empty);
				string relLicenseModel = ConvertHelper.ParseString(row["RelLicenseModel"], string.Empty);
				int relAvaiableUsageRights = ConvertHelper.ParseInt(row["RelAvaiableUsageRights"], 0);
				bool relAvaiableUnlimited = ConvertHelper.ParseBool(row["RelAvaiableUnlimited"], false);
				string relItemID = ConvertHelper.ParseString(row["RelItemID"], "");

				LicenseInfo lic = new LicenseInfo(itemRelID, relObjectID, relTypeID, relType, relPurchasedCount, relPurchasedCountInfinite, relName, relSKU, relSoftware, relLicenseModel, relAvaiableUsageRights, relAvaiableUnlimited, assignedCount, relItemID);

				// Rows from the left joins with no relation carry a null RelID, parsed to
				// Guid.Empty, and add nothing; a license without relations therefore yields an
				// empty collection.
				if(itemRelID == Guid.Empty)
				{
					continue;
				}

				// Depth guard: on a chain deeper than 20 levels, the first related row at level 21
				// sets exitRecursion and stops that loop. Each caller still adds its child
				// collection and then breaks as well, so the remaining siblings on every level are
				// dropped while the partial tree unwinds.
				if(curLevel > 20)
				{
					exitRecursion = true;
					break;
				}

				LicenseUpdateInfoCollection licensesCollection = FillCollection(tblPlain, itemRelID, curLevel, ref exitRecursion);
				collection.Add(lic, itemAID, assignedCount, licensesCollection);

				if(exitRecursion)
				{
					break;
				}
			}

			return collection;
		}

		/// <summary>
		/// Starts post-processing of the deleted licenses left over from bulk deletions.
		/// </summary>
		public void StartPostProcessDeletedLicenses()
		{
			// Queues a recovery work item for deleted licenses on
			// BizLogicProcessManager.Instance's queue and returns without waiting for it.
			RecoveryObjectsManagerWorkItem recoveryItem = new talnerex.LicenseManager.BizLogic.Processing.WorkItems.RecoveryObjectsManagerWorkItem(RecoveryTarget.Licenses, RecoveryAction.RecoverDeletedObjects);
			BizLogicProcessManager.Instance.Queue.Add(recoveryItem);
		}

		/// <summary>
		/// Processes end of maintenance for the specified maintenance license. The input parameter specifies which data to use for
		/// the new license object.
		/// </summary>
		/// <param name="maintenanceLicenseId">Id of the maintenance license to be processed.</param>
		/// <param name="data">Additional data for further processing. Indicates: 
		/// 1) What to do with the available usage rights from the maintenance license. Options are:
		///		a) Convert remaining usage rights to the specified software with the specified license type.
		///		b) Create a new maintenance license for the same software with the same license model where
		///			the purchased count of the new license are set to the remaining usage rights of the maintenance license.
		///		c) Combination of a and b.
		///	2) New validity for the maintenance/new license.
		/// </param>
		public void ProcessEndOfMaintenanceLicense(Guid maintenanceLicenseId, EndOfMaintenanceLicenseInfo data)
		{
			// GetLicense matches [ID], the license fragment id, and loads only the fragments the
			// renewal and conversion copies need. When nothing matches it returns null, and the
			// next line throws before any process is registered.
			SPSObject maintenanceLicense = GetLicense(string.Format("[ID] = '{0}'", maintenanceLicenseId));
			Guid objId = ConvertHelper.ParseGuid(maintenanceLicense["SPSAssetClassLicense"]["Expression-ObjectID"]);

			// Registered outside the try so the catch can unregister it; activation at the end is
			// reached only when the transaction scope completed without an exception.
			Guid processId = ProcessSessionManager.RegisterProcess();
			try
			{
				using(ProcessContext context = ProcessManager.Instance.CreateContext("Process End of Maintenance License", ProcessHelper.EndOfMaintenanceLicense, objId))
				{
					using(SPSTransactionScope ts = context.CreateTransactionScope())
					{
						// Sets the state row whose ID equals maintenanceLicenseId to Active with
						// reason ASSIGNMENTID_OK under the new process, with removal of the
						// process's assignments chained to it. Execute is called on the command
						// directly, inside the transaction scope.
						UpdateQueryCommand companyCommand = new UpdateQueryCommand(
							SPSDataEngineSchemaReader.ClassGetIDFromName("SPSAssetClassLicenseState"),
							"State, Reason, SourceProcess",
							string.Format("{0} AS State, {1} AS Reason, @Process AS SourceProcess",
							(int) LicenseState.Active, (int) LicenseStateReason.ASSIGNMENTID_OK),
							"[ID] = @ID");

						companyCommand.AsqlParameters.Add("@Process", processId);
						companyCommand.AsqlParameters.Add("@ID", maintenanceLicenseId);

						companyCommand.Add(UnAssignmentLicenseManager.Instance.RemoveAllAssignments(processId));

						companyCommand.Execute();

						// Get the assigned count to get the remaining usage rights.
						int purchasedCount = ConvertHelper.ParseInt(maintenanceLicense["SPSAssetClassLicense"]["PurchasedCount"], -1);

						// Assigned rights are the sum of Count times Factor over every relation
						// row that uses the maintenance license as base, rounded with Math.Round's
						// default to-even rule. Example: rows 3 x 1 and 3 x 0.5 give 4.5, rounded
						// to 4; with 10 purchased, 6 rights remain.
						int assignedCount = (int)Math.Round(ConvertHelper.ParseDecimal(DataLayerHelper.GetValue("SPSAssetClassLicenseBaseLicense",
							"SUM(ISNULL([Count], 0) * Factor)",
							string.Format("BaseLicense = '{0}'", maintenanceLicenseId)), decimal.Zero));

						int remainingUsageRights = purchasedCount - assignedCount;
						// Only the three listed actions create licenses; any other value still
						// resets the maintenance license and activates the process.
						if(data.Action == EndOfMaintenanceLicenseOptions.ConvertToOtherSoftware)
						{
							CreateConversionLicense(maintenanceLicense, data, remainingUsageRights, false, processId);
						}
						else if(data.Action == EndOfMaintenanceLicenseOptions.CreateMaintenanceRenewal)
						{
							CreateMaintenanceRenewalLicense(maintenanceLicense, data, remainingUsageRights, false, processId);
						}
						else if(data.Action == EndOfMaintenanceLicenseOptions.ConvertToOtherSoftwareAndCreateMaintenanceRenewal)
						{
							// With both actions updateCount is true: the conversion keeps the
							// remaining rights minus UsageRights and the renewal gets UsageRights.
							// Example: 6 remaining and UsageRights 4 give a conversion of 2 and a
							// renewal of 4, when not unlimited.
							CreateConversionLicense(maintenanceLicense, data, remainingUsageRights, true, processId);
							CreateMaintenanceRenewalLicense(maintenanceLicense, data, remainingUsageRights, true, processId);
						}
						// Complete is the last step; if a creation throws, the scope is disposed
						// without it.
						ts.Complete();
					}
				}
			}
			catch(Exception)
			{
				// Releases the process id when anything inside fails and rethrows, so no
				// activation is attempted.
				ProcessSessionManager.UnregisterProcess(processId);
				throw;
			}

			// Activation runs after the context and transaction scope are disposed, for licenses
			// and demands tagged with processId.
			BizlogicProcessManager.ActivateObjectWithinProcess(new LicenseActivationDescriptor(processId),
				new DemandActivationDescriptor(processId));
		}

		/// <summary>
		/// Creates the renewal license as a copy of the maintenance license without its demand
		/// assignments and base license rows, applies the values from data, zeroes its statistics,
		/// links it to the maintenance license through one new base license row and copies the
		/// hardware restrictions. The copy is stamped with processId, the id
		/// ProcessEndOfMaintenanceLicense activates after the transaction.
		/// </summary>
		[System.Diagnostics.CodeAnalysis.ExcludeFromCodeCoverage]
		private void CreateMaintenanceRenewalLicense(SPSObject baseLicenseObj, EndOfMaintenanceLicenseInfo data, int availableCount, bool updateCount, Guid processId)
		{
			SPSObject licenseObj = DataLayerHelper.CopyObject(baseLicenseObj, new string[] { "LCMLicenseDemandClassLicenseAssignment", "SPSAssetClassLicenseBaseLicense" });

			DataRow licenseFragment = licenseObj["SPSAssetClassLicense"];
			DataRow licenseStateFragment = licenseObj["SPSAssetClassLicenseState"];
			DataRow baseFragment = licenseObj["SPSAssetClassBase"];
			DataRow orderFragment = licenseObj["SPSAssetClassOrder"];
			DataRow maintenanceFragment = licenseObj["SPSAssetClassLicenseMaintenance"];

			Guid baseLicenseId = ConvertHelper.ParseGuid(baseLicenseObj["SPSAssetClassLicense"]["ID"]);

			licenseFragment["Type"] = data.LicenseType;
			DataLayerHelper.SetField(licenseFragment, "LicenseModel", data.LicenseModel);
			DataLayerHelper.SetField(licenseFragment, "Software", data.RenewalSoftware);
			DataLayerHelper.SetField(orderFragment, "ManufacturerOrderNumber", data.SKU);
			DataLayerHelper.SetField(baseFragment, "Supplier", data.Supplier);
			DataLayerHelper.SetField(baseFragment, "Name", data.Description);
			DataLayerHelper.SetField(baseFragment, "PurchaseContract", data.Contract);
			DataLayerHelper.SetField(orderFragment, "OrderNumber", data.OrderNumber);
			DataLayerHelper.SetField(orderFragment, "InvoiceNumber", data.InvoiceNumber);
			DataLayerHelper.SetField(orderFragment, "InvoiceDate", data.InvoiceDate);
			DataLayerHelper.SetField(orderFragment, "OrderDate", data.OrderDate);
			DataLayerHelper.SetField(maintenanceFragment, "ValidUntil", data.ExpirationDate);
			maintenanceFragment["SendExpirationMail"] = data.SendExpirationReminder;
			DataLayerHelper.SetField(maintenanceFragment, "ExpirationMailRecipient", data.ExpirationReminderTo);
			// The reminder day count is written only when reminders are on; otherwise the value
			// copied from the maintenance license stays.
			if(data.SendExpirationReminder)
			{
				maintenanceFragment["MailNumberOfDaysBeforeExpiration"] = data.ExpirationDays;
			}
			if(data.ContractItem != Guid.Empty)
			{
				licenseObj.Related["SPSAssetClassBase", "ContractItems"].AddRef(data.ContractItem);
			}
			// -1 keeps the language copied from the maintenance license.
			if (data.Language != -1)
			{
				licenseFragment["Language"] = data.Language;
			}
			// The copied statistics are cleared rather than carried over from the maintenance
			// license.
			licenseStateFragment["FreeCount"] = 0;
			licenseStateFragment["AvailableCount"] = 0;
			licenseStateFragment["CountInfinite"] = false;

			// Count for the new base license row: -1 when data.IsUnlimited, otherwise the
			// remaining rights; with updateCount it becomes data.UsageRights and is also written
			// as PurchasedCount, while without updateCount PurchasedCount keeps the copied value.
			// Example: 6 remaining, UsageRights 4 and updateCount true give 4.
			int availableCountValue = data.IsUnlimited ? -1 : availableCount;
			if (updateCount && !data.IsUnlimited)
			{
				availableCountValue = data.UsageRights;
				licenseFragment["PurchasedCount"] = availableCountValue;
			}
			licenseStateFragment["State"] = (int)LicenseState.Active;
			licenseStateFragment["Reason"] = (int)LicenseStateReason.UNVALIDATED;
			licenseStateFragment["SourceProcess"] = processId;

			// The new license uses the maintenance license as its base for availableCountValue
			// rights; -1 is stored as is for unlimited licenses.
			DataRow baseLicenseFragment = licenseObj.CreateFragment("SPSAssetClassLicenseBaseLicense");
			baseLicenseFragment["Count"] = availableCountValue;
			baseLicenseFragment["BaseLicense"] = baseLicenseId;
			licenseObj.AddFragment("SPSAssetClassLicenseBaseLicense", baseLicenseFragment);

			// Hardware restrictions:
			ArrayList hardwareRestriction = baseLicenseObj.Related["SPSAssetClassLicense", "RestrictedOnDevices"].GetRef();
			foreach(Guid item in hardwareRestriction)
			{
				licenseObj.Related["SPSAssetClassLicense", "RestrictedOnDevices"].AddRef(item);
			}
			licenseObj.Update();
		}

		/// <summary>
		/// Creates the conversion license like the renewal copy, but as a BaseOrSingle license for
		/// data.ConversionSoftware, keeping every other copied field. Its state Count is set to
		/// DBNull and the other statistics to zero, and it is linked to the maintenance license
		/// through one new base license row.
		/// </summary>
		private void CreateConversionLicense(SPSObject baseLicenseObj, EndOfMaintenanceLicenseInfo data, int availableCount, bool updateCount, Guid processId)
		{
			SPSObject licenseObj = DataLayerHelper.CopyObject(baseLicenseObj, new string[] { "LCMLicenseDemandClassLicenseAssignment", "SPSAssetClassLicenseBaseLicense" });

			DataRow licenseFragment = licenseObj["SPSAssetClassLicense"];
			DataRow licenseStateFragment = licenseObj["SPSAssetClassLicenseState"];

			Guid baseLicenseId = ConvertHelper.ParseGuid(baseLicenseObj["SPSAssetClassLicense"]["ID"]);

			licenseFragment["Type"] = LicenseType.BaseOrSingle;
			licenseFragment["Software"] = data.ConversionSoftware;
			licenseStateFragment["Count"] = DBNull.Value;
			licenseStateFragment["FreeCount"] = 0;
			licenseStateFragment["AvailableCount"] = 0;
			licenseStateFragment["CountInfinite"] = false;
			// Unlimited gives -1 and leaves PurchasedCount as copied. Otherwise PurchasedCount
			// becomes the remaining rights, minus data.UsageRights when updateCount is set; the
			// result is not clamped, so 6 remaining and UsageRights 8 give -2.
			int availableCountValue = data.IsUnlimited ? -1 : availableCount;
			if (!data.IsUnlimited)
			{
				if (updateCount) availableCountValue -= data.UsageRights;
				licenseFragment["PurchasedCount"] = availableCountValue;
			}
			licenseStateFragment["State"] = (int)LicenseState.Active;
			licenseStateFragment["Reason"] = (int)LicenseStateReason.UNVALIDATED;
			licenseStateFragment["SourceProcess"] = processId;

			DataRow baseLicenseFragment = licenseObj.CreateFragment("SPSAssetClassLicenseBaseLicense");
			baseLicenseFragment["Count"] = availableCountValue;
			baseLicenseFragment["BaseLicense"] = baseLicenseId;
			licenseObj.AddFragment("SPSAssetClassLicenseBaseLicense", baseLicenseFragment);

			// Hardware restrictions:
			ArrayList hardwareRestriction = baseLicenseObj.Related["SPSAssetClassLicense", "RestrictedOnDevices"].GetRef();
			foreach(Guid item in hardwareRestriction)
			{
				licenseObj.Related["SPSAssetClassLicense", "RestrictedOnDevices"].AddRef(item);
			}
			licenseObj.Update();
		}
		

		/// <summary>
		/// Reads the Availability attribute of the related license fragment and casts the parsed
		/// integer to LicenseAvailabilityState.
		/// </summary>
		public LicenseAvailabilityState GetLicenseAvailabilityState(Guid licenseObjId)
		{
			LicenseAvailabilityState state = (LicenseAvailabilityState) ConvertHelper.ParseInt(
				ObjectReader.GetValue(DataSchemaHelper.SPSAssetTypeLicenseId, licenseObjId, "RelatedSPSAssetClassLicense.Availability"));
			return state;
		}

		/// <summary>
		/// Guid.Empty as licenseId means no license is excluded from the results.
		/// </summary>
		public virtual LisLicenseCatalogItemInfoCollection LookupLicense(string sku, Guid ou)
		{
			return LookupLicense(sku, ou, Guid.Empty);
		}

		/// <summary>
		/// Looks up the license / license item in the Marketplace and offers (if available) by the supplied Ordernumber.
		/// </summary>
		/// <param name="sku">The sku of the license for which to look up</param>
		/// <param name="ou">The ou of the current user, used for filtering the returned items.</param>
		/// <param name="licenseId">A license to exclude from the results.</param>
		/// <returns></returns>
		public virtual LisLicenseCatalogItemInfoCollection LookupLicense(string sku, Guid ou, Guid licenseId)
		{
			// Searches two sources in turn, catalog items first and then existing licenses, into
			// one collection. Both queries match the SKU as a prefix and keep only software
			// belonging to ou or to the global org unit.
			LisLicenseCatalogItemInfoCollection items = new LisLicenseCatalogItemInfoCollection();

			FragmentRequestBase list = new FragmentRequestBase("LISLicenseCatalogItemClassBase",
				ColumnSelectOption.NoneFragment,
				@"
					[Expression-ObjectID] as ObjId, Name AS ItemName, Language, LicenseModel, Type, Type.NoLicense AS IsNoLicense,
					SoftwareTemplate.Software.ID AS SoftwareID,	
					SoftwareTemplate.ID AS SoftwareProduct,                    	                    	    				    
					SoftwareTemplate.Name AS SoftwareProductName,
					SoftwareTemplate.Publisher.ID AS ManufacturerID,
					SoftwareTemplate.Software.T(SPSCommonClassBase).OU AS SoftwareTenant,
					SKU");
			// Obsolete catalog items are excluded; the SKU passes through EncodeDbString before it
			// goes into the LIKE prefix pattern, so 'AB' matches 'AB123'.
			list.Where = string.Format("Obsolete = 0 AND SKU Like N'{0}%' AND SoftwareTemplate.Software.T(SPSCommonClassBase).OU IN ('{1}', '{2}')", ConvertHelper.EncodeDbString(sku), ou, LicenseTransfer.GlobalOrgUnitID);
			list.SuppressSecurityColumns = true;
			list.SuppressTypeIDHelperColumn = true;
			list.Load();

			if (list.DataSet.Tables[list.SelectTableName].Rows.Count > 0)
			{
				FillLicenseLookupData(items, list, ou, DataSource.LicenseItem);
			}

            list = new FragmentRequestBase("SPSAssetClassLicense",
				ColumnSelectOption.NoneFragment,
				@"
				[Expression-ObjectID] as ObjId, 
				T(SPSAssetClassBase).Name AS ItemName, Language, LicenseModel, Type, Type.NoLicense AS IsNoLicense,
				Software.ID AS SoftwareID,	
				Software.Template.ID AS SoftwareProduct,                    	                    	    				    
				Software.Name AS SoftwareProductName,
				T(SPSAssetClassBase).Supplier.ID AS ManufacturerID,
				Software.T(SPSCommonClassBase).OU AS SoftwareTenant,
				T(SPSAssetClassOrder).ManufacturerOrderNumber AS SKU");
			// Licenses without software are skipped, and a non-empty licenseId is excluded by
			// comparing it with ID, the license fragment id.
			list.Where = string.Format("Software IS NOT NULL AND T(SPSAssetClassOrder).ManufacturerOrderNumber Like N'{0}%' AND Software.T(SPSCommonClassBase).OU IN ('{1}', '{2}') {3}", 
				ConvertHelper.EncodeDbString(sku), ou, LicenseTransfer.GlobalOrgUnitID, licenseId != Guid.Empty ? string.Format("AND ID <> '{0}'", licenseId) : string.Empty);
			list.SuppressSecurityColumns = true;
			list.SuppressTypeIDHelperColumn = true;
			list.Load();

			if (list.DataSet.Tables[list.SelectTableName].Rows.Count > 0)
			{
				FillLicenseLookupData(items, list, ou, DataSource.License);
			}

			// An empty result is returned as null, not as an empty collection, so callers must
			// test for null.
			if (items.Count == 0) items = null;

			return items;
		}

		/// <summary>
		/// Adds the loaded rows to items, preferring the caller's tenant: rows whose software
		/// belongs to ou are used, and only if there are none are the global rows used. Example:
		/// one row for ou and two global rows add just the first.
		/// </summary>
		private static void FillLicenseLookupData(
			LisLicenseCatalogItemInfoCollection items, 
			FragmentRequestBase list, Guid ou,
			DataSource dataSource)
		{
			DataTable tbl = list.DataSet.Tables[list.SelectTableName];
			DataRow[] rows = tbl.Select(string.Format("SoftwareTenant = '{0}'", ou));
			if (rows.Length == 0)
			{
				rows = tbl.Select(string.Format("SoftwareTenant = '{0}'", LicenseTransfer.GlobalOrgUnitID));
			}
			foreach (DataRow row in rows)
			{
				Guid softwareProduct = ConvertHelper.ParseGuid(row["SoftwareID"], Guid.Empty);
				Guid objId = ConvertHelper.ParseGuid(row["ObjId"], Guid.Empty);

				// Rows for which items.Contains(objId) is true are skipped, so a row repeated
				// within a load is added once.
				if (items.Contains(objId))
				{
					continue;
				}
				LisLicenseCatalogItemInfo item = new LisLicenseCatalogItemInfo()
				{
					ItemId = objId, 
					LicenseName = ConvertHelper.ParseString(row["ItemName"], string.Empty), 
					SoftwareId = softwareProduct,
					Language = ConvertHelper.ParseInt(row["Language"], 0),
					LicenseModelId = ConvertHelper.ParseGuid(row["LicenseModel"], Guid.Empty), 
					SoftwareName = ConvertHelper.ParseString(row["SoftwareProductName"], string.Empty),
					SoftwareTemplateId = ConvertHelper.ParseGuid(row["SoftwareProduct"], Guid.Empty), 
					LicenseType = ConvertHelper.ParseInt(row["Type"], 0),
					IsNoLicense = ConvertHelper.ParseBool(row["IsNoLicense"], false), 
					SKU = ConvertHelper.ParseString(row["SKU"], string.Empty),
					DataSource = dataSource
				};
				items.Add(item);
			}
		}

		/// <summary>
		/// Reset all restricted licenses if their hardware target assets are retired and
		/// must be processed for assets or environment marked as retired.
		/// </summary>
		/// <param name="targetObjIds"></param>
		public void ResetRestrictedLicensesForSpecifiedTargets(System.Guid[] targetObjIds = null)
		{
			// Four commands run as one chain. This one fills AssetState from the common State for
			// demand entities still at 0 that are not used in a cost center, location, org unit or
			// user type; the direct SQL then moves restricted licenses into the process;
			// assignment removal for the process follows; demandCommand finally copies the current
			// State into AssetState.
			UpdateQueryCommand companyCommand = new UpdateQueryCommand(DataSchemaHelper.LCMDemandEntityClassBaseId,
				"AssetState", "T(SPSCommonClassBase).State AS AssetState",
				"AssetState = 0 AND UsedInTypeSPSCostCenterType IS NULL AND UsedInTypeSPSLocationType IS NULL AND UsedInTypeSPSOrgUnitType IS NULL AND UsedInTypeSPSUserType IS NULL");
			string idCondition = string.Empty;
			string whereExpression = " UsedInTypeSPSCostCenterType IS NULL AND UsedInTypeSPSLocationType IS NULL AND UsedInTypeSPSOrgUnitType IS NULL AND UsedInTypeSPSUserType IS NULL";

			// With targets given, only restrictions on those entities count for the license
			// selection, and the demand update is limited to them without the used-in filters;
			// null or empty means every entity.
			if(targetObjIds != null && targetObjIds.Length > 0)
			{
				idCondition = " AND " + DataLayerHelper.BuildInCondition("t.[Expression-ObjectID]", targetObjIds);
				whereExpression = " [Expression-ObjectID] IN (@targetObjIds)";
			}

			// A license qualifies when its state value is above the Active value and it is
			// restricted on a demand entity whose common State differs from the stored AssetState.
			// demandCommand overwrites that stored value afterwards, so the state SQL has to run
			// before it, which the order of the Add calls below gives.
			string where = String.Format(@"(s.State > {0})
							 AND EXISTS (SELECT '' FROM [SchemaRelation-SPSAssetClassLicense2LCMDemandEntityClassBase] sr with(nolock) 
										INNER JOIN LCMDemandEntityClassBase t with(nolock) ON sr.Licenses = t.ID
										INNER JOIN SPSCommonClassBase c with(nolock) ON c.[Expression-ObjectID] = t.[Expression-ObjectID]
										WHERE l.ID = sr.RestrictedOnDevices AND c.[State] <> t.AssetState {1})",
										(int)LicenseState.Active,
										idCondition);

			// Registered before the try so the catch can unregister it; the id ties the updated
			// licenses to the activation at the end.
			Guid processId0 = ProcessSessionManager.RegisterProcess();
			string sql = @"UPDATE s
							SET SourceProcess = @SourceProcess, [State] = @state, Reason= @reason
							FROM SPSAssetClassLicenseState s
							INNER JOIN SPSAssetClassLicense l ON s.[Expression-ObjectID] = l.[Expression-ObjectID]
							WHERE " + where;

			// Copies the current state into AssetState wherever they differ, so a later call
			// reacts only to state changes made after this one.
			UpdateQueryCommand demandCommand = new UpdateQueryCommand(DataSchemaHelper.LCMDemandEntityClassBaseId,
				"AssetState", "T(SPSCommonClassBase).State AS AssetState", "AssetState <> T(SPSCommonClassBase).State AND " + whereExpression);

			if (targetObjIds != null && targetObjIds.Length > 0)
			{
				demandCommand.AsqlParameters.Add("@targetObjIds", targetObjIds); 
			}

			try
			{
				DirectDbCommand stateCommand = new DirectDbCommand(command =>
					{
						command.AddParameter("@SourceProcess", processId0);
						command.AddParameter("@state", LicenseState.Active);
						command.AddParameter("@reason", LicenseStateReason.UNVALIDATED);
						command.CommandText = sql;
					});

                companyCommand.Add(stateCommand);
				companyCommand.Add(UnAssignmentLicenseManager.Instance.RemoveAllAssignments(processId0));
				companyCommand.Add(demandCommand);

				DataLayerHelper.ExecuteCommand(companyCommand);
			}
			catch
			{
				ProcessSessionManager.UnregisterProcess(processId0);
				throw;
			}

			BizlogicProcessManager.ActivateObjectWithinProcess(new DemandActivationDescriptor(processId0), new LicenseActivationDescriptor(processId0));
		}

		/// <summary>
		/// Loads the license with ObjectRequest and validates it with every check enabled.
		/// </summary>
		[System.Diagnostics.CodeAnalysis.ExcludeFromCodeCoverage]
		public virtual LicenseValidationResult Validate(Guid licenseObjId)
		{
			SPSObject license = ObjectRequest.GetSPSObject(DataSchemaHelper.SPSAssetTypeLicenseId, licenseObjId);
			return this.Validate(license, LicenseValidationOption.ValidateAll);
		}

		/// <summary>
		/// Validates the license with the specified options.
		/// </summary>
		/// <param name="licenseObjId"></param>
		/// <param name="options"></param>
		public virtual LicenseValidationResult Validate(Guid licenseObjId, LicenseValidationOption options)
		{
			SPSObject license = ObjectRequest.GetSPSObject(DataSchemaHelper.SPSAssetTypeLicenseId, licenseObjId);
			return this.Validate(license, options);
		}

		/// <summary>
		/// Validates with every check, then reports the license's values through status: validation
		/// result and details, Count, CountInfinite and AvailableCount, read from the same object
		/// after Validate has updated it, plus one BaseLicenseAssignment per base license relation
		/// keyed by the relation's ID.
		/// </summary>
		internal virtual LicenseValidationResult Validate(Guid licenseObjId, out LicenseValidationStatus status)
		{
			SPSObject license = ObjectRequest.GetSPSObject(DataSchemaHelper.SPSAssetTypeLicenseId, licenseObjId);
			LicenseValidationResult result = this.Validate(license, LicenseValidationOption.ValidateAll);

			DataRow licFrag = license["SPSAssetClassLicense"];
			DataRow stateFrag = license["SPSAssetClassLicenseState"];
			status = new LicenseValidationStatus((LicenseValidationResult)ConvertHelper.ParseInt(licFrag["ValidationResult"], (int)LicenseValidationResult.NotValidated),
				(LicenseValidationDetails)ConvertHelper.ParseInt(licFrag["ValidationDetails"], (int)LicenseValidationDetails.EmptyValidationDetails),
				ConvertHelper.ParseInt(stateFrag["Count"], 0),
				ConvertHelper.ParseBool(stateFrag["CountInfinite"], false),
				ConvertHelper.ParseInt(stateFrag["AvailableCount"], 0));

			// Base relations are read from the database by the license's object id, not from the
			// loaded object.
			DataRowCollection baseLicenses = this.GetBaseLicenses(license.ObjectID);
			foreach (DataRow relRow in baseLicenses)
			{
				Guid id = ConvertHelper.ParseGuid(relRow["ID"]);
				int assignedCount = ConvertHelper.ParseInt(relRow["AssignedCount"], 0);
				Guid baseId = ConvertHelper.ParseGuid(relRow["BaseLicense"], Guid.Empty);
				status.BaseLicenses.Add(id, new BaseLicenseAssignment(baseId, assignedCount));
			}

			return result;
		}

		/// <summary>
		/// Validates a loaded license and returns the ValidationResult stored on it, or
		/// NotValidated for an empty object, which is only logged. The unlimited flag is read
		/// before and after LicenseValidation so UpdateLicenseStatistics can tell whether to adjust
		/// the software total by a count difference or by the flag.
		/// </summary>
		public virtual LicenseValidationResult Validate(SPSObject license, LicenseValidationOption options)
		{
			LicenseValidationResult result = LicenseValidationResult.NotValidated;
			if (!DataLayerHelper.IsObjectEmpty(license))
			{ 
				bool oldUnlimited = ConvertHelper.ParseBool(license["SPSAssetClassLicenseState"]["CountInfinite"], false);

				LicenseValidation.ValidateLicense(license, options);

				bool unlimitedChanged = oldUnlimited != ConvertHelper.ParseBool(license["SPSAssetClassLicenseState"]["CountInfinite"], false);

				DataRow licenseFragment = license["SPSAssetClassLicense"];
				result = (LicenseValidationResult)ConvertHelper.ParseInt(licenseFragment["ValidationResult"], (int)LicenseValidationResult.NotValidated);

				UpdateLicenseStatistics(license, unlimitedChanged);
			}
			else
			{
				LogHelper.LogDebug("Attempt to validate deleted license");
			}

			return result;
		}

		/// <summary>
		/// Applies an object change to a license. A license that is not Active is reinitialized
		/// when forced or when IsReinitRequired finds a relevant change; an Active license never
		/// is. Base license changes are handled first and yield their own process id, type,
		/// purchase and software side effects follow, reservations are processed only without
		/// reinitialization, then ActivateLicense runs and finally the base license process is
		/// activated.
		/// </summary>
		public void ApplyChanges(ObjectChanges changes, bool forceReInit)
		{
			Guid licenseId = changes.ObjectID;
			Guid baseProcessId = Guid.Empty;

			// The state is read before any command below changes it; a missing value counts as
			// Active, which rules out reinitialization.
			LicenseState originalState = (LicenseState)ConvertHelper.ParseInt(ObjectReader.GetValue(DataSchemaHelper.SPSAssetTypeLicenseId, licenseId, "RelatedSPSAssetClassLicenseState.State"), (int)LicenseState.Active);

			bool reInit = (originalState != LicenseState.Active && (forceReInit || IsReinitRequired(changes)));

			if(changes.MultiFragments.ContainsKey("SPSAssetClassLicenseBaseLicense"))
			{
				baseProcessId = ApplyBaseLicenseChanges(changes);
			}

			if(changes.Classes.ContainsKey("SPSAssetClassLicense"))
			{
				ClassChanges cc = changes.Classes["SPSAssetClassLicense"];
				// A new type that does not need a base license drops all base relations of the
				// license. Because of the else, a PurchasedCountInfinite change is looked at only
				// when Type did not change.
				if (cc.Changes.ContainsKey("Type"))
				{
					LicenseType newType = (LicenseType)cc.Changes["Type"].NewValue;
					LicenseTypeDetails newDetails = GetLicenseTypeDetails(newType);
					if (!newDetails.NeedsBaseLicense)
					{
						RemoveBaseLicenseRelations(licenseId);
					}
				}
				else if (cc.Changes.ContainsKey("PurchasedCountInfinite"))
				{
					// Turning unlimited purchase off (new value 0) detaches the licenses that use
					// this license as their base.
					int value = (int)cc.Changes["PurchasedCountInfinite"].NewValue;
					if (value == 0)
					{
						RemoveParentLicenseRelations(licenseId);
					}
				}

				// A software change clears the downgrade counts tied to this license through
				// ClearDowngradeStatistics and recalculates the old software's license count.
				if (cc.Changes.ContainsKey("Software"))
				{
					Guid originalSoftwareId = ConvertHelper.ParseGuid(cc.Changes["Software"].OldValue, Guid.Empty);
					this.ClearDowngradeStatistics(licenseId, originalSoftwareId);
					Software.Instance.RecalculateLicenseCount(originalSoftwareId);
				}
			}

			// Reservation changes are applied only on the non-reinit path; with reinit,
			// ActivateLicense instead removes all of the license's assignments and its
			// reservations without ValidForTarget.
			if(!reInit && changes.MultiFragments.ContainsKey("SPSAssetClassLicenseExclusiveUsage"))
			{
				ApplyReservationChanges(changes, originalState);
			}

			this.ActivateLicense(licenseId, originalState, reInit);

			// Whenever base license rows changed, ApplyBaseLicenseChanges returned a process id;
			// its licenses and demands are activated after the target license itself.
			if(baseProcessId != Guid.Empty)
			{
				BizlogicProcessManager.ActivateObjectWithinProcess(new LicenseActivationDescriptor(baseProcessId), new DemandActivationDescriptor(baseProcessId));
			}
		}

		public void ApplyChangesAsync(ObjectChanges changes, bool forceReinit)
		{
			BizLogicProcessManager.Instance.Queue.Add(new ApplyLicenseChangesWorkItem(changes, forceReinit));
		}

		/// <summary>
		/// Translates a license pool change into per-license changes. Licenses are collected
		/// without duplicates: all licenses of the pool when its OU, location or cost center scope
		/// or a full-hierarchy flag changed, plus every license added to or removed from the pool.
		/// Each is queued through ApplyChangesAsync with a synthetic LicensePool change and
		/// forceReInit true, so each license not in the Active state is reinitialized.
		/// </summary>
		public void ApplyLicensePoolChanges(ObjectChanges changes)
		{
			List<Guid> licenseObjIds = new List<Guid>();
			// An unchanged object or a change without the pool class does nothing.
			if(!changes.HasChanged)
			{
				return;
			}

			if(!changes.Classes.ContainsKey("LCMLicensePoolClassBase"))
			{
				return;
			}

			ClassChanges poolChanges = changes.Classes["LCMLicensePoolClassBase"];
			if(poolChanges.Relations.ContainsKey("OUs") 
				|| poolChanges.Relations.ContainsKey("Locations") 
				|| poolChanges.Relations.ContainsKey("CostCenters") 
				|| poolChanges.Changes.ContainsKey("FullHierarchyLocation") || poolChanges.Changes.ContainsKey("FullHierarchyOU"))
			{
				DataRowCollection licenseObjIdRows = DataLayerHelper.GetValuesCollection("SPSAssetClassLicense", "[Expression-ObjectID] as ObjId",
					string.Format("LicensePool = '{0}'", poolChanges.FragmentID));

				foreach(DataRow row in licenseObjIdRows)
				{
					Guid licenseObjId = ConvertHelper.ParseGuid(row["ObjId"]);
					if(!licenseObjIds.Contains(licenseObjId))
					{
						licenseObjIds.Add(licenseObjId);
					}
				}
			}

			// Relation ids are fragment ids; each is resolved to the license's object id before it
			// is added.
			if(poolChanges.Relations.ContainsKey("Licenses"))
			{
				RelationsChanges licenseChanges = poolChanges.Relations["Licenses"];
				foreach(Guid addedRelId in licenseChanges.AddedRelations)
				{
					Guid objId = (Guid)ClassReader.GetValue("SPSAssetClassLicense", addedRelId, "[Expression-ObjectID]");
					if(!licenseObjIds.Contains(objId))
					{
						licenseObjIds.Add(objId);
					}
				}

				foreach(Guid removedRelId in licenseChanges.RemovedRelations)
				{
					Guid objId = (Guid)ClassReader.GetValue("SPSAssetClassLicense", removedRelId, "[Expression-ObjectID]");
					if(!licenseObjIds.Contains(objId))
					{
						licenseObjIds.Add(objId);
					}
				}
			}

			// The synthetic change names only LicensePool with the pool's fragment id, so
			// ApplyChanges skips its Type, PurchasedCountInfinite and Software branches for it.
			foreach(Guid licenseObjId in licenseObjIds)
			{
				ObjectChanges licenseChanges = new ObjectChanges();
				ClassChanges licenseClassChanges = new ClassChanges();
				licenseClassChanges.Changes.Add("LicensePool", new AttributeChanges("LicensePool", poolChanges.FragmentID, null));
				licenseChanges.ObjectID = licenseObjId;
				licenseChanges.Classes.Add("SPSAssetClassLicense", licenseClassChanges);
				this.ApplyChangesAsync(licenseChanges, true);
			}
		}

		/// <summary>
		/// Reads each license's current state and object id by fragment id and activates it with
		/// the given reInit flag; a missing state counts as Active.
		/// </summary>
		[System.Diagnostics.CodeAnalysis.ExcludeFromCodeCoverage]
		public virtual void ReactivateLicenses(Guid[] licenseIds, bool reInit)
		{
			foreach(Guid licenseId in licenseIds)
			{
				ClassReaderResult values = ClassReader.GetValues(DataSchemaHelper.SPSAssetClassLicenseId, licenseId, "T(SPSAssetClassLicenseState).State as State, [Expression-ObjectID] as ObjId");
				LicenseState originalState = (LicenseState)ConvertHelper.ParseInt(values["State"], (int)LicenseState.Active);
				Guid licObjId = ConvertHelper.ParseGuid(values["ObjId"]);
				this.ActivateLicense(licObjId, originalState, reInit);
			}
		}

		/// <summary>
		/// Without reInit, licenses in one of the listed states are set to Active with reason
		/// ACTIVATED through the state manager, in a check-in context whose target state is Used;
		/// any other state is left unchanged. With reInit, the state is initialized, the license's
		/// assignments and untargeted reservations are removed in a new process inside a
		/// transaction, a work item for demands with inconsistent count expressions is queued, and
		/// the process is activated.
		/// </summary>
		private void ActivateLicense(Guid licenseObjId, LicenseState licenseState, bool reInit)
		{
			if (!reInit)
			{
				if (licenseState == LicenseState.Unvalidated || licenseState == LicenseState.Active || licenseState == LicenseState.HardwareReferenceFail || licenseState == LicenseState.Expired || licenseState == LicenseState.AssignmentInvalid)
				{
					using (ObjectStateProcessContext context = new ObjectStateProcessContext("Activate license", ProcessHelper.CheckinLicenseProcess, licenseObjId))
					{
						ProcessManager.Instance.RegisterContext(context);
						context.TargetState = (int)LicenseState.Used;
						StateManager.Instance.SetState<LicenseState, LicenseStateReason>(context, DataSchemaHelper.SPSAssetTypeLicenseId, licenseObjId, LicenseState.Active, LicenseStateReason.ACTIVATED);
					}
				}
			}
			else
			{
				// A separate process id, used for the assignment removal, the SourceProcess stamp,
				// the queued work and the activation below.
				Guid reInitializationProcessId = ProcessSessionManager.RegisterProcess();
				using (ObjectStateProcessContext context = new ObjectStateProcessContext("Reinitialize license", ProcessHelper.CheckoutLicenseProcess, licenseObjId))
				{
					ProcessManager.Instance.RegisterContext(context);

					using (SPSTransactionScope ts = context.CreateTransactionScope())
					{
						try
						{
							StateManager.Instance.InitState<LicenseState, LicenseStateReason>(context, DataSchemaHelper.SPSAssetTypeLicenseId, licenseObjId, LicenseState.Active, LicenseStateReason.ACTIVATED);

							// Remove all assignment relations between the license and the demands.
							CommandBase removeAssignmentsCmd = UnAssignmentLicenseManager.Instance.RemoveAllAssignments(reInitializationProcessId, licenseObjId);

							// Move the license into the reinitialization process.
							UpdateQueryCommand updateCommand = new UpdateQueryCommand(
									SPSDataEngineSchemaReader.ClassGetIDFromName("SPSAssetClassLicenseState"), 
									"SourceProcess", 
									"@Process AS SourceProcess",
									"[Expression-ObjectID] = @ID");

							updateCommand.AsqlParameters.Add("@Process", reInitializationProcessId);
							updateCommand.AsqlParameters.Add("@ID", licenseObjId);

							// AppendCommand chains the SourceProcess update and, below, the
							// reservation delete onto the assignment removal, so one
							// ExecuteCommand runs all three.
							DataLayerHelper.AppendCommand(removeAssignmentsCmd, updateCommand);

							// Remove all exclusive usage reservations.
							DeleteQueryCommand deleteQuery = new DeleteQueryCommand(DataSchemaHelper.SPSAssetClassLicenseExclusiveUsageId,
								"[Expression-ObjectID] = @ID AND ValidForTarget IS NULL");

							// Only reservations without ValidForTarget are deleted; targeted
							// reservations stay.
							deleteQuery.AsqlParameters.Add("@ID", licenseObjId);
							DataLayerHelper.AppendCommand(removeAssignmentsCmd, deleteQuery);

							DataLayerHelper.ExecuteCommand(removeAssignmentsCmd);

							ts.Complete();
						}
						catch(Exception)
						{
							ProcessSessionManager.UnregisterProcess(reInitializationProcessId);
							throw;
						}
					}

					// Reset demands with inconsistent count expression within the reinitialization process.
					BizLogicProcessManager.Instance.Add(new talnerex.LicenseManager.BizLogic.Processing.WorkDescriptors.ResetDemandsWithInconsistentCountExpressionWork(reInitializationProcessId));
				}

				// Activation runs after the context is disposed; an exception inside the try
				// unregisters the id and rethrows before this line is reached.
				BizlogicProcessManager.ActivateObjectWithinProcess(new DemandActivationDescriptor(reInitializationProcessId), new LicenseActivationDescriptor(reInitializationProcessId));
			}
		}

		/// <summary>
		/// Processes exclusive usage reservations changes.
		/// </summary>
		/// <param name="changes"></param>
		/// <param name="state"></param>
		[System.Diagnostics.CodeAnalysis.ExcludeFromCodeCoverage]
		private void ApplyReservationChanges(ObjectChanges changes, LicenseState state)
		{
			// Sums two figures over all changed reservations. removedCount adds the old count of
			// each deleted reservation and the increase of each modified one; newTotalCount adds
			// newCount minus oldCount for every change, with a missing value parsed as 0. Example:
			// deleted 3, modified 2 to 5 and new 4 give removedCount 3 + 3 = 6 and newTotalCount
			// -3 + 3 + 4 = 4.
			Guid licenseObjId = changes.ObjectID;
			int newTotalCount = 0;
			int removedCount = 0;

			// Loop through all exclusive usages to determine the changed count.
			foreach (ClassChanges change in changes.MultiFragments["SPSAssetClassLicenseExclusiveUsage"])
			{
				int oldCount = ConvertHelper.ParseInt(change.Changes["Count"].OldValue, 0);
				int newCount = ConvertHelper.ParseInt(change.Changes["Count"].NewValue, 0);

				if (change.State == DataState.Deleted)
				{
					removedCount += oldCount;
				}
				else if (change.State == DataState.Modified)
				{
					if (newCount > oldCount) removedCount += newCount - oldCount;
				}

				// Sum up the new exclusive usage reservations
				newTotalCount += newCount - oldCount;
			}

			// Each removal gets its own process id; Guid.Empty marks one that was not created, and
			// only created ones are activated at the end.
			Guid resetProcessId0 = Guid.Empty, resetProcessId1 = Guid.Empty;
			if (removedCount > 0)
			{
				// Create an assignment reset process for the exclusive usage assignments.
				resetProcessId0 = ProcessSessionManager.RegisterProcess();
				CommandBase removeCommand = UnAssignmentLicenseManager.Instance.GetRemoveAssignmentsQuery(resetProcessId0, licenseObjId, removedCount, CreatedAssignmentType.ExclusiveUsages);

				// GetRemoveAssignmentsQuery can return null; then nothing runs here, although
				// resetProcessId0 stays set and is still activated below. Otherwise the reserved
				// count update is appended and both execute together.
				if (removeCommand != null)
				{
					DataLayerHelper.AppendCommand(removeCommand, this.UpdateExclusiveUsageStatistics(licenseObjId));
					DataLayerHelper.ExecuteCommand(removeCommand);
				}
			}

			// When reservations grew in total, the current FreeCount from the database decides
			// whether non-exclusive assignments must go. Example: newTotalCount 4 and FreeCount 1
			// remove 3 non-exclusive units in a second process; FreeCount 4 or more only refreshes
			// ReservedCount.
			if (newTotalCount > 0)
			{
				// Remove non-exclusive assignments if the new reservations exceed the free count.
				int currentFreeCount = ConvertHelper.ParseInt(ObjectReader.GetValue(DataSchemaHelper.SPSAssetTypeLicenseId, licenseObjId, "RelatedSPSAssetClassLicenseState.FreeCount"));
				
				CommandBase cmd = this.UpdateExclusiveUsageStatistics(licenseObjId);

				if (currentFreeCount < newTotalCount)
				{
					// Create a reset process for the non-exclusive assignments.
					resetProcessId1 = ProcessSessionManager.RegisterProcess();
					CommandBase removeCommand = UnAssignmentLicenseManager.Instance.GetRemoveAssignmentsQuery(resetProcessId1, licenseObjId, newTotalCount - currentFreeCount, CreatedAssignmentType.NonExclusive);
					cmd.Add(removeCommand);
				}

				DataLayerHelper.ExecuteCommand(cmd);
			}

			// Used and Unused licenses are handed to the recovery manager with their state; other
			// states are not.
			if (state == LicenseState.Unused || state == LicenseState.Used)
			{
				RecoveryObjectsManager.Instance.ActivateObject(DataSchemaHelper.SPSAssetTypeLicenseId, licenseObjId, (int)state, false);
			}

			if (resetProcessId0 != Guid.Empty)
			{
				this.BizlogicProcessManager.ActivateDemandWithinProcess(resetProcessId0, null, false);
			}

			if (resetProcessId1 != Guid.Empty)
			{
				this.BizlogicProcessManager.ActivateDemandWithinProcess(resetProcessId1, null, false);
			}
		}

		/// <summary>
		/// Collects the base licenses touched by relation changes: the old base of each deleted row
		/// and the new base of each new row; modified rows are ignored. A new base that is flagged
		/// not available or has invalid demand assignments also goes into deletedBaseLics; those
		/// lose all their assignments in a first process. Every touched base license is then
		/// stamped with a second process, statistics are recalculated for it, and rows still
		/// carrying the first process move to the second.
		/// </summary>
		private Guid ApplyBaseLicenseChanges(ObjectChanges changes)
		{
			List<Guid> changedBaseLics = new List<Guid>();
			List<Guid> deletedBaseLics = new List<Guid>();
			UpdateQueryCommand command = null;
			Guid processId = Guid.Empty;

			// Loop through all base license relations to determine the changed and invalid base licenses.
			foreach (ClassChanges change in changes.MultiFragments["SPSAssetClassLicenseBaseLicense"])
			{
				if (change.State == DataState.Deleted)
				{
					Guid originalValue = ConvertHelper.ParseGuid(change.Changes["BaseLicense"].OldValue, Guid.Empty);
					if (originalValue != Guid.Empty)
					{
						changedBaseLics.Add(originalValue);
					}
				}
				else if (change.State == DataState.New)
				{
					Guid newValue = ConvertHelper.ParseGuid(change.Changes["BaseLicense"].NewValue, Guid.Empty);
					if (newValue != Guid.Empty)
					{
						changedBaseLics.Add(newValue);

						bool available = ConvertHelper.ParseBool(change.Changes["BaseLicenseAvailable"].NewValue, true);

						// The availability flag defaults to true when the change carries no value;
						// every entry added here is also in changedBaseLics.
						if (!available || AssignmentLicenseManager.Instance.ExistsInvalidDemandAssignments(newValue))
						{
							deletedBaseLics.Add(newValue);
						}
					}
				}
			}

			if (deletedBaseLics.Count > 0)
			{
				processId = ProcessSessionManager.RegisterProcess();
				command = new UpdateQueryCommand(SPSDataEngineSchemaReader.ClassGetIDFromName("SPSAssetClassLicenseState"), "SourceProcess", "@Process as SourceProcess", "T(SPSAssetClassLicense).ID in (@IDs)");
				command.AsqlParameters.Add("@Process", processId);
				command.AsqlParameters.Add("@IDs", deletedBaseLics);
				command.Add(UnAssignmentLicenseManager.Instance.RemoveAllAssignments(processId));
			}

			// newProcessId is returned in every case, and ApplyChanges activates it.
			Guid newProcessId = ProcessSessionManager.RegisterProcess();
			try
			{
				if (command == null)
				{
					command = new UpdateQueryCommand(SPSDataEngineSchemaReader.ClassGetIDFromName("SPSAssetClassLicenseState"), "SourceProcess", "@Process as SourceProcess", "T(SPSAssetClassLicense).ID in (@IDs)");
					command.AsqlParameters.Add("@Process", newProcessId);
					command.AsqlParameters.Add("@IDs", changedBaseLics);
				}
				else
				{
				    UpdateQueryCommand updCommand = new UpdateQueryCommand(
				        SPSDataEngineSchemaReader.ClassGetIDFromName("SPSAssetClassLicenseState"),
				        "SourceProcess",
				        "@Process as SourceProcess",
				        "T(SPSAssetClassLicense).ID IN (@IDs)");
				    updCommand.AsqlParameters.Add("@Process", newProcessId);
				    updCommand.AsqlParameters.Add("@IDs", changedBaseLics);
				    command.Add(updCommand);
				}

				// Statistics are recalculated for the rows stamped with newProcessId, after the
				// stamp in the chain.
				command.Add(this.GetRecalculateStatisticsQuery(newProcessId));

				// Moves every row still stamped with the first process over to newProcessId, so
				// the single activation in ApplyChanges covers both groups.
				if (processId != Guid.Empty)
				{
					UpdateQueryCommand overAssignmentCommand = new UpdateQueryCommand(
						SPSDataEngineSchemaReader.ClassGetIDFromName("SPSAssetClassLicenseState"),
						"SourceProcess",
						"@Process1 as SourceProcess",
						"SourceProcess = @Process0");
					overAssignmentCommand.AsqlParameters.Add("@Process1", newProcessId);
					overAssignmentCommand.AsqlParameters.Add("@Process0", processId);
					command.Add(overAssignmentCommand);
				}

				DataLayerHelper.ExecuteCommand(command);
			}
			catch
			{
				if (processId != Guid.Empty)
				{
					ProcessSessionManager.UnregisterProcess(processId);
				}
				ProcessSessionManager.UnregisterProcess(newProcessId);
			}

			return newProcessId;
		}

		/// <summary>
		/// Returns true for any base license or exclusive usage row change, an added or removed OEM
		/// computer, a change to one of the listed license attributes, a maintenance ValidUntil, or
		/// a common ValidFrom or ValidUntil. Anything else, such as a Name change alone, returns
		/// false.
		/// </summary>
		public bool IsReinitRequired(ObjectChanges changes)
		{
			if(changes.MultiFragments.ContainsKey("SPSAssetClassLicenseBaseLicense") || changes.MultiFragments.ContainsKey("SPSAssetClassLicenseExclusiveUsage"))
			{
				return true;
			}

			if(changes.Classes.ContainsKey("SPSAssetClassLicense"))
			{
				ClassChanges cc = changes.Classes["SPSAssetClassLicense"];
				// An OemComputers entry counts only if it actually added or removed a relation.
				if(cc.Relations.ContainsKey("OemComputers"))
				{
					if(cc.Relations["OemComputers"].AddedRelations.Count > 0 || cc.Relations["OemComputers"].RemovedRelations.Count > 0)
					{
						return true;
					}
				}

				string[] changesToCheck = new string[] {
                                                           "Software", 
                                                           "PurchasedCount", 
                                                           "PurchasedCountInfinite", 
                                                           "LicenseModel", 
                                                           "Availability", 
                                                           "Type",
                                                           "AllowDowngrades",
                                                           "LicensePool"};

				foreach(string attr in changesToCheck)
				{
					if(cc.Changes.ContainsKey(attr))
					{
						return true;
					}
				}
			}

			if (changes.Classes.ContainsKey("SPSAssetClassLicenseMaintenance"))
			{
				string[] changesToCheck = new string[] {
	                                                           "ValidUntil"};

				ClassChanges cc = changes.Classes["SPSAssetClassLicenseMaintenance"];
				foreach (string attr in changesToCheck)
				{
					if (cc.Changes.ContainsKey(attr))
					{
						return true;
					}
				}
			}

			if (changes.Classes.ContainsKey("SPSCommonClassBase"))
			{
				string[] changesToCheck = new string[] {
														"ValidFrom",
														"ValidUntil"};

				ClassChanges cc = changes.Classes["SPSCommonClassBase"];
				foreach (string attr in changesToCheck)
				{
					if (cc.Changes.ContainsKey(attr))
					{
						return true;
					}
				}
			}

			return false;
		}

		/// <summary>
		/// Corrects software Downgraded totals; ApplyChanges calls it when Software changed. For
		/// this license's assignments to demands whose software differs from both the license's
		/// current software and originalSoftwareId, gd sums the counts per demand software and gl
		/// per license software; each affected software gets Downgraded - gd + gl. Example: 3 units
		/// assigned to a demand for software D give D -3 and the license's software +3. Only
		/// software rows with at least one sum are updated, through a table variable.
		/// </summary>
		public void ClearDowngradeStatistics(Guid licenseObjId, Guid originalSoftwareId)
		{
			string sql = string.Format(@"
                        DECLARE @TempSWPDowngraded TABLE (ID UNIQUEIDENTIFIER PRIMARY KEY, Downgraded INT)
                        INSERT INTO @TempSWPDowngraded(ID, Downgraded)
                        SELECT s.ID, (Downgraded - ISNULL(gd.[Count], 0) + ISNULL(gl.[Count], 0)) as Downgraded
                        FROM SPSSoftwareClassBase S
                        LEFT JOIN
                        (
	                        SELECT d.Software, SUM(ISNULL(da.[Count], 0)) as [Count] 
	                        FROM 
		                        LCMLicenseDemandClassLicenseAssignment da with (nolock)
	                        INNER JOIN LCMLicenseDemandClassBase AS d with (nolock) 
		                        ON d.[Expression-ObjectID] = da.[Expression-ObjectID] 
		                        AND d.Software <> '{0}'
	                        INNER JOIN SPSAssetClassLicense l with (nolock) 
		                        ON da.AssignedLicense = l.ID AND l.[Expression-ObjectID] = '{1}' 
		                        AND l.Software <> d.Software
	                        GROUP BY d.Software
                        ) gd ON gd.Software = S.ID
                        LEFT JOIN
                        (
	                        SELECT l.Software, SUM(ISNULL(da.[Count], 0)) as [Count] 
	                        FROM 
		                        LCMLicenseDemandClassLicenseAssignment da with (nolock)
	                        INNER JOIN LCMLicenseDemandClassBase AS d with (nolock) 
		                        ON d.[Expression-ObjectID] = da.[Expression-ObjectID]
		                        AND d.Software <> '{2}'
	                        INNER JOIN SPSAssetClassLicense l with (nolock) 
		                        ON da.AssignedLicense = l.ID AND l.[Expression-ObjectID] = '{3}'
		                        AND l.Software <> d.Software
	                        GROUP BY l.Software
                        ) gl ON gl.Software = S.ID 
                        WHERE gl.Software IS NOT NULL OR gd.Software IS NOT NULL


                        UPDATE U
	                        SET Downgraded = t.Downgraded
                        FROM @TempSWPDowngraded as t
	                        JOIN SPSSoftwareClassBase as U on U.ID = t.ID ",
								originalSoftwareId,
								licenseObjId,
								originalSoftwareId,
								licenseObjId);

			// The ids are formatted into the text, so the command carries no parameters.
			DirectDbCommand cmd = new DirectDbCommand(sql);
			DataLayerHelper.ExecuteCommand(cmd);
		}

		/// <summary>
		/// Captures the license's current validation status, then resets it: validation result and
		/// details, Count, CountInfinite, AvailableCount and each base relation's AssignedCount go
		/// to zero or false and are saved. A previously unlimited license then calls
		/// UpdateLicenseCount(softwareId, true, false); a limited one subtracts its available count
		/// from the software, so 7 becomes -7. The returned snapshot holds the values from before
		/// the reset.
		/// </summary>
		internal LicenseValidationStatus ResetLicenseValidationResult(Guid licenseObjId)
		{
			// Get the license and its base licenses to grab the validation result information.
			ObjectRequest objRequest = new ObjectRequest(DataSchemaHelper.SPSAssetTypeLicenseId, licenseObjId, FragmentSelectOption.NoneFragment);
			// Only the columns needed for the snapshot and the reset are requested.
			FragmentRequestBase licFrag = new FragmentRequestBase(DataSchemaHelper.SPSAssetClassLicenseId, ColumnSelectOption.UseFalseSetting, "ValidationDetails, ValidationResult, Software");
			objRequest.FragmentRequestList.Add(licFrag);
			FragmentRequestBase stateFrag = new FragmentRequestBase(DataSchemaHelper.SPSAssetClassLicenseStateId, ColumnSelectOption.UseFalseSetting, "[Count], CountInfinite, AvailableCount");
			objRequest.FragmentRequestList.Add(stateFrag);
			FragmentRequestBase baseLicFrag = new FragmentRequestBase(DataSchemaHelper.SPSAssetClassLicenseBaseLicenseId, ColumnSelectOption.UseFalseSetting, "BaseLicense, AssignedCount");
			objRequest.FragmentRequestList.Add(baseLicFrag);

			objRequest.Load();

			DataRow stState = objRequest.SpsObject["SPSAssetClassLicenseState"];
			DataRow stFrag = objRequest.SpsObject["SPSAssetClassLicense"];
			LicenseValidationStatus previousStatusInfo = new LicenseValidationStatus((LicenseValidationResult)ConvertHelper.ParseInt(stFrag["ValidationResult"], (int)LicenseValidationResult.NotValidated),
				(LicenseValidationDetails)ConvertHelper.ParseInt(stFrag["ValidationDetails"], (int)LicenseValidationDetails.EmptyValidationDetails),
				ConvertHelper.ParseInt(stState["Count"], 0),
				ConvertHelper.ParseBool(stState["CountInfinite"], false),
				ConvertHelper.ParseInt(stState["AvailableCount"], 0));

			// Reset the target license's validation result.
			stFrag["ValidationDetails"] = 0;
			stFrag["ValidationResult"] = 0;
			stState["Count"] = 0;

			// Remember the circumstances of the license before resetting them
			Guid softwareId = ConvertHelper.ParseGuid(stFrag["Software"], Guid.Empty);
			bool infCount = ConvertHelper.ParseBool(stState["CountInfinite"], false);
			stState["CountInfinite"] = false;
			int availCount = ConvertHelper.ParseInt(stState["AvailableCount"]);
			stState["AvailableCount"] = 0;

			// A license without base relations may have no such table or no rows; both cases skip
			// the loop.
			DataTable baseFrag = objRequest.SpsObject.ObjectDataSet.Tables["SPSAssetClassLicenseBaseLicense"];
			if (baseFrag != null && baseFrag.Rows.Count > 0)
			{
				foreach (DataRow relRow in baseFrag.Rows)
				{
					Guid id = ConvertHelper.ParseGuid(relRow["ID"]);
					int assignedCount = ConvertHelper.ParseInt(relRow["AssignedCount"], 0);
					Guid baseId = ConvertHelper.ParseGuid(relRow["BaseLicense"], Guid.Empty);
					previousStatusInfo.BaseLicenses.Add(id, new BaseLicenseAssignment(baseId, assignedCount));

					relRow["AssignedCount"] = 0;
				}
			}

			// Store changes.
			objRequest.SpsObject.Update();

			// Set software statistics
			if (infCount)
			{
				Software.Instance.UpdateLicenseCount(softwareId, true, false);
			}
			else
			{
				Software.Instance.UpdateLicenseCount(softwareId, (-1) * availCount);
			}

			return previousStatusInfo;
		}

		/// <summary>
		/// An empty array means no ID filter, so every base relation of the license is removed.
		/// </summary>
		public void RemoveBaseLicenseRelations(Guid licenseObjId)
		{
			RemoveBaseLicenseRelations(licenseObjId, new Guid[] { });
		}

		/// <summary>
		/// Registers a process, executes the built command and then activates the licenses stamped
		/// with that process.
		/// </summary>
		public void RemoveBaseLicenseRelations(Guid licenseObjId, Guid[] baseLicenseRelationIds)
		{
			Guid processId = ProcessSessionManager.RegisterProcess();
			try
			{
				CommandBase command = this.RemoveBaseLicenseRelations(processId, licenseObjId, baseLicenseRelationIds);
				DataLayerHelper.ExecuteCommand(command);
			}
			catch
			{
				ProcessSessionManager.UnregisterProcess(processId);
			}

			this.BizlogicProcessManager.ActivateLicenseWithinProcess(processId, null);
		}

		/// <summary>
		/// Builds, without executing, the command that detaches base licenses. The condition
		/// selects the relation rows owned by the license, optionally only those with the given
		/// IDs, e.g. [Expression-ObjectID] = 'L' AND an ID IN condition. The state rows reached
		/// through the UpdateLicenses path under that condition are stamped with processId first,
		/// then the relation rows matched by the same condition are deleted, then statistics are
		/// recalculated for the process.
		/// </summary>
		public CommandBase RemoveBaseLicenseRelations(Guid processId, Guid licenseObjId, Guid[] baseLicenseRelationIds)
		{
			StringBuilder licRestCondition = new StringBuilder();

			licRestCondition.AppendFormat("[Expression-ObjectID] = '{0}'", licenseObjId);
			if(baseLicenseRelationIds.Length > 0)
			{
				licRestCondition.Append(" AND ");
				licRestCondition.Append(DataLayerHelper.BuildInCondition("ID", baseLicenseRelationIds));
			}

			// processId is formatted into the expression as a quoted literal rather than passed as
			// a parameter.
			UpdateQueryCommand upCommand = new UpdateQueryCommand(SPSDataEngineSchemaReader.ClassGetIDFromName("SPSAssetClassLicenseState"), "SourceProcess", string.Format("'{0}' as SourceProcess", processId), string.Format("T(SPSAssetClassLicense).UpdateLicenses[{0}]", licRestCondition));

			DeleteQueryCommand delCommand = new DeleteQueryCommand(SPSDataEngineSchemaReader.ClassGetIDFromName("SPSAssetClassLicenseBaseLicense"), licRestCondition.ToString());
			upCommand.Add(delCommand);

			upCommand.Add(this.GetRecalculateStatisticsQuery(processId));

			return upCommand;
		}

		public void RemoveParentLicenseRelations(Guid licenseObjId)
		{
			Guid processId = ProcessSessionManager.RegisterProcess();
			try
			{
				CommandBase command = this.RemoveParentLicenseRelations(processId, licenseObjId);
				DataLayerHelper.ExecuteCommand(command);
			}
			catch
			{
				ProcessSessionManager.UnregisterProcess(processId);
			}

			this.BizlogicProcessManager.ActivateLicenseWithinProcess(processId, null);
		}

		/// <summary>
		/// Builds, without executing, the command that detaches this license from every license
		/// using it as a base. The license's fragment id is looked up to walk the upgrade
		/// hierarchy, and the license itself and every license found there are set to Active with
		/// reason DETACHED_BASE_LICENSES under processId.
		/// </summary>
		public CommandBase RemoveParentLicenseRelations(Guid processId, Guid licenseObjId)
		{
			Guid objId = ConvertHelper.ParseGuid(DataLayerHelper.GetValue(
						"SPSAssetClassLicense",
						"ID",
						string.Format("[Expression-ObjectID] = '{0}'", licenseObjId)), Guid.Empty);

			string addCond = "";
			// The hierarchy is read recursively from the database before any command here runs, so
			// it still reflects the relations about to be deleted.
			List<LicenseHierarchyInfo> liList = GetUpgradeLicenseHierarchy(objId).ToList();
			if (liList.Count > 0)
			{
				var baseLicenses = liList.Select(l => l.Id);
				addCond = @" OR Exists(Subquery(SPSAssetClassLicense as L, L.ID, " + 
									DataLayerHelper.BuildInCondition("L.ID", baseLicenses) + "))";
			}

			// The condition matches the license's own object id or, when upgrade licenses were
			// found, any license whose ID is among them; with none, only the license itself
			// matches.
			string sqlWhere = string.Format("[Expression-ObjectID] = '{0}'{1}", licenseObjId, addCond);

			// Set all base license states to active with reason 213 (detached licenses)
			UpdateQueryCommand command = new UpdateQueryCommand(DataSchemaHelper.SPSAssetClassLicenseStateId, "State, Reason, SourceProcess", 
				string.Format("{0} AS State, {1} AS Reason, '{2}' AS SourceProcess", (int)LicenseState.Active, (int)LicenseStateReason.DETACHED_BASE_LICENSES, processId), 
				sqlWhere);

			// Remove all base license relations that addressed the license as base license.
			string baseWhere = "Exists(Subquery(SPSAssetClassLicense as CL, base.BaseLicense.ID, CL.ID = base.BaseLicense "+
				string.Format("and CL.[Expression-ObjectID] = '{0}'))", licenseObjId);

			DeleteQueryCommand deletedCommand = new DeleteQueryCommand(DataSchemaHelper.SPSAssetClassLicenseBaseLicenseId, baseWhere);
			command.Add(deletedCommand);

			// Reset pending target licenses with validation results.
			UpdateQueryCommand validateCommand = new UpdateQueryCommand(DataSchemaHelper.SPSAssetClassLicenseId, 
				"ValidationResult, ValidationDetails", 
				string.Format("{0} AS ValidationResult, {1} AS ValidationDetails", (int)LicenseValidationResult.NotValidated,
					(int)LicenseValidationDetails.EmptyValidationDetails), 
				string.Format("T(SPSAssetClassLicenseState).SourceProcess = '{0}'", processId));

			command.Add(deletedCommand);
			command.Add(validateCommand);

			// Statistics are recalculated last for every state row carrying processId.
			command.Add(this.GetRecalculateStatisticsQuery(processId));

			return command;
		}

		/// <summary>
		/// Loads a license in two steps. A first query with the caller's where expression finds the
		/// type id and object id; a second ObjectRequest for that type loads the license, state,
		/// common, exclusive usage, asset, order and maintenance fragments with the columns used by
		/// validation, statistics and the end of maintenance copies. Only the first matching row is
		/// used, and null is returned when none matches.
		/// </summary>
		internal SPSObject GetLicense(string whereExpression)
		{
			string fragmentList = "[Language], Type, T(SPSCommonClassBase).TypeID AS TypeID, [Expression-ObjectID]";

			FragmentRequestBase frag1 = new FragmentRequestBase("SPSAssetClassLicense", ColumnSelectOption.NoneFragment, fragmentList);
			frag1.Where = whereExpression;
			frag1.SuppressSecurityColumns = true;
			frag1.SuppressTypeIDHelperColumn = true;
			frag1.Load();

			if (frag1.DataSet.Tables[0].Rows.Count > 0)
			{
				fragmentList = "PurchasedCountInfinite, PurchasedCount, [Language], LicenseModel, Software, Type, T(SPSCommonClassBase).TypeID AS TypeID, \r\n" +
				"LicensePool, LicensePool.FullHierarchyLocation as AllowInheritanceByLocation, LicensePool.FullHierarchyOU as AllowInheritanceByOrgUnit, AllowDowngrades";

				Guid typeId = ConvertHelper.ParseGuid(frag1.DataSet.Tables[0].Rows[0]["TypeID"]);

				ObjectRequest objReq = new ObjectRequest(typeId, (Guid)frag1.DataSet.Tables[0].Rows[0]["Expression-ObjectID"], FragmentSelectOption.NoneFragment);

				FragmentRequestBase frag2 = new FragmentRequestBase("SPSAssetClassLicense", ColumnSelectOption.UseFalseSetting, fragmentList);

				// Only load the properties that are necessary for the validation.
				string commonDataSelect = "Name, PurchaseContract, Supplier";
				FragmentRequestBase frag3 = new FragmentRequestBase("SPSAssetClassBase", ColumnSelectOption.UseFalseSetting, commonDataSelect);

				// Fragments with additional validation properties
				string orderDataSelect = "ManufacturerOrderNumber, OrderNumber, InvoiceNumber, OrderDate, InvoiceDate";
				FragmentRequestBase frag4 = new FragmentRequestBase("SPSAssetClassOrder", ColumnSelectOption.UseFalseSetting, orderDataSelect);
				string maintenanceSelect = "ValidUntil, SendExpirationMail, ExpirationMailRecipient, MailNumberOfDaysBeforeExpiration";
				FragmentRequestBase frag5 = new FragmentRequestBase("SPSAssetClassLicenseMaintenance", ColumnSelectOption.UseFalseSetting, maintenanceSelect);

                // Fragments needed for recalculation of availability statistics
                string commonSelect = "CostCenter, OU, Location";
                FragmentRequestBase frag6 = new FragmentRequestBase("SPSCommonClassBase", ColumnSelectOption.UseFalseSetting, commonSelect);
                string stateSelect = "State, Reason,  FreeCount, [Count], AvailableCount, CountInfinite";
                FragmentRequestBase frag7 = new FragmentRequestBase("SPSAssetClassLicenseState", ColumnSelectOption.UseFalseSetting, stateSelect);
                string exclusiveSelect = "ValidForTarget, [Count], AssignedCount";
                FragmentRequestBase frag8 = new FragmentRequestBase("SPSAssetClassLicenseExclusiveUsage", ColumnSelectOption.UseFalseSetting, exclusiveSelect);

				objReq.FragmentRequestList.Add(frag2);
				objReq.FragmentRequestList.Add(frag7);
                objReq.FragmentRequestList.Add(frag6);
                objReq.FragmentRequestList.Add(frag8);
				objReq.FragmentRequestList.Add(frag3);
				objReq.FragmentRequestList.Add(frag4);
				objReq.FragmentRequestList.Add(frag5);

				objReq.Load();

				return objReq.SpsObject;
			}
			return null;
		}

		/// <summary>
		/// Maps an object id to the license fragment id by a direct lookup and casts the result to
		/// Guid.
		/// </summary>
		public Guid GetLicenseFragmentId(Guid licenseObjId)
		{
			return (Guid)DataLayerHelper.GetValue("SPSAssetClassLicense", "ID", string.Format("[Expression-ObjectID]='{0}'", licenseObjId));
		}

		/// <summary>
		/// The object id wins when it is not Guid.Empty; otherwise licenseId is matched as the
		/// fragment id. With no match, a default LicenseStatisticsInfo is returned.
		/// </summary>
		public LicenseStatisticsInfo GetLicenseStatistics(Guid licenseObjId, Guid licenseId)
		{
			LicenseStatisticsInfo info = new LicenseStatisticsInfo();

			FragmentRequestBase frag1 = new FragmentRequestBase("SPSAssetClassLicense", ColumnSelectOption.NoneFragment, 
				@"PurchasedCountInfinite, PurchasedCount, 
						 T(SPSAssetClassLicenseState).State as State,
						 T(SPSAssetClassLicenseState).CountInfinite as CountInfinite, 
						 T(SPSAssetClassLicenseState).FreeCount as FreeCount, 
						 T(SPSAssetClassLicenseState).[Count] as [Count], 
						 T(SPSAssetClassLicenseState).AvailableCount as AvailableCount");
			if (licenseObjId != Guid.Empty)
            {
                frag1.Where = string.Format("[Expression-ObjectID]='{0}'", licenseObjId);
            }
		    else
            {
                frag1.Where = string.Format("[ID]='{0}'", licenseId);
            }
			frag1.SuppressSecurityColumns = true;
			frag1.SuppressTypeIDHelperColumn = true;
			frag1.Load();

			if (frag1.DataSet.Tables[0].Rows.Count > 0)
			{
				// init license
				DataRow dataRow = frag1.DataSet.Tables[0].Rows[0];
				// The two unlimited flags are true only for the value 1.
				info.Unlimited = ConvertHelper.ParseInt(dataRow["CountInfinite"]) == 1;
				info.Count = ConvertHelper.ParseInt(dataRow["Count"], 0);
				info.FreeCount = ConvertHelper.ParseInt(dataRow["FreeCount"], 0);
				info.PurchaseUnlimited = ConvertHelper.ParseInt(dataRow["PurchasedCountInfinite"]) == 1;
				info.PurchaseCount = ConvertHelper.ParseInt(dataRow["PurchasedCount"], 0);
				info.AvailableCount = ConvertHelper.ParseInt(dataRow["AvailableCount"], 0);
				info.State = (LicenseState)ConvertHelper.ParseInt(dataRow["State"]);
			}

			return info;
		}

		/// <summary>
		/// Changes only the reason, and only while the license is still in currentState; in any
		/// other state the update matches no row. No process is stamped.
		/// </summary>
		internal void SetLicenseStateReason(Guid licenseObjId, LicenseState currentState, LicenseStateReason targetReason)
		{
			UpdateQueryCommand command = new UpdateQueryCommand(SPSDataEngineSchemaReader.ClassGetIDFromName("SPSAssetClassLicenseState"), "Reason", string.Format("{0} AS Reason", (int)targetReason), string.Format("[Expression-ObjectID] = '{0}' And State = {1}", licenseObjId, (int)currentState));
			DataLayerHelper.ExecuteCommand(command);
		}

		/// <summary>
		/// Raises a compliance event for each software record with compliance mail enabled that
		/// breaks a threshold. Absolute: DemandCount - AssignedCount above AbsoluteCompliance, e.g.
		/// 50 - 40 = 10 &gt; 5. Relative: with demands present, AssignedCount/DemandCount as a
		/// percentage below RelativeCompliance, e.g. 40/50 = 80 &lt; 90; LicenseCount -1 counts as
		/// 100 percent. Multiplying both sides by 0.1 makes the division decimal rather than
		/// integer.
		/// </summary>
		public void SendSoftwareComplianceAlerts()
		{
			// Read all software records that exceed their compliance thresholds.
			DataTable list = FragmentRequestBase.SimpleLoad(DataSchemaHelper.SPSSoftwareClassBaseId, "ID as ID, [Expression-ObjectID] as ObjectID, T(SPSSoftwareClassAlert).FunctionalSystemOwner as FunctionalSystemOwner", "T(SPSSoftwareClassAlert).ComplianceMailSend = 1 AND \r\n\t\t\t\t(\tT(SPSSoftwareClassAlert).AbsoluteCompliance < (DemandCount - AssignedCount)  OR \r\n\t\t\t\t\t(DemandCount > 0 AND T(SPSSoftwareClassAlert).RelativeCompliance > (CASE WHEN LicenseCount = -1 THEN 100.0 ELSE (AssignedCount*0.1)/(DemandCount*0.1) * 100 END))\r\n\t\t\t\t)");

			if (list.Rows.Count > 0)
			{
				foreach (DataRow row in list.Rows)
				{
					Guid softwareObjId = ConvertHelper.ParseGuid(row["ObjectID"], Guid.Empty);

					ComplienceRuleHelper.RaiseCREvent(talnerex.LicenseManager.BizLogic.Components.Utility.ComplienceRuleHelper.SoftwareAlertSent, SPSDataEngineSchemaReader.TypeGetIDFromName("SPSSoftwareType"), softwareObjId);
				}
			}
		}

		/// <summary>
		/// Update license statistics of a single license (FreeCount, AvailableCount)
		/// </summary>
		/// <param name="licenseObjId">The object id of the license to update.</param>
		[System.Diagnostics.CodeAnalysis.ExcludeFromCodeCoverage]
		public void UpdateLicenseStatistics(Guid licenseObjId)
		{
			// GetLicense loads the license and state fragments that the statistics update reads.
			UpdateLicenseStatistics(GetLicense(string.Format("[Expression-ObjectID]= '{0}'", licenseObjId)));
		}

		/// <summary>
		/// Treats the unlimited flag as unchanged.
		/// </summary>
		[System.Diagnostics.CodeAnalysis.ExcludeFromCodeCoverage]
		internal void UpdateLicenseStatistics(SPSObject license)
		{
			UpdateLicenseStatistics(license, false);
		}

		/// <summary>
		/// Update license statistics of a single license (FreeCount, AvailableCount)
		/// </summary>
		/// <param name="license">The license to update for (should at least contain the SPSAssetClassLicense, SPSAssetClassLicenseState)</param>
		/// <param name="unlimitedChanged">if true, the unlimited flag of the license has changed.</param>
		[System.Diagnostics.CodeAnalysis.ExcludeFromCodeCoverage]
		internal void UpdateLicenseStatistics(SPSObject license, bool unlimitedChanged)
		{
			// Recomputes FreeCount and AvailableCount for one license, adjusts the software total
			// and saves. For a limited license, assigned sums demand assignment counts to it, and
			// assoc sums AssignedCount over relation rows using it as base from licenses with a
			// state and a Valid or ValidWithWarnings result. Example: Count 10, assigned 3, assoc
			// 4 give FreeCount 3 and AvailableCount 6. Any such relation allowing upgrade to
			// unlimited forces both to 0, and negative values are clamped to 0.
			LogHelper.LogDebug(String.Format("Updating license statistics: ID = {0}", license.ObjectID));

			DataRow lic = license["SPSAssetClassLicense"];
			DataRow state = license["SPSAssetClassLicenseState"];

			// Helper data
			int currentCount = 0,
			    currentFree = 0,
			    currentAvail = 0;
			int availableCount;
			bool unlimitedLicense = ConvertHelper.ParseBool(state["CountInfinite"], false);
			Guid softwareId = ConvertHelper.ParseGuid(lic["Software"], Guid.Empty);

			Guid licId = (Guid)lic["ID"];

			if (!unlimitedLicense)
			{
				if (!(state["Count"] is DBNull))
				{
					currentCount = (int)state["Count"];
				}

				// Update statistical fields Count
				int assigned = (int)DataLayerHelper.GetValue("LCMLicenseDemandClassLicenseAssignment with (nolock)",
					"ISNULL(SUM(ISNULL([Count], 0)), 0) as Assigned", string.Format("AssignedLicense = '{0}'", licId));

				// Restrict the select query to the valid base licenses overall count.
				DataRow row = DataLayerHelper.GetValues(
						@"SPSAssetClassLicenseBaseLicense AS BL with (nolock) 
						INNER JOIN SPSAssetClassLicense AS L with (nolock) ON BL.[Expression-ObjectID] = L.[Expression-ObjectID]
						INNER JOIN SPSAssetClassLicenseState AS C with (nolock) ON BL.[Expression-ObjectID] = C.[Expression-ObjectID]",
						@"ISNULL(MAX(ISNULL(BL.AllowUpgradeToUnlimited, 0)), 0) as AllowUpgradeToUnlimited, ISNULL(SUM(ISNULL(BL.[AssignedCount], 0)), 0) as Assoc", 
						string.Format("BL.BaseLicense = '{0}' AND C.State IS NOT NULL AND L.ValidationResult IN ({1}, {2})", licId, 
										(int)LicenseValidationResult.Valid,
										(int)LicenseValidationResult.ValidWithWarnings)); 
				
				int assoc = (int) row["Assoc"];
				byte allowUpdate = (byte)row["AllowUpgradeToUnlimited"];
				currentFree = allowUpdate == 1 ? 0 : currentCount - assigned - assoc;
				currentFree = currentFree > 0 ? currentFree : 0;
				currentAvail = allowUpdate == 1 ? 0 : currentCount - assoc;
				currentAvail = currentAvail > 0 ? currentAvail : 0;
			}
			// The software total changes by the difference to the stored AvailableCount: stored 8
			// and new 6 give -2. An unlimited license has currentAvail 0, so its whole stored
			// count is subtracted.
			availableCount = currentAvail - ConvertHelper.ParseInt(state["AvailableCount"]);

			// When the unlimited flag flipped, the software total is updated by flag instead of by
			// count difference.
			if (!unlimitedChanged)
			{
				Software.Instance.UpdateLicenseCount(softwareId, availableCount);
			}
			else
			{
				Software.Instance.UpdateLicenseCount(softwareId, !unlimitedLicense, unlimitedLicense);
			}

			state["FreeCount"] = currentFree;
			state["AvailableCount"] = currentAvail;

			// The state row is changed in memory first and written by Update.
			license.Update();
		}

		/// <summary>
		/// Guid.Empty recalculates every license.
		/// </summary>
		public CommandBase GetRecalculateStatisticsQuery()
		{
			return GetRecalculateStatisticsQuery(Guid.Empty);
		}

		/// <summary>
		/// Returns an unexecuted command of three SQL batches, each limited to state rows whose
		/// SourceProcess is processId when that is not Guid.Empty. AvailableCount is Count minus
		/// the AssignedCount of relation rows using the license as base, from licenses in the
		/// listed states; FreeCount is the new AvailableCount minus all demand assignment counts;
		/// each exclusive usage gets the sum of exclusive assignments for its target. Example:
		/// Count 10, base assigned 4 and demand assignments 2 give AvailableCount 6 and FreeCount
		/// 4.
		/// </summary>
		public CommandBase GetRecalculateStatisticsQuery(Guid processId)
		{
			LogHelper.LogDebug(String.Format("Recalculate license statistical fields. ProcessId = '{0}'", processId));

			string whereCondition = String.Empty;
			if (processId != Guid.Empty)
			{
				whereCondition = string.Format(" WHERE s.SourceProcess = '{0}'", processId);
			}

			// Unlimited licenses, relations allowing upgrade to unlimited and negative results all
			// give 0, so Count 3 against 5 base-assigned gives 0.
			string availSql = @"
                    DECLARE @TempForAvailableCount TABLE (NewAvailableCount INT, ID uniqueidentifier);
                    INSERT INTO @TempForAvailableCount(NewAvailableCount, ID)
                    SELECT
	                    (CASE
		                    WHEN ISNULL(s.CountInfinite, 0) = 0 AND ISNULL(bl.AllowUpgradeToUnlimited, 0) = 0 AND (ISNULL(s.[Count], 0) - ISNULL(bl.[Count], 0)) >= 0
			                    THEN ISNULL(s.[Count], 0) - ISNULL(bl.[Count], 0)
		                    ELSE 0
	                    END) as NewAvailableCount,
                        s.ID
                    FROM SPSAssetClassLicenseState s with(nolock)
                    INNER JOIN SPSAssetClassLicense l with(nolock) ON s.[Expression-ObjectID] = l.[Expression-ObjectID]
                    LEFT JOIN
                    (
	                    SELECT BL.BaseLicense as BaseLicenseID, SUM(ISNULL(BL.[AssignedCount], 0)) as [Count], MAX(bl.AllowUpgradeToUnlimited) as AllowUpgradeToUnlimited
	                    FROM 
                            SPSAssetClassLicenseBaseLicense AS BL with(nolock)
	                    INNER JOIN SPSAssetClassLicenseState AS s with(nolock) ON BL.[Expression-ObjectID] = s.[Expression-ObjectID]
	                    WHERE s.State IN (111, 112, 116) --Used, Unused, Expired
	                    GROUP BY BL.BaseLicense
                    ) bl ON bl.BaseLicenseID = l.[ID]
                    " + whereCondition + @";
                    UPDATE s
                    SET AvailableCount = t.NewAvailableCount
                    FROM @TempForAvailableCount as t 
	                    JOIN SPSAssetClassLicenseState as s on s.ID = t.ID;
				";

			// Reads s.AvailableCount, so it depends on the first batch having run; FreeCount is 0
			// unless the difference is positive.
			string freeSql = @"
                    DECLARE @TempForFreeCount TABLE (NewFreeCount INT, ID uniqueidentifier);
                    INSERT INTO @TempForFreeCount(NewFreeCount, ID)  
                    SELECT
	                    (CASE WHEN ISNULL(s.CountInfinite, 0) = 0 AND (ISNULL(s.AvailableCount, 0) - ISNULL(al.[Count], 0)) > 0 
		                    THEN ISNULL(s.AvailableCount, 0) - ISNULL(al.[Count], 0)
		                    ELSE 0
	                    END) as NewFreeCount,
	                    s.ID
                    FROM SPSAssetClassLicenseState s with (nolock)
                    INNER JOIN SPSAssetClassLicense l with (nolock) ON l.[Expression-ObjectID] = s.[Expression-ObjectID]
                    LEFT JOIN 
                    ( 
	                    SELECT da.AssignedLicense as AssignedLicenseId, SUM(ISNULL(da.[Count], 0)) as [Count] 
	                    FROM 
		                    LCMLicenseDemandClassLicenseAssignment da with (nolock) 
	                    GROUP BY da.AssignedLicense
                    ) al ON al.AssignedLicenseId = l.[ID]
                    " + whereCondition + @";
                    UPDATE s
	                    SET FreeCount = t.NewFreeCount
                    FROM @TempForFreeCount as t
	                    JOIN SPSAssetClassLicenseState as s on s.ID = t.ID
                ";

			// An exclusive assignment's target is the demand's Target or, when that is null, the
			// demand entity of the demand's org unit; reservations with no matching assignments
			// get 0.
			string excluseUsageSql = @"
					DECLARE @TempAssignedCount TABLE (NewAssignedCount INT, ID uniqueidentifier);
                    INSERT INTO @TempAssignedCount(NewAssignedCount, ID)  
                    SELECT 
	                    ISNULL(al.[Count], 0) as NewAssignedCount,
	                    eu.ID
                    FROM SPSAssetClassLicenseExclusiveUsage eu with (nolock)
                    INNER JOIN SPSAssetClassLicenseState s with (nolock) ON s.[Expression-ObjectID] = eu.[Expression-ObjectID]
                    INNER JOIN SPSAssetClassLicense l with (nolock) ON l.[Expression-ObjectID] = s.[Expression-ObjectID]
                    LEFT JOIN 
                    ( 
	                    SELECT a.AssignedLicense as AssignedLicenseId, ISNULL(d.Target, tou.ID) AS Target, ISNULL(SUM(ISNULL(a.[Count], 0)), 0) as [Count] 
	                    FROM 
		                    LCMLicenseDemandClassLicenseAssignment a with (nolock) 
	                    INNER JOIN LCMLicenseDemandClassBase d with (nolock) ON d.[Expression-ObjectID] = a.[Expression-ObjectID]
	                    INNER JOIN SPSCommonClassBase c with (nolock) ON d.[Expression-ObjectID] = c.[Expression-ObjectID]
	                    INNER JOIN SPSOrgUnitClassBase ou with (nolock) ON ou.[ID] = c.OU
	                    INNER JOIN LCMDemandEntityClassBase tou with (nolock) ON tou.[Expression-ObjectID] = ou.[Expression-ObjectID]
	                    WHERE a.Exclusive = 1 
	                    GROUP BY a.AssignedLicense, ISNULL(d.Target, tou.ID)
                    ) al ON al.AssignedLicenseId = l.[ID] AND eu.ValidForTarget = al.Target
                    " + whereCondition + @";
                    UPDATE eu
                    SET AssignedCount = t.NewAssignedCount
                    FROM @TempAssignedCount as t
	                    JOIN SPSAssetClassLicenseExclusiveUsage eu on eu.ID = t.ID
                ";

			// Start the recalculation process via multiline query.
			DirectDbCommand command = new DirectDbCommand(availSql);
			// Batches are chained in the order available, free, exclusive usage, which the free
			// count batch relies on.
			command.Add(new DirectDbCommand(freeSql));
			command.Add(new DirectDbCommand(excluseUsageSql));

			return command;
		}

		/// <summary>
		/// Reads the flags of the pickup row whose Value equals the enum value; if no row matches,
		/// Rows[0] throws IndexOutOfRangeException.
		/// </summary>
		public LicenseTypeDetails GetLicenseTypeDetails(LicenseType type)
		{
			DataTable dt = FragmentRequestBase.SimpleLoad(SPSDataEngineSchemaReader.ClassGetIDFromName("SPSAssetPickupLicenseType"),
			                                              "IsSubscription, IsMaintenance, NeedsBase, NoLicense",
			                                              string.Format("Value = {0}", (int) type));
			LicenseTypeDetails details = new LicenseTypeDetails();
			DataRow row = dt.Rows[0];
			details.LicenseType = type;
			details.IsSubscription = ConvertHelper.ParseBool(row["IsSubscription"], false);
			details.IsMaintenance = ConvertHelper.ParseBool(row["IsMaintenance"], false);
			details.NeedsBaseLicense = ConvertHelper.ParseBool(row["NeedsBase"], false);
			details.IsNoLicense = ConvertHelper.ParseBool(row["NoLicense"], false);

			return details;
		}

		/// <summary>
		/// Builds the command that updates the reserved count of a single license from its exclusive usages.
		/// </summary>
		/// <param name="licenseObjId">The object id of the license to update.</param>
		[System.Diagnostics.CodeAnalysis.ExcludeFromCodeCoverage]
		private CommandBase UpdateExclusiveUsageStatistics(Guid licenseObjId)
		{
			// Builds, without executing, an update that sets the license's ReservedCount to the
			// sum of its exclusive usage counts, 0 when there are none; the object id is passed as
			// a parameter.
			LogHelper.LogDebug("Recalculate exclusive usage license statistical fields.");

			string sqlQuery = @"
					UPDATE l SET
						ReservedCount = (SELECT ISNULL(SUM([Count]), 0) AS [Count] FROM SPSAssetClassLicenseExclusiveUsage as e 
								WHERE e.[Expression-ObjectID] = l.[Expression-ObjectID])
					FROM SPSAssetClassLicenseState AS l 
					WHERE l.[Expression-ObjectID] = @ID";

			DirectDbCommand command = new DirectDbCommand(sqlCommand =>
			{
				sqlCommand.CommandText = sqlQuery;
				sqlCommand.AddParameter("@ID", licenseObjId);
			});
			return command;
		}

		/// <summary>
		/// Relation rows owned by the given license, i.e. its base licenses, with each relation's
		/// ID and AssignedCount.
		/// </summary>
		[System.Diagnostics.CodeAnalysis.ExcludeFromCodeCoverage]
		public DataRowCollection GetBaseLicenses(Guid updateLicenseObjId)
		{
			FragmentRequestBase frag = new FragmentRequestBase("SPSAssetClassLicenseBaseLicense", ColumnSelectOption.NoneFragment, "ID, BaseLicense, AssignedCount");
			frag.Where = string.Format("[Expression-ObjectID] = '{0}'", updateLicenseObjId);
			frag.SuppressSecurityColumns = true;
			frag.SuppressTypeIDHelperColumn = true;
			frag.Load();
			return frag.DataSet.Tables[frag.SelectTableName].Rows;
		}

		/// <summary>
		/// The reverse lookup: relation rows whose BaseLicense belongs to the given object, i.e.
		/// the licenses that use it as base.
		/// </summary>
		[System.Diagnostics.CodeAnalysis.ExcludeFromCodeCoverage]
		public DataRowCollection GetUpdateLicenses(Guid baseLicenseObjId)
		{
			FragmentRequestBase frag = new FragmentRequestBase("SPSAssetClassLicenseBaseLicense", ColumnSelectOption.NoneFragment, "[Expression-ObjectID], AssignedCount");
			frag.Where = string.Format("BaseLicense.[Expression-ObjectID] = '{0}'", baseLicenseObjId);
			frag.SuppressSecurityColumns = true;
			frag.SuppressTypeIDHelperColumn = true;
			frag.Load();
			return frag.DataSet.Tables[frag.SelectTableName].Rows;
		}

		/// <summary>
		/// Flattens the recursive upgrade tree of a license fragment id into a list where each
		/// entry names its parent; root entries have a null ParentId.
		/// </summary>
		private LicenseHierarchyInfo[] GetUpgradeLicenseHierarchy(Guid licenseId)
		{
			List<LicenseHierarchyInfo> hierarchicalList = new List<LicenseHierarchyInfo>();
			LicenseUpdateInfoCollection col = GetUpgradeLicenseHierarchy(licenseId, true);
			if (col.Count > 0)
			{
				ProcessHierarchicalCollection(hierarchicalList, col, Guid.Empty);
			}
			return hierarchicalList.ToArray();
		}

		/// <summary>
		/// Depth-first walk that adds each relation once, keyed by its assignment id. A relation
		/// already listed through another path is skipped together with its subtree, so a license
		/// reachable twice appears once, under its first parent.
		/// </summary>
		private void ProcessHierarchicalCollection(List<LicenseHierarchyInfo> hierarchicalList, LicenseUpdateInfoCollection collection, Guid parentLicenseId)
		{
			if (collection.Count == 0) return;
			foreach(var info in collection)
			{
				if (hierarchicalList.Any(item => item.AssigmentId == info.AssigmentId) == false)
				{
					hierarchicalList.Add(new LicenseHierarchyInfo()
						{
							AssigmentId = info.AssigmentId,
							Id = info.License.Id,
							ParentId = parentLicenseId == Guid.Empty ? null : new Guid?(parentLicenseId),
							ItemId = info.License.ItemID
						});
					ProcessHierarchicalCollection(hierarchicalList, info.Items, info.License.Id);
				}
			}
		}

		/// <summary>
		/// Like SetSoftware for the license model, without the org-unit check, the software stamp
		/// and journal entries: the licenses are reset to Active with reason ASSIGNMENTID_OK under
		/// a new process, the model is set, their assignments are removed, and the process is
		/// activated.
		/// </summary>
		public void SetLicenseModel(Guid[] licenseObjectIDs, Guid licenseModelId)
		{
			LogHelper.LogDebug(String.Format("Setting license model for {0} license(s)", licenseObjectIDs.Length));

			Guid processId = ProcessSessionManager.RegisterProcess();

			UpdateQueryCommand companyCommand = new UpdateQueryCommand(SPSDataEngineSchemaReader.ClassGetIDFromName("SPSAssetClassLicenseState"),
				"State, Reason, SourceProcess",
				string.Format("{0} AS State, {1} AS Reason, @Process AS SourceProcess", (int)LicenseState.Active, (int)LicenseStateReason.ASSIGNMENTID_OK),
				"[Expression-ObjectID] in (@IDs)");

			companyCommand.AsqlParameters.Add("@Process", processId);
			companyCommand.AsqlParameters.Add("@IDs", licenseObjectIDs);

			UpdateQueryCommand symUpdCommand = new UpdateQueryCommand(
				SPSDataEngineSchemaReader.ClassGetIDFromName("SPSAssetClassLicense"),
				"LicenseModel",
				"@Model AS LicenseModel",
				"[Expression-ObjectID] in (@IDs)");
			symUpdCommand.AsqlParameters.Add("@Model", licenseModelId);
			symUpdCommand.AsqlParameters.Add("@IDs", licenseObjectIDs);
			companyCommand.Add(symUpdCommand);

			companyCommand.Add(UnAssignmentLicenseManager.Instance.RemoveAllAssignments(processId));
			DataLayerHelper.ExecuteCommand(companyCommand);

			BizlogicProcessManager.ActivateObjectWithinProcess(new DemandActivationDescriptor(processId), new LicenseActivationDescriptor(processId));
		}

		private static class SingletonProvider
		{
			/// <summary>
			/// The runtime runs the static field initializer once, before first use, so every
			/// caller gets the same instance.
			/// </summary>
			internal static readonly LicenseManager _instance = new LicenseManager();
		}
	}
}
