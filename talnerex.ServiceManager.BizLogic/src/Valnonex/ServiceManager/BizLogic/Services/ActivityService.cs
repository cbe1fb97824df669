/*
 * Serves ticket (activity) operations over the SPS data engine: reading templates, categories,
 * ticket summaries and user details, searching tickets, choosing SLAs and OLAs, computing
 * SLA-aware durations and reassigning tickets to queues. Many public methods run inside an
 * SpsBizLogicSecurityContext, a _dbProvider.RunInUiTransaction call, or both, and read data by
 * passing a select list and a where string to _dbProvider.GetData. UpdateQueueProfile is the write
 * path: for each activity it resolves organisation, category, role, priority and SLA, recalculates
 * escalation points when the SLA or priority changes, then updates two classes in one
 * SPSTransactionScope. Journal rows supply pausing periods to the escalation calculations in
 * UpdateQueueProfile and OlaExceedsSla.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Valnonex.Common;
using ConvertHelper = Valnonex.Common.ConvertHelper;
using AsqlHelper = Valnonex.Common.AsqlHelper;
using Valnonex.Persistence.Contracts;
using Valnonex.Common.DomainModel;
using Valnonex.ServiceManager.Contracts.ServiceContracts;
using talnerex.ServiceManager.BizLogic.Components;
using talnerex.ServiceManager.BizLogic.EscalationManager;
using talnerex.ServiceManager.BizLogic.Utility;
using talnerex.ServiceManager.Common;
using talnerex.ServiceManager.Common.DataContracts;
using talnerex.SPS.BizLayer;
using talnerex.SPS.Contracts.ServiceManager.DataContracts;
using talnerex.SPS.DataLayer;
using talnerex.SPS.DataLayer.Transaction;
using talnerex.SPS.Security;
using Valnonex.ServiceRepository.Contracts.Components;
using talnerex.SPS.Utility;
using talnerex.SPS.Utility.GlobalConfiguration;
using talnerex.SPS.Contracts.ServiceManager.ServiceContracts;
using Valnonex.Contracts.Platform.Journal;
using Valnonex.Contracts.ServiceManagement;
using Valnonex.Contracts.ServiceManagement.DataContracts;
using Valnonex.Contracts.ServiceManagement.DataContracts.EQM;
using Valnonex.BizLogic.Common.Journal;
using Valnonex.Common.Html;
using Valnonex.ServiceManager.Contracts.DataContracts;
using IActivityService = Valnonex.Contracts.ServiceManagement.ServiceContracts.IActivityService;
using ICloseTicketHelperService = Valnonex.Contracts.ServiceManagement.ServiceContracts.ICloseTicketHelperService;
using TaskTemplateInfo = Valnonex.Contracts.ServiceManagement.DataContracts.TaskTemplateInfo;
using ChangeTemplateInfo = Valnonex.Contracts.ServiceManagement.DataContracts.ChangeTemplateInfo;

namespace Valnonex.ServiceManager.BizLogic.Services
{
	public class ActivityService : IActivityService
	{
		#region Fields

		/// <summary>
		/// Data class name used as the query and update target for activity rows throughout the
		/// service.
		/// </summary>
		private const string _activityClassBase = "SPSActivityClassBase";

		/// <summary>
		/// Status filter values read by GetUserActivities: 0 applies no state filter, -1 returns an
		/// empty result without querying, and -2 selects every state except Closed. Any other value
		/// is matched as an exact ActivityState.
		/// </summary>
		private const int _allStatusesItemValue = 0;
		private const int _noStatusItemValue = -1;
		private const int _openStatusItemValue = -2;

		private readonly IDbProvider _dbProvider;
		private readonly ICommonActivityService _commonActivityService;
		private readonly ICloseTicketHelperService _closeTicketHelperService;
		private readonly IWorkspaceService _workspaceService;
		private readonly ILog _log;

		#endregion

		#region Private Fields

		/// <summary>
		/// Copies matching properties from TicketInfoForSla into TicketInfo in
		/// GetSuitableSLAsForTicket.
		/// </summary>
		private readonly ITypeAdapter _adapter;

		#endregion

		#region Constructors

		public ActivityService(IDbProvider dbProvider, ICommonActivityService commonActivityService,
			ICloseTicketHelperService closeTicketHelperService, IWorkspaceService workspaceService)
		{
			_dbProvider = dbProvider;
			_commonActivityService = commonActivityService;
			_closeTicketHelperService = closeTicketHelperService;
			_workspaceService = workspaceService;
			// The logger is keyed to the runtime type. The adapter comes from the factory, not
			// from the caller.
			_log = LogFactory.GetLog(GetType());
			_adapter = TypeAdapterFactory.CreateAdapter();
		}

		#endregion

		#region Private methods

		/// <summary>
		/// Builds pausing periods from the activity's journal rows. olaStartDate is passed on to
		/// DataHelper. Callers treat a null result as "no journal-derived periods" and substitute a
		/// single period with ?? instead.
		/// </summary>
		private PausingPeriod[] GetPausingPeriods(string activityObjIDWhere, DateTime? olaStartDate)
		{
			var journalTable = GetJournalTable(activityObjIDWhere);
			return DataHelper.GetPausingPeriods(journalTable, olaStartDate);
		}

		/// <summary>
		/// Loads only the three journal columns that DataHelper.GetPausingPeriods reads.
		/// activityObjIDWhere must be a complete where clause on the object ID.
		/// </summary>
		private DataTable GetJournalTable(string activityObjIDWhere) => _dbProvider.GetData(SVMConst.JournalClassName,
			"CreatedDate, ActivityAction, SolutionParams", activityObjIDWhere);

		#endregion

		#region IActivityService Members

		public void AttachRelatedTickets(Guid ticketId, Guid[] relatedTicketIds)
		{
			using (new SpsBizLogicSecurityContext())
			{
				// An empty ticket ID is rejected before the null/empty list check, so an empty ID
				// with an empty list still throws.
				if (ticketId == Guid.Empty)
				{
					throw new ArgumentNullException(nameof(ticketId));
				}
				// A null or empty list of related tickets is a silent no-op and loads nothing.
				if (relatedTicketIds == null || relatedTicketIds.Length == 0)
				{
					return;
				}

				// Only objects that resolve to ActivityCommon can hold related tickets. Any other
				// resolved type, or a null result, ends in the ArgumentException below.
				var activity = ActivityFactory.GetTypedActivity(ticketId) as ActivityCommon;
				if (activity != null)
				{
					activity.AttachRelatedTickets(relatedTicketIds);
				}
				else
				{
					throw new ArgumentException($"Object with Id = '{ticketId}' is not a Ticket");
				}
			}
		}

		public void AddJournalEntry(JournalEntry entry)
		{
			using (new SpsBizLogicSecurityContext())
			{
				// When the caller did not supply the type, it is looked up from the common base
				// class by object ID. The resolved type is written back into the caller's entry
				// object before the journal write.
				if (entry.ObjectTypeId == Guid.Empty)
				{
					var tbl = SPSDataEngineSchemaReader.ClassGetIDFromName("SPSCommonClassBase").SimpleLoad("TypeID",
						Valnonex.Common.AsqlHelper.BuildInCondition("[Expression-ObjectID]", new[] { entry.ObjectId }));
					// No matching object means the entry cannot be typed, so the method throws
					// rather than writing an untyped journal entry.
					if (tbl.Rows.Count == 0)
					{
						throw new Exception($"Cannot find object with ID: '{entry.ObjectId}'.");
					}

					entry.ObjectTypeId = (Guid)tbl.Rows[0]["TypeID"];
				}
				
				JournalManager.AddJournalEntry(entry);
			}
		}

		/// <summary>
		/// Finds the SLA with the highest priority that matches with the <paramref name="ticketInfo"/> parameters.
		/// </summary>
		/// <param name="ticketInfo">Parameters for SLA search.</param>
		/// <returns>SLA data as a result of the search.</returns>
		public SlaInfo GetSuitableSLAsForTicket(TicketInfoForSla ticketInfo)
		{
			return _dbProvider.RunInUiTransaction(() =>
			{
				using (new SpsBizLogicSecurityContext())
				{
					var info = new TicketInfo();
					_adapter.Adapt(ticketInfo, info);
					// A missing creation date is treated as "created now", so SLA validity is
					// judged against the current time.
					info.CreatedDate = ticketInfo.CreatedDate ?? DateTime.UtcNow;
					// A negative priority means the caller gave none, so it is derived from impact
					// and urgency. A zero or positive priority is kept as given.
					if (info.Priority < 0)
						info.Priority = ActivityCommon.GetPriorityFromImpactAndUrgency(ticketInfo.Impact, ticketInfo.Urgency);

					return ServiceLevelAgreement.GetSuitableSLAsForTicket(info);
				}
			});
		}

		/// <summary>
		/// Finds the SLAs with the highest priority that match with the provided tickets (<paramref name="ticketInfos"/>).
		/// </summary>
		/// <param name="ticketInfos">Search data from Tickets.</param>
		/// <returns>SLA data as a result of the search.</returns>
		/// <remarks>
		/// Search gives a list of SLAs that fit every ticket in the request.
		/// </remarks> 
		public SlaInfo GetSuitableSLAsForTickets(TicketInfoForSla[] ticketInfos)
		{
			// Each ticket is evaluated by GetSuitableSLAsForTicket, so each lookup runs in its own
			// UI transaction and security context.
			var suitableSlas = new List<SlaInfo>();
			foreach (var info in ticketInfos)
			{
				suitableSlas.Add(GetSuitableSLAsForTicket(info));
			}

			// If any single ticket has no suitable SLA, no SLA can fit all of them, so the result
			// is empty with Guid.Empty as the tightest item.
			if (suitableSlas.Any(s => s.Items == null || s.Items.Length == 0))
			{
				return new SlaInfo { Items = Array.Empty<Guid>(), TightestItem = Guid.Empty };
			}
			else
			{
				// Intersects the SLA lists pairwise, keeping the order of the first ticket's list.
				// Example: A = {S1, S2, S3} and B = {S3, S1} give {S1, S3}, and S1 becomes
				// TightestItem as the first remaining entry.
				var intersectedSet = suitableSlas.Select(s => s.Items.AsEnumerable()).Aggregate((prev, next) => prev.Intersect(next)).ToArray();
				return new SlaInfo { Items = intersectedSet, TightestItem = intersectedSet.Length > 0 ? intersectedSet[0] : Guid.Empty };
			}
		}

		public QuickCallTemplateInfo GetQuickCallTemplateInfo(Guid quickCallId)
		{
			using (new SpsBizLogicSecurityContext())
			{
				// The AS aliases must match QuickCallTemplateInfo property names, because
				// ProjectedAs maps columns to properties by name.
				const string _query = @"
Name,
Summary,
DescriptionHTML AS Description,
SolutionHTML AS Solution,
RecipientRole AS RecipientRole,
Recipient AS RecipientPerson,
Category AS Category,
T(SPSQuickCallClassBase).EntryBy AS EntryBy,
T(SPSQuickCallClassBase).Urgency AS Urgency,
T(SPSQuickCallClassBase).Impact AS Impact,
T(SPSQuickCallClassBase).Asset AS Asset,
T(SPSQuickCallClassBase).Service AS Service,
T(SPSQuickCallClassBase).Classification AS Classification,
Category.T(SPSScCategorySSPConfigurationClassBase).EnableCategory AS CategoryEnabled,
ErrorType AS ErrorType,
NotifyResponsible";

				var templateRow = _dbProvider.GetData("SPSActivityTemplateClassBase", _query, $"T(SPSQuickCallClassBase).ID = '{quickCallId}'").Rows.Cast<DataRow>().FirstOrDefault();
				// Returns null for an unknown quick call. The task and change template methods
				// below return an empty object instead.
				return templateRow != null ? templateRow.ProjectedAs<QuickCallTemplateInfo>() : null;
			}
		}

		public TaskTemplateInfo GetTaskTemplateInfo(Guid fragmentId)
		{
			// Empty or unknown template IDs return a new empty info object, so callers never
			// receive null from this method.
			if (fragmentId == Guid.Empty)
			{
				return new TaskTemplateInfo();
			}

			var templateData = ActivityHelper.GetTaskTemplate(fragmentId);
			if (templateData == null)
			{
				return new TaskTemplateInfo();
			}

			// ProjectedAs fills the properties whose names match. The HTML-backed fields and the
			// role ID have different source names, so they are copied by hand.
			var result = templateData.ProjectedAs<TaskTemplateInfo>();
			result.Description = templateData.DescriptionHTML;
			result.Solution = templateData.SolutionHTML;
			result.RecipientRole = templateData.RecipientRoleID;
			return result;
		}

		public ChangeTemplateInfo GetChangeTemplateInfo(Guid fragmentId)
		{
			if (fragmentId == Guid.Empty)
			{
				return new ChangeTemplateInfo();
			}

			var templateData = ActivityHelper.GetChangeTemplate(fragmentId);
			if (templateData == null)
			{
				return new ChangeTemplateInfo();
			}

			// As with task templates, every HTML-backed text field and the recipient role are
			// copied explicitly because their source names differ from the contract's.
			var result = templateData.ProjectedAs<ChangeTemplateInfo>();
			result.Description = templateData.DescriptionHTML;
			result.Solution = templateData.SolutionHTML;
			result.CostEstimation = templateData.CostEstimationHtml;
			result.Counteractions = templateData.CounteractionsHtml;
			result.KnownRisks = templateData.KnownRisksHtml;
			result.RequiredRessources = templateData.RequiredRessourcesHtml;
			result.RollbackStrategy = templateData.RollbackStrategyHtml;
			result.Timeline = templateData.TimelineHtml;
			result.RecipientRole = templateData.RecipientRoleID;
			return result;
		}

		/// <summary>
		/// Uses the configured default change template ID. An empty configured ID yields an empty
		/// ChangeTemplateInfo through GetChangeTemplateInfo.
		/// </summary>
		public ChangeTemplateInfo GetDefaultChangeTemplate() => GetChangeTemplateInfo(GlobalConfigurationProvider.Instance.ServiceDeskConfiguration.DefaultChangeTemplate);

		public CategoryInfo GetCategoryInfo(Guid categoryId)
		{
			using (new SpsBizLogicSecurityContext())
			{
				var categoryInfoRow = _dbProvider.GetData("SPSScCategoryClassBase", @"
DefaultSubject AS Summary,
DefaultDescriptionHTML AS Description,
DefaultSolutionHTML AS Solution,
DefaultPriority AS Priority,
DefaultImpact AS Impact,
DefaultUrgency AS Urgency,
DefaultRecipientRole AS RecipientRole,
Parent.DefaultRecipientRole as ParentCategoryRole,
Parent.Parent as ParentParentCategory", $"ID = '{categoryId}'").Rows.Cast<DataRow>().FirstOrDefault();
				// Returns null when the category ID matches no row.
				if (categoryInfoRow == null)
				{
					return null;
				}

				var categoryInfo = categoryInfoRow.ProjectedAs<CategoryInfo>();

				// Role fallback, first step: when the category has no default recipient role, use
				// the parent's. The `is Guid` test skips DBNull, which is what a missing parent or
				// a missing parent role comes back as.
				if (categoryInfo.RecipientRole == Guid.Empty && categoryInfoRow["ParentCategoryRole"] is Guid)
				{
					categoryInfo.RecipientRole = ConvertHelper.ParseGuid(categoryInfoRow["ParentCategoryRole"], Guid.Empty);
				}

				// Role fallback, second step: if the role is still empty, ask the common activity
				// service to resolve a responsible role starting from the grandparent category.
				// Example: with no role on the category or its parent, the grandparent's ID is
				// passed on.
				if (categoryInfo.RecipientRole == Guid.Empty && categoryInfoRow["ParentParentCategory"] is Guid parentCategory)
				{
					categoryInfo.RecipientRole = _commonActivityService.GetResponsibleRoleFromCategory(parentCategory);
				}

				return categoryInfo;
			}
		}

		public SLATimeDurationInfo GetSLATimeDurationInfo(Guid activityId, int duration, GetSLATimeDurationInfo requestInfo)
		{
			// Default answer of one minute. It is returned unchanged for a null request or an
			// unusable time range.
			var slaTimeDurationInfo = new SLATimeDurationInfo { Duration = "0h:1m", Minutes = 1 };

			if (requestInfo == null)
			{
				return slaTimeDurationInfo;
			}

			// Seconds are dropped from both ends before comparing, so 10:00:59 to 10:01:10 becomes
			// 10:00 to 10:01, a one-minute span.
			var end = WithoutSeconds(requestInfo.End);
			var begin = WithoutSeconds(requestInfo.Begin);

			// An unset begin or end, or an end that is not after begin, falls back to the
			// one-minute default.
			if (begin == DateTime.MinValue || end == DateTime.MinValue || end <= begin)
			{
				return slaTimeDurationInfo;
			}

			bool considerServiceTimeProfile = GlobalConfigurationProvider.Instance.ServiceDeskTimeTrackingConfiguration.ConsiderServiceTimeProfilesInTimeTracking;
			// Wall-clock minutes between the truncated times. Because seconds are already gone
			// this is a whole number of at least 1 here. It is replaced by working minutes only on
			// the profile path when duration is 0 or less.
			var durationToEnd = (end - begin).TotalMinutes;
			var succeeded = false;

			slaTimeDurationInfo = new SLATimeDurationInfo();

			if (considerServiceTimeProfile && activityId != Guid.Empty)
			{
				// The activity is matched by either its object ID or its ID, so both kinds of
				// identifier work. When no row is found, FirstOrDefault gives a default tuple
				// whose SLA is null, and the profile path is skipped.
				var durationData = _dbProvider.GetData<(Guid ActivityID, Guid? SLA, int Priority)>(_activityClassBase,
					"SLA, Priority, [Expression-ObjectID] as ActivityID",
					$"'{activityId}' IN ([Expression-ObjectID], ID)",
					row => (ActivityID: row.Field<Guid>("ActivityID"),
						SLA: row.Field<Guid?>("SLA"),
						Priority: row.Field<int>("Priority"))).FirstOrDefault();

				if (durationData.SLA.HasValue)
				{
					var ticketTypeId = ActivityFactory.GetTypeId(durationData.ActivityID);
					var ticketType = ActivityCommon.GetTicketTypeFromTypeId(ticketTypeId);

					if (ticketType.HasValue)
					{
						// The service level row is chosen by SLA, priority and ticket type.
						// TicketType 0 rows match every type alongside the specific type.
						var slaTicketType = ServiceLevelAgreement.ConvertTicketTypeToServiceTicketsType(ticketType.Value);

						var serviceTimeProfilesIdTable = _dbProvider.GetData<Guid?>("SVCServiceLevelAgreementClassServiceLevels",
							"ServiceTimeProfile.[Expression-ObjectID] As ProfileObjID",
							$"T(SVCServiceLevelAgreementClassBase).ID = '{durationData.SLA}' AND Priority = {durationData.Priority} AND TicketType in (0,{slaTicketType})",
							row => row.Field<Guid?>("ProfileObjID"))
							.FirstOrDefault();

						if (serviceTimeProfilesIdTable.HasValue)
						{
							var profile = EscalationManagerCache.Instance.GetServiceTimeProfile(serviceTimeProfilesIdTable.Value);

							if (profile != null)
							{
								// ConvertTimeToUtc treats Unspecified-kind times as local time and
								// leaves Utc-kind times unchanged. WithoutSeconds kept the
								// original Kind, so this conversion sees the same Kind the request
								// carried.
								var beginInProfileTime = profile.CastUtcTimeToProfileTime(TimeZoneInfo.ConvertTimeToUtc(begin));
								var endInProfileTime = profile.CastUtcTimeToProfileTime(TimeZoneInfo.ConvertTimeToUtc(end));

								// With a positive duration, the start date is found by walking
								// back that many working minutes from end in the profile's
								// calendar. The displayed span stays wall-clock. Otherwise the
								// displayed span becomes working minutes between begin and end.
								if (duration > 0)
								{
									beginInProfileTime = profile.SubtractWorkingMinutes(endInProfileTime, duration);
									slaTimeDurationInfo.DateDuration = profile.CastProfileTimeToUtcTime(beginInProfileTime);
								}
								else
								{
									durationToEnd = profile.GetWorkingMinutesBetween(beginInProfileTime, endInProfileTime);
								}

								succeeded = true;
							}
						}
					}
				}
			}

			// Without a usable service time profile, a positive duration is subtracted as plain
			// clock minutes. Example: end 12:00 with duration 90 gives DateDuration 10:30.
			if (!succeeded)
			{
				if (duration > 0)
				{
					slaTimeDurationInfo.DateDuration = end.AddMinutes(-duration);
				}
			}

			// Splits the minute count for display. Example: 125 gives 2h and 5m, "2h:5m". 60 gives
			// "1h:0m". A working-minute count of 0 gives "0h:1m", because a span under one hour is
			// never shown as zero minutes.
			var hours = Math.Floor(durationToEnd / 60d);
			var minutes = durationToEnd - hours * 60d;
			minutes = Math.Floor(minutes);
			minutes = minutes < 1 && hours < 1 ? 1 : minutes;

			// Minutes is the truncated total, clamped to at least 1, so it stays consistent with
			// the "0h:1m" display of tiny spans.
			slaTimeDurationInfo.Minutes = (int)durationToEnd;
			slaTimeDurationInfo.Minutes = slaTimeDurationInfo.Minutes < 1 ? 1 : slaTimeDurationInfo.Minutes;
			slaTimeDurationInfo.Duration = $"{hours}h:{minutes}m";

			return slaTimeDurationInfo;
		}

		public TicketSearchResult Search(TicketSearchRequest ticketSearchRequest)
		{
			if (ticketSearchRequest == null)
			{
				throw new ServiceManagerException("Search parameters are not defined", (Exception)null);
			}

			// Search runs through a newly created CommonActivityService instance, not the injected
			// _commonActivityService.
			var commonActivityService = new talnerex.ServiceManager.BizLogic.Services.CommonActivityService();

			var finalSearchResult = new TicketSearchResult
			{
				Tickets = Array.Empty<Valnonex.Contracts.ServiceManagement.DataContracts.SearchTickets.TicketSearchResultItem>(),
				ArchivingEnabled = DataHelper.ArchivingIsEnabled(DataHelper.IncidentTypeId)
			};

			// The request's operator enum is one higher than TicketSearchAdvanced.LogicalOperator,
			// so its value is shifted down by one before the cast.
			var logicOperator = (int)ticketSearchRequest.Operator - 1;
			var fullTextTerm = talnerex.ServiceManager.BizLogic.Services.SearchHelper.GenerateFulltextContainsSearchCommandString(ticketSearchRequest.Text,
				ticketSearchRequest.MatchOptions);
			// The extra and-not clause on `<img src=` is appended only when there is a full-text
			// term, so a search without text stays unrestricted.
			if (!string.IsNullOrWhiteSpace(fullTextTerm))
			{
				fullTextTerm += " &! \"<img src=\"";
			}

			// Workspace filter: null when workspaces are disabled. When they are enabled, it is
			// the current workspace's ID, or Guid.Empty if the user has none (see the Workspace
			// assignment below).
			var currentWorkspace = GlobalConfigurationProvider.Instance.ServiceDeskConfiguration.EnableWorkspaces ? _workspaceService?.GetUserCurrentWorkspace() : null;

			// State and reason values of 0 or below are passed as -1.
			var result = _dbProvider.RunInUiTransaction(() => commonActivityService.ExecuteSearch(new TicketSearchAdvanced
			{
				TypeId = ticketSearchRequest.TypeId,
				TypesId = ticketSearchRequest.TypesId,
				State = ticketSearchRequest.State > 0 ? ticketSearchRequest.State : -1,
				States = ticketSearchRequest.States,
				StateReason = ticketSearchRequest.Reason > 0 ? ticketSearchRequest.Reason : -1,
				Subject = ticketSearchRequest.Subject,
				TicketID = ticketSearchRequest.TicketNumber,
				Asset = ticketSearchRequest.AssetId,
				Category = ticketSearchRequest.CategoryName,
				ConsiderArchivedData = ticketSearchRequest.ConsiderArchivedData,
				FulltextTerm = fullTextTerm,
				Operator = (TicketSearchAdvanced.LogicalOperator)logicOperator,
				Service = ticketSearchRequest.ServiceId,
				SkipWithProfile = ticketSearchRequest.SkipWithProfile,
				Initiator = ticketSearchRequest.InitiatorName,
				Recipient = ticketSearchRequest.RecipientName,
				RecipientRole = ticketSearchRequest.RecipientRoleName,
				Attachment = ticketSearchRequest.AttachmentName,
				OnlyRelatedToCurrentUser = ticketSearchRequest.OnlyRelatedToCurrentUser,
				MaxItemsCount = ticketSearchRequest.MaxItemsCount,
				Workspace = currentWorkspace == null ? (GlobalConfigurationProvider.Instance.ServiceDeskConfiguration.EnableWorkspaces ? Guid.Empty : (Guid?)null) : currentWorkspace.ID,
			}));

			// A null result or null Rows leaves the preset empty ticket array, so callers always
			// get a non-null Tickets array.
			if (result?.Rows != null)
			{
				finalSearchResult.Tickets =
					result.Rows
						.ConvertAll(x =>
							{
								// Description and solution are converted from HTML to plain text
								// and then cut at 500 characters. A 499-character text is kept
								// whole. A 500-character text becomes its first 500 characters
								// plus " ...".
								var descriptionPlainText = HtmlConverter.ConvertHtmlToPlainText(x.Description);
								var solutionPlainText = HtmlConverter.ConvertHtmlToPlainText(x.Solution);
								var maxLength = 500;
								return new Valnonex.Contracts.ServiceManagement.DataContracts.SearchTickets.TicketSearchResultItem
								{
									Id = x.ID,
									TypeId = x.TypeID,
									TypeName = x.TypeID != Guid.Empty ? ActivityCommon.GetTicketTypeNameFromTypeId(x.TypeID) : string.Empty,
									TicketNumber = x.TicketId,
									Subject = x.Subject,
									Description = descriptionPlainText.Length < maxLength
										? descriptionPlainText
										: $"{descriptionPlainText.Substring(0, maxLength)} ...",
									Solution = solutionPlainText.Length < maxLength
										? solutionPlainText
										: $"{solutionPlainText.Substring(0, maxLength)} ...",
									State = x.State,
									StateString = x.StateDisplayString,
									StateColor = x.StateColor,
									Reason = x.Reason,
									ReasonString = x.ReasonDisplayString,
									OpenedOn = x.OpenedOn,
									OpenedBy = x.OpenedBy,
									Archived = x.Archived,
									Category = x.Category,
									ResponsibleUser = x.Responsible,
									ResponsibleRole = x.ResponsibleRole,
								};
							})
						.GroupBy(p => p.Id)
						.Select(g => g.First())
						.ToArray();
			}

			return finalSearchResult;
		}

		/// <summary>
		/// GetTicketInfo adds the incident asset and service columns. GetActivityInfo returns null
		/// when the object is not found, through FirstOrDefault.
		/// </summary>
		public ActivityTicketInfo GetTicketInfo(Guid objectId) => GetActivityInfo(objectId, true);

		public ActivityTicketInfo GetActivityInfo(Guid objectId, bool includeTicketFields = false) => GetActivitiesInfo(new List<Guid> { objectId }, includeTicketFields).FirstOrDefault();

		public IList<ActivityTicketInfo> GetActivitiesInfo(IList<Guid> objectIds, bool includeTicketFields = false)
		{
			// Optional incident columns are appended to the select list. The leading comma lets
			// them follow CreatedDate directly.
			var ticketFields =
				includeTicketFields ?
					", T(SPSActivityClassIncident).Asset AS Asset, T(SPSActivityClassIncident).ServiceAffected AS ServiceAffected, T(SPSActivityClassIncident).AssetAffected As AssetAffected " : "";

			using (new SpsBizLogicSecurityContext())
			{
				// The aliases must match ActivityTicketInfo property names for ProjectedAs. The
				// rows are filtered by an IN condition over all requested object IDs.
				return _dbProvider.GetData("SpsCommonClassBase",
						@"
TypeID AS TypeId,
State AS State,
[Expression-ObjectId] AS Id,
T(SPSActivityClassBase).TicketNumber AS TicketNumber,
T(SPSActivityClassBase).Subject AS Subject,
T(SPSActivityClassBase).Category AS Category,
T(SPSActivityClassBase).Initiator AS User,
T(SPSActivityClassBase).Recipient AS Recipient,
T(SPSActivityClassBase).RecipientRole AS RecipientRole,
T(SPSActivityClassBase).Service AS Service,
T(SPSActivityClassBase).Priority AS Priority,
T(SPSActivityClassBase).Impact AS Impact,
T(SPSActivityClassBase).Urgency AS Urgency,
T(SPSActivityClassBase).CreatedDate AS CreatedDate " + ticketFields,
						AsqlHelper.BuildInCondition("[Expression-ObjectId]", objectIds)).Rows.Cast<DataRow>().ProjectedAs<ActivityTicketInfo>().ToList();
			}
		}

		public CloseTicketSolution GetSolutionFromKbArticle(Guid kbArticleId)
		{
			// Delegates to the close-ticket helper inside a UI transaction.
			return _dbProvider.RunInUiTransaction(() => _closeTicketHelperService.GetSolutionFromKbArticle(kbArticleId));
		}
		
		public void InformActivityChange(Guid objectId, TicketChangeType changeType)
		{
			InformActivitiesChange(new List<Guid> { objectId }, changeType);
		}

		public void InformActivitiesChange(IList<Guid> objectIds, TicketChangeType changeType)
		{
			// Raises the forward-to-role compliance event for every object. Each object is tagged
			// as the incident type for a reclassification-to-incident role change, and as the
			// service request type for every other change type.
			ComplianseRuleHelper.RaiseCREvent(
				SVMConst.CR_Tickets_Forward_To_Role,
				objectIds.Select(objectId =>
						new ObjectDescriptor(
							objectId,
							changeType == TicketChangeType.ResponsibleRoleChangedDuringReclassificationToIncident
								? SVMConst.IncidentTypeId
								: SVMConst.ServiceRequestTypeId))
					.ToArray());
		}

		public void UpdateQueueProfile(ActivityQueueInfo info)
		{
			Guid[] activityIDs = info.ActivityObjectIDs;
			Guid queueId = info.QueueID;
			// The queue value is prepared as an update expression: a quoted GUID, or the literal
			// NULL that clears the queue when no queue is given.
			string queueStr = queueId != Guid.Empty ? $"'{queueId}'" : "NULL";

			// These are declared outside the loop. With a queue they hold the queue's values, and
			// role or category may be reassigned inside an iteration. Without a queue, each
			// iteration resets category and role and reloads the org fields.
			Guid category = Guid.Empty, role = Guid.Empty, costCenter = Guid.Empty, location = Guid.Empty, userId = Guid.Empty;
			// The queue row is read once for all activities. First throws if the queue ID matches
			// no row.
			if (queueId != Guid.Empty)
			{
				(userId, location, costCenter, category, role) = _dbProvider.GetData<(Guid OU, Guid Location, Guid CostCenter, Guid Category, Guid Role)>("ITSMEQMClassBase", "OU, Location, CostCenter, Category, Role.T(SPSScRoleClassBase).ID AS Role", $"ID = '{queueId:D}'",
					row => (OU: row.Field<Guid>("OU"),
						Location: row.Field<Guid>("Location"),
						CostCenter: row.Field<Guid>("CostCenter"),
						Category: row.Field<Guid>("Category"),
						Role: row.Field<Guid>("Role"))).First();
			}
			foreach (var objID in activityIDs)
			{
				try
				{
					var settings = GlobalConfigurationProvider.Instance.ServiceDeskConfiguration;

					// Each activity is processed and committed on its own. A failure is logged and
					// rethrown, which stops the loop, while activities already processed stay
					// updated.
					string objIDWhere = $"[Expression-ObjectID] = '{objID:D}'";

					var (typeID, templateID, quickCallID, changeTemplateID) = _dbProvider.GetData(_activityClassBase, @"
							T(SPSCommonClassBase).TypeID AS TypeID,
							TaskTemplate,
							T(SPSActivityClassIncident).QuickCall AS QuickCall,
							T(SVMActivityClassChange).ChangeTemplate AS ChangeTemplate
						", objIDWhere,
						row => (TypeID: row.Field<Guid>("TypeID"),
							TaskTemplate: row.Field<Guid?>("TaskTemplate"),
							QuickCall: row.Field<Guid?>("QuickCall"),
							ChangeTemplate: row.Field<Guid?>("ChangeTemplate"))).First();

					// An activity type that maps to no ticket type is handled as a Task.
					var ticketType = ActivityCommon.GetTicketTypeFromTypeId(typeID) ?? TicketType.Task;

					int impact = -1, urgency = -1, priority = -1;
					// Without a queue, organisation data and defaults come from the ticket itself
					// rather than from a queue.
					if (queueId == Guid.Empty)
					{
						category = Guid.Empty;
						role = Guid.Empty;
						// The OU, location and cost center come from the initiator only when the
						// configuration allows inheritance. Otherwise they come from the creator,
						// and failing that from fixed default IDs.
						var inheritFromInitiator = settings.InheritTicketOwnershipFromInitiator ? 1 : 0;
						(userId, location, costCenter) = _dbProvider.GetData(_activityClassBase,
							$@"
								CASE
								 WHEN Initiator IS NOT NULL AND {inheritFromInitiator} = 1
								  THEN Initiator.T(SPSCommonClassBase).OU
								 WHEN Creator IS NOT NULL THEN Creator.T(SPSCommonClassBase).OU
								 ELSE '4DF735F2-B4BC-4CE8-92EE-60F40FCF5653'
								END AS OU,
								CASE
								 WHEN Initiator IS NOT NULL AND {inheritFromInitiator} = 1
								  THEN Initiator.T(SPSCommonClassBase).Location
								 WHEN Creator IS NOT NULL THEN Creator.T(SPSCommonClassBase).Location
								 ELSE 'CF060D4D-5C47-462F-B5D1-7DF6C865FD91'
								END AS Location,
								CASE
								 WHEN Initiator IS NOT NULL AND {inheritFromInitiator} = 1
								  THEN Initiator.T(SPSCommonClassBase).CostCenter
								 WHEN Creator IS NOT NULL THEN Creator.T(SPSCommonClassBase).CostCenter
								 ELSE '816361E3-13E6-4B44-96A9-FB44C63A8E36'
								END AS CostCenter
								", objIDWhere,
							row => (OU: row.Field<Guid>("OU"),
								Location: row.Field<Guid>("Location"),
								CostCenter: row.Field<Guid>("CostCenter"))).First();

						string table;
						Guid? templateId;
						// Picks the template class and the template reference that applies to the
						// ticket type: change template for changes, quick call for tickets,
						// incidents and service requests, and task template for tasks. Other types
						// have no template.
						switch (ticketType)
						{
							case TicketType.Change:
								table = "SVMChangeTemplateClassBase"; templateId = changeTemplateID;
								break;
							case TicketType.Incident:
							case TicketType.Ticket:
							case TicketType.ServiceRequest:
								table = "SPSQuickCallClassBase"; templateId = quickCallID;
								break;
							case TicketType.Task:
								table = "SPSActivityTemplateClassBase"; templateId = templateID;
								break;
							default:
								table = null; templateId = null;
								break;
						}

						// Missing template columns become Guid.Empty or -1, which the steps below
						// treat as "not set".
						if (!string.IsNullOrEmpty(table) && templateId.HasValue)
						{
							(category, role, priority, impact, urgency) = _dbProvider.GetData(table,
								@"T(SPSActivityTemplateClassBase).Category AS Category,
									T(SPSActivityTemplateClassBase).RecipientRole AS Role,
									T(SPSActivityTemplateClassBase).Priority AS Priority,
									COALESCE(T(SPSQuickCallClassBase).Impact, T(SVMChangeTemplateClassBase).Impact) AS Impact,
									COALESCE(T(SPSQuickCallClassBase).Urgency, T(SVMChangeTemplateClassBase).Urgency) AS Urgency",
								$"ID = '{templateId}'",
								row => (
									Category: row.Field<Guid?>("Category") ?? Guid.Empty,
									Role: row.Field<Guid?>("Role") ?? Guid.Empty,
									Priority: row.Field<int?>("Priority") ?? -1,
									Impact: row.Field<int?>("Impact") ?? -1,
									Urgency: row.Field<int?>("Urgency") ?? -1)).First();
						}
					}

					// An unset category falls back to the configured default category for the
					// ticket type. Types without a configured default throw NotSupportedException.
					if (category == Guid.Empty)
					{
						switch (ticketType)
						{
							case TicketType.Ticket:
								category = settings.DefaultCategoryTickets; break;
							case TicketType.Incident:
								category = settings.DefaultCategoryIncidents; break;
							case TicketType.ServiceRequest:
								category = settings.DefaultCategoryServiceRequests; break;
							case TicketType.Problem:
								category = settings.DefaultCategoryProblems; break;
							case TicketType.Change:
								category = settings.DefaultCategoryChanges; break;
							case TicketType.Task:
								category = settings.DefaultCategoryTasks; break;
							default:
								throw new NotSupportedException($"Activity type {ticketType} is not supported");
						}
					}
					
					bool isTask = typeID == SVMConst.TaskTypeId;

					// Tasks need only a priority, while other types need both impact and urgency.
					// When they are missing, all three are loaded from the category defaults.
					if (isTask ? priority < 0 : (impact < 0 || urgency < 0))
					{
						(impact, urgency, priority) = _dbProvider.GetData("SPSScCategoryClassBase",
							"DefaultImpact, DefaultUrgency, DefaultPriority", $"ID = '{category}'",
							row => (Impact: row.Field<int>("DefaultImpact"),
								Urgency: row.Field<int>("DefaultUrgency"),
								Priority: row.Field<int>("DefaultPriority"))).First();
					}

					// For non-task tickets, any priority from a template or category is
					// overwritten by the impact/urgency matrix.
					if (!isTask)
					{
						priority = ActivityCommon.GetPriorityFromImpactAndUrgency(impact, urgency);
					}

					Guid? assetConf = null, serviceConf = null;
					(var initiator, var createdDate, int priorityConf, var sla, int? pausedMinutes, assetConf, serviceConf) = _dbProvider.GetData(_activityClassBase,
						@"Initiator, CreatedDate, Priority, SLA, PausedMinutes,
							COALESCE(T(SPSActivityClassIncident).Asset, T(SPSActivityClassIncident).AssetAffected) AS Asset,
							COALESCE(Service, T(SPSActivityClassIncident).ServiceAffected) AS Service", objIDWhere,
						row => (Initiator: row.Field<Guid?>("Initiator"),
							CreatedDate: row.Field<DateTime?>("CreatedDate"),
							Priority: row.Field<int>("Priority"),
							SLA: row.Field<Guid?>("SLA"),
							PausedMinutes: row.Field<int?>("PausedMinutes"),
							Asset: row.Field<Guid?>("Asset"),
							Service: row.Field<Guid?>("Service"))).First();

					// assignment daten mit ID der SLA definieren, die für dieses Ticket gültig ist
					var ticketInfo = new TicketInfo()
					{
						Asset = assetConf ?? Guid.Empty,
						Service = serviceConf ?? Guid.Empty,
						TicketType = ticketType,
						Priority = priority,
						Category = category,
						User = initiator ?? Guid.Empty,
						CreatedDate = createdDate ?? DateTime.UtcNow,
					};
					// Finds the SLAs that fit the ticket with its new category and priority.
					var slaInfo = ServiceLevelAgreement.GetSuitableSLAsForTicket(ticketInfo);

					// Properties
					var props = new Dictionary<string, string> {{"Queue", queueStr}, {"Category", $"'{category:D}'"}, {"Priority", priority.ToString("D")}};
					if (!isTask)
					{
						props.Add("Impact", impact.ToString("D"));
						props.Add("Urgency", urgency.ToString("D"));
					}

					// Keeps the current SLA if it is among the suitable ones. Otherwise it
					// switches to the tightest suitable SLA. Example: current S2 with suitable
					// {S1, S2} keeps S2, while current S3 or none becomes S1. With no tightest
					// SLA, the current one, or Guid.Empty, remains.
					var slaID = slaInfo.TightestItem != Guid.Empty && Array.IndexOf(slaInfo.Items, sla) < 0 ? slaInfo.TightestItem : sla ?? Guid.Empty;

					if (slaID != Guid.Empty)
					{
						// When neither the queue nor the template supplied a role, the SLA's
						// fulfillment responsible role is tried next.
						if (role == Guid.Empty)
						{
							role = _dbProvider.GetData("SVCServiceLevelAgreementClassBase", "FulfillmentResponsibleRole AS Role",
								$"ID = '{slaID:D}'",
								row => row.Field<Guid?>("Role")).FirstOrDefault() ?? Guid.Empty;
						}

						// Escalation points are recalculated only when the SLA or the priority
						// differs from what is stored, so unchanged tickets keep their deadlines
						// and notification flags.
						if (slaID != sla || priority != priorityConf)
						{
							var activityCreatedDate = createdDate ?? DateTime.UtcNow;
							int ticketPausedDurationMinutes = pausedMinutes ?? 0;

							// Pausing periods come from the journal. If none are derived, a single
							// period of the stored paused minutes starting at creation is used
							// instead.
							var escalationPoints = ServiceLevelAgreement.CalculateEscalationPoints(slaID, priority, ServiceLevelAgreement.ConvertTicketTypeToServiceTicketsType(ticketType), activityCreatedDate, GetPausingPeriods(objIDWhere, null) ??
								new[] { new PausingPeriod(activityCreatedDate, ticketPausedDurationMinutes) });

							props.Add("SLA", $"'{slaID:D}'");
							// A new reaction deadline resets its notified and escalated flags. A
							// zero-value reaction time sets the deadline to now. The solution
							// point below follows the same rule.
							if (escalationPoints.ReactionPoint is DateTime reactionPoint)
							{
								props.Add("ReactionPoint", $"'{reactionPoint:yyyy-MM-ddTHH:mm:ss.fff}'");
								props.Add("ReactionPointNotified", "0");
								props.Add("ReactionTimeEscalated", "0");
							}
							else if (escalationPoints.ReactionPointZeroValue)
							{
								props.Add("ReactionPoint", $"'{DateTime.UtcNow:yyyy-MM-ddTHH:mm:ss.fff}'");
								props.Add("ReactionPointNotified", "0");
								props.Add("ReactionTimeEscalated", "0");
							}

							if (escalationPoints.SolutionPoint is DateTime solutionPoint)
							{
								props.Add("SolutionPoint", $"'{solutionPoint:yyyy-MM-ddTHH:mm:ss.fff}'");
								props.Add("SolutionPointNotified", "0");
								props.Add("SolutionTimeEscalated", "0");
							}
							else if (escalationPoints.SolutionPointZeroValue)
							{
								props.Add("SolutionPoint", $"'{DateTime.UtcNow:yyyy-MM-ddTHH:mm:ss.fff}'");
								props.Add("SolutionPointNotified", "0");
								props.Add("SolutionTimeEscalated", "0");
							}
						}
					}

					// The last fallback for the role is a category default recipient role (the
					// last row returned), then the configured default responsible role for the
					// ticket type.
					if (role == Guid.Empty)
					{
						var categoryRoles = _dbProvider.GetData("SPSScCategoryClassBase",
								"DefaultRecipientRole AS Role", $"Recursive(Children).ID = '{category}' AND DefaultRecipientRole IS NOT NULL",
								row => row.Field<Guid>("Role"));

						role = categoryRoles.Length > 0
							? categoryRoles[categoryRoles.Length - 1]
							: (ticketType switch
							{
								TicketType.Ticket => settings.DefaultResponsibleRoleTickets,
								TicketType.Incident => settings.DefaultResponsibleRoleIncidents,
								TicketType.ServiceRequest => settings.DefaultResponsibleRoleServiceRequests,
								TicketType.Problem => settings.DefaultResponsibleRoleProblems,
								TicketType.Change => settings.DefaultResponsibleRoleChanges,
								TicketType.Task => settings.DefaultResponsibleRoleTasks,
								_ => throw new NotSupportedException($"Activity type {ticketType} is not supported"),
							});
					}
					props.Add("RecipientRole", $"'{role:D}'");

					// Activity fields and the common-base organisation fields are updated as two
					// separate class updates.
					var dbUpdateInfo = new Dictionary<string, IDictionary<string, string>>
					{
						{_activityClassBase, props},
						{"SPSCommonClassBase", new Dictionary<string, string>
						{
							{"OU", $"'{userId}'"},
							{"Location", $"'{location}'"},
							{"CostCenter", $"'{costCenter}'"}
						}}
					};

					// Both updates commit together or not at all. Example of one update: columns
					// "Queue,Category,Priority" with select list "NULL AS Queue,'…' AS Category,3
					// AS Priority".
					using (var transactionScope = new SPSTransactionScope())
					{
						foreach ((string table, var values) in dbUpdateInfo)
						{
							_dbProvider.Update(table, string.Join(",", values.Keys),
								string.Join(",", values.Select(kv => kv.Value + " AS " + kv.Key)), objIDWhere);
						}
						transactionScope.Complete();
					}
				}
				catch (Exception e)
				{
					_log.Error($"Error assigning activity (ObjID: '{objID}') to queue (ID: {queueStr})", e);
					throw;
				}
			}
		}

		public ActivityHistoryInfo[] GetUserActivities(UserActivitiesInfo info)
		{
			// A "no status" selection or an unknown user returns an empty array without querying.
			if (info.Status == _noStatusItemValue || info.UserId == Guid.Empty)
			{
				return Array.Empty<ActivityHistoryInfo>();
			}

			var whereExpression = new List<string>();

			// Incident usage is the filter for every ticket type other than Ticket and
			// ServiceRequest.
			whereExpression.Add(
				info.TicketType switch
				{
					TicketType.Ticket => "UsedInTypeSPSActivityTypeTicket IS NOT NULL",
					TicketType.ServiceRequest => "UsedInTypeSPSActivityTypeServiceRequest IS NOT NULL",
					_ => "UsedInTypeSPSActivityTypeIncident IS NOT NULL",
				}
			);

			// Example: -2 keeps every non-closed state, 0 adds the always-true "1=1", and 3
			// matches state 3 exactly.
			whereExpression.Add(info.Status switch
			{
				_openStatusItemValue => $"T(SPSCommonClassBase).State <> {(int)ActivityState.Closed}",
				_allStatusesItemValue => "1=1",
				_ => $"T(SPSCommonClassBase).State = {(int)info.Status}",
			});

			whereExpression.Add($"Initiator = '{info.UserId}'");

			// Only activities with no queue assigned are listed.
			whereExpression.Add("Queue IS NULL");

			return _dbProvider.RunInUiTransaction(() =>
			{
				// Returns at most the ten newest activities. Only ID, ticket number and subject
				// are filled into each result, although more columns are selected.
				var userActivities = _dbProvider.GetData<ActivityHistoryInfo>(_activityClassBase,
					"ID, TicketNumber, Subject, [Expression-ObjectID], CreatedDate",
					new QueryOptions
					{
						Top = 10,
						OrderBy = new[] { new Order { Column = "CreatedDate", Type = OrderType.Desc } },
						WhereExpression = string.Join(" AND ", whereExpression.ToArray()),
					}, row => new ActivityHistoryInfo
					{
						TicketNumber = ConvertHelper.ParseString(row["TicketNumber"]),
						Subject = ConvertHelper.ParseString(row["Subject"]),
						Id = (Guid)row["ID"]
					});

				return userActivities;
			});
		}

		public UserDetails GetUserDetails(Guid userId) => _dbProvider.RunInUiTransaction(() =>
		{
			// Returns null when ActivityHelper finds no user, and the extra lookups are skipped.
			var result = ActivityHelper.GetUserDetails(userId);
			if (result != null)
			{
				var accounts = _dbProvider.GetData("SPSAccountClassBase",
					"ISNULL(AccountName, T(SPSAccountClassAD).NBAccountName) AS AccountName",
					new QueryOptions { WhereExpression = $"Owner = '{userId}'" },
					row => ConvertHelper.ParseString(row["AccountName"]));
				// All account names of the user are joined into one comma-separated string. With
				// no accounts it is an empty string.
				result.Accounts = string.Join(", ", accounts);

				// The asset is the user's default computer. Failing that, it is the first asset
				// assigned to the user. With no asset at all it stays Guid.Empty, and a DBNull ID
				// also maps to Guid.Empty.
				result.Asset = ActivityHelper.GetUserDefaultComputer(userId)?.Id ?? Guid.Empty;
				if (result.Asset == Guid.Empty)
				{
					result.Asset = _dbProvider.GetData("SPSAssetClassBase", "ID as Id",
						$"AssignedUser = '{userId}'", row =>
							{
								var value = row[0];
								return value == DBNull.Value ? Guid.Empty : (Guid)value;
							}).FirstOrDefault();
				}				
			}
			return result;
		});

		public bool OlaExceedsSla(SlaOlaCompareInfo info)
		{
			if (info == null)
			{
				throw new ArgumentNullException(nameof(info));
			}
			var activityIDs = info.ActivityIDs;
			var olaID = info.OlaID;
			// A null ID array is rejected. An empty array is allowed and is handled below as a
			// single ticket not yet stored.
			if (activityIDs == null)
			{
				throw new ArgumentException("IsOlaExceedsSla: Activity IDs are not set", nameof(activityIDs));
			}

			// An empty OLA ID answers false without any database access.
			return olaID != Guid.Empty && _dbProvider.RunInUiTransaction(() =>
			{
				IDictionary<Guid, ComparisonData> dictComparisonData;
				if (activityIDs.Length > 0)
				{
					dictComparisonData = _dbProvider.GetData<ComparisonData>(_activityClassBase,
							@"	[Expression-ObjectID] AS ObjectID,
	SLA,
	Priority,
	CreatedDate,
	PausedMinutes,
	OlaStartDate,
	OlaPausedMinutes,
	T(SPSCommonClassBase).TypeID AS TypeID",
							AsqlHelper.BuildInCondition("[Expression-ObjectID]", activityIDs),
							row => new ComparisonData(
								objID: row.Field<Guid>("ObjectID"),
								typeID: row.Field<Guid>("TypeID"),
								priority: row.Field<int>("Priority"),
								slaID: row.Field<Guid?>("SLA") ?? Guid.Empty,
								created: row.Field<DateTime>("CreatedDate"),
								paused: row.Field<int?>("PausedMinutes") ?? 0,
								olaStart: row.Field<DateTime?>("OlaStartDate"),
								olaPaused: row.Field<int>("OlaPausedMinutes"))).ToDictionary(d => d.ObjectID);
				}
				else
				{
					// With no IDs, one pass runs with default comparison data. That stands for a
					// ticket not yet stored, with created date now and no pauses.
					dictComparisonData = null;
					activityIDs = new Guid[] { Guid.Empty };
				}
				

				var now = DateTime.UtcNow;
				// The priority to test is the explicit priority, else one derived from impact and
				// urgency when both are given, else each ticket's stored priority.
				int? givenPriority = info.Priority ?? ((info.Impact is int impact && info.Urgency is int urgency) ? ActivityCommon.GetPriorityFromImpactAndUrgency(impact, urgency) : (int?)null);

				Guid slaID;
				int priority; Guid typeID; DateTime createdDate; int paused; DateTime? olaStart; int olaPaused;
				foreach (var objID in activityIDs)
				{
					// IDs not found in the database also get default data: empty SLA, priority 0
					// and no pauses.
					if (dictComparisonData == null || !dictComparisonData.TryGetValue(objID, out var data))
					{
						(_, typeID, priority, slaID, createdDate, paused, olaStart, olaPaused) = default(ComparisonData);
					}
					else
					{
						(_, typeID, priority, slaID, createdDate, paused, olaStart, olaPaused) = data;
					}
				
					// A caller-supplied SLA replaces the stored one for the comparison.
					if (info.SlaID is Guid newSla)
					{
						slaID = newSla;
					}
					// A default DateTime means no creation date, so the ticket is treated as
					// created now.
					if (createdDate.Equals(new DateTime()))
					{
						createdDate = now;
					}

					priority = givenPriority ?? priority;
					var isForward = info.IsForward;
					// The ticket type comes from the request when given. Otherwise it comes from
					// the stored type ID, defaulting to 0.
					var slaTicketType = info.ActivityType.MapNonNull(ServiceLevelAgreement.ConvertTicketTypeToServiceTicketsType)
					                    ?? ServiceLevelAgreement.GetServiceLevelTicketTypeByTypeId(typeID).GetValueOrDefault();
					// When forwarding, the OLA starts now with no pause. Otherwise it uses the
					// stored OLA start (or now) and the stored OLA pause. The first ticket that
					// exceeds its SLA ends the loop with true.
					if (ExceedsSla(objID, new ContractCalculationData(slaID, createdDate, paused),
						    new ContractCalculationData(olaID, isForward ? now : olaStart.GetValueOrDefault(now), isForward ? 0 : olaPaused),
						    priority, slaTicketType))
					{
						return true;
					}
				}

				return false;
			});

			bool ExceedsSla(Guid objID, ContractCalculationData slaData, ContractCalculationData olaData, int priority, int ticketType)
			{
				string objIDWhere = $"[Expression-ObjectID] = '{objID}'";
				var (slaReaction, slaSolution, _, _) =
					ServiceLevelAgreement.CalculateEscalationPoints(slaData.ContractID, priority, ticketType,
						slaData.StartTime,
						GetContractPausingPeriods(objIDWhere, slaData));

				var (olaReaction, olaSolution, _, _) =
					ServiceLevelAgreement.CalculateEscalationPoints(olaData.ContractID, priority, ticketType,
						olaData.StartTime,
						GetContractPausingPeriods(objIDWhere, olaData));

				// The OLA exceeds the SLA when the SLA reaction point is still ahead and the OLA
				// reaction comes later, or when the OLA solution comes after the SLA solution.
				// Example: SLA solution 12:00 and OLA solution 13:00 give true. A missing point
				// makes its lifted comparison false.
				return (slaReaction > DateTime.UtcNow && olaReaction > slaReaction) ||
				       olaSolution > slaSolution;
			}

			PausingPeriod[] GetContractPausingPeriods(string objIDWhere, ContractCalculationData data)
			{
				// A contract with no paused minutes needs no journal read and gets no pausing
				// periods.
				if (data.PausedMinutes <= 0)
				{
					return Array.Empty<PausingPeriod>();
				}

				// Journal periods are taken from the contract's start time on. If none are
				// derived, all paused minutes form one period starting at the contract start.
				return DataHelper.GetPausingPeriods(GetJournalTable(objIDWhere), data.StartTime) ??
					new[] { new PausingPeriod(data.StartTime, data.PausedMinutes) };
			}
		}

		public Guid[] GetSuitableOLAsForTicket(TicketInfoForOla ticketInfo)
		{
			// Missing or empty object IDs, or no role, return no OLAs without a database call.
			if (ticketInfo.ObjectIDs == null || ticketInfo.ObjectIDs.Length == 0 || ticketInfo.RoleID == Guid.Empty)
			{
				return Array.Empty<Guid>();
			}

			return _dbProvider.RunInUiTransaction(() =>
			{
				using (new SpsBizLogicSecurityContext())
				{
					return ServiceLevelAgreement.GetSuitableOLAsForTicket(ticketInfo);
				}
			});
		}

		#endregion

		#region Helper functions 
		/// <summary>
		/// Truncates to the minute and keeps the Kind. Example: 10:15:42.300 becomes 10:15:00.
		/// </summary>
		internal static DateTime WithoutSeconds(DateTime date) => new DateTime(date.Year,date.Month,date.Day,date.Hour,date.Minute,0,date.Kind);

		#endregion

		#region Helper class

		/// <summary>
		/// One activity row as used by OlaExceedsSla. Deconstruct lets it be assigned into a tuple
		/// of locals. A default instance has an empty SLA, priority 0 and DateTime.MinValue as
		/// CreatedDate, which OlaExceedsSla replaces with now.
		/// </summary>
		private readonly struct ComparisonData
		{
			public readonly Guid ObjectID;
			public readonly Guid TypeID;
			public readonly int Priority;
			public readonly Guid SlaID;
			public readonly DateTime CreatedDate;
			public readonly int PausedMinutes;
			public readonly DateTime? OlaStart;
			public readonly int OlaPaused;

			public ComparisonData(Guid objID, Guid typeID, int priority, Guid slaID, DateTime created, int paused, DateTime? olaStart, int olaPaused)
			{
				ObjectID = objID;
				TypeID = typeID;
				Priority = priority;
				SlaID = slaID;
				CreatedDate = created;
				PausedMinutes = paused;
				OlaStart = olaStart;
				OlaPaused = olaPaused;
			}

			public void Deconstruct(out Guid objID, out Guid typeID, out int priority, out Guid slaID, out DateTime created, out int paused, out DateTime? olaStart, out int olaPaused)
			{
				objID = ObjectID;
				typeID = TypeID;
				priority = Priority;
				slaID = SlaID;
				created = CreatedDate;
				paused = PausedMinutes;
				olaStart = OlaStart;
				olaPaused = OlaPaused;
			}
		}

		/// <summary>
		/// Start time and paused minutes for one contract (SLA or OLA), used to compute its
		/// escalation points and pausing periods.
		/// </summary>
		private readonly struct ContractCalculationData
		{
			public readonly Guid ContractID;
			public readonly DateTime StartTime;
			public readonly int PausedMinutes;

			public ContractCalculationData(Guid contractID, DateTime starTime, int pausedMinutes)
			{
				ContractID = contractID;
				StartTime = starTime;
				PausedMinutes = pausedMinutes;
			}
		}
		#endregion
	}
}
