/*
 * Applies edits to software objects and runs the license bookkeeping that follows from them. The
 * edits cover AD group links, fingerprints, suite and downgrade relations, license models,
 * approval and reporting modes, license providers and templates. Most operations build query
 * commands, chain them with Add into one batch and execute it through DataLayerHelper. Larger
 * resets first stamp the affected demand or license rows with a process id in SourceProcess. Later
 * commands, statistics recalculation and the activation calls through the process manager then
 * touch only the stamped rows. The software class also stores counters (LicenseCount, DemandCount,
 * AssignedCount, Downgraded, InstallationCount), which are kept current here either by small
 * incremental updates or by batched SQL recalculation, and most user-visible changes also write a
 * journal entry for the software object.
 */
namespace talnerex.LicenseManager.BizLogic.Components
{
	using Common.DataContracts;
	using Valnonex.Common;
	using Valnonex.DataLayer.Common;
	using Valnonex.WorkProcess.Core.Components;
	using Valnonex.WorkProcess.Core.StateManager;
	using Processes;
	using Processing;
	using Processing.WorkDescriptors;
	using Processing.WorkItems;
	using Repository;
	using SPS.BizLayer.Services.Processes;
	using SPS.DataLayer;
	using SPS.DataLayer.Command;
	using SPS.DataLayer.DataReader;
	using SPS.DataLayer.Transaction;
	using SPS.Security;
	using SPS.Utility.GlobalConfiguration;
	using System;
	using System.Collections.Generic;
	using System.Data;
	using System.Linq;
	using System.Text;
	using System.Data.Common;
	using System.Diagnostics.CodeAnalysis;
	using LicenseDemand;
	using License;
	using SPS.Licensing;
	using Utility;
	using Valnonex.Contracts.Platform.Journal;

	/// <summary>
	/// Implementation of Software WorkflowAction
	/// </summary>
	public class Software
	{
		#region / / Singelton

		/// <summary>
		/// Singelton provider
		/// </summary>
		private static class SingletonProvider
		{
			#region Fields

			/// <summary>
			/// License Software
			/// </summary>
			internal static readonly Software _instance = new Software();

			#endregion
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="Software"/> class.
		/// </summary>
		private Software()
		{
		}

		/// <summary>
		/// Gets the instance.
		/// </summary>
		/// <value>The instance.</value>
		public static Software Instance
		{
			// Reading SingletonProvider._instance triggers the nested class's static
			// initialization, so the single Software object is created on first access of this
			// property. The private constructor keeps other code from creating a second instance.
			get
			{
				return SingletonProvider._instance;
			}
		}

		#endregion

		#region Fields

		/// <summary>
		/// Reference to Biz logic process manager
		/// </summary>
		private IBizlogicProcessManager _processManager = null;

		#endregion

		#region Properties

		/// <summary>
		/// Gets or sets the biz logic process manager.
		/// </summary>
		/// <value>The biz logic process manager.</value>
		public virtual IBizlogicProcessManager BizlogicProcessManager
		{
			// Falls back to the shared BizLogicProcessManager.Instance while no override has been
			// assigned, so assigning null restores the default. Only calls made through this
			// property see an override; several methods below call BizLogicProcessManager.Instance
			// directly instead.
			get { return _processManager ?? BizLogicProcessManager.Instance; }
			// Stores an override, for example a substitute manager, which the activation calls in
			// the demand-reset methods then use instead of the shared instance.
			set { _processManager = value; }
		}

		#endregion

		#region / / Methods

		#region / LCM Certificate

		/// <summary>
		/// Holds information, wether the LCM module is properly licensed.
		/// </summary>
		/// <returns></returns>
		public bool IsLcmCertificateValid()
		{
			// The licensing check depends only on this fixed product name; whether the module
			// counts as licensed is decided entirely by Provider.Instance.
			string productName = "m42LicenseManager";

			return Provider.Instance.IsLicensed(productName);
		}

		#endregion

		#region /LicenseModelChanges

		/// <summary>
		///  is LCM License Model Reinit Required
		/// </summary>
		/// <param name="changes"></param>
		/// <returns></returns>
		public bool IsLicenseModelReinitRequired(ObjectChanges changes)
		{
			// init is required always if any attribute of root class changes
			if (changes.Classes.ContainsKey("LCMLicenseModelClassBase"))
			{
				// store class changes
				ClassChanges classChanges = changes.Classes["LCMLicenseModelClassBase"];

				// define key fragment attributes
				string[] criticalAttributes =
				{
					"InstallationBased",
					"CountExpression",
					"ConsolidationType",
					"VirtualInstancesAllowed"
				};

				// check class changes
				foreach (string attributeName in criticalAttributes)
                {
					// Only these four attributes count, and the first one found ends the search. A
					// change to any other attribute of the license model class, or a change set
					// without that class, falls through to false.
					if (classChanges.Changes.ContainsKey(attributeName))
                    {
						return true;
                    }
                }
			}

			// Reached when the license model class is absent from the change set or none of the
			// four listed attributes changed.
			return false;
		}


		/// <summary>
		/// Applies the license model changes.
		/// </summary>
		/// <param name="changes">The changes.</param>
		/// <param name="reinitRequired"><c>true</c> if reinit required; otherwise, <c>false</c>.</param>
		public void ApplyLicenseModelChanges(ObjectChanges changes, bool reinitRequired)
		{
			// Nothing happens unless the change set reports a change and the caller asks for a
			// reinit; callers can compute the flag with IsLicenseModelReinitRequired.
			if (!changes.HasChanged || !reinitRequired)
			{
				return;
			}

			// receive License Model identifier
			Guid objectId = Guid.Empty;
			// objectId stays Guid.Empty when the base class fragment is missing or has an empty
			// id. The load below expects a license model row for objectId, because it reads
			// Rows[0] directly.
			if (changes.Classes.ContainsKey("LCMLicenseModelClassBase") && 
				changes.Classes["LCMLicenseModelClassBase"].FragmentID != Guid.Empty)
			{
				objectId = changes.Classes["LCMLicenseModelClassBase"].FragmentID;
			}

			// prepare process
			LogHelper.WriteLog("Setting LicenseModel for license demands in scope of ApplyLicenseModelChanges", LogType.DEBUG);
			// The registered process id is written into SourceProcess of every demand reset below,
			// and every later step of this method filters on that stamp to reach the same demands.
			Guid processId = Valnonex.WorkProcess.Core.Components.ProcessSessionManager.RegisterProcess();

			// receive new CountExpression value
			DataRow licenseModelData = FragmentRequestBase.SimpleLoad(DataSchemaHelper.LCMLicenseModelClassBaseId, "CountExpression", 
				string.Format("ID = '{0}'", objectId)).Rows[0];
			// A null or unreadable CountExpression falls back to "1", so every recalculated demand
			// then gets a Count of 1. The text is placed verbatim into the update expression and
			// into the WHERE comparison below.
			string countExpressionText =
				ConvertHelper.ParseString(licenseModelData["CountExpression"], "1");

			// prepare query for statistics recalculation
			CommandBase recalculateStatisticsCommand = null;
			// When the count expression reads server statistics, those statistics are recomputed
			// for this model first: the state and count updates are attached to the
			// stored-procedure command, which then heads the batch, so the counts are evaluated
			// against fresh values.
			if (countExpressionText.Contains("LCMLicenseDemandClassServerStatistics"))
			{
				recalculateStatisticsCommand =
					StoredProcedureDbHelper.GetRecalculateStatisticsCommand(objectId);
			}

			// prepare local command batch
			UpdateQueryCommand demandClassStateUpdateCommand = new UpdateQueryCommand(
				DataSchemaHelper.LCMLicenseDemandClassStateId, 
				"State, Reason, SourceProcess",
				string.Format(	"{0} AS State, {1} AS Reason, '{2}' AS SourceProcess",
								(int)LicenseDemandState.Registered,
								(int)LicenseDemandStateReason.SelectedAutomatically,
								processId),
				string.Format(	"T(LCMLicenseDemandClassBase).LicenseModel = '{0}' AND \r\n" +
					"\t\t\t\t\t\tState > {1} AND State <> {2} AND NOT(State = {3} AND Reason = {4})",
					objectId,
					(int)LicenseDemandState.Registered,
					(int)LicenseDemandState.Assigned,
					(int)LicenseDemandState.Qualified,
					(int)LicenseDemandStateReason.LicenseModelChanged));

			// The preceding command moves demands of this model back to Registered with reason
			// SelectedAutomatically and stamps them with processId. It skips demands that are
			// Registered or lower, Assigned, or Qualified because of a license model change. This
			// second command then recomputes Count only for stamped demands flagged
			// RecalculateCountAutomatically whose Count differs. Example: with expression "1" a
			// stamped demand with Count 3 becomes 1, and one already at 1 is left alone.
			UpdateQueryCommand demandCountUpdateCommand = new UpdateQueryCommand(
				DataSchemaHelper.LCMLicenseDemandClassBaseId,
				"[Count]",
				string.Format("{0} as [Count]", countExpressionText),
				string.Format("T(LCMLicenseDemandClassState).SourceProcess = '{0}' AND RecalculateCountAutomatically = 1 AND [Count] <> {1}",
					processId,
					countExpressionText));
			// The count update must run after the state update, because its WHERE clause finds its
			// demands through the SourceProcess value the state update writes.
			demandClassStateUpdateCommand.Add(demandCountUpdateCommand);

			// Only one of the two commands is executed: the statistics command when it exists,
			// since the local batch is then chained behind it, otherwise the local batch alone.
			if (recalculateStatisticsCommand != null)
			{
				recalculateStatisticsCommand.Add(demandClassStateUpdateCommand);

				// execute SP
				DataLayerHelper.ExecuteCommand(recalculateStatisticsCommand);
			}
			else
			{
				// execute it
				DataLayerHelper.ExecuteCommand(demandClassStateUpdateCommand);
			}

			// local reset of licenses statistics
			demandClassStateUpdateCommand = new UpdateQueryCommand(
				DataSchemaHelper.LCMLicenseDemandClassStateId, 
				"MissingLicensesCount, AssignedLicensesCount",
				string.Format("T(LCMLicenseDemandClassBase).[Count] AS MissingLicensesCount, 0 AS AssignedLicensesCount"),
				string.Format("SourceProcess = '{0}'", processId));

			// The second batch works only on the stamped demands. It sets MissingLicensesCount to
			// the demand's Count with zero assigned, clears Ignored, IgnoreReason and BaseDemand,
			// removes all license assignments, and resets consolidated demands whose base demand
			// carries the stamp unless their reason is LicenseModelChanged.
			UpdateQueryCommand demandClassBaseResetCommand = new UpdateQueryCommand(
				DataSchemaHelper.LCMLicenseDemandClassBaseId, 
				"Ignored, IgnoreReason, BaseDemand",
				"0 AS Ignored, NULL AS IgnoreReason, NULL AS BaseDemand",
				string.Format("T(LCMLicenseDemandClassState).SourceProcess = '{0}'", processId));
			
			// The base reset, the assignment removal and the consolidation reset are all chained
			// onto the state reset and executed together. Afterwards ActivateObjectWithinProcess
			// re-evaluates licenses and demands carrying processId, which is what finally assigns
			// licenses again under the new model.
			demandClassStateUpdateCommand.Add(demandClassBaseResetCommand);

			// reset assignments
			demandClassStateUpdateCommand.Add(LicenseDemand.Assignment.UnAssignmentLicenseDemandManager.Instance.GetRemoveAllAssignmentsQuery(processId));

			// reset consolidation
			demandClassStateUpdateCommand.Add(
				LicenseDemand.LicenseDemandManager.Instance.ResetConsolidatedDemands(
				processId, 
				new Guid[]{},
				string.Format("T(LCMLicenseDemandClassBase).BaseDemand.T(LCMLicenseDemandClassState).SourceProcess = '{0}' AND Reason <> {1}", 
					processId,
					(int)LicenseDemandStateReason.LicenseModelChanged)));

			// execute it
			DataLayerHelper.ExecuteCommand(demandClassStateUpdateCommand);

			// reactivate demands and licenses
			BizlogicProcessManager.ActivateObjectWithinProcess(
				new LicenseActivationDescriptor(processId),
				new DemandActivationDescriptor(processId));
		}
		#endregion

		#region Changes

		/// <summary>
		/// Applies a collection of changes to the software.
		/// </summary>
		/// <param name="changes">The Software being changed.</param>
		/// <param name="runPostProcessOnly">Normally the change collection contains changes that trigger JOIN related postprocessing. This parameter controls, if the change set shall really be applied or if only postprocessing is done.</param>
		[SuppressMessage("Microsoft.Maintainability", "CA1502:AvoidExcessiveComplexity")]
		internal void ApplyChanges(ObjectChanges changes, bool runPostProcessOnly)
		{
			// Processes each known section of the change set in turn; every section is optional
			// and is skipped when its key is absent. Journal entries are written only for existing
			// objects. Work that depends on several sections is collected in the two flags below
			// and queued once, at the end.
			Guid softwareObjId = changes.ObjectID;

			// Set when the downgrade-consolidation setting is toggled on an existing object, or
			// when either entitlement relation (valid for / valid from) appears in the change set.
			// It queues one side-by-side consolidation work item at the end.
			bool consolidationByDowngrades = false;
			// Set only when entitlements are removed from either relation; it queues a reset of
			// demands whose downgrade entitlements are no longer valid.
			bool createHardwareRelatedDemand = false;
			// AD group links arrive as multi-fragments, one per link row, and are handled
			// separately in ApplyADGroupChanges, which also writes its own journal entries.
			if (changes.MultiFragments.ContainsKey("SPSSoftwareClassADGroup"))
			{
				ApplyADGroupChanges(softwareObjId, changes, runPostProcessOnly);
			}

			if (changes.Classes.ContainsKey("SPSApplicationUsageClassSettings"))
			{
				// TrackSessions and TrackUsages only produce journal entries here; the setting
				// values themselves are not written by this method. Both use the TrackRemote
				// action and differ only in the resource key of the option name.
				ClassChanges Settings = changes.Classes["SPSApplicationUsageClassSettings"];

				if (Settings.Changes.ContainsKey("TrackSessions"))
				{
					// ParseBool falls back to false, so a null or unreadable new value is
					// journaled as "SwitchOff".
					bool newValue = ConvertHelper.ParseBool(Settings.Changes["TrackSessions"].NewValue, false);
					
					// New objects get no journal entry; the same rule guards every journal write
					// in this method.
					if (!changes.IsObjectNew)
					{
						var jEntryParameters = new JournalEntryParameterCollection();
						jEntryParameters.Add(new JournalEntryResourceStringParameter("remoteOption", "RemoteAccess", typeof(Software)));
						jEntryParameters.Add(new JournalEntryResourceStringParameter("optionState", newValue ? "SwitchOn" : "SwitchOff", typeof(Software)));
						DataLayerHelper.AddEntryToJournal(DataSchemaHelper.SPSSoftwareTypeId, softwareObjId, ActivityAction.TrackRemote, SpsPrincipal.Current.InteractivePrincipal.Identity.UserFragmentID, jEntryParameters);
					}
				}

				if (Settings.Changes.ContainsKey("TrackUsages"))
				{
					bool newValue = ConvertHelper.ParseBool(Settings.Changes["TrackUsages"].NewValue, false);
					
					if (!changes.IsObjectNew)
					{
						var jEntryParameters = new JournalEntryParameterCollection();
						jEntryParameters.Add(new JournalEntryResourceStringParameter("remoteOption", "RemoteUsage", typeof(Software)));
						jEntryParameters.Add(new JournalEntryResourceStringParameter("optionState", newValue ? "SwitchOn" : "SwitchOff", typeof(Software)));
						DataLayerHelper.AddEntryToJournal(DataSchemaHelper.SPSSoftwareTypeId, softwareObjId, ActivityAction.TrackRemote, SpsPrincipal.Current.InteractivePrincipal.Identity.UserFragmentID, jEntryParameters);
					}
				}

				// Unlike the two settings above, this one also sets the consolidation flag, but
				// only for existing objects, so toggling it on a newly created software queues no
				// consolidation.
				if (Settings.Changes.ContainsKey("ConsolidationByDowngrades"))
				{
					bool newValue = ConvertHelper.ParseBool(Settings.Changes["ConsolidationByDowngrades"].NewValue, false);
					
					if (!changes.IsObjectNew)
					{
						consolidationByDowngrades = true;
						var jEntryParameters = new JournalEntryParameterCollection();
						jEntryParameters.Add(new JournalEntryResourceStringParameter("optionState", newValue ? "SwitchOn" : "SwitchOff", typeof(Software)));
						DataLayerHelper.AddEntryToJournal(DataSchemaHelper.SPSSoftwareTypeId, softwareObjId, ActivityAction.TrackConsolidationByDowngrades, SpsPrincipal.Current.InteractivePrincipal.Identity.UserFragmentID, jEntryParameters);
					}
				}
			}

			// All relation-based sections below live on the software base class, so none of them
			// runs when that class is absent from the change set.
			if (changes.Classes.ContainsKey("SPSSoftwareClassBase"))
			{
				ClassChanges sft = changes.Classes["SPSSoftwareClassBase"];

				#region Fingerprint

				// InventoryApplication holds the fingerprints reported as this software. Added
				// fingerprints are assigned first and removed ones unassigned afterwards; both
				// write the AssignedFingerPrint action and differ only in linkState.
				if (sft.Relations.ContainsKey("InventoryApplication"))
				{
					RelationsChanges rel = sft.Relations["InventoryApplication"];

					#region Assign Fingerprint

					// AssignFingerprints executes its database batch at once and queues demand
					// recalculation for the fingerprints. The RunPostProcessOnly flag decides
					// whether it also rewrites the fingerprints' ReportAs link.
					if (rel.AddedRelations.Count > 0)
					{
						AssignFingerprintsInfo info = new AssignFingerprintsInfo();
						info.FingerprintIds = rel.AddedRelations.ToArray();
						info.RunPostProcessOnly = runPostProcessOnly;
						AssignFingerprints(softwareObjId, info);
						var jEntryParameters = new JournalEntryParameterCollection();
						jEntryParameters.Add(new JournalEntryResourceStringParameter("linkState", "Linked", typeof(Software)));
						jEntryParameters.Add(new JournalEntryDataObjectParameter("assignedFingerprint", DataSchemaHelper.SPSApplicationClassBaseId, rel.AddedRelations.ToArray()));
						if ((jEntryParameters.Count > 0) && (!changes.IsObjectNew))
							DataLayerHelper.AddEntryToJournal(DataSchemaHelper.SPSSoftwareTypeId, softwareObjId, ActivityAction.AssignedFingerPrint, SpsPrincipal.Current.InteractivePrincipal.Identity.UserFragmentID, jEntryParameters);
					}

					#endregion

					#region Resolve Fingerprint

					// Unassigning resets the fingerprints' state to Detected, recalculates the
					// installation count, and queues removal of dependent demands before each
					// fingerprint is reactivated.
					if (rel.RemovedRelations.Count > 0)
					{
						AssignFingerprintsInfo info = new AssignFingerprintsInfo();
						info.FingerprintIds = rel.RemovedRelations.ToArray();
						info.RunPostProcessOnly = runPostProcessOnly;
						UnassignFingerprints(softwareObjId, info);
						var jEntryParameters = new JournalEntryParameterCollection();
						jEntryParameters.Add(new JournalEntryResourceStringParameter("linkState", "Unlinked", typeof(Software)));
						jEntryParameters.Add(new JournalEntryDataObjectParameter("assignedFingerprint", DataSchemaHelper.SPSApplicationClassBaseId, rel.RemovedRelations.ToArray()));
						if ((jEntryParameters.Count > 0) && (!changes.IsObjectNew))
							DataLayerHelper.AddEntryToJournal(DataSchemaHelper.SPSSoftwareTypeId, softwareObjId, ActivityAction.AssignedFingerPrint, SpsPrincipal.Current.InteractivePrincipal.Identity.UserFragmentID, jEntryParameters);
					}

					#endregion
				}

				// Any change to this attribute, whatever its new value, queues one inventory
				// demand work item. The item covers this software's unclassified inventory and
				// uses DemandAction.All.
				if (sft.Changes.Keys.Contains("AutoCreateLRQForFingerprint"))
				{
					BizLogic.Processing.BizLogicProcessManager.Instance.Queue.Add(new InventoryDemandsManagerWorkItem(new InventoryEventArgs(FragmentIdType.Software, new Guid[] { softwareObjId }, InventoryFilterType.Unclassified), DemandAction.All));
				}

				#endregion

				#region Suite

				// UpdateSuite is called whenever the base class is in the change set, even with no
				// suite relation changes. The arrays not filled here keep whatever
				// SoftwareSuiteInfo starts with.
				SoftwareSuiteInfo suiteInfo = new SoftwareSuiteInfo();
				// SuiteSoftwareByTheUser lists the members of this software as a suite;
				// IncludedIntoSuiteByTheUser below lists the suites this software belongs to.
				// UpdateSuite treats the two directions differently when choosing which suites to
				// consolidate.
				if (sft.Relations.ContainsKey("SuiteSoftwareByTheUser"))
				{
					RelationsChanges rel = sft.Relations["SuiteSoftwareByTheUser"];

					#region Remove Suite Software

					if (rel.RemovedRelations.Count > 0)
					{
						var jEntryParameters = new JournalEntryParameterCollection();
						suiteInfo.SuiteSoftwareRemoved = rel.RemovedRelations.ToArray();
						jEntryParameters.Add(new JournalEntryResourceStringParameter("actionState", "Removed", typeof(Software)));
						jEntryParameters.Add(new JournalEntryDataObjectParameter("relatedSoftware", DataSchemaHelper.SPSSoftwareClassBaseId, rel.RemovedRelations.ToArray()));
						if (!changes.IsObjectNew)
							DataLayerHelper.AddEntryToJournal(DataSchemaHelper.SPSSoftwareTypeId, softwareObjId, ActivityAction.LinkUnlinkSuite, SpsPrincipal.Current.InteractivePrincipal.Identity.UserFragmentID, jEntryParameters);
					}

					#endregion

					#region Add Suite Software

					if (rel.AddedRelations.Count > 0)
					{
						var jEntryParameters = new JournalEntryParameterCollection();
						suiteInfo.SuiteSoftwareAdded = rel.AddedRelations.ToArray();
						jEntryParameters.Add(new JournalEntryResourceStringParameter("actionState", "Added", typeof(Software)));
						jEntryParameters.Add(new JournalEntryDataObjectParameter("relatedSoftware", DataSchemaHelper.SPSSoftwareClassBaseId, rel.AddedRelations.ToArray()));
						if (!changes.IsObjectNew)
							DataLayerHelper.AddEntryToJournal(DataSchemaHelper.SPSSoftwareTypeId, softwareObjId, ActivityAction.LinkUnlinkSuite, SpsPrincipal.Current.InteractivePrincipal.Identity.UserFragmentID, jEntryParameters);
					}

					#endregion
				}

				if (sft.Relations.ContainsKey("IncludedIntoSuiteByTheUser"))
				{
					RelationsChanges rel = sft.Relations["IncludedIntoSuiteByTheUser"];

					#region Remove Suite Software

					if (rel.RemovedRelations.Count > 0)
					{
						var jEntryParameters = new JournalEntryParameterCollection();
						suiteInfo.IncludedIntoSuiteRemoved = rel.RemovedRelations.ToArray();
						jEntryParameters.Add(new JournalEntryResourceStringParameter("actionState", "Removed", typeof(Software)));
						jEntryParameters.Add(new JournalEntryDataObjectParameter("relatedSoftware", DataSchemaHelper.SPSSoftwareClassBaseId, rel.RemovedRelations.ToArray()));
						if (!changes.IsObjectNew)
							DataLayerHelper.AddEntryToJournal(DataSchemaHelper.SPSSoftwareTypeId, softwareObjId, ActivityAction.LinkUnlinkIncludedIntoSuite, SpsPrincipal.Current.InteractivePrincipal.Identity.UserFragmentID, jEntryParameters);
					}

					#endregion

					#region Add Suite Software

					if (rel.AddedRelations.Count > 0)
					{
						var jEntryParameters = new JournalEntryParameterCollection();
						suiteInfo.IncludedIntoSuiteAdded = rel.AddedRelations.ToArray();
						jEntryParameters.Add(new JournalEntryResourceStringParameter("actionState", "Added", typeof(Software)));
						jEntryParameters.Add(new JournalEntryDataObjectParameter("relatedSoftware", DataSchemaHelper.SPSSoftwareClassBaseId, rel.AddedRelations.ToArray()));
						if (!changes.IsObjectNew)
							DataLayerHelper.AddEntryToJournal(DataSchemaHelper.SPSSoftwareTypeId, softwareObjId, ActivityAction.LinkUnlinkIncludedIntoSuite, SpsPrincipal.Current.InteractivePrincipal.Identity.UserFragmentID,jEntryParameters);
					}

					#endregion
				}

				// With RunPostProcessOnly set, UpdateSuite skips writing the relations and only
				// refreshes the suite table and queues consolidation work.
				suiteInfo.RunPostProcessOnly = runPostProcessOnly;
				UpdateSuite(softwareObjId, suiteInfo);

				#endregion

				#region Downgrades

				// Both entitlement relations are collected into one SoftwareDowngradesChanges. The
				// journal action differs per relation: LinkUnlinkDowngrade for valid-for and
				// LinkUnlinkWindowsVersion for valid-from.
				SoftwareDowngradesChanges dwChanges = new SoftwareDowngradesChanges();

				// Entitlements - valid for
				if (sft.Relations.ContainsKey("LicensesValidFor"))
				{
					RelationsChanges rel = sft.Relations["LicensesValidFor"];

					#region Removed

					if (rel.RemovedRelations.Count > 0)
					{
						var jEntryParameters = new JournalEntryParameterCollection();
						dwChanges.LicensesValidForRemoved = rel.RemovedRelations.ToArray();
						jEntryParameters.Add(new JournalEntryResourceStringParameter("actionState", "Removed", typeof(Software)));
						jEntryParameters.Add(new JournalEntryDataObjectParameter("relatedSoftware", DataSchemaHelper.SPSSoftwareClassBaseId, rel.RemovedRelations.ToArray()));
						if (!changes.IsObjectNew)
							DataLayerHelper.AddEntryToJournal(DataSchemaHelper.SPSSoftwareTypeId, softwareObjId, ActivityAction.LinkUnlinkDowngrade, SpsPrincipal.Current.InteractivePrincipal.Identity.UserFragmentID, jEntryParameters);
						// Only removals set this flag; added entitlements cannot invalidate an
						// existing downgrade assignment.
						createHardwareRelatedDemand = true;
					}

					#endregion

					#region Added

					if (rel.AddedRelations.Count > 0)
					{
						var jEntryParameters = new JournalEntryParameterCollection();
						dwChanges.LicensesValidForAdded = rel.AddedRelations.ToArray();
						jEntryParameters.Add(new JournalEntryResourceStringParameter("actionState", "Added", typeof(Software)));
						jEntryParameters.Add(new JournalEntryDataObjectParameter("relatedSoftware", DataSchemaHelper.SPSSoftwareClassBaseId, rel.AddedRelations.ToArray()));
						if (!changes.IsObjectNew)
							DataLayerHelper.AddEntryToJournal(DataSchemaHelper.SPSSoftwareTypeId, softwareObjId, ActivityAction.LinkUnlinkDowngrade, SpsPrincipal.Current.InteractivePrincipal.Identity.UserFragmentID, jEntryParameters);
					}

					#endregion

					// The flag is set as soon as the relation is present in the change set, even
					// if its added and removed lists are both empty.
					consolidationByDowngrades = true;
				}

				// Entitlements - valid from
				if (sft.Relations.ContainsKey("LicensesValidFrom"))
				{
					RelationsChanges rel = sft.Relations["LicensesValidFrom"];

					#region Removed

					if (rel.RemovedRelations.Count > 0)
					{
						var jEntryParameters = new JournalEntryParameterCollection();
						dwChanges.LicensesValidFromRemoved = rel.RemovedRelations.ToArray();
						jEntryParameters.Add(new JournalEntryResourceStringParameter("actionState", "Removed", typeof(Software)));
						jEntryParameters.Add(new JournalEntryDataObjectParameter("relatedSoftware", DataSchemaHelper.SPSSoftwareClassBaseId, rel.RemovedRelations.ToArray()));
						if (!changes.IsObjectNew)
							DataLayerHelper.AddEntryToJournal(DataSchemaHelper.SPSSoftwareTypeId, softwareObjId, ActivityAction.LinkUnlinkWindowsVersion, SpsPrincipal.Current.InteractivePrincipal.Identity.UserFragmentID, jEntryParameters);
						createHardwareRelatedDemand = true;
					}

					#endregion

					#region Added

					if (rel.AddedRelations.Count > 0)
					{
						var jEntryParameters = new JournalEntryParameterCollection();
						dwChanges.LicensesValidFromAdded = rel.AddedRelations.ToArray();
						jEntryParameters.Add(new JournalEntryResourceStringParameter("actionState", "Added", typeof(Software)));
						jEntryParameters.Add(new JournalEntryDataObjectParameter("relatedSoftware", DataSchemaHelper.SPSSoftwareClassBaseId, rel.AddedRelations.ToArray()));
						if (!changes.IsObjectNew)
							DataLayerHelper.AddEntryToJournal(DataSchemaHelper.SPSSoftwareTypeId, softwareObjId, ActivityAction.LinkUnlinkWindowsVersion, SpsPrincipal.Current.InteractivePrincipal.Identity.UserFragmentID, jEntryParameters);
					}

					#endregion

					consolidationByDowngrades = true;
				}

				dwChanges.RunPostProcessOnly = runPostProcessOnly;
				// UpdateDowngrades is called whenever the base class is in the change set. It
				// always queues one ProcessAlternativeAssignmentsWork item, even with no
				// entitlement changes.
				UpdateDowngrades(softwareObjId, dwChanges);

				#endregion

				#region OriginalSoftware

				// Each attribute name in the LicenseOriginalSoftware pseudo-class is a license
				// fragment id, and its new value is the software that license belongs to;
				// unreadable values become Guid.Empty.
				Dictionary<Guid, Guid> licenseOriginalSoftwareMap = new Dictionary<Guid, Guid>();

				if (changes.Classes.ContainsKey("LicenseOriginalSoftware"))
				{
					ClassChanges osChanges = changes.Classes["LicenseOriginalSoftware"];
					if (osChanges.Changes.Count > 0)
					{
						foreach (string keyStr in osChanges.Changes.Keys)
						{
							Guid keyGuid = ConvertHelper.ParseGuid(keyStr, Guid.Empty);
							Guid valueGuid = ConvertHelper.ParseGuid(osChanges.Changes[keyStr].NewValue, Guid.Empty);
							licenseOriginalSoftwareMap.Add(keyGuid, valueGuid);
						}
					}
				}

				if (sft.Relations.ContainsKey("Licenses"))
				{
					RelationsChanges rel = sft.Relations["Licenses"];
					if (rel.AddedRelations.Count > 0 || rel.RemovedRelations.Count > 0)
					{
						//added
						foreach (Guid addedId in rel.AddedRelations)
						{
							ObjectChanges changesItem = new ObjectChanges();
							ClassChanges classChangesFroAdd = new ClassChanges();
							// Each added license must have an entry in licenseOriginalSoftwareMap,
							// since the indexer throws for a missing key. Its Software attribute
							// is then re-applied through the license manager using the original
							// software as the new value.
							classChangesFroAdd.Changes.Add("Software", new AttributeChanges("Software", licenseOriginalSoftwareMap[addedId], null));
							// The license manager works on object ids, so the object id of the
							// license fragment is looked up before building the synthetic change
							// set.
							changesItem.ObjectID = (Guid)ClassReader.GetValue("SPSAssetClassLicense", addedId, "[Expression-ObjectID]");
							changesItem.Classes.Add("SPSAssetClassLicense", classChangesFroAdd);

							// Each license is handled in its own ApplyChanges call, so n added
							// licenses cause n separate calls into the license manager.
							License.LicenseManager.Instance.ApplyChanges(changesItem, true);
						}

						//removed
						foreach (Guid removedId in rel.RemovedRelations)
						{
							ObjectChanges changesItem = new ObjectChanges();
							ClassChanges classChangesFroRemove = new ClassChanges();
							// For a removed license the synthetic change passes the FragmentID of
							// the freshly created ClassChanges as the new Software value;
							// otherwise it is built exactly like the added case.
							classChangesFroRemove.Changes.Add("Software", new AttributeChanges("Software", classChangesFroRemove.FragmentID, null));
							changesItem.ObjectID = (Guid)ClassReader.GetValue("SPSAssetClassLicense", removedId, "[Expression-ObjectID]");
							changesItem.Classes.Add("SPSAssetClassLicense", classChangesFroRemove);

							License.LicenseManager.Instance.ApplyChanges(changesItem, true);
						}
					}
				}

				#endregion

				#region EntitlementPeriod - control for virtualization

				// Only a journal entry is written here. Both values parse to 0 when null, so a
				// change from null to 0 counts as no change and is not journaled.
				if (sft.Changes.ContainsKey("EntitlementPeriod"))
				{
					int entitlementPeriodOld = ConvertHelper.ParseInt(sft.Changes["EntitlementPeriod"].OldValue, 0);
					int entitlementPeriodNew = ConvertHelper.ParseInt(sft.Changes["EntitlementPeriod"].NewValue, 0);
					if (entitlementPeriodOld != entitlementPeriodNew && !changes.IsObjectNew)
					{
						var jEntryParameters = new JournalEntryParameterCollection();
						jEntryParameters.AddIntParameter("oldPeriodAmount", entitlementPeriodOld);
						jEntryParameters.AddIntParameter("newPeriodAmount", entitlementPeriodNew);
						DataLayerHelper.AddEntryToJournal(DataSchemaHelper.SPSSoftwareTypeId, softwareObjId, ActivityAction.ModifySoftwareUsageLog, SpsPrincipal.Current.InteractivePrincipal.Identity.UserFragmentID, jEntryParameters);
					}
				}

				#endregion

				#region LicenseModel

				// A license model change on a single software is only journaled here; demands are
				// not reset. SetLicenseModel and ApplyLicenseModelChanges are the paths that reset
				// demands.
				if (sft.Changes.ContainsKey("LicenseModel"))
				{
					Guid oldValue = ConvertHelper.ParseGuid(sft.Changes["LicenseModel"].OldValue, Guid.Empty);
					Guid newValue = ConvertHelper.ParseGuid(sft.Changes["LicenseModel"].NewValue, Guid.Empty);
					if (oldValue != newValue && !changes.IsObjectNew)
					{
						var jEntryParameters = new JournalEntryParameterCollection();
						jEntryParameters.Add(new JournalEntryDataObjectParameter("previousModel", DataSchemaHelper.LCMLicenseModelClassBaseId, oldValue));
						jEntryParameters.Add(new JournalEntryDataObjectParameter("newModel", DataSchemaHelper.LCMLicenseModelClassBaseId, newValue));

						DataLayerHelper.AddEntryToJournal(DataSchemaHelper.SPSSoftwareTypeId, softwareObjId, ActivityAction.ChangeLicenseModel, SpsPrincipal.Current.InteractivePrincipal.Identity.UserFragmentID, jEntryParameters);
					}
				}

				#endregion

				#region DemandArrangement - Source

				// Only removed relations matter here. DeleteDemandRules deletes a rule only when
				// no software relation referencing it remains.
				if (sft.Relations.ContainsKey("SourceInDemandRule"))
				{
					RelationsChanges rel = sft.Relations["SourceInDemandRule"];
					if (rel.RemovedRelations.Count > 0)
					{
						DeleteDemandRules(rel.RemovedRelations);
					}
				}

				#endregion
			}

			#region SessionStateQualification, Reported usages definitions - Executable

			// Deleting any executable fragment can leave demands whose remote usage no longer
			// matches a tracked executable, so the recovery manager removes such demands for this
			// object. Added or modified fragments trigger nothing.
			if (changes.MultiFragments.ContainsKey("SPSApplicationUsageClassExecutable"))
			{
				if (changes.MultiFragments["SPSApplicationUsageClassExecutable"].Any(f => f.State == DataState.Deleted))
				{
					RecoveryObjectsManager.Instance.RemoveDemandsWithInvalidRemoteUsage(changes.ObjectID);
				}
			}

			#endregion

			// Queued after every section has been read, so at most one consolidation work item is
			// added per call, however many sections set the flag.
			if (consolidationByDowngrades)
			{
				BizLogic.Processing.BizLogicProcessManager.Instance.Queue.Add(new ProcessDemandsBasedOnSideBySideConsolidationWorkItem(softwareObjId));
			}

			// Same single-queue rule as above for the reset of demands with invalid downgrade
			// entitlements.
			if (createHardwareRelatedDemand)
			{
				BizLogic.Processing.BizLogicProcessManager.Instance.Queue.Add(new ResetDemandsWithInvalidDowngradeEntitlementsWorkItem(softwareObjId));
			}
		}


		/// <summary>
		/// Applies the changes.
		/// </summary>
		/// <param name="changes">The changes.</param>
		public void ApplyChanges(ObjectChanges changes)
		{
			// The public entry point always passes true, so the relation writes (AD group inserts,
			// fingerprint ReportAs, suite and downgrade relation updates) are skipped and only
			// post-processing and journaling run. Fingerprint state updates and demand work still
			// happen.
			ApplyChanges(changes, true);

			// In multi-tenancy mode the custom software product defaults are normalized after the
			// change set is processed, not before.
			if (MultiTenancy.MultiTenancyManager.Instance.IsCompanyCodeUsed)
			{
				//default values need for custom software product
				MultiTenancy.MultiTenancyRecoveryManager.Instance.NormalizationCustomSoftwareProduct(changes.ObjectID);
			}
		}

		/// <summary>
		/// Applies the changes async.
		/// </summary>
		/// <param name="changes">The changes.</param>
		public void ApplyChangesAsync(ObjectChanges changes)
		{
			// The change set is captured by the closure and processed later by ProcessHelper's
			// asynchronous activation, in the order described for ApplyChanges.
			ProcessHelper.ActivateProcessAsync(new ActivateProcess(() => this.ApplyChanges(changes)));
		}
		
		/// <summary>
		/// Normals the ization custom software product.
		/// </summary>
		/// <param name="softwareObjId">The software obj unique identifier.</param>
		public void NormalizationCustomSoftwareProduct(Guid softwareObjId)
		{
			// Same normalization as at the end of ApplyChanges, without processing any change set;
			// outside multi-tenancy mode it does nothing.
			if (MultiTenancy.MultiTenancyManager.Instance.IsCompanyCodeUsed)
			{
				//default values need for custom software product
				MultiTenancy.MultiTenancyRecoveryManager.Instance.NormalizationCustomSoftwareProduct(softwareObjId);
			}
		}

		/// <summary>
		/// Normals the ization custom software product async.
		/// </summary>
		/// <param name="softwareObjId">The software obj unique identifier.</param>
		public void NormalizationCustomSoftwareProductAsync(Guid softwareObjId)
		{
			ProcessHelper.ActivateProcessAsync(new ActivateProcess(() => this.NormalizationCustomSoftwareProduct(softwareObjId)));
		}

		/// <summary>
		/// Sets the baseline.
		/// </summary>
		/// <param name="softwareObjIds">identifiers of <c>Software</c> SpsObjects</param>
		/// <param name="verifiedBy">is id of <c>User</c> SpsObject</param>
		[SuppressMessage("Microsoft.Security", "CA2100:DoNotPassNonConstantSQLRetrieveValues")]
		public void SetBaseline(Guid[] softwareObjIds, Guid verifiedBy)
		{
			// Entitlements used to comply with - count

			// get Entitlements required, assigned, downgraded, installed 
			DataTable staticData = FragmentRequestBase.SimpleLoad(
				DataSchemaHelper.SPSSoftwareClassBaseId,
				@"[Expression-ObjectID] as ObjID, 
					  LicenseCount, DemandCount, Downgraded, AssignedCount, 
					  SUBQUERY(SPSInventoryClassApplication as inv, COUNT(DISTINCT, CAST(inv.UsedInTypeSPSComputerType, string)), 
						inv.ReportedApplication.ReportAs = base.ID AND 
						inv.Installed = 1 AND
						inv.ReportedApplication.DetectionType.RelevantForLicensing = 1 AND 
						inv.T(SPSComputerClassBase).T(SPSCommonClassBase).State IN " + RelevantStatuses +
						@" ) AS Installations",
						DataLayerHelper.BuildInCondition("[Expression-ObjectID]", softwareObjIds));

			// update reviewed fields
			UpdateQueryCommand updateCommand = new UpdateQueryCommand(
				SPSDataEngineSchemaReader.ClassGetIDFromName("SPSSoftwareClassBase"),
				"ReviewedLicenseCount, ReviewedDemandCount, ReviewedDowngraded, ReviewedAssignedCount, Reviewed, ReviewedBy, ReviewedInstallations",
				string.Format(@"
						LicenseCount AS ReviewedLicenseCount, 
						DemandCount AS ReviewedDemandCount, 
						Downgraded AS ReviewedDowngraded, 
						AssignedCount AS ReviewedAssignedCount,
						{0} AS Reviewed, 
						'{1}' AS ReviewedBy,
						SUBQUERY(SPSInventoryClassApplication as inv, COUNT(DISTINCT, CAST(inv.UsedInTypeSPSComputerType, string)), 
							inv.ReportedApplication.ReportAs = base.ID AND 
							inv.Installed = 1 AND
							inv.ReportedApplication.DetectionType.RelevantForLicensing = 1 AND
							inv.T(SPSComputerClassBase).T(SPSCommonClassBase).State IN " + RelevantStatuses +
							" ) as ReviewedInstallations",
						"GETDATE()",
						verifiedBy),
				DataLayerHelper.BuildInCondition("[Expression-ObjectID]", softwareObjIds));
			// The load above reads the live counters before this update copies them into the
			// Reviewed* columns. It also sets Reviewed to the database's GETDATE() and ReviewedBy
			// to verifiedBy. Installations in both queries count distinct computers with
			// installed, licensing-relevant inventory for this software on a computer whose state
			// is in RelevantStatuses.
			DataLayerHelper.ExecuteCommand(updateCommand);

			// write into journal for all jected SpsObjects
			foreach (DataRow dr in staticData.Rows)
			{
				// The journal loop uses the values loaded before the update, one entry per
				// returned row; ids with no matching software get no entry.
				Guid objId = ConvertHelper.ParseGuid(dr["ObjID"]);
				int licenseCount = ConvertHelper.ParseInt(dr["LicenseCount"], 0);
				int demandCount = ConvertHelper.ParseInt(dr["DemandCount"], 0);
				int downgraded = ConvertHelper.ParseInt(dr["Downgraded"], 0);
				int assignedCount = ConvertHelper.ParseInt(dr["AssignedCount"], 0);
				// Missing, licensed and balance are derived from these five values with no further
				// lookups, and the ints fall back to 0 when a column is null.
				int installations = ConvertHelper.ParseInt(dr["Installations"], 0);

				// missing = required
				int missing = demandCount - assignedCount;

				// licensed = assigned
				int licensed = assignedCount;

				// balance
				int balance = licenseCount - demandCount + downgraded;

				// compliance = licenced / required
				decimal? compliance = CalculateCompliance(licenseCount, demandCount, downgraded, assignedCount);

				// add to journal
				var jEntryParameters = new JournalEntryParameterCollection();
				// Example: LicenseCount 10, DemandCount 8, Downgraded 2, AssignedCount 6 give
				// missing 2, licensed 6, balance 10 − 8 + 2 = 4 and compliance 6 / 8 = 0.75. The
				// "#,##0%" format multiplies by 100, so the compliance parameter reads "75%".
				jEntryParameters.AddIntParameter("purchased", licenseCount);
				jEntryParameters.AddIntParameter("required", demandCount);
				jEntryParameters.AddIntParameter("downgrades", downgraded);
				jEntryParameters.AddIntParameter("balance", balance);
				// A null compliance, which CalculateCompliance returns for licenses without
				// demands, is stored as an empty string.
				jEntryParameters.AddStringParameter("compliance", compliance.HasValue ? compliance.Value.ToString("#,##0%") : string.Empty);
				jEntryParameters.AddIntParameter("installation", installations);
				jEntryParameters.AddIntParameter("licensed", licensed);
				jEntryParameters.AddIntParameter("missing", missing);

				// Every entry is written with the AnalyzeSetBaseline action under the current
				// interactive user's id.
				DataLayerHelper.AddEntryToJournal(DataSchemaHelper.SPSSoftwareTypeId, objId, ActivityAction.AnalyzeSetBaseline, SpsPrincipal.Current.InteractivePrincipal.Identity.UserFragmentID, jEntryParameters);
			}
		}

		/// <summary>
		/// Set the License Model.
		/// </summary>
		/// <param name="softwareObjIds">SPSSoftware unique identifiers</param>
		/// <param name="licenseModelId">LicenseModel unique identifier</param>
		/// <param name="resetExistingDemands">re-evaluate the existing demands</param>
		[SuppressMessage("Microsoft.Security", "CA2100:DoNotPassNonConstantSQLRetrieveValues")]
		public void SetLicenseModel(Guid[] softwareObjIds, Guid licenseModelId, bool resetExistingDemands)
		{
			// discover name of the display column in the database scheme
			string licenseModelNameColumn = SPSDataEngineSchemaReader.ClassGetMetaInfo(DataSchemaHelper.LCMLicenseModelClassBaseId, "DisplayExpression");

			// load current license models
			DataTable data = FragmentRequestBase.SimpleLoad(
				DataSchemaHelper.SPSSoftwareClassBaseId,
				string.Format("[Expression-ObjectID] as ObjID, LicenseModel, LicenseModel[{0}] as LicenseModelDisplay",
					licenseModelNameColumn),
				DataLayerHelper.BuildInCondition("[Expression-ObjectID]", softwareObjIds));

			// update license models
			UpdateQueryCommand updateCommand = new UpdateQueryCommand(
				SPSDataEngineSchemaReader.ClassGetIDFromName("SPSSoftwareClassBase"),
				"LicenseModel",
				string.Format("'{0}' AS LicenseModel", licenseModelId),
				DataLayerHelper.BuildInCondition("[Expression-ObjectID]", softwareObjIds));
			// The rows in data were loaded before this update, so their LicenseModel column still
			// holds each software's previous model for the journal comparison below.
			DataLayerHelper.ExecuteCommand(updateCommand);

			// The new model must exist, because Rows[0] is read directly. A null CountExpression
			// falls back to "1", and this text is passed unchanged to the reset work item.
			DataRow licenseModeData = FragmentRequestBase.SimpleLoad(
				DataSchemaHelper.LCMLicenseModelClassBaseId,
				"CountExpression",
				string.Format("ID = '{0}'", licenseModelId)).Rows[0];
			string countExpression =
				ConvertHelper.ParseString(licenseModeData["CountExpression"], "1");

			// write into journal
			foreach (DataRow row in data.Rows)
			{
				Guid objId = ConvertHelper.ParseGuid(row["ObjID"]);
				Guid previousLicenseModelId = ConvertHelper.ParseGuid(row["LicenseModel"], Guid.Empty);
				// Software already on the target model gets no journal entry, but it is still
				// included in the reset below.
				if (previousLicenseModelId != licenseModelId)
				{
					var jEntryParameters = new JournalEntryParameterCollection();
					jEntryParameters.Add(new JournalEntryDataObjectParameter("previousModel", DataSchemaHelper.LCMLicenseModelClassBaseId, previousLicenseModelId));
					jEntryParameters.Add(new JournalEntryDataObjectParameter("newModel", DataSchemaHelper.LCMLicenseModelClassBaseId, licenseModelId));

					DataLayerHelper.AddEntryToJournal(DataSchemaHelper.SPSSoftwareTypeId, objId, ActivityAction.ChangeLicenseModel, SpsPrincipal.Current.InteractivePrincipal.Identity.UserFragmentID, jEntryParameters);
				}
			}

			if (resetExistingDemands)
			{
				// Demand reset is queued instead of run inline, and goes straight to the shared
				// process manager rather than through the overridable property.
				BizLogicProcessManager.Instance.Add(new ResetExistingDemandsWork(softwareObjIds, countExpression, licenseModelId));
			}
		}

		/// <summary>
		/// Applies the AD Group changes.
		/// </summary>
		/// <param name="softwareObjId">is id of <c>Software</c> SpsObject</param>
		/// <param name="changes">The changes.</param>
		/// <param name="runPostProcessOnly">Normally the change collection contains changes that trigger JOIN related postprocessing. This parameter controls, if the change set shall really be applied or if only postprocessing is done.</param>
		private void ApplyADGroupChanges(Guid softwareObjId, ObjectChanges changes, bool runPostProcessOnly)
		{
			// Fragments are only sorted into the two lists here; nothing is written until both
			// lists are complete.
			List<Guid> assignADGroups = new List<Guid>();
			List<Guid> unassignADGroups = new List<Guid>();

			// Only Deleted and New fragments count: a deleted link uses the old ADGroup value, a
			// new link the new one. Modified fragments are ignored, empty ids are dropped, and
			// duplicates are kept.
			foreach (ClassChanges ClassChanges in changes.MultiFragments["SPSSoftwareClassADGroup"])
			{
				// remove link
				if (ClassChanges.State == DataState.Deleted)
				{
					Guid adGroupId = ConvertHelper.ParseGuid(ClassChanges.Changes["ADGroup"].OldValue, Guid.Empty);
					if (adGroupId != Guid.Empty)
					{
						unassignADGroups.Add(adGroupId);
					}
				}
				else if (ClassChanges.State == DataState.New)
				{
					Guid adGroupId = ConvertHelper.ParseGuid(ClassChanges.Changes["ADGroup"].NewValue, Guid.Empty);
					if (adGroupId != Guid.Empty)
					{
						assignADGroups.Add(adGroupId);
					}
				}
			}

			// Assignments are processed before unassignments, and each produces one journal entry
			// covering all of its groups.
			if (assignADGroups.Count > 0)
			{
				AssignADGroupsInfo info = new AssignADGroupsInfo();
				info.GroupIds = assignADGroups.ToArray();
				info.RunPostProcessOnly = runPostProcessOnly;
				AssignADGroups(softwareObjId, info);
				var jEntryParameters = new JournalEntryParameterCollection();
				jEntryParameters.Add(new JournalEntryResourceStringParameter("linkState", "Linked", typeof(Software)));
				jEntryParameters.Add(new JournalEntryDataObjectParameter("adGroups", DataSchemaHelper.SPSSecurityGroupClassADId, assignADGroups.ToArray()));
				if (!changes.IsObjectNew)
					DataLayerHelper.AddEntryToJournal(DataSchemaHelper.SPSSoftwareTypeId, softwareObjId, ActivityAction.ADLinkUnlink, SpsPrincipal.Current.InteractivePrincipal.Identity.UserFragmentID, jEntryParameters);
			}

			if (unassignADGroups.Count > 0)
			{
				AssignADGroupsInfo info = new AssignADGroupsInfo();
				info.GroupIds = unassignADGroups.ToArray();
				info.RunPostProcessOnly = runPostProcessOnly;
				UnassignADGroups(softwareObjId, info);
				var jEntryParameters = new JournalEntryParameterCollection();
				jEntryParameters.Add(new JournalEntryResourceStringParameter("linkState", "Unlinked", typeof(Software)));
				jEntryParameters.Add(new JournalEntryDataObjectParameter("adGroups", DataSchemaHelper.SPSSecurityGroupClassADId, unassignADGroups.ToArray()));
				if (!changes.IsObjectNew)
					DataLayerHelper.AddEntryToJournal(DataSchemaHelper.SPSSoftwareTypeId, softwareObjId, ActivityAction.ADLinkUnlink, SpsPrincipal.Current.InteractivePrincipal.Identity.UserFragmentID, jEntryParameters);
			}
		}

		#endregion

		#region AD Groups

		/// <summary>
		/// Assignment AD group with software.
		/// </summary>
		/// <param name="softwareObjId">identifier of <c>Software</c> SpsObject</param> 
		/// <param name="assignADGroupsInfo">information about parameters in DataContract</param>
		public virtual void AssignADGroups(Guid softwareObjId, AssignADGroupsInfo assignADGroupsInfo)
		{
			// Without RunPostProcessOnly, one link row is inserted for each listed id that exists
			// as an AD security group; ids with no group row produce nothing. The demand work item
			// is queued with DemandAction.All in either case.
			Guid[] adGroupIds = assignADGroupsInfo.GroupIds;
			if (!assignADGroupsInfo.RunPostProcessOnly)
			{
				// insert connection
				InsertQueryCommand command =
					new InsertQueryCommand(
					SPSDataEngineSchemaReader.ClassGetIDFromName("SPSSoftwareClassADGroup"),
					"ADGroup, UsedInTypeSPSSoftwareType", true,
					SPSDataEngineSchemaReader.ClassGetIDFromName("SPSSecurityGroupClassAD"),
					string.Format("[ID] as ADGroup, '{0}' as UsedInTypeSPSSoftwareType", softwareObjId),
					DataLayerHelper.BuildInCondition("ID", adGroupIds));
				DataLayerHelper.ExecuteCommand(command);
			}

			BizLogic.Processing.BizLogicProcessManager.Instance.Queue.Add(new ADDemandsManagerWorkItem(new ADEventArgs(adGroupIds), DemandAction.All));
		}

		/// <summary>
		/// Unassignment AD group with software.
		/// </summary>
		/// <param name="softwareObjId">identifier of <c>Software</c> SpsObject</param> 
		/// <param name="assignADGroupsInfo">information about parameters in DataContract</param>
		public virtual void UnassignADGroups(Guid softwareObjId, AssignADGroupsInfo assignADGroupsInfo)
		{
			// Without RunPostProcessOnly, the demand sources computed from these groups for this
			// software are deleted first, then the link rows, in one batch. The removal work item
			// is queued in either case.
			Guid[] adGroupIds = assignADGroupsInfo.GroupIds;
			if (!assignADGroupsInfo.RunPostProcessOnly)
			{
				// remove all demands "computed" from relaction
				DeleteQueryCommand removeDemands =
					new DeleteQueryCommand(SPSDataEngineSchemaReader.ClassGetIDFromName("LCMLicenseDemandClassSource"),
						string.Format("T(LCMLicenseDemandClassBase).Software.[Expression-ObjectID] = '{0}' AND {1}", softwareObjId,
							DataLayerHelper.BuildInCondition("SourceGroup.ADGroup", adGroupIds)));

				// remove connection
				DeleteQueryCommand command = new DeleteQueryCommand(
					SPSDataEngineSchemaReader.ClassGetIDFromName("SPSSoftwareClassADGroup"),
					string.Format("UsedInTypeSPSSoftwareType = '{0}' AND {1}", softwareObjId, DataLayerHelper.BuildInCondition("ADGroup", adGroupIds)));

				// The link deletion is chained after the demand-source deletion, whose condition
				// reaches the group through SourceGroup, so the sources are removed while that
				// path still exists.
				removeDemands.Add(command);
				DataLayerHelper.ExecuteCommand(removeDemands);
			}

			BizLogic.Processing.BizLogicProcessManager.Instance.Queue.Add(new ADDemandsManagerWorkItem(new ADEventArgs(adGroupIds), DemandAction.Remove));
		}

		#endregion

		#region Fingerprints

		/// <summary>
		/// Unassignment a fingerprint software.
		/// </summary>
		/// <param name="softwareObjId">identifier of <c>Software</c> SpsObject</param>	
		/// <param name="assignFingerprintsInfo">information about parameters in DataContract</param>
		public virtual void UnassignFingerprints(Guid softwareObjId, AssignFingerprintsInfo assignFingerprintsInfo)
		{
			// Every listed fingerprint goes back to Detected with reason UnclassifiedManually,
			// whether or not RunPostProcessOnly is set.
			Guid[] fpsIds = assignFingerprintsInfo.FingerprintIds;
			UpdateQueryCommand command = new UpdateQueryCommand(
				DataSchemaHelper.SPSApplicationClassStateId,
				"State, Reason",
				string.Format(
					"{0} AS State, {1} AS Reason",
					ApplicationState.Detected,
					ApplicationStateReason.UnclassifiedManually),
				DataLayerHelper.BuildInCondition("T(SPSApplicationClassBase).[ID]", fpsIds));

			// The installation count recalculation is built as a command and added to this batch,
			// so it runs in the same ExecuteCommand call as the state reset.
			command.Add(RecalculateSoftwareInstallationCountBySoftwareObjectId(softwareObjId));

			// Clearing ReportAs, the link from fingerprint to software, is the only step skipped
			// in post-process-only mode.
			if (!assignFingerprintsInfo.RunPostProcessOnly)
			{
				// update connection fingerprint-software
				UpdateQueryCommand Update = new UpdateQueryCommand(
					SPSDataEngineSchemaReader.ClassGetIDFromName("SPSApplicationClassBase"),
					"ReportAs",
					"NULL AS ReportAs",
					DataLayerHelper.BuildInCondition("[ID]", assignFingerprintsInfo.FingerprintIds));

				command.Add(Update);
			}
			DataLayerHelper.ExecuteCommand(command);

			// The demand removal is queued after the batch has run, and then each fingerprint is
			// activated again through the state manager.
			BizLogic.Processing.BizLogicProcessManager.Instance.Queue.Add(new InventoryDemandsManagerWorkItem(new InventoryEventArgs(FragmentIdType.FingerPrint, fpsIds), DemandAction.Remove));

			foreach (Guid relId in fpsIds)
			{
				// One fragment is loaded per fingerprint to get the application object id that
				// ActivateFingerprint expects, so n fingerprints cause n loads.
				Guid applicationObjectID = ((SPSDataRelationBase)FragmentRequest.GetSPSFragment(SPSDataEngineSchemaReader.ClassGetIDFromName("SPSApplicationClassBase"), relId)).ObjectID;

				BizLogicStateManager.Instance.ActivateFingerprint(applicationObjectID);
			}
		}

		/// <summary>
		/// Assignment a fingerprint software.
		/// </summary>
		/// <param name="softwareObjId">identifier of <c>Software</c> SpsObject</param> 
		/// <param name="assignFingerprintsInfo">information about parameters in DataContract</param>
		public virtual void AssignFingerprints(Guid softwareObjId, AssignFingerprintsInfo assignFingerprintsInfo)
		{
			// Assignment marks each fingerprint AssignedManually with reason ClassifiedManually
			// and clears ClassifiedUsing. It also points ReportAs at this software unless
			// post-processing only.
			Guid[] fpsIds = assignFingerprintsInfo.FingerprintIds;
			UpdateQueryCommand command = new UpdateQueryCommand(
				DataSchemaHelper.SPSApplicationClassStateId,
				"State, Reason",
				string.Format(
					"{0} AS State, {1} AS Reason",
					ApplicationState.AssignedManually,
					ApplicationStateReason.ClassifiedManually),
				DataLayerHelper.BuildInCondition("T(SPSApplicationClassBase).[ID]", fpsIds));

			if (!assignFingerprintsInfo.RunPostProcessOnly)
			{
				// ReportAs holds the software's base class fragment id, not its object id, because
				// the installation count subquery compares ReportAs with base.ID.
				Guid current = this.GetSoftwareFragmentID(softwareObjId);

				// clear all current assighnments, if class was assigned before
				UpdateQueryCommand Update = new UpdateQueryCommand(
					SPSDataEngineSchemaReader.ClassGetIDFromName("SPSApplicationClassBase"),
					"ReportAs",
					string.Format("'{0}' AS ReportAs", current),
					DataLayerHelper.BuildInCondition("[ID]", fpsIds));

				command.Add(Update);
			}

			// set Assigned by Manually
			UpdateQueryCommand Updatee = new UpdateQueryCommand(
				SPSDataEngineSchemaReader.ClassGetIDFromName("SPSApplicationClassBase"),
				"ClassifiedUsing",
				"NULL AS ClassifiedUsing",
				DataLayerHelper.BuildInCondition("[ID]", fpsIds));

			// ClassifiedUsing is cleared even in post-process-only mode, since this update sits
			// outside the RunPostProcessOnly block.
			command.Add(Updatee);

			// The installation count recalculation is added last, after the ReportAs update, so it
			// counts the newly linked fingerprints.
			command.Add(RecalculateSoftwareInstallationCountBySoftwareObjectId(softwareObjId));
			DataLayerHelper.ExecuteCommand(command);

			// The queued work covers all computers, including excluded ones
			// (AllWithExcludedComputers), and uses DemandAction.All, unlike the removal path which
			// queues DemandAction.Remove.
			BizLogic.Processing.BizLogicProcessManager.Instance.Queue.Add(new InventoryDemandsManagerWorkItem(new InventoryEventArgs(FragmentIdType.FingerPrint, fpsIds, InventoryFilterType.AllWithExcludedComputers), DemandAction.All));
		}

		#endregion

		#region Get and Set

		/// <summary>
		/// Gets the license model.
		/// </summary>
		/// <param name="softwareObjId">is id of <c>Software</c> SpsObject</param>
		/// <returns></returns>
		public Guid GetLicenseModel(Guid softwareObjId)
		{
			// Returns Guid.Empty when the software has no license model or the value cannot be
			// parsed.
			return ConvertHelper.ParseGuid(ObjectReader.GetValue(DataSchemaHelper.SPSSoftwareTypeId, softwareObjId, "RelatedSPSSoftwareClassBase.LicenseModel"), Guid.Empty);
		}

		/// <summary>
		/// Gets the tenant software by the global software.
		/// </summary>
		/// <param name="globalSoftware">The global software.</param>
		/// <param name="ou">The ou.</param>
		/// <returns></returns>
		internal Guid GetTenantSoftware(Guid globalSoftware, Guid ou)
		{
			// Guid.Empty is returned when the tenant has no copy of the global software.
			var tenantSoftware = Guid.Empty;

			// The caller's ou is first resolved to its tenant's organizational unit; the lookup
			// below then searches that unit only.
			var tenantOU = MultiTenancy.MultiTenancyManager.Instance.GetTenantOrganizationalUnit(ou);

			// In the global unit the global software is its own tenant copy, so no query is
			// needed.
			if (tenantOU != LicenseTransfer.GlobalOrgUnitID)
			{
				FragmentRequestReport loader = new FragmentRequestReport(DataSchemaHelper.SPSSoftwareClassBaseId, "ID");
				loader.SuppressSecurityColumns = true;
				loader.SuppressTypeIDHelperColumn = true;

				loader.Where = string.Format("GlobalSoftware = '{0}' AND T(SPSCommonClassBase).OU = '{1}'", globalSoftware, tenantOU);
				loader.Load();
				var table = loader.DataSet.Tables[loader.SelectTableName];
				// If several software rows in the tenant point at the same global software, the
				// first row returned is used.
				if (table.Rows.Count > 0)
				{
					tenantSoftware = ConvertHelper.ParseGuid(table.Rows[0]["ID"]);
				}
			}
			else
			{
				tenantSoftware = globalSoftware;
			}

			return tenantSoftware;
		}

		/// <summary>
		/// Gets the global software.
		/// </summary>
		/// <param name="softwareId">The software id.</param>
		/// <returns></returns>
		internal Guid GetGlobalSoftware(Guid softwareId)
		{
			// softwareId is a base class fragment id, because the query below filters on ID.
			var globalSoftware = Guid.Empty;

			var table = FragmentRequestBase.SimpleLoad(DataSchemaHelper.SPSSoftwareClassBaseId, "GlobalSoftware, T(SPSCommonClassBase).OU as OU",
					string.Format("ID = '{0}'", softwareId));

			if (table.Rows.Count > 0)
			{
				// A set GlobalSoftware link wins; otherwise software in the global unit counts as
				// its own global software. Example: unlinked software in a tenant unit returns
				// Guid.Empty, while the same software in the global unit returns its own id.
				globalSoftware = ConvertHelper.ParseGuid(table.Rows[0]["GlobalSoftware"], Guid.Empty);
				if (globalSoftware == Guid.Empty)
				{
					Guid ou = ConvertHelper.ParseGuid(table.Rows[0]["OU"], Guid.Empty);
					if (ou == LicenseTransfer.GlobalOrgUnitID)
					{
						globalSoftware = softwareId;
					}
				}
			}

			return globalSoftware;
		}

		/// <summary>
		/// Determines if Software should relate to license.
		/// </summary>
		/// <param name="softwareObjId">is id of <c>Software</c> SpsObject</param>
		/// <returns></returns>
		public bool GetReportingMode(Guid softwareObjId)
		{
			// Reads the ToLicense flag; a missing or unreadable value counts as false.
			return ConvertHelper.ParseBool(ObjectReader.GetValue(DataSchemaHelper.SPSSoftwareTypeId, softwareObjId, "RelatedSPSSoftwareClassBase.ToLicense"), false);
		}

		/// <summary>
		/// Sets the report mode for Software.
		/// </summary>
		/// <param name="softwareObjIds">identifiers of <c>Software</c> SpsObjects</param>
		/// <param name="reported">A value of <c>true</c> if software should relate to license.</param>
		public virtual void SetReportingMode(Guid[] softwareObjIds, bool reported)
		{
			// read the old one first
			DataTable data = FragmentRequestBase.SimpleLoad(
				DataSchemaHelper.SPSSoftwareClassBaseId,
				"[Expression-ObjectID] as ObjID, ToLicense",
				DataLayerHelper.BuildInCondition("[Expression-ObjectID]", softwareObjIds));

			// set the new value for license computing
			UpdateQueryCommand updateMode = new UpdateQueryCommand(
				SPSDataEngineSchemaReader.ClassGetIDFromName("SPSSoftwareClassBase"),
				"ToLicense",
				string.Format("{0} AS ToLicense", reported ? 1 : 0),
				DataLayerHelper.BuildInCondition("[Expression-ObjectID]", softwareObjIds));
			// The old ToLicense values were read before this update, so the journal loop can
			// compare each one with the new value.
			DataLayerHelper.ExecuteCommand(updateMode);

			// write into journal
			foreach (DataRow row in data.Rows)
			{
				Guid objId = ConvertHelper.ParseGuid(row["ObjID"]);
				bool oldValue = ConvertHelper.ParseBool(row["ToLicense"], false);
				// Only software whose flag really changes gets a journal entry; ids with no loaded
				// row are skipped.
				if (reported != oldValue)
				{
					var jEntryParameters = new JournalEntryParameterCollection();
					jEntryParameters.Add(new JournalEntryResourceStringParameter("previousPriorityResource", oldValue ? "ReportingOn" : "ReportingOff", typeof(Software)));
					jEntryParameters.Add(new JournalEntryResourceStringParameter("newPriorityResource", reported ? "ReportingOn" : "ReportingOff", typeof(Software)));

					DataLayerHelper.AddEntryToJournal(DataSchemaHelper.SPSSoftwareTypeId, objId, ActivityAction.SwitchReportingMode, SpsPrincipal.Current.InteractivePrincipal.Identity.UserFragmentID, jEntryParameters);
				}
			}
		}

		/// <summary>
		/// Sets the approval mode for Software.
		/// </summary>
		/// <param name="softwareObjIds">identifier of <c>Software</c> SpsObject</param>
		/// <param name="approvalMode">is a reference to enumeration type ApprovalType</param>
		/// <param name="resetExistingDemands">a value of <c>true</c> if reset existing manual demands</param>
		[SuppressMessage("Microsoft.Security", "CA2100:DoNotPassNonConstantSQLRetrieveValues")]
		public virtual void SetApprovalMode(Guid[] softwareObjIds, SoftwareApprovalType approvalMode, bool resetExistingDemands)
		{
			// read the old one first
			DataTable data = FragmentRequestBase.SimpleLoad(
				DataSchemaHelper.SPSSoftwareClassBaseId,
				"[Expression-ObjectID] as ObjID, AutomaticApproval",
				DataLayerHelper.BuildInCondition("[Expression-ObjectID]", softwareObjIds));

			#region Reset Demands for this software

			// Manual mode passes the caller's reset flag through. Automatic mode always resets
			// existing demands, whatever the caller asked, so demands that were ignored because of
			// manual mode come back into evaluation.
			if (approvalMode == SoftwareApprovalType.Manual)
			{
				DisableAutoqualify(softwareObjIds, resetExistingDemands);
			}
			else
			{
				EnableAutoqualify(softwareObjIds, true);
			}

			#endregion

			// write into journal
			foreach (DataRow row in data.Rows)
			{
				Guid objId = ConvertHelper.ParseGuid(row["ObjID"]);
				// The stored AutomaticApproval integer is cast straight to the enum. The
				// comparison therefore relies on the enum's numeric values matching the 1 and 0
				// that the enable and disable paths write.
				SoftwareApprovalType oldValue = (SoftwareApprovalType)ConvertHelper.ParseInt(row["AutomaticApproval"], 0);
				if (approvalMode != oldValue)
				{
					var jEntryParameters = new JournalEntryParameterCollection();
					jEntryParameters.Add(new JournalEntryResourceStringParameter("previousModeResource", oldValue == SoftwareApprovalType.Manual ? "ConfirmationMode.Manual" : "ConfirmationMode.Automatic", typeof(Software)));
					jEntryParameters.Add(new JournalEntryResourceStringParameter("newModeResource", approvalMode == SoftwareApprovalType.Manual ? "ConfirmationMode.Manual" : "ConfirmationMode.Automatic", typeof(Software)));

					DataLayerHelper.AddEntryToJournal(DataSchemaHelper.SPSSoftwareTypeId, objId, ActivityAction.SwitchDemandConfirmationMode, SpsPrincipal.Current.InteractivePrincipal.Identity.UserFragmentID, jEntryParameters);
				}
			}
		}

		/// <summary>
		/// Resets the manual demands.
		/// </summary>
		/// <param name="softwareObjIds">The software obj ids.</param>
		/// <param name="approvalMode">The approval mode.</param>
		/// <param name="resetExistingManualDemands">if set to <c>true</c> [reset existing manual demands].</param>
		private void ResetExistingManualDemands(Guid[] softwareObjIds, SoftwareApprovalType approvalMode, bool resetExistingManualDemands)
		{
			// Calls the same helpers as SetApprovalMode but with a null pre-condition, so demands
			// are reset without writing AutomaticApproval.
			if (approvalMode == SoftwareApprovalType.Manual)
			{
				ResetDemandsForDisableAutoqualify(null, softwareObjIds, resetExistingManualDemands);
			}
			else
			{
				ResetDemandsForEnableAutoqualify(null, softwareObjIds, true);
			}
		}

		/// <summary>
		/// Enables the autoqualify.
		/// </summary>
		/// <param name="softwareObjIds">The software obj ids.</param>
		/// <param name="resetExistingDemands">if set to <c>true</c> [reset existing demands].</param>
		[SuppressMessage("Microsoft.Security", "CA2100:DoNotPassNonConstantSQLRetrieveValues")]
		public virtual void EnableAutoqualify(Guid[] softwareObjIds, bool resetExistingDemands)
		{
			// write the new value for Approval mode
			UpdateQueryCommand updateMode = new UpdateQueryCommand(
				SPSDataEngineSchemaReader.ClassGetIDFromName("SPSSoftwareClassBase"),
				"AutomaticApproval",
				"1 AS AutomaticApproval",
				DataLayerHelper.BuildInCondition("[Expression-ObjectID]", softwareObjIds));

			// The mode update is handed over as the pre-condition and becomes the head of the
			// batch, so the flag and the demand reset are executed together.
			ResetDemandsForEnableAutoqualify(updateMode, softwareObjIds, resetExistingDemands);
		}

		/// <summary>
		/// Resets the demands for enable autoqualify.
		/// </summary>
		/// <param name="preCondition">The pre condition.</param>
		/// <param name="softwareObjIds">The software obj ids.</param>
		/// <param name="resetExistingDemands">if set to <c>true</c> [reset existing manual demands].</param>
		[SuppressMessage("Microsoft.Security", "CA2100:DoNotPassNonConstantSQLRetrieveValues")]
		private void ResetDemandsForEnableAutoqualify(UpdateQueryCommand preCondition, Guid[] softwareObjIds, bool resetExistingDemands)
		{
			// processId stays Guid.Empty unless a reset is requested. The catch block and the
			// activation call below both use that value to tell whether a process was registered.
			Guid processId = Guid.Empty;

			// With no pre-condition and no reset, command stays null and the method does nothing.
			UpdateQueryCommand command = preCondition;
			if (resetExistingDemands)
			{
				// Ignored demands of the listed software return to Registered with reason
				// EstablishedAutomatically and the process stamp. AssignedLicensesCount becomes 0
				// and MissingLicensesCount the demand's Count. Demands in any other state are left
				// alone.
				processId = Valnonex.WorkProcess.Core.Components.ProcessSessionManager.RegisterProcess();

				// reset existing demands
				UpdateQueryCommand resetDemands = new UpdateQueryCommand(
					DataSchemaHelper.LCMLicenseDemandClassStateId,
					"State, Reason, SourceProcess, AssignedLicensesCount, MissingLicensesCount",
					string.Format(
						"{0} AS State, {1} AS Reason, '{2}' AS SourceProcess, 0 AS AssignedLicensesCount, T(LCMLicenseDemandClassBase).[Count] AS MissingLicensesCount",
						(int)LicenseDemandState.Registered, (int)LicenseDemandStateReason.EstablishedAutomatically, processId),

					string.Format(
						"{0} AND State = {1}",
						DataLayerHelper.BuildInCondition("T(LCMLicenseDemandClassBase).Software.[Expression-ObjectID]", softwareObjIds),
						(int)LicenseDemandState.Ignored));

				if (command != null)
				{
					command.Add(resetDemands);
				}
				else
				{
					command = resetDemands;
				}

				// reset consolidation for existing demands
				UpdateQueryCommand consolidatedQualificationUpdate = new UpdateQueryCommand(
					DataSchemaHelper.LCMLicenseDemandClassBaseId,
					"Qualification",
					string.Format("{0} AS Qualification", LicenseDemandQualification.Unknown),
					string.Format("T(LCMLicenseDemandClassState).SourceProcess = '{0}'", processId));
				// Stamped demands get Qualification Unknown so that the activation below qualifies
				// them again.
				command.Add(consolidatedQualificationUpdate);

				// statistics recalculation
				DataLayerHelper.AppendCommand(command, GetRecalculateStatisticsQuery(processId));
			}

			if (command != null)
			{
				try
				{
					// If the batch fails, the registered process is released before the exception
					// is rethrown unchanged.
					DataLayerHelper.ExecuteCommand(command);
				}
				catch
				{
					if (processId != Guid.Empty)
					{
						Valnonex.WorkProcess.Core.Components.ProcessSessionManager.UnregisterProcess(processId);
					}
					throw;
				}

				// Only after a successful batch are the stamped demands re-evaluated; without a
				// reset this step is skipped.
				if (processId != Guid.Empty)
				{
					// reevaluate demands
					this.BizlogicProcessManager.ActivateDemandWithinProcess(processId, null, false);
				}
			}
		}

		/// <summary>
		/// Disables the autoqualify.
		/// </summary>
		/// <param name="softwareObjIds">The software obj ids.</param>
		/// <param name="resetExistingDemands">if set to <c>true</c> [reset existing demands].</param>
		[SuppressMessage("Microsoft.Security", "CA2100:DoNotPassNonConstantSQLRetrieveValues")]
		public virtual void DisableAutoqualify(Guid[] softwareObjIds, bool resetExistingDemands)
		{
			// write the new value for Approval mode
			UpdateQueryCommand updateMode = new UpdateQueryCommand(
				SPSDataEngineSchemaReader.ClassGetIDFromName("SPSSoftwareClassBase"),
						"AutomaticApproval",
				"0 AS AutomaticApproval",
				DataLayerHelper.BuildInCondition("[Expression-ObjectID]", softwareObjIds));

			// Same pattern as EnableAutoqualify: the flag update heads the batch built by the
			// reset helper.
			ResetDemandsForDisableAutoqualify(updateMode, softwareObjIds, resetExistingDemands);
		}

		/// <summary>
		/// Resets the demands for disable autoqualify.
		/// </summary>
		/// <param name="preCondition">The pre condition.</param>
		/// <param name="softwareObjIds">The software obj ids.</param>
		/// <param name="resetExistingDemands">if set to <c>true</c> [reset existing demands].</param>
		[SuppressMessage("Microsoft.Security", "CA2100:DoNotPassNonConstantSQLRetrieveValues")]
		private void ResetDemandsForDisableAutoqualify(UpdateQueryCommand preCondition, Guid[] softwareObjIds, bool resetExistingDemands)
		{
			// processId stays Guid.Empty unless demands are reset; the error path and the
			// reactivation both check it.
			Guid processId = Guid.Empty;

			UpdateQueryCommand command = preCondition;
			if (resetExistingDemands)
			{
				// Every demand above Registered is moved to Ignored with reason AutoqualifyOff and
				// both license counters set to 0. This relies on the numeric order of
				// LicenseDemandState values.
				processId = Valnonex.WorkProcess.Core.Components.ProcessSessionManager.RegisterProcess();

				// reset existing demands
				UpdateQueryCommand resetDemands = new UpdateQueryCommand(
					DataSchemaHelper.LCMLicenseDemandClassStateId,
			  "State, Reason, SourceProcess, AssignedLicensesCount, MissingLicensesCount",
					  string.Format(
						  "{0} AS State, {1} AS Reason, '{2}' AS SourceProcess, 0 AS AssignedLicensesCount, 0 AS MissingLicensesCount",
						  (int)LicenseDemandState.Ignored, (int)LicenseDemandStateReason.AutoqualifyOff, processId),
						 string.Format("{0} AND State > {1}",
						 DataLayerHelper.BuildInCondition("T(LCMLicenseDemandClassBase).Software.[Expression-ObjectID]", softwareObjIds),
						 (int)LicenseDemandState.Registered));

				if (command != null)
				{
					command.Add(resetDemands);
				}
				else
				{
					command = resetDemands;
				}

				// reset consolidation for existing demands
				UpdateQueryCommand consolidatedIgnoreUpdate = new UpdateQueryCommand(
					SPSDataEngineSchemaReader.ClassGetIDFromName("LCMLicenseDemandClassBase"),
					"Qualification, Ignored, IgnoreReason, BaseDemand",
					string.Format("{0} AS Qualification, 0 AS Ignored, NULL AS IgnoreReason, NULL AS BaseDemand", LicenseDemandQualification.Qualified),
					string.Format("T(LCMLicenseDemandClassState).SourceProcess = '{0}'", processId));
				// The stamped demands get Qualification Qualified, and their Ignored, IgnoreReason
				// and BaseDemand values are cleared, which undoes any consolidation.
				command.Add(consolidatedIgnoreUpdate);

				// reset assignments
				command.Add(LicenseDemand.Assignment.UnAssignmentLicenseDemandManager.Instance.GetRemoveAllAssignmentsQuery(processId));
			}

			if (command != null)
			{
				try
				{
					// Unlike the enable path, no statistics recalculation is appended here. A
					// failure releases the registered process before rethrowing.
					DataLayerHelper.ExecuteCommand(command);
				}
				catch
				{
					if (processId != Guid.Empty)
					{
						Valnonex.WorkProcess.Core.Components.ProcessSessionManager.UnregisterProcess(processId);
					}
					throw;
				}

				// Licenses and demands carrying the stamp are reactivated, so licenses freed by
				// the removed assignments become available to other demands.
				if (processId != Guid.Empty)
				{
					// reactivate demands and licenses
					this.BizlogicProcessManager.ActivateObjectWithinProcess(new LicenseActivationDescriptor(processId), new DemandActivationDescriptor(processId));
				}
			}
		}

		/// <summary>
		/// Gets the current approval mode.
		/// </summary>
		/// <param name="softwareObjId">The software obj id.</param>
		/// <returns></returns>
		public SoftwareApprovalType GetCurrentApprovalMode(Guid softwareObjId)
		{
			// The whole software object is loaded to read a single attribute.
			SPSObject softwareObj = ObjectRequest.GetSPSObject(DataSchemaHelper.SPSSoftwareTypeId, softwareObjId);

			// ParseBool is called without a default, so true maps to Automatic and anything else
			// to Manual.
			SoftwareApprovalType approvalMode = ConvertHelper.ParseBool(softwareObj["SPSSoftwareClassBase"]["AutomaticApproval"])
				? SoftwareApprovalType.Automatic : SoftwareApprovalType.Manual;

			return approvalMode;
		}

		#endregion

		#region Downgrades

		/// <summary>
		/// Updates the downgrades.
		/// </summary>
		/// <param name="softwareObjId">is id of <c>Software</c> SpsObject</param>
		/// <param name="softwareDowngradesChanges">The downgrade changes.</param>
		public void UpdateDowngrades(Guid softwareObjId, SoftwareDowngradesChanges softwareDowngradesChanges)
		{
			// objList gathers the software to re-process: added entitlements plus this software.
			// validForList and validFromList gather the ids whose alternative assignments must be
			// prepared after a removal.
			List<Guid> objList = new List<Guid>();
			List<Guid> validForList = new List<Guid>();
			List<Guid> validFromList = new List<Guid>();

			// All relation edits and the save happen inside this process context. The work item is
			// queued after the context is disposed.
			using (ProcessContext processContext = ProcessManager.Instance.CreateContext("Software Set Alternative Licensing", ProcessHelper.SetAlternativeLicensing, softwareObjId))
			{
				SPSObject software = ObjectRequest.GetSPSObject(DataSchemaHelper.SPSSoftwareTypeId, softwareObjId);
				// currentSoftwareId is this software's base class fragment id, the same kind of id
				// the relation lists hold.
				Guid currentSoftwareId = (Guid)software["SPSSoftwareClassBase"]["ID"];

				// removed
				foreach (Guid possibleEntitlement in softwareDowngradesChanges.LicensesValidForRemoved)
				{
					if (!softwareDowngradesChanges.RunPostProcessOnly)
					{
						software.Related["SPSSoftwareClassBase", "LicensesValidFor"].RemoveRef(possibleEntitlement);
					}
				}

				// added
				foreach (Guid possibleEntitlement in softwareDowngradesChanges.LicensesValidForAdded)
				{
					// Added entitlements from both relations are merged into objList without
					// duplicates; removed ones are not added to it.
					if (!objList.Contains(possibleEntitlement))
					{
						objList.Add(possibleEntitlement);
					}

					if (!softwareDowngradesChanges.RunPostProcessOnly)
					{
						software.Related["SPSSoftwareClassBase", "LicensesValidFor"].AddRef(possibleEntitlement);
					}
				}

				// removed
				foreach (Guid possibleEntitlement in softwareDowngradesChanges.LicensesValidFromRemoved)
				{
					if (!softwareDowngradesChanges.RunPostProcessOnly)
					{
						software.Related["SPSSoftwareClassBase", "LicensesValidFrom"].RemoveRef(possibleEntitlement);
					}
				}

				// added
				foreach (Guid possibleEntitlement in softwareDowngradesChanges.LicensesValidFromAdded)
				{
					if (!objList.Contains(possibleEntitlement))
					{
						objList.Add(possibleEntitlement);
					}

					if (!softwareDowngradesChanges.RunPostProcessOnly)
					{
						software.Related["SPSSoftwareClassBase", "LicensesValidFrom"].AddRef(possibleEntitlement);
					}
				}

				// Any removal, in either relation, puts this software into both prepare lists.
				// Example: removing X from valid-for gives validForList [X, self] and
				// validFromList [self].
				if (softwareDowngradesChanges.LicensesValidFromRemoved.Length > 0 || softwareDowngradesChanges.LicensesValidForRemoved.Length > 0)
				{
					validFromList.AddRange(softwareDowngradesChanges.LicensesValidFromRemoved);

					// preparation is required also for the software
					validFromList.Add(currentSoftwareId);

					validForList.AddRange(softwareDowngradesChanges.LicensesValidForRemoved);

					// preparation is required also for the software
					validForList.Add(currentSoftwareId);
				}

				if (!softwareDowngradesChanges.RunPostProcessOnly)
				{
					// The in-memory relation edits are saved in one transaction. Complete must be
					// reached before the scope is disposed, or the update is not committed.
					using (SPSTransactionScope transactionScope = processContext.CreateTransactionScope())
					{
						software.Update();
						transactionScope.Complete();
					}
				}

				// This software joins objList only if some entitlement list is non-empty; with no
				// changes the queued work item gets an empty objList.
				if (softwareDowngradesChanges.LicensesValidFromRemoved.Length > 0 ||
					softwareDowngradesChanges.LicensesValidForRemoved.Length > 0 ||
					softwareDowngradesChanges.LicensesValidFromAdded.Length > 0 ||
					softwareDowngradesChanges.LicensesValidForAdded.Length > 0)
				{
					// preparation is required also for the software
					if (!objList.Contains(currentSoftwareId))
					{
						objList.Add(currentSoftwareId);
					}
				}
			}

			// Queued unconditionally, after the process context is closed, with the three
			// collected lists.
			BizLogicProcessManager.Instance.Add(new ProcessAlternativeAssignmentsWork(objList.ToArray(), validForList.ToArray(), validFromList.ToArray()));
		}
		#endregion

		#region Suite

		/// <summary>
		/// Updates the suite information.
		/// </summary>
		/// <param name="softwareObjId">The software object unique identifier.</param>
		/// <param name="softwareSuiteInfo">Information about the software suite.</param>
		public void UpdateSuite(Guid softwareObjId, SoftwareSuiteInfo softwareSuiteInfo)
		{
			// the list will hold all fragments related to the suite software
			List<Guid> suiteIdsForInclusiveConsolidation = new List<Guid>();
			// Suites gaining software go into the inclusive consolidation list; suites losing
			// software go into the reconsolidation list. Both are filled without duplicates.
			List<Guid> suiteIdsForReconsolidation = new List<Guid>();

			// Relation edits and the save run inside this process context. The suite table refresh
			// and queuing happen after it is disposed.
			using (ProcessContext processContext = ProcessManager.Instance.CreateContext("SoftwareEditSuite", ProcessHelper.SoftwareEditSuite, softwareObjId))
			{
				SPSObject softwareObject = ObjectBroker.GetObject(DataSchemaHelper.SPSSoftwareTypeId, softwareObjId);
				// currentSoftwareId is this software's base class fragment id, the id form used by
				// both lists.
				Guid currentSoftwareId = (Guid)softwareObject["SPSSoftwareClassBase"]["ID"];

				#region Remove Suite Software
				// Add all removed items in the related software
				foreach (Guid removedSuiteItem in softwareSuiteInfo.SuiteSoftwareRemoved)
				{
					//Get the parens ids, which SoftwareIncludeIntoRelevant will changed
					FillIncludedIntoSuiteSoftware(removedSuiteItem, suiteIdsForReconsolidation);

					// Remove the suite relation
					if (!softwareSuiteInfo.RunPostProcessOnly)
					{
						// FillIncludedIntoSuiteSoftware reads the database before Update runs, so
						// it still sees the stored relations as they were before this edit.
						softwareObject.Related["SPSSoftwareClassBase", "SuiteSoftwareByTheUser"].RemoveRef(removedSuiteItem);
					}
				}
				#endregion

				#region Add Suite Software
				// Add all new items in the related software
				foreach (Guid addedSuiteItem in softwareSuiteInfo.SuiteSoftwareAdded)
				{
					//Get the parens ids, which SoftwareIncludeIntoRelevant will changed
					FillIncludedIntoSuiteSoftware(addedSuiteItem, suiteIdsForInclusiveConsolidation);

					// Adding any member makes this software itself a suite needing inclusive
					// consolidation.
					if (!suiteIdsForInclusiveConsolidation.Contains(currentSoftwareId))
					{
						suiteIdsForInclusiveConsolidation.Add(currentSoftwareId);
					}

					if (!softwareSuiteInfo.RunPostProcessOnly)
					{
						softwareObject.Related["SPSSoftwareClassBase", "SuiteSoftwareByTheUser"].AddRef(addedSuiteItem);
					}
				}
				#endregion

				#region Remove Parent Suite
				foreach (Guid removedParentSuite in softwareSuiteInfo.IncludedIntoSuiteRemoved)
				{
					// Add suite to already included list because its content was changed
					if (!suiteIdsForReconsolidation.Contains(removedParentSuite))
					{
						// A parent suite that loses this software must reconsolidate its remaining
						// members.
						suiteIdsForReconsolidation.Add(removedParentSuite);
					}

					if (!softwareSuiteInfo.RunPostProcessOnly)
					{
						softwareObject.Related["SPSSoftwareClassBase", "IncludedIntoSuiteByTheUser"].RemoveRef(removedParentSuite);
					}
				}
				#endregion

				#region Add Parent Suite
				foreach (Guid addedParentSuite in softwareSuiteInfo.IncludedIntoSuiteAdded)
				{
					if (!suiteIdsForInclusiveConsolidation.Contains(addedParentSuite))
					{
						// A parent suite gaining this software needs inclusive consolidation.
						suiteIdsForInclusiveConsolidation.Add(addedParentSuite);
					}

					if (!softwareSuiteInfo.RunPostProcessOnly)
					{
						softwareObject.Related["SPSSoftwareClassBase", "IncludedIntoSuiteByTheUser"].AddRef(addedParentSuite);
					}
				}
				#endregion

				// Update all Software with new SuiteSoftware and IncludeIntoSoftware
				if (!softwareSuiteInfo.RunPostProcessOnly)
				{
					// Relation edits are committed in one transaction only when not in
					// post-process-only mode; Complete must precede disposal.
					using (SPSTransactionScope transactionScope = processContext.CreateTransactionScope())
					{
						softwareObject.Update();

						transactionScope.Complete();
					}
				}
			}

			// When neither list has entries, the suite table is not refreshed and no work is
			// queued.
			if (suiteIdsForInclusiveConsolidation.Count > 0 || suiteIdsForReconsolidation.Count > 0)
			{
				// Update the SoftwareSuite Table
				ActualizeSuiteTable(softwareObjId);

				// The suite table is refreshed synchronously before the consolidation work is
				// queued, so that work reads the new suite membership.
				if (suiteIdsForInclusiveConsolidation.Count > 0)
				{
					BizLogicProcessManager.Instance.Add(new BatchWorkItem(new ConsolidateDemandForSoftwareSuitesWork(suiteIdsForInclusiveConsolidation.ToArray())));
				}

				if (suiteIdsForReconsolidation.Count > 0)
				{
					BizLogicProcessManager.Instance.Add(new BatchWorkItem(new ReconsolidateDemandsForSoftwareRemovedFromSuiteWork(suiteIdsForReconsolidation.ToArray())));
				}
			}
		}

		/// <summary>
		/// Actualize and update the SPSSoftwareSuiteInclusive table. This table is used for the demand consolidation.
		/// </summary>
		/// <param name="softwareObjId">If set only the SoftwareSuite for a specific SoftwareObject is updated</param>
		public static void ActualizeSuiteTable(Guid? softwareObjId = null)
		{
			// With an id, the stored procedure is run for that one software object; with null it
			// runs without an argument.
			string sqlStatement = "";
			if (softwareObjId != null)
			{
				// The object id is concatenated into the statement as a quoted string argument.
				sqlStatement = "EXEC dbo.usp_ActualizeSoftwareSuiteConsolidation '" + softwareObjId + "'";
			}
			else
			{
				sqlStatement = "EXEC dbo.usp_ActualizeSoftwareSuiteConsolidation";
			}

			DirectDbCommand ActualizeSuite = new DirectDbCommand(sqlStatement);

			// The procedure is run as direct SQL through the same DataLayerHelper path as the
			// query commands.
			DataLayerHelper.ExecuteCommand(ActualizeSuite);
		}

		/// <summary>
		/// Get all software IDs which are included into other suites.
		/// </summary>
		/// <param name="id">The software identifier.</param>
		/// <param name="map">The map.</param>
		[ExcludeFromCodeCoverage]
		private void FillIncludedIntoSuiteSoftware(Guid id, List<Guid> map)
		{
			// Loads every IncludedIntoSuite id stored for the given fragment; rows with no suite
			// are excluded by the filter.
			FragmentRequestBase Loader = new FragmentRequestBase("SPSSoftwareClassBase", ColumnSelectOption.All, "IncludedIntoSuite.ID as SoftwareId");
			Loader.Where = String.Format("[ID]='{0}' AND IncludedIntoSuite.ID IS NOT NULL", id);
			Loader.SuppressSecurityColumns = true;
			Loader.SuppressTypeIDHelperColumn = true;
			Loader.Load();

			// The first result table is used, and each suite id is appended only if map does not
			// already hold it, so the caller's list stays free of duplicates.
			foreach (DataRow row in Loader.DataSet.Tables[0].Rows)
			{
				Guid ifid = (Guid)row["SoftwareId"];
				if (!map.Contains(ifid))
					map.Add(ifid);
			}
		}
		#endregion

		/// <summary>
		/// Starts post process deleted software.
		/// </summary>
		public void StartPostProcessDeletedSoftware()
		{
			// Recovery of deleted software is only queued here, as a recovery work item targeting
			// software.
			RecoveryObjectsManagerWorkItem item = new RecoveryObjectsManagerWorkItem(RecoveryTarget.Software, RecoveryAction.RecoverDeletedObjects);
			BizLogicProcessManager.Instance.Queue.Add(item);
		}

		// Get software template identifier
		/// <summary>
		/// Gets the software template.
		/// </summary>
		/// <param name="softwareObjId">The software obj id.</param>
		/// <returns></returns>
		public virtual Guid GetSoftwareTemplate(Guid softwareObjId)
		{
			// Returns Guid.Empty when no template is set or the value cannot be parsed.
			Guid templateId = ConvertHelper.ParseGuid(ObjectReader.GetValue(DataSchemaHelper.SPSSoftwareTypeId, softwareObjId, "RelatedSPSSoftwareClassBase.Template"), Guid.Empty);

			return templateId;
		}

		// Disconnect software from LIS template
		/// <summary>
		/// Disconnects the software from LIS template.
		/// </summary>
		/// <param name="templateId">The template id.</param>
		/// <param name="exceptSoftwareObjId">The software obj id for which to apply changes.</param>
		/// <param name="deleteDisconnected">If parameter value is true then disconnected software will be deleted.</param>
		public virtual void DisconnectSoftwareFromLISTemplate(Guid templateId, Guid exceptSoftwareObjId, bool deleteDisconnected)
		{
			// Deletion, journaling and the template update all run in one transaction inside this
			// process context and commit together at Complete.
			using (ProcessContext processContext = ProcessManager.Instance.CreateContext("Disconnect Software From LIS Template", ProcessHelper.DisconnectSoftwareFromLISTemplate, templateId))
			{
				using (SPSTransactionScope transactionScope = processContext.CreateTransactionScope())
				{
					// disconnect software which were assigned to LIS template before changing inventory
					StringBuilder conditionPart = new StringBuilder();
					// conditionPart selects the software to disconnect; with an excepted software
					// it is narrowed to other software in the same organizational unit.
					conditionPart.AppendFormat("Template = '{0}'", templateId);

					Guid tenantOU = Guid.Empty;
					Guid globalId = Guid.Empty;

					if (exceptSoftwareObjId != Guid.Empty)
					{
						var softLoader = ObjectReader.GetValues(DataSchemaHelper.SPSSoftwareTypeId, exceptSoftwareObjId, "RelatedSPSCommonClassBase.OU as OU, RelatedSPSSoftwareClassBase.ID as SoftwareID");
						// A missing unit falls back to the global unit, so tenantOU is never
						// Guid.Empty once an excepted software is given.
						tenantOU = ConvertHelper.ParseGuid(softLoader["OU"], LicenseTransfer.GlobalOrgUnitID);
						//Could be, that it is null, because dataload isn't completed
						globalId = ConvertHelper.ParseGuid(softLoader["SoftwareID"]);

						conditionPart.AppendFormat(" AND [Expression-ObjectID] <> '{0}' ", exceptSoftwareObjId);
						conditionPart.AppendFormat(" AND T(SPSCommonClassBase).OU = '{0}'", tenantOU);
					}

					// Deletion runs before the journal query, so deleted software is neither
					// journaled nor updated below.
					if (deleteDisconnected)
					{
						StringBuilder deletionCondition = new StringBuilder();
						deletionCondition.AppendFormat("Template = '{0}' ", templateId);
						// conditions for disconnected software which were assigned to LIS template before changing inventory
						if (exceptSoftwareObjId != Guid.Empty)
						{
							deletionCondition.AppendFormat(" AND [Expression-ObjectID] <> '{0}' ", exceptSoftwareObjId);
						}
						// Only software that is not relevant is deleted: ToLicense off, no
						// licenses, no demands, and InstallationCount of 0 or less.
						deletionCondition.Append(" AND toLicense = 0 AND NOT EXISTS(SUBQUERY(SPSAssetClassLicense as lic, lic.ID, lic.Software = base.ID)) " +
							" AND NOT EXISTS(SUBQUERY(LCMLicenseDemandClassBase as dem, dem.ID, dem.Software = base.ID)) AND InstallationCount <= 0");

						// Without an excepted software tenantOU stays Guid.Empty, and deletion
						// covers every unit that uses the template.
						if (tenantOU != Guid.Empty)
						{
							deletionCondition.AppendFormat(" AND T(SPSCommonClassBase).OU = '{0}'", tenantOU);
						}

						var deletionData = FragmentRequestBase.SimpleLoad(DataSchemaHelper.SPSSoftwareClassBaseId, "[Expression-ObjectID] as ObjId", deletionCondition.ToString()).Rows;
						foreach (DataRow row in deletionData)
						{
							Guid iObjId = ConvertHelper.ParseGuid(row["ObjId"]);
							SPSObject softwareObj = ObjectRequest.GetSPSObject(DataSchemaHelper.SPSSoftwareTypeId, iObjId);
							softwareObj.Delete();
						}
					}

					// The software to disconnect is read before the update, because afterwards its
					// Template is cleared and it no longer matches the condition.
					var data = FragmentRequestBase.SimpleLoad(
						DataSchemaHelper.SPSSoftwareClassBaseId,
						"[Expression-ObjectID] as ObjId",
						conditionPart.ToString()).Rows;

					// write into journal
					foreach (DataRow row in data)
					{
						Guid iObjId = ConvertHelper.ParseGuid(row["ObjId"]);

						DataLayerHelper.AddEntryToJournal(DataSchemaHelper.SPSSoftwareTypeId, iObjId, ActivityAction.Disconnected, SpsPrincipal.Current.InteractivePrincipal.Identity.UserFragmentID, null);
					}

					// Every software matching conditionPart loses its template and its LisState is
					// set to Undefined.
					UpdateQueryCommand command = new UpdateQueryCommand(
						DataSchemaHelper.SPSSoftwareClassBaseId,
						"Template, LisState",
						string.Format("NULL as Template, {0} as LisState", LISState.Undefined),
						conditionPart.ToString());

					if (exceptSoftwareObjId != Guid.Empty)
					{
						// The excepted software keeps the template and gets LisState Undefined as
						// well; it runs in the same batch after the clearing update.
						UpdateQueryCommand exceptSoftwareCommand = new UpdateQueryCommand(
							DataSchemaHelper.SPSSoftwareClassBaseId,
							"Template, LisState",
							string.Format("'{0}' as Template, {1} as LisState", templateId, LISState.Undefined),
							string.Format("[Expression-ObjectID] = '{0}'", exceptSoftwareObjId));
						command.Add(exceptSoftwareCommand);

						//required also to update the missing links. It could be, that for tenant software at first the global software is assigned and later it is moved into its OU.
						if (tenantOU == LicenseTransfer.GlobalOrgUnitID)
						{
							UpdateQueryCommand commandRelated = new UpdateQueryCommand(
								DataSchemaHelper.SPSSoftwareClassBaseId,
								"GlobalSoftware",
								string.Format("'{0}' as GlobalSoftware", globalId),
								string.Format("GlobalSoftware IS NULL AND Template = '{0}' AND T(SPSCommonClassBase).OU <> '{1}'", templateId, LicenseTransfer.GlobalOrgUnitID));
							command.Add(commandRelated);
						}
					}

					// The chained batch is run directly through Execute inside the open
					// transaction scope.
					command.Execute();

					transactionScope.Complete();
				}
			}
		}

		/// <summary>
		/// Determines whether [is template related to relevant software] [the specified template id].
		/// </summary>
		/// <param name="templateId">The template id.</param>
		/// <param name="tenantId">The tenant id.</param>
		/// <returns></returns>
		public bool IsTemplateRelatedToRelevantSoftware(Guid templateId, Guid tenantId)
		{
			// The relevance test is the exact opposite of the deletion filter in
			// DisconnectSoftwareFromLISTemplate: ToLicense on, any license, any demand, or a
			// positive InstallationCount.
			StringBuilder conditionPart = new StringBuilder();
			conditionPart.AppendFormat("Template = '{0}' ", templateId);
			conditionPart.Append(" AND (toLicense = 1 OR EXISTS(SUBQUERY(SPSAssetClassLicense as lic, lic.ID, lic.Software = base.ID)) " +
				"OR EXISTS(SUBQUERY(LCMLicenseDemandClassBase as dem, dem.ID, dem.Software = base.ID)) OR InstallationCount > 0)");

			// Guid.Empty searches every unit; otherwise only software in that unit counts.
			if (tenantId != Guid.Empty)
			{
				conditionPart.AppendFormat(" AND T(SPSCommonClassBase).OU = '{0}'", tenantId);
			}

			var data = FragmentRequestBase.SimpleLoad(DataSchemaHelper.SPSSoftwareClassBaseId, "[Expression-ObjectID] as ObjId", conditionPart.ToString()).Rows;

			// True as soon as one relevant software uses the template.
			return data.Count > 0;
		}

		#region License Provider

		/// <summary>
		/// Sets the license provider.
		/// </summary>
		/// <param name="softwareObjIds">The software object ids.</param>
		/// <param name="licenseProviderId">The license provider id.</param>
		public void SetLicenseProvider(Guid[] softwareObjIds, Guid licenseProviderId)
		{
			// write the new value for Provider
			UpdateQueryCommand command = new UpdateQueryCommand(
				DataSchemaHelper.SPSSoftwareClassBaseId,
				"LicenseProvider",
				string.Format("{0} as LicenseProvider",
					licenseProviderId == Guid.Empty ? "NULL" : string.Format("'{0}'", licenseProviderId)),
				DataLayerHelper.BuildInCondition("[Expression-ObjectId]", softwareObjIds));

			// The provider update is built first but executed only after the loop, so every read
			// inside the loop still sees the provider stored before this call.
			foreach (Guid softwareObjId in softwareObjIds)
			{
				// Each software gets its own fresh Guid as the stamp, shared by its license and
				// demand rows and its activation descriptors.
				Guid processId = Guid.NewGuid();

				// Holds the currently stored provider, or licenseProviderId when none is stored,
				// so a software without a provider counts as unchanged.
				Guid globalSoftwareId = ConvertHelper.ParseGuid(
					ObjectReader.GetValue(DataSchemaHelper.SPSSoftwareTypeId, softwareObjId, "RelatedSpsSoftwareClassBase.LicenseProvider"),
						licenseProviderId);

				Guid ownerId = Guid.Empty;
				if (licenseProviderId != Guid.Empty)
				{
					// The provider id is used as the unit for the tenant lookup, so ownerId is the
					// provider's copy of this software's global software. Clearing the provider
					// leaves ownerId empty.
					ownerId = GetTenantSoftware(GetGlobalSoftwareByObjectId(softwareObjId), licenseProviderId);
				}

				UpdateQueryCommand batch = new UpdateQueryCommand(
					DataSchemaHelper.SPSAssetClassLicenseStateId,
					"SourceProcess",
					string.Format("'{0}' as SourceProcess", processId),
					string.Format("T(SpsAssetClassLicense).Software = '{0}'", ownerId));

				List<ObjectActivationDescriptor> activationGroup = new List<ObjectActivationDescriptor>();

				// When the provider really changes, demands of this software are freed from
				// licenses of the previous provider's copy. They are set back to Selected with
				// reason SelectedManually, and their assignments are removed.
				if (globalSoftwareId != licenseProviderId)
				{
					// recalculate demands
					Guid globalSoftId = ConvertHelper.ParseGuid(
						ObjectReader.GetValue(DataSchemaHelper.SPSSoftwareTypeId, softwareObjId, "RelatedSpsSoftwareClassBase.Id"));

					// softwareId is the copy of this software in the previous provider's unit, the
					// software whose licenses currently serve the demands.
					Guid softwareId = GetTenantSoftware(GetGlobalSoftwareByObjectId(softwareObjId), globalSoftwareId);

					UpdateQueryCommand updateCommand = new UpdateQueryCommand(
						DataSchemaHelper.LCMLicenseDemandClassStateId,
						"SourceProcess, State, Reason, MissingLicensesCount, AssignedLicensesCount",

						string.Format("'{0}' as SourceProcess, {1} as State, {2} as Reason, T(LCMLicenseDemandClassBase).[Count] as MissingLicensesCount, 0 as AssignedLicensesCount",
						processId,
						(int)LicenseDemandState.Selected,
						(int)LicenseDemandStateReason.SelectedManually
						),

						string.Format(
						@"T(LCMLicenseDemandClassBase).Software = '{0}' And
							Exists(Subquery(LCMLicenseDemandClassLicenseAssignment as ass,ass.Id,ass.[Expression-ObjectId] = base.[Expression-ObjectId] 
							And ass.AssignedLicense.Software = '{1}'))", globalSoftId, softwareId));

					updateCommand.Add(LicenseDemand.Assignment.UnAssignmentLicenseDemandManager.Instance.GetRemoveAllAssignmentsQuery(processId));
					// The demand reset and assignment removal run right away, before the licenses
					// are stamped.
					updateCommand.Execute();

					activationGroup.Add(new DemandActivationDescriptor(processId));				
				}
				
				// Licenses of the new owner are stamped so that the queued work item activates
				// them together with any reset demands.
				batch.Execute();
				activationGroup.Add(new LicenseActivationDescriptor(processId));
				// One activation work item is queued per software: licenses only when the provider
				// is unchanged, demands and licenses when it changed.
				BizlogicProcessManager.Add(new ActivateWithinProcessWorkItem(activationGroup));
			}
			// The new provider value is written for all listed software at once; Guid.Empty writes
			// NULL.
			command.Execute();			
		}

		/// <summary>
		/// Gets the global software by object identifier.
		/// </summary>
		/// <param name="softwareObjId">The software object identifier.</param>
		/// <returns></returns>
		internal Guid GetGlobalSoftwareByObjectId(Guid softwareObjId)
		{
			// Starts from the base class fragment id and replaces it with GlobalSoftware when that
			// is set. So, unlike GetGlobalSoftware, unlinked software always counts as its own
			// global software.
			var globalSoft = ConvertHelper.ParseGuid(
					ObjectReader.GetValue(DataSchemaHelper.SPSSoftwareTypeId, softwareObjId, "RelatedSPSSoftwareClassBase.Id"));

				globalSoft = ConvertHelper.ParseGuid(
					ObjectReader.GetValue(DataSchemaHelper.SPSSoftwareTypeId, softwareObjId, "RelatedSPSSoftwareClassBase.GlobalSoftware"),
					globalSoft);

			return globalSoft;
		}

		#endregion License Provider

		#region LIS AUTO SYNC
		/// <summary>
		/// Sets the lis auto sync.
		/// </summary>
		/// <param name="softwareObjIds">The software obj ids.</param>
		/// <param name="lisAutoSync">if set to <c>true</c> [lis auto sync].</param>
		public void SetLisAutoSync(Guid[] softwareObjIds, bool lisAutoSync)
		{

			// Old LISAutoSync values are read before the update so each software can be journaled
			// only when its value changes.
			FragmentRequestReport loader = new FragmentRequestReport(DataSchemaHelper.SPSSoftwareClassBaseId, "[Expression-ObjectID] as SoftwareObjID, LISAutoSync");
			loader.SuppressSecurityColumns = true;
			loader.SuppressTypeIDHelperColumn = true;
			loader.Where = DataLayerHelper.BuildInCondition("[Expression-ObjectId]", softwareObjIds);
			loader.Load();
			DataTable table = loader.DataSet.Tables[loader.SelectTableName];

			Dictionary<Guid, bool> oldAutoSyncValues = new Dictionary<Guid, bool>();

			if (table.Rows.Count > 0)
			{
				//store old values
				foreach (DataRow row in table.Rows)
				{
					// A null LISAutoSync reads as false in the comparison below.
					oldAutoSyncValues.Add(ConvertHelper.ParseGuid(row["SoftwareObjID"]), ConvertHelper.ParseBool(row["LISAutoSync"]));
				}
			}
			// write the new value for LIS auto sync

			UpdateQueryCommand update = new UpdateQueryCommand(
				DataSchemaHelper.SPSSoftwareClassBaseId,
				"LISAutoSync",
				string.Format("{0} as LISAutoSync",
					lisAutoSync?1:0),
				DataLayerHelper.BuildInCondition("[Expression-ObjectId]", softwareObjIds));

			// All listed software is updated in one command, whether or not the value changes.
			update.Execute();

			//Write into journal
			foreach (Guid key in softwareObjIds)
			{
				// Ids with no loaded row, or whose value already matched, get no journal entry.
				if ((oldAutoSyncValues.Keys.Contains(key)) && oldAutoSyncValues[key] != lisAutoSync)
				{
					var jEntryParameters = new JournalEntryParameterCollection();
					jEntryParameters.Add(new JournalEntryResourceStringParameter("optionState", lisAutoSync ? "SwitchOn" : "SwitchOff", typeof(Software)));
					DataLayerHelper.AddEntryToJournal(DataSchemaHelper.SPSSoftwareTypeId, key, ActivityAction.ChangeLISAutoSync, SpsPrincipal.Current.InteractivePrincipal.Identity.UserFragmentID, jEntryParameters);
				}
			}
		}

		#endregion LIS AUTO SYNC

		#region LicenseTransfer

		/// <summary>
		/// Validates the software usage.
		/// </summary>
		/// <param name="softwareObjId">The software object identifier.</param>
		/// <returns></returns>
		public SoftwareUsageValidationResult ValidateSoftwareUsage(Guid softwareObjId)
		{
			// Success is returned when usages are tracked and at least one is reported, and also
			// when the software is not found.
			SoftwareUsageValidationResult result = SoftwareUsageValidationResult.Success;

			// The usage join returns one row per reported usage, or a single row with a null usage
			// id when there is none.
			FragmentRequestBase softwareLoader = new FragmentRequestBase(
				"SPSSoftwareClassBase",
				ColumnSelectOption.All,
				"T(SPSApplicationUsageClassSettings).TrackUsages as TrackUsages," +
				"T(SPSApplicationClassUsage).ID as ReportedUsageId");
			softwareLoader.Where = string.Format("[Expression-ObjectId]='{0}' ", softwareObjId);
			softwareLoader.SuppressSecurityColumns = true;
			softwareLoader.SuppressTypeIDHelperColumn = true;
			softwareLoader.Load();

			//According to the query results 
			DataTable resTable = softwareLoader.DataSet.Tables[softwareLoader.SelectTableName];

			if (resTable.Rows.Count > 0)
			{
				//SoftwareLoader return only one soft with this arg.
				bool bTrackUsage = ConvertHelper.ParseBool(resTable.Rows[0]["TrackUsages"], false);

				// Only rows with a usage id are counted, so the single null row of a software
				// without usages counts as zero.
				int selectedUsages = resTable.Select("ReportedUsageId is not null").Count();

				//Result->The usage rights is set but there are no usages reported
				if (bTrackUsage && selectedUsages == 0)
				{
					result = SoftwareUsageValidationResult.ReportedUsagesIsEmpty;
				}
				// This check runs last and overrides the one above. Example: tracking on with no
				// usages gives ReportedUsagesIsEmpty, and tracking off gives UsagesNotTracked
				// whatever the usage count.
				if (!bTrackUsage)
				{
					result = SoftwareUsageValidationResult.UsagesNotTracked;
				}
			}

			return result;
		}
		#endregion LicenseTransfer

		#region Denormalization

		#region Update methods for license count

		/// <summary>
		/// Updates the license count.
		/// </summary>
		/// <param name="licenseObjId">The license obj id.</param>
		/// <param name="increment">if set to <c>true</c> [increment].</param>
		internal void UpdateLicenseCount(Guid licenseObjId, bool increment)
		{
			// Only a positive available count changes the software's LicenseCount; zero or
			// negative counts do nothing.
			int availableCount = 0;
			Guid softwareId = GetLicenseSoftware(licenseObjId, out availableCount);
			if (availableCount > 0)
			{
				// Example: a license with 5 available gives a delta of +5 when added and −5 when
				// removed.
				availableCount = increment ? availableCount : -1 * availableCount;
				UpdateLicenseCount(softwareId, availableCount);
			}
		}

		/// <summary>
		/// Updates the license count.
		/// </summary>
		/// <param name="softwareId">The software id.</param>
		/// <param name="delta">The delta.</param>
		internal void UpdateLicenseCount(Guid softwareId, int delta)
		{
			// update the license count statistics
			if (softwareId != Guid.Empty && delta != 0)
			{
				// Rows holding −1 are skipped because −1 means unlimited, and adding a delta would
				// make the value meaningless. An empty id or zero delta does nothing.
				UpdateQueryCommand updateCommand = new UpdateQueryCommand(
						SPSDataEngineSchemaReader.ClassGetIDFromName("SPSSoftwareClassBase"),
						"LicenseCount",
						string.Format("LicenseCount + ({0}) AS LicenseCount", delta),
						string.Format("ID = '{0}' AND LicenseCount <> -1", softwareId));
				DataLayerHelper.ExecuteCommand(updateCommand);
			}
		}

		/// <summary>
		/// Updates the license count.
		/// </summary>
		/// <param name="softwareId">The software id.</param>
		/// <param name="originalUnlimited">if set to <c>true</c> [original unlimited].</param>
		/// <param name="currentUnlimited">if set to <c>true</c> [current unlimited].</param>
		internal void UpdateLicenseCount(Guid softwareId, bool originalUnlimited, bool currentUnlimited)
		{
			// Only a change of the unlimited flag matters; when it is unchanged, nothing is done.
			if (softwareId != Guid.Empty && originalUnlimited != currentUnlimited)
			{
				bool recalculate = true;
				if (currentUnlimited)
				{
					// Counts this software's licenses that are used as base licenses with
					// BaseLicenseAvailable = 0. The full recalculation leaves unlimited licenses
					// of that kind out of the total.
					bool isBaseLicense = (int)DataLayerHelper.GetValue(
						"SPSAssetClassLicenseBaseLicense assoc " +
							"INNER JOIN SPSAssetClassLicense l ON assoc.BaseLicense = l.ID AND assoc.BaseLicenseAvailable = 0",
						"COUNT(assoc.ID)",
						string.Format("l.Software = '{0}'", softwareId)) == 0;
					// With no such license, the new unlimited license certainly makes the total
					// unlimited, so −1 is written directly instead of recalculating.
					if (isBaseLicense)
					{
						recalculate = false;
					}
				}

				if (recalculate)
				{
					// Switching back to limited, or an unlimited license that may be excluded,
					// needs the full recalculation.
					RecalculateLicenseCount(softwareId);
				} 
				else
				{
					UpdateQueryCommand setTotalCount = new UpdateQueryCommand(
						SPSDataEngineSchemaReader.ClassGetIDFromName("SPSSoftwareClassBase"),
						"LicenseCount",
						"(-1) AS LicenseCount",
						string.Format("ID = '{0}'", softwareId));
					DataLayerHelper.ExecuteCommand(setTotalCount);
				}
			}
		}

		/// <summary>
		/// Recalculates the license count.
		/// </summary>
		/// <param name="softwareId">The software id.</param>
		internal void RecalculateLicenseCount(Guid softwareId)
		{
			if (softwareId != Guid.Empty)
			{
				// Sums AvailableCount and CountInfinite over this software's licenses. Unlimited
				// licenses used as a base license with BaseLicenseAvailable = 0 are left out. Any
				// remaining unlimited license makes the result −1, otherwise it is the sum, or 0
				// with no licenses. Example: limited licenses with 5 and 3 give 8; adding an
				// unlimited license that is not excluded gives −1.
				DirectDbCommand command = new DirectDbCommand(
					$@"						
                            DECLARE @TempOneRowLicenseCount TABLE (ID UNIQUEIDENTIFIER, LicenseCount INT)

                            INSERT INTO @TempOneRowLicenseCount (ID, LicenseCount)
                            SELECT s.ID, 
	                            (CASE ISNULL(gl.SumUnlimited, 0)
		                            WHEN 0 THEN ISNULL(gl.SumCount, 0)
		                            ELSE (-1)
	                            END) as LicenseCount
                            FROM SPSSoftwareClassBase s with (nolock)	
	                            LEFT JOIN(
			                            SELECT Software, 
				                            ISNULL(SUM(ISNULL(ls.AvailableCount, 0)), 0) as SumCount, 
				                            ISNULL(SUM(ls.CountInfinite), 0) as SumUnlimited
			                            FROM SPSAssetClassLicense l with (nolock)
				                        INNER JOIN SPSAssetClassLicenseState ls with (nolock) ON ls.[Expression-ObjectID] = l.[Expression-ObjectID]
			                            WHERE Software = '{softwareId}' 
					                            AND NOT EXISTS(SELECT '' 
						                            FROM SPSAssetClassLicenseBaseLicense assoc with (nolock) 
						                            WHERE l.[ID] = assoc.BaseLicense 
							                        AND ls.CountInfinite = 1 
							                        AND assoc.BaseLicenseAvailable = 0
					                            )	
			                            GROUP BY Software
		                            ) gl 
	                            ON gl.Software = s.[ID] 
                            WHERE ID = '{softwareId}'

                            UPDATE U
	                            SET	LicenseCount = t.LicenseCount
                            FROM @TempOneRowLicenseCount as t
	                            JOIN SPSSoftwareClassBase as U on U.ID = t.ID
                    ");
				DataLayerHelper.ExecuteCommand(command);
			}
		}

		/// <summary>
		/// Gets the license software.
		/// </summary>
		/// <param name="licenseId">The license id.</param>
		/// <param name="availableCount">The available count.</param>
		/// <returns></returns>
		private static Guid GetLicenseSoftware(Guid licenseId, out int availableCount)
		{
			// Reads the software link and the state's AvailableCount of one license in a single
			// object read.
			ObjectReaderResult licenseData = ObjectReader.GetValues(
				DataSchemaHelper.SPSAssetTypeLicenseId,
				licenseId,
				"RelatedSPSAssetClassLicense.Software as Software, RelatedSPSAssetClassLicenseState.[AvailableCount] as [AvailableCount]");

			Guid softwareId = ConvertHelper.ParseGuid(licenseData["Software"], Guid.Empty);
			// AvailableCount is parsed without a fallback, unlike the software id.
			availableCount = ConvertHelper.ParseInt(licenseData["AvailableCount"]);

			return softwareId;
		}
		#endregion

		/// <summary>
		/// Gets the recalculate statistics query.
		/// </summary>
		/// <returns></returns>
		internal CommandBase GetRecalculateStatisticsQuery()
		{
			// An empty process id means no restriction: the returned commands recalculate the
			// counters of every software.
			return GetRecalculateStatisticsQuery(Guid.Empty);
		}

		/// <summary>
		/// Gets the recalculate statistics query.
		/// </summary>
		/// <param name="processId">The process id.</param>
		/// <returns></returns>
		internal CommandBase GetRecalculateStatisticsQuery(Guid processId)
		{
			// Builds a chain of direct SQL commands and returns it without executing it. With a
			// process id only software touched by that process is recalculated.
			LogHelper.WriteLog($"Recalculate software statistical fields. ProcessId = '{processId}'.", LogType.DEBUG);
			string conditionSoftware = "";
			string joinBase = "";
			string joinBaseSoftware = "";
			DirectDbCommand recalculateStatistics = null;

			// The two stamping commands first mark, in SPSCommonClassBase, every software that has
			// a demand or a license carrying the process stamp. The counter loops then filter on
			// that mark.
			if (processId != Guid.Empty)
			{
				recalculateStatistics = new DirectDbCommand(
					(command) =>
					{
						command.CommandText = @"
						UPDATE base
							SET SourceProcess = @SourceProcess
						FROM SPSSoftwareClassBase s  with (nolock)
						INNER JOIN SPSCommonClassBase base  with (nolock) ON base.[Expression-ObjectID] = s.[Expression-ObjectID]
						WHERE 
							EXISTS (SELECT ld.ID FROM LCMLicenseDemandClassBase ld  with (nolock) 
								INNER JOIN LCMLicenseDemandClassState ldbase with (nolock) ON ldbase.[Expression-ObjectID] = ld.[Expression-ObjectID] 
								WHERE ldbase.SourceProcess = @SourceProcess AND s.ID = ld.Software)";
						command.AddParameter("@SourceProcess", processId);
					});
				recalculateStatistics.Add(new DirectDbCommand(
					(command) =>
					{
						command.CommandText = @"
						UPDATE base
							SET SourceProcess = @SourceProcess
						FROM SPSSoftwareClassBase s with (nolock)
						INNER JOIN SPSCommonClassBase base with (nolock) ON base.[Expression-ObjectID] = s.[Expression-ObjectID]
						WHERE EXISTS (SELECT l.ID FROM SPSAssetClassLicense l with (nolock) 
								INNER JOIN SPSAssetClassLicenseState lbase with (nolock) ON lbase.[Expression-ObjectID] = l.[Expression-ObjectID] 
								WHERE lbase.SourceProcess = @SourceProcess AND s.ID = l.Software)";
						command.AddParameter("@SourceProcess", processId);
					}));

				// conditionSoftware ends in "AND " so it can be placed in front of each loop's own
				// WHERE test. As an empty string in the full run it leaves that test unrestricted.
				conditionSoftware = "base.SourceProcess = @SourceProcess AND ";
				joinBase = "INNER JOIN [SPSCommonClassBase] base with (nolock) ON s.[Expression-ObjectID] = base.[Expression-ObjectID]";
				// joinBaseSoftware carries the same filter into the license and assignment
				// subqueries, so they only aggregate rows of marked software.
				joinBaseSoftware = "INNER JOIN [SPSCommonClassBase] base with (nolock) ON " + conditionSoftware + " s.[Expression-ObjectID] = base.[Expression-ObjectID]";
			}
			else
			{
				// The full run also logs the current stack trace, showing which caller started it.
				LogHelper.WriteLog("Full RecalculateStatistics runed. StackTrace: " + Environment.StackTrace, LogType.DEBUG);
			}

			// Downgraded is the license count this software's demands received from other
			// software's licenses minus the count its own licenses gave to other software's
			// demands. Example: 3 received and 1 given gives 2.
			string commandDowngrade =
				$@"
						DECLARE @StackCount INT,
		                        @LastCount INT
	                        DECLARE @DowngradedTempTable TABLE (ID UNIQUEIDENTIFIER, Downgraded INT)	
	                        SELECT @StackCount = {1000}, @LastCount = 1
	                        WHILE @LastCount > 0  
	                        BEGIN 	
		                        INSERT INTO @DowngradedTempTable (Downgraded, ID)
		                        SELECT TOP (@StackCount) (ISNULL(gdd.[Count], 0) - ISNULL(gdl.[Count], 0)) as Downgraded, s.ID
		                        FROM SPSSoftwareClassBase s with (nolock)
		                        {joinBase}
		                        LEFT JOIN
		                        (
			                        SELECT d.Software, SUM(ISNULL(da.[Count], 0)) as [Count] 
			                        FROM 
				                        LCMLicenseDemandClassLicenseAssignment da with (nolock)
			                        INNER JOIN LCMLicenseDemandClassBase AS d with (nolock) 
				                        ON d.[Expression-ObjectID] = da.[Expression-ObjectID]
			                        INNER JOIN SPSAssetClassLicense l with (nolock) 
				                        ON da.AssignedLicense = l.ID AND l.Software <> d.Software
			                        GROUP BY d.Software
		                        ) gdd ON gdd.Software = S.ID
		                        LEFT JOIN
		                        (
			                        SELECT l.Software, SUM(ISNULL(da.[Count], 0)) as [Count] 
			                        FROM 
				                        LCMLicenseDemandClassLicenseAssignment da with (nolock)
			                        INNER JOIN LCMLicenseDemandClassBase AS d with (nolock) 
				                        ON d.[Expression-ObjectID] = da.[Expression-ObjectID]
			                        INNER JOIN SPSAssetClassLicense l with (nolock) 
				                        ON da.AssignedLicense = l.ID AND l.Software <> d.Software
			                        GROUP BY l.Software
		                        ) gdl ON gdl.Software = S.ID 
		                        WHERE 
			                        {conditionSoftware} 
			                        Downgraded <> ISNULL(gdd.[Count], 0) - ISNULL(gdl.[Count], 0)			
                                ORDER BY gdl.Software

		                        UPDATE U
			                        SET U.Downgraded = t.Downgraded
		                        FROM @DowngradedTempTable as t
			                        JOIN SPSSoftwareClassBase as U ON U.ID = t.ID

		                        DELETE FROM @DowngradedTempTable		
		                        SELECT @LastCount = @@ROWCOUNT
	                        END";

			// The parameter is added even in the full run, where the SQL text does not reference
			// it.
			DirectDbCommand downgrade = new DirectDbCommand((command) =>
			{
				command.CommandText = commandDowngrade;
				command.AddParameter("@SourceProcess", processId);
			});
			// Without stamping commands the Downgraded loop becomes the head of the chain.
			if (recalculateStatistics != null)
			{
				recalculateStatistics.Add(downgrade);
			}
			else
			{
				recalculateStatistics = downgrade;
			}

			// DemandCount sums Count over demands whose state is set and is none of Consolidated,
			// Ignored, Assigned, Qualified or Confirmed. It uses the same 1000-row pass loop.
			downgrade = new DirectDbCommand((command) =>
			{
				command.CommandText = string.Format(@"
                    DECLARE @StackCount INT,
	                    @LastCount INT
                    DECLARE @DemandCountTempTable TABLE (ID UNIQUEIDENTIFIER, DemandCount INT)	
                    SELECT @StackCount = {7}, @LastCount = 1
                    WHILE @LastCount > 0  
                    BEGIN 			
	                    INSERT INTO @DemandCountTempTable (DemandCount, ID)
	                    SELECT TOP (@StackCount) ISNULL(gd.[Count], 0) as DemandCount, s.ID
	                    FROM SPSSoftwareClassBase s with (nolock)
	                    {6}
	                    LEFT JOIN
	                    (
		                    SELECT Software, SUM(ISNULL(d.[Count], 0)) as [Count] 
		                    FROM LCMLicenseDemandClassBase AS d with (nolock) 
		                    INNER JOIN LCMLicenseDemandClassState dbase with (nolock) ON d.[Expression-ObjectID] = dbase.[Expression-ObjectID]
		                    WHERE dbase.State IS NOT NULL AND dbase.State NOT IN ({1}, {2}, {3}, {4}, {5}) 
		                    GROUP BY Software
	                    ) gd ON gd.Software = S.ID 
	                    WHERE {0} 
		                    s.DemandCount <> ISNULL(gd.[Count], 0)
                        ORDER BY gd.Software

	                    UPDATE U
		                    SET U.DemandCount = t.DemandCount
	                    FROM @DemandCountTempTable as t
		                    JOIN SPSSoftwareClassBase as U ON U.ID = t.ID

	                    DELETE FROM @DemandCountTempTable		
	                    SELECT @LastCount = @@ROWCOUNT
                    END",
					conditionSoftware,
					(int)LicenseDemandState.Consolidated,
					(int)LicenseDemandState.Ignored,
					(int)LicenseDemandState.Assigned,
					(int)LicenseDemandState.Qualified,
					(int)LicenseDemandState.Confirmed,
					joinBase,
					1000);
				command.AddParameter("@SourceProcess", processId);
			});
			recalculateStatistics.Add(downgrade);
			// LicenseCount is recomputed with the same rule as RecalculateLicenseCount, in
			// 1000-row passes, for every marked software.
			downgrade = new DirectDbCommand((command) =>
			{
				command.CommandText = string.Format(@"DECLARE @StackCount INT,
		                        @LastCount INT
                        DECLARE @LicenseCountTempTable TABLE (ID UNIQUEIDENTIFIER, LicenseCount INT)	
                        SELECT @StackCount = {3}, @LastCount = 1
                        WHILE @LastCount > 0  
                        BEGIN 			
	                        INSERT INTO @LicenseCountTempTable (LicenseCount, ID)
	                        SELECT TOP (@StackCount) (CASE ISNULL(gl.SumUnlimited, 0)
			                        WHEN 0 THEN ISNULL(gl.SumCount, 0)
			                        ELSE -1
		                        END) as LicenseCount, s.ID
	                        FROM SPSSoftwareClassBase s with (nolock)
	                        {1}
	                        LEFT JOIN
	                        (
		                        SELECT Software,
			                        ISNULL(SUM(ISNULL(ls.AvailableCount, 0)), 0) as SumCount, 
			                        ISNULL(SUM(ls.CountInfinite), 0) as SumUnlimited
		                        FROM SPSAssetClassLicense l with (nolock)
			                        INNER JOIN SPSAssetClassLicenseState ls with (nolock) ON ls.[Expression-ObjectID] = l.[Expression-ObjectID]
			                        INNER JOIN SPSSoftwareClassBase AS s with (nolock) ON s.ID = l.Software 
			                        {2}
			                        WHERE NOT EXISTS(SELECT '' FROM SPSAssetClassLicenseBaseLicense assoc with (nolock) WHERE l.[ID] = assoc.BaseLicense AND ls.CountInfinite = 1 AND assoc.BaseLicenseAvailable = 0)	
		                        GROUP BY Software
	                        ) gl ON gl.Software = s.[ID] 
	                        WHERE {0} 
		                        s.LicenseCount <> CASE ISNULL(gl.SumUnlimited, 0)
			                        WHEN 0 THEN ISNULL(gl.SumCount, 0)
			                        ELSE -1
		                        END
                            ORDER BY gl.Software

	                        UPDATE U
		                        SET U.LicenseCount = t.LicenseCount
	                        FROM @LicenseCountTempTable as t
		                        JOIN SPSSoftwareClassBase as U ON U.ID = t.ID

	                        DELETE FROM @LicenseCountTempTable		
	                        SELECT @LastCount = @@ROWCOUNT
                        END",
					conditionSoftware,
					joinBase,
					joinBaseSoftware,
					1000);
				command.AddParameter("@SourceProcess", processId);
			});
			recalculateStatistics.Add(downgrade);
			// AssignedCount sums the assignment counts on each software's demands, whichever
			// software the assigned license belongs to.
			downgrade = new DirectDbCommand((command) =>
			{
				command.CommandText = string.Format(@"DECLARE @StackCount INT,
		                            @LastCount INT
                            DECLARE @AssignedCountTempTable TABLE (ID UNIQUEIDENTIFIER, AssignedCount INT)	
                            SELECT @StackCount = {3}, @LastCount = 1
                            WHILE @LastCount > 0  
                            BEGIN 			
	                            INSERT INTO @AssignedCountTempTable (AssignedCount, ID)
	                            SELECT TOP (@StackCount) ISNULL(assigned.[Count], 0) as AssignedCount, s.ID
	                            FROM SPSSoftwareClassBase s with (nolock)
	                            {1}
	                            LEFT JOIN
	                            (
		                            SELECT d.Software, SUM(ISNULL(da.[Count], 0)) as [Count] 
		                            FROM 
			                            LCMLicenseDemandClassLicenseAssignment da with (nolock)
		                            INNER JOIN LCMLicenseDemandClassBase AS d with (nolock)
			                            ON d.[Expression-ObjectID] = da.[Expression-ObjectID]
		                            INNER JOIN SPSSoftwareClassBase AS s with (nolock) ON s.ID = d.Software 
		                            {2}
		                            GROUP BY d.Software
	                            ) assigned ON assigned.Software = S.ID 
	                            WHERE {0} 
		                            s.AssignedCount <> ISNULL(assigned.[Count], 0)                               
                                ORDER BY assigned.Software

	                            UPDATE U
		                            SET U.AssignedCount = t.AssignedCount
	                            FROM @AssignedCountTempTable as t
		                            JOIN SPSSoftwareClassBase as U ON U.ID = t.ID

	                            DELETE FROM @AssignedCountTempTable		
	                            SELECT @LastCount = @@ROWCOUNT
                            END",
			   conditionSoftware,
			   joinBase,
			   joinBaseSoftware,
			   1000);
				command.AddParameter("@SourceProcess", processId);
			});
			recalculateStatistics.Add(downgrade);

			// The chain runs in this order: the two stamping updates (process runs only), then
			// Downgraded, DemandCount, LicenseCount and AssignedCount.
			return recalculateStatistics;
		}

		/// <summary>
		/// Updates the software demand count.
		/// </summary>
		/// <param name="demandObjId">The demand obj id.</param>
		/// <param name="sourceInfo">The source info.</param>
		/// <param name="targetInfo">The target info.</param>
		internal void UpdateSoftwareDemandCount(Guid demandObjId, ObjectStateInfo<LicenseDemandState, LicenseDemandStateReason> sourceInfo, ObjectStateInfo<LicenseDemandState, LicenseDemandStateReason> targetInfo)
		{
			// The demand manager receives both counter callbacks and calls them depending on the
			// state change from sourceInfo to targetInfo.
			LicenseDemand.LicenseDemandManager.Instance.UpdateDemandStatistics(demandObjId, sourceInfo, targetInfo, DecrementDemandCount, IncrementDemandCount);
		}

		/// <summary>
		/// Gets the software fragment ID.
		/// </summary>
		/// <param name="softwareObjId">The software obj id.</param>
		/// <returns></returns>
		internal Guid GetSoftwareFragmentID(Guid softwareObjId)
		{
			// The value is cast directly to Guid, so the software must have a base class fragment.
			return (Guid)ObjectReader.GetValue(DataSchemaHelper.SPSSoftwareTypeId, softwareObjId, "RelatedSPSSoftwareClassBase.ID");
		}

		#endregion Denormalization

		/// <summary>
		/// Maps base class fragment ids back to their object ids. An empty input returns an empty
		/// collection without a query, and unknown ids are simply absent.
		/// </summary>
		public FragmentInfoCollection GetFragmentInfo(Guid[] fragmentIds)
		{
			FragmentInfoCollection info = new FragmentInfoCollection();

			if (fragmentIds.Length > 0)
			{
				FragmentRequestBase req = new FragmentRequestBase("SPSSoftwareClassBase",
					ColumnSelectOption.All,
					"[Expression-ObjectID] as ObjectId, ID as FragmentId");
				req.Where = DataLayerHelper.BuildInCondition("ID", fragmentIds);
				req.SuppressSecurityColumns = true;
				req.SuppressTypeIDHelperColumn = true;
				req.Load();
				var res = req.DataSet.Tables[req.SelectTableName];

				foreach (var row in res.Rows)
				{
					// Each row adds the object id together with its fragment id.
					info.Add((Guid)((DataRow)row)["ObjectId"], (Guid)((DataRow)row)["FragmentId"]);
				}
			}

			return info;
		}

		internal void ConsolidateDemandForSoftwareSuites(Guid[] includedIntoSuiteSoftware)
		{
			// Stamps the demands to consolidate with a new process id. The registration is
			// released only if stamping or the consolidation reset throws.
			Guid processId = ProcessSessionManager.RegisterProcess();
			try
			{
				StringBuilder condition = new StringBuilder();
				// An empty list applies no software filter, so every qualifying demand is stamped.
				if (includedIntoSuiteSoftware.Length > 0)
				{
					condition.Append(DataLayerHelper.BuildInCondition("T(LCMLicenseDemandClassBase).Software", includedIntoSuiteSoftware) + " AND ");
				}

				// Only demands above Ignored whose reason is not SideBySideConsolidation are
				// stamped; a null reason counts as eligible.
				condition.Append(string.Format("State > {0} AND (Reason IS NULL OR Reason <> {1})", 
					(int)LicenseDemandState.Ignored,
					(int)LicenseDemandStateReason.SideBySideConsolidation));

				UpdateQueryCommand Update = new UpdateQueryCommand(
					DataSchemaHelper.LCMLicenseDemandClassStateId,
					"SourceProcess",
					string.Format("'{0}' as SourceProcess", processId),
					condition.ToString());

				Update.Execute();

				// The demand manager resets and reruns consolidation for exactly the stamped
				// demands.
				LicenseDemandManager.Instance.ResetDemandsConsolidation(processId);
			}
			catch
			{
				ProcessSessionManager.UnregisterProcess(processId);
				throw;
			}
		}

		internal void ConsolidateDemandForHostOnly(Guid[] servers)
		{
			// Opens a process context for the duration of the public overload's work.
			using (ProcessContext processContext = ProcessManager.Instance.CreateContext("ConsolidateDemandForHostOnly", ProcessHelper.ConsolidateDemandForHostOnlyProcess))
			{
				ConsolidateDemandForHostOnly(processContext, servers);
			}
		}
		
		public void ConsolidateDemandForHostOnly(ProcessContext processContext, Guid[] servers)
		{
			// Stamps demands that are above Ignored, not Qualified, and whose target server is
			// linked through an AD group fragment of the demand's software. An empty server list
			// uses "1=1", meaning no server filter.
			Guid processId = ProcessSessionManager.RegisterProcess();
			try
			{
				string condition = "1=1";
				if (servers.Length > 0)
				{
					condition = DataLayerHelper.BuildInCondition("d.Target.T(SPSComputerClassBase).ID", servers);
				}

				var whereCondition =
					string.Format(
						"State <> {0} AND State > {1} AND\r\n\t\t\t\tEXISTS(SUBQUERY(LCMLicenseDemandClassBase as d, d.id,\r\n\t\t\t\t\td.[Expression-ObjectID] = base.[Expression-ObjectID] \r\n\t\t\t\t\tAND {2}\r\n\t\t\t\t\tAND Exists(Subquery([SPSSoftwareClassADGroup] as s, s.id, \r\n\t\t\t\t\t\t\ts.Server.T(LCMDemandEntityClassBase).ID = d.Target AND \r\n\t\t\t\t\t\t\ts.[Expression-ObjectID] = d.Software.[Expression-ObjectID])) \r\n\t\t\t\t))",
						(int)LicenseDemandState.Qualified,
						(int)LicenseDemandState.Ignored,
						condition
						);

				UpdateQueryCommand update = new UpdateQueryCommand(
					DataSchemaHelper.LCMLicenseDemandClassStateId,
					"SourceProcess",
					string.Format("'{0}' as SourceProcess", processId),
					whereCondition);

				update.Execute();

				// Consolidation is reset for the stamped demands; a failure before that point
				// releases the registration and rethrows.
				LicenseDemandManager.Instance.ResetDemandsConsolidation(processId);
			}
			catch
			{
				ProcessSessionManager.UnregisterProcess(processId);
				throw;
			}
		}

		/// <summary>
		/// Reconsolidates the demands for software removed from suite.
		/// </summary>
		/// <param name="includedIntoSuiteSoftware">The included into suite software.</param>
		internal void ReconsolidateDemandsForSoftwareRemovedFromSuite(Guid[] includedIntoSuiteSoftware)
		{
			// Wraps the public overload in its own process context.
			using (ProcessContext processContext = ProcessManager.Instance.CreateContext("ConsolidateDemandForSoftwareSuites", ProcessHelper.ReconsolidateDemandForSoftwareSuitesProcess))
			{
				ReconsolidateDemandsForSoftwareRemovedFromSuite(processContext, includedIntoSuiteSoftware);
			}
		}

		/// <summary>
		/// Reconsolidates the demands for software removed from suite.
		/// </summary>
		/// <param name="processContext">The process context.</param>
		/// <param name="includedIntoSuiteSoftware">The included into suite software.</param>
		public void ReconsolidateDemandsForSoftwareRemovedFromSuite(ProcessContext processContext, Guid[] includedIntoSuiteSoftware)
		{
			// remove demands for all inactive relations in SoftwareSuite table.
			try
			{

				// The SQL relation table name between software base classes, queried as the stored
				// suite membership.
				String schemeSuite = "SchemaRelation-SPSSoftwareClassBase2SPSSoftwareClassBase2";

				// write header of condition
				StringBuilder condition = new StringBuilder();

				// add additional condition if software objects are known
				if (includedIntoSuiteSoftware.Length > 0)
				{
					// An empty list applies no software filter, so every demand consolidated side
					// by side is checked.
					condition.Append(DataLayerHelper.BuildInCondition("T(LCMLicenseDemandClassBase).Software", includedIntoSuiteSoftware));
					condition.Append(" AND ");
				}

				//add additional condition 
				condition.AppendFormat("State = {0} AND Reason = {1} ", (int)LicenseDemandState.Qualified, (int)LicenseDemandStateReason.SideBySideConsolidation);
                // Matches demands still Qualified by side-by-side consolidation whose software no
                // longer appears as a suite member in the relation table.
                condition.AppendFormat(" AND Not Exists(Subquery([{0}] as s, s.IncludedIntoSuite, s.SuiteSoftwares = base.T(LCMLicenseDemandClassBase).Software))", schemeSuite);
		
				var processId = ProcessSessionManager.RegisterProcess();

				try
				{
					// These demands become Ignored with reason SelectedAutomatically and are
					// stamped, so the activation below evaluates them again.
					UpdateQueryCommand update = new UpdateQueryCommand(DataSchemaHelper.LCMLicenseDemandClassStateId,
																  @"State, Reason, SourceProcess",
																  string.Format("{0} AS State, {1} AS Reason, '{2}' AS SourceProcess", (int)LicenseDemandState.Ignored, (int)LicenseDemandStateReason.SelectedAutomatically, processId),
																   condition.ToString());


					DataLayerHelper.ExecuteCommand(update);
				}
				catch
				{
					ProcessSessionManager.UnregisterProcess(processId);
					throw;
				}

				// Re-evaluation starts only after a successful update. An update failure releases
				// the process first; the outer handler then logs the exception and rethrows it.
				this.BizlogicProcessManager.ActivateDemandWithinProcess(processId, null, false);
			}
			catch (Exception ex)
			{
				LogHelper.Log.Error("Exception occurred: {0}", ex);
				throw;
			}
		}

		/// <summary>
		/// Deletes the demand rules.
		/// </summary>
		/// <param name="demandRuleIds">The demand rule ids.</param>
		private void DeleteDemandRules(List<Guid> demandRuleIds)
		{
			try
			{
				// Runs one count query per removed rule id. If a later rule fails, rules already
				// deleted in this loop stay deleted, and the exception is logged and rethrown.
				for (int i = 0; i < demandRuleIds.Count; i++)
				{
					FragmentRequestBase Loader = new FragmentRequestBase("SchemaRelation-LCMLicenseDemandRuleClassBase2SPSSoftwareClassBase", ColumnSelectOption.All, "COUNT(base.*) as Result");
					Loader.Where = String.Format("BaseSoftware = '{0}'", demandRuleIds[i]);
					Loader.SuppressSecurityColumns = true;
					Loader.SuppressTypeIDHelperColumn = true;
					Loader.Load();
					int Count = (int)Loader.DataSet.Tables[0].Rows[0]["Result"];
					// A rule is deleted only when no relation row with BaseSoftware equal to its
					// id remains.
					if (Count == 0)
					{
						Guid ruleObjID = (Guid)ClassReader.GetValue("LCMLicenseDemandRuleClassBase", demandRuleIds[i], "[Expression-ObjectID]");
						SPSObject demandRule = ObjectRequest.GetSPSObject(SPSDataEngineSchemaReader.TypeGetIDFromName("LCMLicenseDemandRuleType"), ruleObjID);
						// A rule object that cannot be loaded is skipped silently.
						if (demandRule != null)
							demandRule.Delete();
					}
				}
			}
			catch (Exception ex)
			{
				LogHelper.Log.Error("Exception occurred: {0}", ex);
				throw;
			}
		}

		/// <summary>
		/// Increments the demand count.
		/// </summary>
		/// <param name="demandObjId">The demand obj id.</param>
		/// <param name="sourceInfo">The source info.</param>
		/// <param name="targetInfo">The target info.</param>
		private void IncrementDemandCount(Guid demandObjId, ObjectStateInfo<LicenseDemandState, LicenseDemandStateReason> sourceInfo, ObjectStateInfo<LicenseDemandState, LicenseDemandStateReason> targetInfo)
		{
			// Adds the demand's Count to the DemandCount of the software the demand belongs to,
			// with the object id passed as a parameter.
			DirectDbCommand updateSoftwareDemandCount = new DirectDbCommand(
				(command) =>
				{
					command.CommandText = @"UPDATE Software SET
						DemandCount = Software.DemandCount + Demand.[Count]
					FROM SPSSoftwareClassBase AS Software with (nolock)
						INNER JOIN LCMLicenseDemandClassBase AS Demand with (nolock) ON Software.ID = Demand.Software
					WHERE Demand.[Expression-ObjectID] = @ID";
					command.AddParameter("@ID", demandObjId);
				});
			DataLayerHelper.ExecuteCommand(updateSoftwareDemandCount);
		}

		/// <summary>
		/// Decrements the demand count.
		/// </summary>
		/// <param name="demandObjId">The demand obj id.</param>
		/// <param name="sourceInfo">The source info.</param>
		/// <param name="targetInfo">The target info.</param>
		private void DecrementDemandCount(Guid demandObjId, ObjectStateInfo<LicenseDemandState, LicenseDemandStateReason> sourceInfo, ObjectStateInfo<LicenseDemandState, LicenseDemandStateReason> targetInfo)
		{
			// Subtracts the demand's Count, clamped at zero. Example: DemandCount 2 and a demand
			// Count of 5 give 0 rather than −3.
			DirectDbCommand updateSoftwareDemandCount = new DirectDbCommand(
					string.Format(@"
					UPDATE Software SET
						DemandCount = CASE WHEN Software.DemandCount < Demand.[Count] THEN 0 ELSE Software.DemandCount - Demand.[Count] END
					FROM SPSSoftwareClassBase AS Software with (nolock)
						INNER JOIN LCMLicenseDemandClassBase AS Demand with (nolock) ON Software.ID = Demand.Software
					WHERE Demand.[Expression-ObjectID] = '{0}'", demandObjId));
			DataLayerHelper.ExecuteCommand(updateSoftwareDemandCount);
		}

		/// <summary>
		/// Calculates the compliance for the specified data.
		/// </summary>
		/// <param name="licenseCount">The license count.</param>
		/// <param name="demandCount">The demand count.</param>
		/// <param name="downgraded">The downgraded.</param>
		/// <param name="assignedCount">The assigned count.</param>
		/// <returns></returns>
		private decimal? CalculateCompliance(int licenseCount, int demandCount, int downgraded, int assignedCount)
		{
			// Cases are checked in order. Example: −1 licenses give 1.0; 0 licenses and 0 demands
			// give 0; licenses without demands give null; otherwise assigned / demanded, so 1 of 4
			// gives 0.25 even with no licenses.
			int balance = licenseCount + downgraded - demandCount;

			if (licenseCount == -1)
			{
				//license count is unlimited
				return 1.0M;
			}
			else if (licenseCount == 0 && demandCount == 0)
			{
				//this software haven't any license and demands
				return 0.0M;
			}
			else if (licenseCount != 0 && demandCount == 0)
			{
				//this software has license but no demands
				return null;
			}
			else
			{
				//the license value is valid. Compliance calculation for normal situation
				return (decimal)assignedCount / (decimal)demandCount;
			}
		}

		/// <summary>
		/// Recalculates the software installation count by software object id.
		/// </summary>
		/// <param name="softwareObjId">The software obj id.</param>
		/// <returns></returns>
		private UpdateQueryCommand RecalculateSoftwareInstallationCountBySoftwareObjectId(Guid softwareObjId)
		{
			// Returns the update without running it, so callers can chain it into their own batch.
			// It counts distinct computers with installed, licensing-relevant inventory in a
			// relevant state whose fingerprint reports as this software.
			UpdateQueryCommand updateInstallCount = new UpdateQueryCommand(
				SPSDataEngineSchemaReader.ClassGetIDFromName("SPSSoftwareClassBase"), "InstallationCount",
				string.Format(@"SUBQUERY(
						SPSInventoryClassApplication AS inv, 
						COUNT(DISTINCT, CAST(inv.UsedInTypeSPSComputerType, string)), 
						inv.ReportedApplication.ReportAs = base.ID AND
							inv.T(SPSCommonClassBase).State IN {0} AND
							inv.Installed = 1 AND
							inv.ReportedApplication.DetectionType.RelevantForLicensing = 1) AS InstallationCount",
							RelevantStatuses),
				string.Format("[Expression-ObjectID] = '{0}'", softwareObjId));

			return updateInstallCount;
		}

		private string RelevantStatuses
		{
			// Read from global configuration on every access and turned by InList into the text
			// placed after IN, so a configuration change affects the next query built.
			get { return GlobalConfigurationProvider.Instance.AssetManagementConfiguration.RelevantForLicenseComplianceStatuses.InList(); }
		}
		#endregion / / Methods
	}
}
