/*
 * Finds the service level agreements (SLAs) and OLAs that fit a ticket and computes its reaction
 * and solution escalation points. Matching builds ASQL where-clauses from the ticket's user,
 * asset, service, category, workspace, priority and type, then loads service-level rows through
 * FragmentRequestBase.SimpleLoad. For each matching row the escalation points come from the row's
 * ServiceTimeProfile, fetched through EscalationManagerCache and passed an
 * ActivityEscalationRequest. The static methods share no mutable state; only the logger and two
 * constants are shared.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Linq.Expressions;
using Valnonex.Common;
using Valnonex.Contracts.ServiceManagement.DataContracts;
using Valnonex.Hosting.Contracts;
using Valnonex.ServiceManager.Contracts.ServiceContracts;
using talnerex.ServiceManager.BizLogic.EscalationManager;
using talnerex.ServiceManager.BizLogic.Utility;
using talnerex.ServiceManager.Common.DataContracts;
using talnerex.SPS.Contracts.ServiceManager.DataContracts;
using talnerex.SPS.DataLayer;
using talnerex.SPS.Utility.GlobalConfiguration;

namespace talnerex.ServiceManager.BizLogic.Components
{
	public static class ServiceLevelAgreement
	{
		/// <summary>
		/// Its debug level also decides whether the two legacy calculations are run for comparison.
		/// </summary>
		private static readonly ILog _logger = LogFactory.GetLog(typeof(ServiceLevelAgreement));

		/// <summary>
		/// TicketType value that service-level rows use to apply to every ticket type, which is why
		/// each type filter is written as "IN (type, all)" or as an OR with this value.
		/// </summary>
		private const int _ticketTypeAll = 0;

		/// <summary>
		/// State value an SLA must have to be matched.
		/// </summary>
		private const int _stateProductive = 666;

		/// <summary>
		/// Marked obsolete with error set to true, so any call to it fails at compile time; its
		/// body turns the total paused minutes into a single pausing period and forwards to the
		/// list-based overload.
		/// </summary>
		[Obsolete("Use overload with pausing list to ensure precise calculation", true)]
		public static ActivityEscalationData CalculateEscalationPoints(Guid slaId, int priority, int? ticketType, DateTime ticketCreatedDate, int pausedMinutes)
		{
			_logger.Warning("Using obsolete escalation calculation method!");

			return CalculateEscalationPoints(slaId, priority, ticketType, ticketCreatedDate, GetPausingLegacy(ticketCreatedDate, pausedMinutes));
		}

		/// <summary>
		/// Loads the service level of the SLA for the given priority and returns default data when
		/// the id is empty, no row matches or the row has no service time profile.
		/// </summary>
		public static ActivityEscalationData CalculateEscalationPoints(Guid slaId, int priority, int? ticketType, DateTime ticketCreatedDate, IReadOnlyList<PausingPeriod> pausings)
		{
			if (slaId != Guid.Empty)
			{
				var whereCondition = new List<string>
				{
					string.Format("T(SVCServiceLevelAgreementClassBase).ID = '{0}'", slaId),
					string.Format("Priority = {0}", priority)
				};

				// Without a ticket type any TicketType value passes, so levels for every type can
				// match.
				if (ticketType != null)
					whereCondition.Add(string.Format("TicketType IN ({0}, {1})", ticketType, _ticketTypeAll));

				var dt = FragmentRequestBase.SimpleLoad(
					SPSDataEngineSchemaReader.ClassGetIDFromName("SVCServiceLevelAgreementClassServiceLevels"),
					"ReactionTime, SolutionTime, ReactionTimeUnit, SolutionTimeUnit, ServiceTimeProfile.[Expression-ObjectID] As ProfileObjID",
					string.Join(" AND ", whereCondition));

				// Only the first returned row is used, so when a type-specific and an all-types
				// level both match, the one used depends on the row order SimpleLoad returns.
				if (dt.Rows.Count > 0)
				{
					var row = dt.Rows[0];

					var serviceProfileObjId = row.Field<Guid?>("ProfileObjID");
					if (serviceProfileObjId != null)
					{
						var request = new ActivityEscalationRequest
						{
							CreatedDate = ticketCreatedDate,
							Reaction = new EscalationTimeSpan(row.Field<int>("ReactionTime"),
								(SLATimeUnit) row.Field<int>("ReactionTimeUnit")),
							Solution = new EscalationTimeSpan(row.Field<int>("SolutionTime"),
								(SLATimeUnit) row.Field<int>("SolutionTimeUnit")),
							PausingPeriods = pausings?.ToArray()
						};

						return CalculateEscalationPoints((Guid) serviceProfileObjId, request);
					}
				}
			}

			return default(ActivityEscalationData);
		}

		internal static ActivityEscalationData CalculateEscalationPoints(Guid serviceProfileObjId,
			ActivityEscalationRequest request)
		{
			return CalculateEscalationPoints(EscalationManagerCache.Instance.GetServiceTimeProfile(serviceProfileObjId),
				request);
		}

		/// <summary>
		/// Throws when the profile is null, so callers that resolve the profile from the cache
		/// reach this check when the cache yields none.
		/// </summary>
		internal static ActivityEscalationData CalculateEscalationPoints(ServiceTimeProfile serviceTimeProfile,
			ActivityEscalationRequest request)
		{
			if (serviceTimeProfile == null)
				throw new ArgumentNullException(nameof(serviceTimeProfile), "ServiceTimeProfile cannot be null");

			var currentResult = serviceTimeProfile.AddWorkingTimes(request);

			// Both legacy calculations are only run when debug logging is on, so their extra cost
			// is paid only then; their results are logged next to the current one and are never
			// returned.
			if (_logger.IsDebugEnabled)
			{
				var legacyResult1 = CalculateEscalationPointsLegacyV1(serviceTimeProfile, request);
				var legacyResult2 = CalculateEscalationPointsLegacyV2(serviceTimeProfile, request);

				_logger.Debug(
					"SLA-DEBUG: Escalation logic comparison:{0} -- Current: {1}\tLegacy1: {2}\tLegacy2: {3}",
					Environment.NewLine,
					FormatEscalationData(currentResult),
					FormatEscalationData(legacyResult1),
					FormatEscalationData(legacyResult2));
			}

			return currentResult;
		}

		/// <summary>
		/// Builds format templates in which {0} is the column prefix and {1} the prefix that
		/// reaches the SLA base class. Interpolated parts are resolved first, and each {{1}} stays
		/// as {1} for the final string.Format. A ticket matches an SLA when it passes each of the
		/// user, asset, service and category blocks. Each block also lets through SLAs that have no
		/// binding of that kind.
		/// </summary>
		internal static Dictionary<string, string> GetSuitableSLAsForTicketWhereExpression(TicketInfo ticketInfo)
		{
			var userID = ticketInfo.User;
			var assetID = ticketInfo.Asset;
			var serviceID = ticketInfo.Service;
			var categoryID = ticketInfo.Category;
			var ticketType = ConvertTicketTypeToServiceTicketsType(ticketInfo.TicketType);

			var whereExpressions = new List<string>
			{
				"{0}ServiceTimeProfile IS NOT NULL",
				string.Format("{{0}}Priority = {0}", ticketInfo.Priority),
				string.Format("{{0}}TicketType IN ({0}, {1})", ticketType, _ticketTypeAll)
			};

			// Workspace filter
			var workspaceId = GlobalConfigurationProvider.Instance.ServiceDeskConfiguration.EnableWorkspaces
				? (Guid?) Valnonex.Hosting.Contracts.ContainerFactory.Resolver.Get<IWorkspaceService>()?.GetUserCurrentWorkspace()?.ID ??
				  GetWorkspaceIdFromCategory(categoryID)
				: Guid.Empty;

			// If workspace is used allow only category with the workspace to be bound
			string noneExpression = workspaceId != Guid.Empty
				? "(1=2)"
				: "NOT EXISTS(SUBQUERY(SPSScCategoryClassBase AS Category, Category.ID, Category.SLAs.ID = {1}T(SVCServiceLevelAgreementClassBase).=ID))";

			// True when the SLA has no entitled users, org units or locations, meaning it applies
			// to any user.
			string noneUserExpression = @"(
	NOT EXISTS(SUBQUERY(
				[SchemaRelation-SVCServiceLevelAgreementClassBase2SPSUserClassBase] AS U,
				U.ID,
				U.EntitledUsers = {1}T(SVCServiceLevelAgreementClassBase).=ID
			))
	AND NOT EXISTS(SUBQUERY(
				[SchemaRelation-SVCServiceLevelAgreementClassBase2SPSOrgUnitClassBase] AS U,
				U.ID,
				U.EntitledOUs = {1}T(SVCServiceLevelAgreementClassBase).=ID
			))
	AND NOT EXISTS(SUBQUERY(
				[SchemaRelation-SVCServiceLevelAgreementClassBase2SPSLocationClassBase] AS L,
				L.ID,
				L.EntitledLocations = {1}T(SVCServiceLevelAgreementClassBase).=ID
			))
)";

			// True when the SLA is bound to no asset and no SKU.
			string noneAssetExpression = @"(
	NOT EXISTS(SUBQUERY(
				[SchemaRelation-SVCServiceLevelAgreementClassBase2SPSAssetClassBase] AS A,
				A.ID,
				A.Assets = {1}T(SVCServiceLevelAgreementClassBase).=ID
			))
	AND NOT EXISTS(SUBQUERY(
				[SchemaRelation-SVCServiceLevelAgreementClassBase2SPSStockKeepingUnitClassBase] AS S,
				S.ID,
				S.SKUs = {1}T(SVCServiceLevelAgreementClassBase).=ID
			))
)";

			// True when the SLA has neither service types nor bound services.
			string noneServiceExpression = "\t(\r\n\t\tServiceTypes IS NULL\r\n\t\tAND NOT EXISTS(SUBQUERY(\r\n\t\t\t\t\t\t[SchemaRelation-SVCServiceLevelAgreementClassBase2SPSArticleClassBase] AS S,\r\n\t\t\t\t\t\tS.ID,\r\n\t\t\t\t\t\tS.Services = {1}T(SVCServiceLevelAgreementClassBase).=ID\r\n\t\t\t\t\t))\r\n\t)";

			var slaExpression = new List<string>
			{
				$"T(SPSCommonClassBase).=State = {_stateProductive}",
				$@"(
	T(SPSContractClassBase).=UnlimitedValidity = 1
		OR T(SPSContractClassBase)[
				(ValidUntil IS NULL OR ValidUntil > GETDATE())
					AND (ValidFrom IS NULL OR ValidFrom < GETDATE())
			]
)",
				(userID != Guid.Empty
					? $@"(EXISTS(SUBQUERY(
		[SchemaRelation-SVCServiceLevelAgreementClassBase2SPSLocationClassBase] AS L,
		L.ID,
		L.EntitledLocations = {{1}}T(SVCServiceLevelAgreementClassBase).ID
			AND EXISTS(SUBQUERY(
					SPSUserClassBase AS LU,
					LU.ID,
					LU.ID = '{userID}' AND LU.T(SPSCommonClassBase).Location = L.SLAs
				))
))
OR EXISTS(SUBQUERY(
		[SchemaRelation-SVCServiceLevelAgreementClassBase2SPSOrgUnitClassBase] AS O,
		O.ID, 
		O.EntitledOUs = {{1}}T(SVCServiceLevelAgreementClassBase).ID
			AND EXISTS(SUBQUERY(
					SPSUserClassBase AS LO,
					LO.ID,
					LO.ID = '{userID}'
						AND LO.T(SPSCommonClassBase).OU = O.SLAs
				))
))
OR EXISTS(SUBQUERY(
		[SchemaRelation-SVCServiceLevelAgreementClassBase2SPSUserClassBase] AS U,
		U.ID, 
		U.EntitledUsers = {{1}}T(SVCServiceLevelAgreementClassBase).ID AND U.SLAs = '{userID}'
))
OR {noneUserExpression})"
					: noneUserExpression),
				(assetID != Guid.Empty
					? $@"(EXISTS(SUBQUERY(
		[SchemaRelation-SVCServiceLevelAgreementClassBase2SPSAssetClassBase] AS A,
		A.ID, 
		A.Assets = {{1}}T(SVCServiceLevelAgreementClassBase).ID AND A.SLAs = '{assetID}'
))
OR EXISTS(SUBQUERY(
		[SchemaRelation-SVCServiceLevelAgreementClassBase2SPSStockKeepingUnitClassBase] AS S,
		S.ID, 
		S.SKUs = {{1}}T(SVCServiceLevelAgreementClassBase).ID
			AND EXISTS(SUBQUERY(
					SPSAssetClassBase AS SA,
					SA.ID,
					SA.ID = '{assetID}' AND SA.SKU = S.SLAs
				))
))
OR {noneAssetExpression})"
					: noneAssetExpression),
				(serviceID != Guid.Empty
					? $@"(EXISTS(SUBQUERY(
		[SchemaRelation-SVCServiceLevelAgreementClassBase2SPSArticleClassBase] AS S,
		S.ID,
		S.Services = {{1}}T(SVCServiceLevelAgreementClassBase).ID AND S.SLAs = '{serviceID}'
))
OR (ServiceTypes IS NOT NULL
	AND EXISTS(SUBQUERY(
				SPSArticleClassBase AS A,
				A.ID,
				A.ID = '{serviceID}'
					AND (',' + {{1}}T(SVCServiceLevelAgreementClassBase).ServiceTypes + ',') LIKE ('%,' + CAST(A.ServiceType, string) + ',%')
			))
)
OR {noneServiceExpression})"
					: noneServiceExpression),
				(categoryID != Guid.Empty && workspaceId != Guid.Empty
					? $@"(EXISTS(SUBQUERY(
	SPSScCategoryClassBase AS Ancestor,
	Ancestor.ID,
	(
		(Ancestor.ID = '{categoryID}' OR Ancestor.Recursive(Children).ID = '{categoryID}')
		AND Ancestor.Workspace = '{workspaceId}'
		AND EXISTS(SUBQUERY(
			SPSScCategoryClassBase AS Category,
			Category.ID,
			Category.ID = '{categoryID}'
			AND Category.SLAs.ID = {{1}}T(SVCServiceLevelAgreementClassBase).=ID
		))
	)
)))"
					: categoryID != Guid.Empty
						? $@"(EXISTS(SUBQUERY(
    SPSScCategoryClassBase AS Category,
    Category.ID,
    Category.ID = '{categoryID}' AND Category.SLAs.ID = {{1}}T(SVCServiceLevelAgreementClassBase).=ID
))
OR {noneExpression})"
						: noneExpression)
			};

			whereExpressions.Add(
				"{0}T(SVCServiceLevelAgreementClassBase)[" + string.Join(" AND ", slaExpression) + "]");

			var whereClause = string.Join(" AND ", whereExpressions);

			// The same template fills two filters. For the service-level class, {0} is empty and
			// {1} is "base.". For the SLA class, both become "Level.", so the SLA is kept if any
			// of its service levels passes inside the subquery.
			return new Dictionary<string, string>
			{
				{
					"SVCServiceLevelAgreementClassServiceLevels",
					string.Format(whereClause, string.Empty, "base.")
				},
				{
					"SVCServiceLevelAgreementClassBase",
					"[Expression-ObjectID] IN SUBQUERY(SVCServiceLevelAgreementClassServiceLevels AS Level, Level.[Expression-ObjectID], " +
					string.Format(whereClause, "Level.", "Level.") + ")"
				}
			};
		}

		/// <summary>
		/// Returns the ids of all matching SLAs, best first, and the first as TightestItem, or
		/// Guid.Empty when none match.
		/// </summary>
		public static SlaInfo GetSuitableSLAsForTicket(TicketInfo ticketInfo)
		{
			var creationDate = ticketInfo.CreatedDate;
			var whereExpression = GetSuitableSLAsForTicketWhereExpression(ticketInfo);

			// Prepare query
			var queryData = FragmentRequestBase.SimpleLoad(SPSDataEngineSchemaReader.ClassGetIDFromName("SVCServiceLevelAgreementClassServiceLevels"),
				@"	T(SVCServiceLevelAgreementClassBase).ID as SlaID,
	SolutionTime, SolutionTimeUnit, ReactionTime, ReactionTimeUnit,
	CASE WHEN T(SVCServiceLevelAgreementClassBase).SLA_Type = 10 THEN 0 ELSE 10 END AS Prio,
	ServiceTimeProfile.[Expression-ObjectID] as ProfileObjID",
				whereExpression["SVCServiceLevelAgreementClassServiceLevels"]);

			var items = queryData.Rows.Cast<DataRow>()
				.Select(row =>
				{
					// The where-clause already demands a profile. If one is still missing,
					// IsProfileWorkingTime gives false, and the escalation call receives whatever
					// the cache returns for Guid.Empty.
					var serviceProfileObjId = row.Field<Guid?>("ProfileObjID") ?? Guid.Empty;
					return new
					{
						SlaId = row.Field<Guid>("SlaID"),
						OutOfWorkHoursIndicator = IsProfileWorkingTime(serviceProfileObjId, creationDate) ? 0 : 1,
						Prio = row.Field<int>("Prio"),
						Escalation = CalculateEscalationPoints(serviceProfileObjId, new ActivityEscalationRequest
						{
							CreatedDate = creationDate,
							Reaction = new EscalationTimeSpan(row.Field<int>("ReactionTime"),
								(SLATimeUnit) row.Field<int>("ReactionTimeUnit")),
							Solution = new EscalationTimeSpan(row.Field<int>("SolutionTime"),
								(SLATimeUnit) row.Field<int>("SolutionTimeUnit")),
							PausingPeriods = Array.Empty<PausingPeriod>() // not implemented
						})
					};
				})
				.OrderBy(it => it.OutOfWorkHoursIndicator) // Priority 1: Working hour of profile
				.ThenBy(it => it.Prio) // Priority 2: contract
				.ThenBy(it => it.Escalation) // Priority 3: Tightest escalation
				.Select(it => it.SlaId)
				.Distinct()
				.ToArray();

			return new SlaInfo
			{
				Items = items,
				TightestItem = items.Length > 0 ? items[0] : Guid.Empty
			};
		}

		/// <summary>
		/// Maps each known TicketType to the ServiceLevelTicketsType of the same name and anything
		/// else to None. The int result is what the where-clauses compare against TicketType.
		/// </summary>
		public static int ConvertTicketTypeToServiceTicketsType(TicketType ticketType)
		{
			var activityType = ServiceLevelTicketsType.None;
			switch (ticketType)
			{
				case TicketType.ServiceRequest:
					activityType = ServiceLevelTicketsType.ServiceRequest;
					break;
				case TicketType.Ticket:
					activityType = ServiceLevelTicketsType.Ticket;
					break;
				case TicketType.ChangeRequest:
					activityType = ServiceLevelTicketsType.ChangeRequest;
					break;
				case TicketType.Incident:
					activityType = ServiceLevelTicketsType.Incident;
					break;
				case TicketType.Problem:
					activityType = ServiceLevelTicketsType.Problem;
					break;
				case TicketType.GroupTicket:
					activityType = ServiceLevelTicketsType.GroupTicket;
					break;
				default:
					activityType = ServiceLevelTicketsType.None;
					break;
			}

			return (int) activityType;
		}

		public static int? GetServiceLevelTicketTypeByTypeId(Guid typeId)
		{
			var ticketType = ActivityCommon.GetTicketTypeFromTypeId(typeId);
			// The ticket type is passed through MapNonNull before conversion.
			return ticketType.MapNonNull(ConvertTicketTypeToServiceTicketsType);
		}

		/// <summary>
		/// Maps an activity type class name to a ticket type. Names not listed give a null ticket
		/// type, which is handed to MapNonNull rather than converted to None.
		/// </summary>
		public static int? GetServiceLevelTicketTypeByTypeName(string typeName)
		{
			TicketType? ticketType;
			switch (typeName)
			{
				case "SPSActivityTypeBase":
					ticketType = TicketType.ChangeRequest;
					break;
				case "SPSActivityTypeTicket":
					ticketType = TicketType.Ticket;
					break;
				case "SPSActivityTypeIncident":
					ticketType = TicketType.Incident;
					break;
				case "SPSActivityTypeServiceRequest":
					ticketType = TicketType.ServiceRequest;
					break;
				case "SPSActivityTypeGroupTicket":
					ticketType = TicketType.GroupTicket;
					break;
				case "SVMChangeRequestType":
					ticketType = TicketType.Problem;
					break;
				default:
					ticketType = null;
					break;
			}

			return ticketType.MapNonNull(ConvertTicketTypeToServiceTicketsType);
		}

		/// <summary>
		/// Returns OLAs whose fulfillment role matches the ticket's role, whose state matches
		/// _stateProductive and whose SLA_Type is 20. An OLA is kept only if it has a service level
		/// for every priority found, each for the ticket's type or for all types.
		/// </summary>
		public static Guid[] GetSuitableOLAsForTicket(TicketInfoForOla ticketInfo)
		{
			// Getting TicketType, based if empty we load the activitytype
			var ticketType = string.IsNullOrEmpty(ticketInfo.TicketType)
				? ConvertTicketTypeToServiceTicketsType(ActivityCommon.GetTicketTypeFromTypeId(DataHelper.GetTypeId(ticketInfo.ObjectIDs.FirstOrDefault())).GetValueOrDefault())
				: (int?) GetServiceLevelTicketTypeByTypeName(ticketInfo.TicketType);

			var prios = new List<int>();

			// If we have an priority take it, if not calculate it from impact and urgency
			if (ticketInfo.Priority.HasValue)
			{
				prios.Add(ticketInfo.Priority.Value);
			}
			else if (ticketInfo.Impact.HasValue && ticketInfo.Urgency.HasValue)
			{
				prios.Add(ActivityCommon.GetPriorityFromImpactAndUrgency(ticketInfo.Impact.Value, ticketInfo.Urgency.Value));
			}
			else
			{
				// If no priority is available check all linked tickets
				// This is usually the case if we calculate OLA from OLA
				prios = FragmentRequestBase.SimpleLoad(SVMConst.ActivityClassBaseId, "Priority",
						Valnonex.Common.AsqlHelper.BuildInCondition("[Expression-ObjectID]", ticketInfo.ObjectIDs))
					.AsEnumerable().Select(row => row.Field<int?>("Priority").GetValueOrDefault())
					.Distinct().ToList();
			}

			// Each priority becomes one OR branch that matches the ticket type or the all-types
			// value, so the query returns every level that can satisfy some priority.
			var whereCondition = prios.Select(priority =>
					$@"(
	(T(SVCServiceLevelAgreementClassServiceLevels).Priority = '{priority}'
		AND T(SVCServiceLevelAgreementClassServiceLevels).TicketType = '{ticketType}')
	OR (T(SVCServiceLevelAgreementClassServiceLevels).Priority = '{priority}'
		AND T(SVCServiceLevelAgreementClassServiceLevels).TicketType = '{_ticketTypeAll}')
)");

			var whereClauses = new[]
			{
				$"({string.Join(" OR ", whereCondition)})",
				$"T(SVCServiceLevelAgreementClassBase).FulfillmentResponsibleRole = '{ticketInfo.RoleID}'",
				// Only productive state
				$"T(SpsCommonClassBase).State = {_stateProductive}",
				// Only olas
				$"T(SVCServiceLevelAgreementClassBase).SLA_Type = 20",
				"ServiceTimeProfile IS NOT NULL"
			};


			var queryData = FragmentRequestBase.SimpleLoad(SPSDataEngineSchemaReader.ClassGetIDFromName("SVCServiceLevelAgreementClassServiceLevels"),
				"Priority, TicketType, T(SVCServiceLevelAgreementClassBase).ID as OlaID", string.Join(" AND ", whereClauses));

			var rows = queryData.AsEnumerable()
				.Select(row => (OlaID: row.Field<Guid?>("OlaID") ?? Guid.Empty, Priority: row.Field<int>("Priority"),
					TicketType: row.Field<int>("TicketType")));

			// Rows are grouped per OLA, because a level row only proves one priority while the OLA
			// must cover all of them.
			var groups = rows.ToLookup(k => k.OlaID);
			var correctOlas = new List<Guid>();

			// For example, with priorities {2, 3}, an OLA with levels (2, ticket type) and (3, all
			// types) is kept, while one with only (2, ticket type) stops at priority 3 and is
			// dropped. An empty priority list never enters the inner loop, so no OLA is added.
			foreach (var group in groups)
			{
				bool isCorrect = false;
				// Check group for all current prios
				foreach (var ticketPriority in prios)
				{
					// Only if found in current group pass else break out
					isCorrect = group.Any(l => (l.TicketType == ticketType && l.Priority == ticketPriority) || (l.TicketType == _ticketTypeAll && l.Priority == ticketPriority));

					if (!isCorrect)
						break;

				}
					
					
				if (isCorrect)
					correctOlas.Add(group.Key);
			}
			return correctOlas.ToArray();
		}

		#region Private helpers: Calculation

		/// <summary>
		/// Turns a total of paused minutes into one period starting at the creation date; zero or
		/// negative minutes give no periods.
		/// </summary>
		private static PausingPeriod[] GetPausingLegacy(DateTime createdDate, int pausedMinutes)
		{
			return pausedMinutes > 0
				? new[]
				{
					new PausingPeriod(createdDate, pausedMinutes)
				}
				: Array.Empty<PausingPeriod>();
		}

		/// <summary>
		/// False when the cache has no profile; otherwise checks the date against that day's
		/// working hours.
		/// </summary>
		private static bool IsProfileWorkingTime(Guid serviceProfileObjId, DateTime date)
		{
			var serviceProfile = EscalationManagerCache.Instance.GetServiceTimeProfile(serviceProfileObjId);
			return serviceProfile != null && date.IsWorkingTime(serviceProfile.Calculator.GetDayWorkingHours(date));
		}

		/// <summary>
		/// Use this legacy method only for debugging!
		/// </summary>
		private static ActivityEscalationData CalculateEscalationPointsLegacyV1(ServiceTimeProfile serviceTimeProfile,
			ActivityEscalationRequest request)
		{
			// Moves the creation date forward by all paused minutes and calculates without
			// periods. For example, created at 09:00 with 30 paused minutes, the calculation
			// starts at 09:30.
			int pausedMinutes = request.PausingPeriods?.Sum(p => p.PausedMinutes) ?? 0;
			request = new ActivityEscalationRequest
			{
				CreatedDate = request.CreatedDate.AddMinutes(pausedMinutes),
				Reaction = request.Reaction,
				Solution = request.Solution,
				PausingPeriods = Array.Empty<PausingPeriod>()
			};

			return serviceTimeProfile?.AddWorkingTimes(request) ?? default(ActivityEscalationData);
		}

		/// <summary>
		/// Use this legacy method only for debugging!
		/// </summary>
		private static ActivityEscalationData CalculateEscalationPointsLegacyV2(ServiceTimeProfile serviceTimeProfile,
			ActivityEscalationRequest request)
		{
			// Calculates with the request as given, then pushes each existing point forward by the
			// total paused minutes. Each point is then moved to the next working time of the
			// profile, and a missing point stays missing.
			int pausedMinutes = request.PausingPeriods?.Sum(p => p.PausedMinutes) ?? 0;
			var result = default(ActivityEscalationData);

			if (serviceTimeProfile != null)
			{
				result = serviceTimeProfile.AddWorkingTimes(request);

				if (pausedMinutes > 0)
				{
					var reactionPoint = result.ReactionPoint.MapNonNull(
						rp => serviceTimeProfile.GetNextWorkingTime(rp.AddMinutes(pausedMinutes)));
					var solutionPoint = result.SolutionPoint.MapNonNull(
						sp => serviceTimeProfile.GetNextWorkingTime(sp.AddMinutes(pausedMinutes)));
					result = new ActivityEscalationData(reactionPoint, solutionPoint);
				}
			}

			return result;
		}

		#endregion

		#region Private helpers: Debug

		/// <summary>
		/// Formats both points as "yyyy-MM-dd HH:mm", with "&lt;N/A&gt;" for a missing point, for
		/// the comparison log line.
		/// </summary>
		private static string FormatEscalationData(ActivityEscalationData data)
		{
			return string.Format("R: {0}, S: {1}",
				data.ReactionPoint.ToDebugString(),
				data.SolutionPoint.ToDebugString());
		}

		internal static string ToDebugString(this DateTime? date) => date?.ToString("yyyy-MM-dd HH:mm") ?? "<N/A>";

		#endregion

		#region Private helpers: Queries

		/// <summary>
		/// Looks for a root category (Parent IS NULL) that is the given category or has it among
		/// its recursive children. Returns the first non-empty workspace found, or Guid.Empty when
		/// there is none or the load returns null.
		/// </summary>
		private static Guid GetWorkspaceIdFromCategory(Guid categoryID)
		{
			var data = FragmentRequestBase.SimpleLoad(SPSDataEngineSchemaReader.ClassGetIDFromName("SPSScCategoryClassBase"), "Workspace",
				$"Parent IS NULL AND (ID = '{categoryID}' OR Recursive(Children).ID = '{categoryID}')");

			return data
				?.Rows.Cast<DataRow>()
				.Select(row => row.Field<Guid?>("Workspace") ?? Guid.Empty)
				.FirstOrDefault(id => id != Guid.Empty) ?? Guid.Empty;
		}

		#endregion
	}
}
