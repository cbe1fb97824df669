/*
 * Creates application fingerprint records in the SPS data layer, looks them up, and changes which
 * software they report to and which state they are in. CreateFingerprint reuses a record matched
 * on name, manufacturer, version and language, or inserts one in a transaction, then may add a
 * tenant copy for the caller's organizational unit. Reset, Ignore and Assign each build one
 * combined update command and execute it. They then queue an inventory demands work item. Journal
 * entries for software links are raised while the command is being built, before it executes. One
 * shared instance is reached through Instance.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;
using Valnonex.Common;
using ConvertHelper = talnerex.SPS.Utility.ConvertHelper;
using Valnonex.Contracts.Platform.Journal;
using Valnonex.WorkProcess.Core.Components;
using talnerex.LicenseManager.BizLogic.Common.DataContracts;
using talnerex.LicenseManager.BizLogic.Components.Processes;
using talnerex.LicenseManager.BizLogic.Components.Utility;
using talnerex.LicenseManager.BizLogic.Components.MultiTenancy;
using talnerex.LicenseManager.BizLogic.Processing;
using talnerex.LicenseManager.BizLogic.Processing.WorkItems;
using talnerex.SPS.BizLayer.Services.Processes;
using talnerex.SPS.DataLayer;
using talnerex.SPS.DataLayer.Command;
using talnerex.SPS.DataLayer.DataReader;
using talnerex.SPS.DataLayer.Transaction;
using talnerex.SPS.Instrumentation;
using talnerex.SPS.Security;

namespace talnerex.LicenseManager.BizLogic.Components
{
	/// <summary>
	/// This class handles interactions with fingerprints which is included in SPS
	/// </summary>
	public class Fingerprint
	{
		/// <summary>
		/// Type name resolved to a type ID for the static field below, and again when a new
		/// fingerprint object is created.
		/// </summary>
		public const string FingerprintObjectType = "SPSApplicationType";

		/// <summary>
		/// Resolved when the class is first initialized, so the schema reader must be usable at
		/// that point or type initialization fails.
		/// </summary>
		public static Guid FingerprintObjectTypeId = SPSDataEngineSchemaReader.TypeGetIDFromName(FingerprintObjectType);

		/// <summary>
		/// The nested class delays creating the instance until Instance is first read, and the
		/// runtime's type initialization makes that creation happen once across threads.
		/// </summary>
		private static class SingletonProvider
		{
			internal static readonly Fingerprint _instance = new Fingerprint();
		}

		private Fingerprint() { }

		public static Fingerprint Instance
		{
			get { return SingletonProvider._instance; }
		}

		/// <summary>
		/// Returns a fragment ID, the ID of the SPSApplicationClassBase row, not an object ID. When
		/// the organizational unit maps to a tenant, it returns the tenant copy's fragment ID
		/// instead of the base record's.
		/// </summary>
		public virtual Guid CreateFingerprint(FingerprintInfo info)
		{
			// Clamped before the lookup so that the search and the insert use the same language
			// value, e.g. -1 becomes 0.
			if (info.Lcid < 0)
			{
				info.Lcid = 0;
			}
			// Skips the tenant check, so a matching record in any organizational unit is reused.
			var fragment = LookupFingerprint(info, true);
			if (fragment == null)
			{
				// A process context with a fresh Guid wraps the transaction. txn.Complete is
				// reached only after Update succeeds.
				using (ProcessContext ctx = ProcessManager.Instance.CreateContext("Create fingerprint", ProcessHelper.FingerprintsCreation, Guid.NewGuid()))
				{
					using (SPSTransactionScope txn = ctx.CreateTransactionScope())
					{
						// create fingerprint
						SPSObject newObject = ObjectRequest.CreateObject(SPSDataEngineSchemaReader.TypeGetIDFromName(FingerprintObjectType), SequentialGuid.NewSqlGuid());
						// prevent not null constraint
						if (info.Lcid < 0)
						{
							info.Lcid = 0;
						}

						DataRow row = newObject["SPSApplicationClassBase"];
						// Text is cut to 200, 200, 100 and 50 characters, so a 250-character name
						// is stored as its first 200.
						row["Name"] = ConvertHelper.TruncateString(info.Name, 200);
						row["Manufacturer"] = ConvertHelper.TruncateString(info.Manufacturer, 200);
						row["Version"] = ConvertHelper.TruncateString(info.Version, 100);
						row["Language"] = info.Lcid;
						row["CreatedBy"] = ConvertHelper.TruncateString(info.CreatedBy, 50);
						row["DetectionType"] = info.DetectionType;
						row["License"] = info.License;
						row["Description"] = info.Description;

						newObject.Update();
						// Pairs the new object ID with the row's ID so that both activation
						// (object ID) and the return value (fragment ID) can use it.
						fragment = new FragmentInfo(newObject.ObjectID, (Guid)row["ID"]);

						txn.Complete();
					}
				}
				// Activation happens only for a newly inserted record; one found by the lookup is
				// returned without being activated.
				if (info.ClassifyImmediately)
				{
					BizLogicStateManager.Instance.ActivateFingerprint(fragment.ObjectId);
				}
			}

			var result = fragment.FragmentId;
			if (info.OrgUnit != Guid.Empty)
			{
				// This second lookup adds the OU filter, so an existing record already in that
				// unit is reused as the tenant fragment.
				var tenantFragment = LookupFingerprint(info, false);
				if (tenantFragment == null)
				{
					// Check if OU is not global and create a tenant relationship
					var tenantOU = MultiTenancyManager.Instance.GetTenantOrganizationalUnit(info.OrgUnit);
					// A unit that resolves to the global unit gets no tenant copy, and the base
					// fragment ID is returned.
					if (tenantOU != LicenseTransfer.GlobalOrgUnitID)
					{
						// It is a tenant! Create only tenant fingerprint
						var newTenantObject = MultiTenancyManager.Instance.CreateTenantFingerprint(fragment.ObjectId, tenantOU);
						// The tenant object's ID and its SPSApplicationClassBase row ID become the
						// tenant fragment.
						tenantFragment = new FragmentInfo(ConvertHelper.ParseGuid(newTenantObject.ObjectID), ConvertHelper.ParseGuid(newTenantObject["SPSApplicationClassBase"]["ID"]));
					}
				}
				if (tenantFragment != null)
				{
					result = tenantFragment.FragmentId;
				}
			}
			return result;
		}

		/// <summary>
		/// Builds a where clause from the info's name, manufacturer, version and language, and
		/// returns the first matching row's object and fragment IDs, or null when nothing matches.
		/// </summary>
		private FragmentInfo LookupFingerprint(FingerprintInfo info, bool skipTenantCheck)
		{
			StringBuilder whereClause = new StringBuilder();
			// An empty or whitespace manufacturer is matched as NULL rather than as an empty
			// string.
			whereClause.AppendFormat("Name=N'{0}' AND {1} AND Version=N'{2}' AND Language = {3}",
				ConvertHelper.EncodeDbString(info.Name),
				ComposeClauseForEmptyString("Manufacturer", ConvertHelper.EncodeDbString(info.Manufacturer)),
				ConvertHelper.EncodeDbString(info.Version),
				info.Lcid);
			if (!skipTenantCheck && info.OrgUnit != Guid.Empty)
			{
				// Added only when the tenant check is wanted and an organizational unit is set.
				whereClause.AppendFormat(" AND T(SPSCommonClassBase).OU = '{0}'", info.OrgUnit);
			}
			DataTable resultTable = FragmentRequestBase.SimpleLoad(DataSchemaHelper.SPSApplicationClassBaseId,
				"ID AS ID, [Expression-ObjectID] AS ObjID", whereClause.ToString());
			// If several rows match, only the first is used.
			if (resultTable.Rows.Count > 0)
			{
				return new FragmentInfo(ConvertHelper.ParseGuid(resultTable.Rows[0]["ObjID"]), ConvertHelper.ParseGuid(resultTable.Rows[0]["ID"]));
			}
			return null;
		}

		/// <summary>
		/// Aktiviert einen Fingerprint. Setzt den Demandmanager sofort ein, um die passenden Instanzen zu suchen.
		/// </summary>
		/// <param name="fingerprintObjIds"></param>
		public virtual void ResetFingerprints(Guid[] fingerprintObjIds)
		{
			// Order: clear the software link and set Recognized with reason 306 in one command,
			// execute it, activate each fingerprint, then queue a Remove demand work item.
			var command = UnassignSoftware(fingerprintObjIds, FingerprintState.Recognized, 306);

			DataLayerHelper.ExecuteCommand(command);

			ClassifyFingerprints(fingerprintObjIds);

			var workItem = new InventoryDemandsManagerWorkItem(
				new InventoryEventArgs(FragmentIdType.Singular, fingerprintObjIds, InventoryFilterType.Fingerprint),
				DemandAction.Remove);

			BizLogicProcessManager.Instance.Queue.Add(workItem);
		}

		/// <summary>
		/// Deaktiviert einen Fingerprint. Überführt ihn in den Ignoriert Zustand. Deaktiviert alle betroffenen Instanzen.
		/// </summary>
		/// <param name="fingerprintObjIds"></param>
		/// <param name="reason"></param>
		public virtual void IgnoreFingerprints(Guid[] fingerprintObjIds, int reason)
		{
			// If building or executing the command throws, the registered session is unregistered
			// before the exception is rethrown.
			var sessionId = ProcessSessionManager.RegisterProcess();
			try
			{
				var command = UnassignSoftware(fingerprintObjIds, FingerprintState.Ignored, reason);

				DataLayerHelper.ExecuteCommand(command);
			}
			catch
			{
				ProcessSessionManager.UnregisterProcess(sessionId);
				throw;
			}
			
			// Queued only after the Ignored state and reason have been written.
			var workItem = new InventoryDemandsManagerWorkItem(
				new InventoryEventArgs(FragmentIdType.Singular, fingerprintObjIds, InventoryFilterType.Fingerprint),
				DemandAction.Remove);

			BizLogicProcessManager.Instance.Queue.Add(workItem);
		}

		/// <summary>
		/// Weist Fingerprints einer Software zu.
		/// </summary>
		/// <param name="fingerprintObjIds"></param>
		/// <param name="softwareId"></param>
		public virtual void AssignFingerprints(Guid[] fingerprintObjIds, Guid softwareId)
		{
			// 1. change the reportAs relation 
			// 2. enqueue classify inventory demand manager
			var command = AssignFingeprintsToSoftware(fingerprintObjIds, softwareId);

			// The command sets ReportAs to the given software and the state to Acknowledged with
			// reason 304. Journal entries were already raised while it was built.
			DataLayerHelper.ExecuteCommand(command);

			// Uses DemandAction.All, where reset and ignore use Remove.
			InventoryDemandsManagerWorkItem workItem = new InventoryDemandsManagerWorkItem(
					new InventoryEventArgs(FragmentIdType.Singular, fingerprintObjIds, InventoryFilterType.Fingerprint),
					DemandAction.All);

			BizLogicProcessManager.Instance.Queue.Add(workItem);
		}

		/// <summary>
		/// Aktualisiert die Weise für den Fingerprint und legt etwaige fehlende demanded Instanzen an.
		/// </summary>
		/// <param name="fingerprintObjIds"></param>
		private void ClassifyFingerprints(Guid[] fingerprintObjIds)
		{
			// One activation per object ID, in array order; an empty array does nothing.
			foreach (Guid fingerprintObjId in fingerprintObjIds)
			{
				BizLogicStateManager.Instance.ActivateFingerprint(fingerprintObjId);
			}
		}

		private CommandBase SetFingerprintStateReason(Guid[] fingerprintObjIds, FingerprintState targetState, int targetReason)
		{
			// Writes the same state and reason to every listed object, e.g. reason 306 gives "… AS
			// State, 306 AS Reason", with the state as its integer value.
			var command = new UpdateQueryCommand(SPSDataEngineSchemaReader.ClassGetIDFromName("SPSApplicationClassState"),
				"State, Reason",
				$"{(int)targetState} AS State, {targetReason} AS Reason",
				DataLayerHelper.BuildInCondition("[Expression-ObjectID]", fingerprintObjIds));
			return command;
		}

		private CommandBase UnassignSoftware(Guid[] fingerprintObjIds, FingerprintState targetState, int targetReason)
		{
			// Reads each fingerprint's current software before the link is cleared, so the former
			// links can be journaled.
			FragmentRequestReport classify = new FragmentRequestReport(
				DataSchemaHelper.SPSApplicationClassBaseId,
				"ReportAs.[Expression-ObjectID] as SoftwareObjID,\r\n\t\t\t\t\t  [ID] as AppID");
			classify.SuppressSecurityColumns = true;
			classify.SuppressTypeIDHelperColumn = true;
			classify.Where = DataLayerHelper.BuildInCondition("[Expression-ObjectID]", fingerprintObjIds);
			classify.Load();

			var reportAs = new Dictionary<Guid, List<Guid>>();
			var readerTable = classify.DataSet.Tables[classify.SelectTableName];
			// Distinct software IDs. E.g. A and B report to S1, C reports to S2 and D reports to
			// none; this gives {S1: [A, B], S2: [C]}. D's empty value parses to Guid.Empty and is
			// skipped.
			var distinctSoftwareTable = readerTable.DefaultView.ToTable(true, new[] { "SoftwareObjID" });
			foreach (DataRow row in distinctSoftwareTable.Rows)
			{
				Guid referencedSoftwareObjId = ConvertHelper.ParseGuid(row["SoftwareObjID"], Guid.Empty);
				if (referencedSoftwareObjId != Guid.Empty)
				{
					// Gathers the fingerprint fragment IDs of every row pointing at this software.
					var rowsFragments = readerTable.Select($"SoftwareObjID = '{referencedSoftwareObjId}'");
					var fingerprintIDs = rowsFragments.Select(r => ConvertHelper.ParseGuid(r["AppID"])).ToList();
					if (fingerprintIDs.Count > 0)
					{
						reportAs.Add(referencedSoftwareObjId, fingerprintIDs);
					}
				}
			}

			// unassign the current license from all fingerprints (those that don't have a license, would not get demanded like that because they are based on their software)
			UpdateQueryCommand script = new UpdateQueryCommand(SPSDataEngineSchemaReader.ClassGetIDFromName("SPSApplicationClassBase"),
				"ReportAs, ClassifiedUsing", "NULL AS ReportAs, NULL AS ClassifiedUsing", DataLayerHelper.BuildInCondition("[Expression-ObjectID]", fingerprintObjIds)); 
			// Raises one Unlinked journal entry per previously linked software, listing fragment
			// IDs rather than object IDs.
			foreach (var softwareObjId in reportAs.Keys)
			{
				var fingerprints = reportAs[softwareObjId];

				//Raising an unassign journal entry only if the fingerprint was assigned
				JournalEntryParameterCollection journalParameters = new JournalEntryParameterCollection
				{
					new JournalEntryResourceStringParameter("linkState", "Unlinked", typeof(Software)),
					new JournalEntryDataObjectParameter("assignedFingerprint", DataSchemaHelper.SPSApplicationClassBaseId, fingerprints.ToArray())
				};
				// Needs an interactive principal on the current SPS principal for the acting
				// user's fragment ID.
				DataLayerHelper.AddEntryToJournal(DataSchemaHelper.SPSSoftwareTypeId, softwareObjId, ActivityAction.LinkSoftware, SpsPrincipal.Current.InteractivePrincipal.Identity.UserFragmentID, journalParameters);
			}
			// The state update is added to the same command, so one ExecuteCommand applies both
			// the unlinking and the state change.
			script.Add(SetFingerprintStateReason(fingerprintObjIds, targetState, targetReason));
			return script;
		}

		/// <summary>
		/// softwareId is a fragment ID: it is written into ReportAs directly and is mapped to an
		/// object ID only for the journal.
		/// </summary>
		private CommandBase AssignFingeprintsToSoftware(Guid[] fingerprintObjIds, Guid softwareId)
		{
			FragmentRequestReport classify = new FragmentRequestReport(
				DataSchemaHelper.SPSApplicationClassBaseId,
				"ReportAs.[Expression-ObjectID] as SoftwareObjID,\r\n\t\t\t\t\t  [ID] as AppID");
			classify.SuppressSecurityColumns = true;
			classify.SuppressTypeIDHelperColumn = true;
			classify.Where = DataLayerHelper.BuildInCondition("[Expression-ObjectID]", fingerprintObjIds);
			classify.Load();
						
			var reportAs = new Dictionary<Guid, List<Guid>>();
			var readerTable = classify.DataSet.Tables[classify.SelectTableName];
			var distinctSoftwareTable = readerTable.DefaultView.ToTable(true, new[] { "SoftwareObjID" });
			foreach (DataRow row in distinctSoftwareTable.Rows)
			{
				Guid referencedSoftwareObjId = ConvertHelper.ParseGuid(row["SoftwareObjID"], Guid.Empty);
				if (referencedSoftwareObjId != Guid.Empty)
				{
					var rowsFragments = readerTable.Select($"SoftwareObjID = '{referencedSoftwareObjId}'");
					var fingerprintIDs = rowsFragments.Select(r => ConvertHelper.ParseGuid(r["AppID"])).ToList();
					if (fingerprintIDs.Count > 0)
					{
						reportAs.Add(referencedSoftwareObjId, fingerprintIDs);
					}
				}
			}

			// migrate reportas from all fingerprints first
			UpdateQueryCommand script = new UpdateQueryCommand(DataSchemaHelper.SPSApplicationClassBaseId,
				"ReportAs, ClassifiedUsing", $"'{softwareId}' AS ReportAs, NULL AS ClassifiedUsing",
				DataLayerHelper.BuildInCondition("[Expression-ObjectID]", fingerprintObjIds));
			
			// An Unlinked entry is raised for every software previously linked, including the
			// target software if some fingerprints were already linked to it.
			foreach (var softwareObjId in reportAs.Keys)
			{
				var fingerprints = reportAs[softwareObjId];

				//Raising an unassign journal entry only if the fingerprint was assigned
				JournalEntryParameterCollection journalParameters = new JournalEntryParameterCollection
				{
					new JournalEntryResourceStringParameter("linkState", "Unlinked", typeof(Software)),
					new JournalEntryDataObjectParameter("assignedFingerprint", DataSchemaHelper.SPSApplicationClassBaseId, fingerprints.ToArray())
				};
				DataLayerHelper.AddEntryToJournal(DataSchemaHelper.SPSSoftwareTypeId, softwareObjId, ActivityAction.LinkSoftware, SpsPrincipal.Current.InteractivePrincipal.Identity.UserFragmentID, journalParameters);
			}

			// The journal is keyed by software object ID, so the target's object ID is read from
			// its fragment ID.
			Guid targetSoftwareObjId = ConvertHelper.ParseGuid(ClassReader.GetValue("SPSSoftwareClassBase", softwareId, "[Expression-ObjectID]"));

			// Reloads fragment IDs for all given fingerprints, whether or not they were linked
			// before, to list them in the Linked entry.
			classify = new FragmentRequestReport(DataSchemaHelper.SPSApplicationClassBaseId,
				"[ID] as AppID");
			classify.SuppressSecurityColumns = true;
			classify.SuppressTypeIDHelperColumn = true;
			classify.Where = DataLayerHelper.BuildInCondition("[Expression-ObjectID]", fingerprintObjIds);
			classify.Load();
			var classifyTable = classify.DataSet.Tables[classify.SelectTableName];

			var targetFingerprints = new List<Guid>();

			foreach (DataRow row in classifyTable.Rows)
			{
					Guid referencedAppClassId = ConvertHelper.ParseGuid(row["AppID"], Guid.Empty);
					if (referencedAppClassId != Guid.Empty)
					{
						targetFingerprints.Add(referencedAppClassId);
					}
			}

			// No Linked entry is raised when none of the object IDs resolved to a fingerprint row.
			if (targetFingerprints.Count > 0)
			{
				JournalEntryParameterCollection journalParameters = new JournalEntryParameterCollection
				{
					new JournalEntryResourceStringParameter("linkState", "Linked", typeof(Software)),
					new JournalEntryDataObjectParameter("assignedFingerprint", DataSchemaHelper.SPSApplicationClassBaseId, targetFingerprints.ToArray())
				};
				DataLayerHelper.AddEntryToJournal(DataSchemaHelper.SPSSoftwareTypeId, targetSoftwareObjId, ActivityAction.LinkSoftware, SpsPrincipal.Current.InteractivePrincipal.Identity.UserFragmentID, journalParameters);
			}

			// Assigned fingerprints always end in Acknowledged with reason 304.
			script.Add(SetFingerprintStateReason(fingerprintObjIds, FingerprintState.Acknowledged, 304));

			return script;
		}

		/// <summary>
		/// Maps object IDs to fragment IDs in table order. Object IDs without a row are left out,
		/// so the result can be shorter than the input.
		/// </summary>
		internal Guid[] GetFingerprintFragmentIDs(Guid[] fingerprintObjIds)
		{
			var fr = new FragmentRequestBase("SPSApplicationClassBase", ColumnSelectOption.ValueColumns, "ID")
			{
				Where = DataLayerHelper.BuildInCondition("[Expression-ObjectID]", fingerprintObjIds),
				SuppressSecurityColumns = true,
				SuppressTypeIDHelperColumn = true
			};
			fr.Load();

			var table = fr.DataSet.Tables[fr.SelectTableName];
			var result = new List<Guid>();
			foreach (DataRow row in table.Rows)
			{
				result.Add((Guid)row["ID"]);
			}
			return result.ToArray();
		}
		
		/// <summary>
		/// Tests the trimmed value but embeds it untrimmed: "  " yields "Manufacturer IS NULL", and
		/// "X" yields "Manufacturer = N'X' ".
		/// </summary>
		private string ComposeClauseForEmptyString(string fieldName, string value)
		{	//Checking if the manufacturer is empty string/ white space or NULL
			return string.IsNullOrEmpty(value?.Trim()) ? $"{fieldName} IS NULL" : $"{fieldName} = N'{value}' ";
		}
	}
}
