/*
 * Builds the ASQL text used by escalation queries (WHERE expressions, column lists, the journal
 * action and a near-escalation ID), all derived from one EscalationType fixed at construction. The
 * constructor resolves the activity type list, the state filter and the escalation name once, and
 * the Get methods splice them into string templates. Because EscalationName prefixes attribute
 * names such as Point, TimeEscalated and PointNotified, the same templates serve all four
 * escalation types. The near-escalation methods need a helper built with configuration, while the
 * escalated-condition methods work without it.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using talnerex.ServiceManager.Common.DataContracts;
using talnerex.SPS.DataLayer;
using talnerex.SPS.Contracts.ServiceManager.DataContracts;
using talnerex.SPS.Utility.GlobalConfiguration;

using Valnonex.Common;

namespace talnerex.ServiceManager.BizLogic.EscalationManager
{
    /// <summary>
    /// Builds the query text, columns and journal action for one escalation type; SLA types cover
    /// six activity types, OLA types four.
    /// </summary>
    internal class EscalationHelper
    {
        /// <summary>
        /// Set once in the constructor; every switch below branches on it.
        /// </summary>
        private readonly EscalationType _type;
        /// <summary>
        /// Shared prefix for every state filter, so each built clause compares the same attribute.
        /// </summary>
        private const string _commonStateAttribute = "T(SPSCommonClassBase).State";

        /// <summary>
        /// New or assigned states gate reaction escalation; resolved states exclude an activity
        /// from solution escalation.
        /// </summary>
        private static readonly int[] _newActivityStates = new[] { 200, 10001 };
        private static readonly int[] _newOrAssignedActivityStates = new[] { 200, 10001, 201 };
        private static readonly int[] _resolvedActivityStates = new[] { 220, 204, 10013 };

        private static readonly IReadOnlyList<Guid> _slaEscalationTypeIDs = Array.AsReadOnly(new[]
        {
            SVMConst.TaskTypeId,
            SVMConst.TicketTypeId,
            SVMConst.IncidentTypeId,
            SVMConst.ServiceRequestTypeId,
            SVMConst.ProblemTypeId,
            SVMConst.ChangeRequestTypeId
        });

        private static readonly IReadOnlyList<Guid> _olaEscalationTypeIDs = Array.AsReadOnly(new[]
        {
            SVMConst.TaskTypeId,
            SVMConst.TicketTypeId,
            SVMConst.IncidentTypeId,
            SVMConst.ServiceRequestTypeId
        });

        /// <summary>
        /// The SLA or OLA list chosen by type; it drives the IN filter of the escalated expression
        /// and the one-clause-per-type loop of the near expression.
        /// </summary>
        private readonly IReadOnlyList<Guid> _typeIDs;
        /// <summary>
        /// Built once and reused; both WHERE expressions wrap it in parentheses before joining it
        /// with AND.
        /// </summary>
        private readonly string _stateWhereClause;

        public EscalationHelper(EscalationType type, IServiceDeskConfiguration config)
        {
            _type = type;
            // An unknown type throws ArgumentException here, before the other fields are set.
            _typeIDs = GetEscalationTypeIDs(_type);
            _stateWhereClause = GetStateWhereClause(_type);
            // The enum name becomes the attribute prefix, e.g. Reaction yields ReactionPoint and
            // ReactionTimeEscalated, and OlaSolution yields OlaSolutionPoint.
            EscalationName = _type.ToString();
            // NearMinutes is only built when configuration is given;
            // GetNearEscalationConditionWhereExpression indexes it and throws on null.
            NearMinutes = config != null ? GetNearMinuteDict(_type, config) : null;
        }

        /// <summary>
        /// Static and independent of any instance, it always exposes the six SLA activity types,
        /// even to OLA callers.
        /// </summary>
        public static IReadOnlyList<Guid> ActivityTypeIDs => _slaEscalationTypeIDs;
            
        public string EscalationName { get; }
        public IReadOnlyDictionary<Guid, int> NearMinutes { get; }

        public string GetNearEscalationConditionWhereExpression()
        {
            // One clause per type, e.g. a near value of 30 matches points up to 30 minutes ahead.
            // Every ID in _typeIDs needs a NearMinutes entry or the indexer throws.
            var typeConditions = _typeIDs.Select(id => $"({EscalationName}Point <= DATEADD(Minute, {NearMinutes[id]}, GETDATE()) AND T(SPSCommonClassBase).TypeID = '{id}')");

            // Activities with solution text, already notified or already escalated are excluded;
            // the point must still lie in the future.
            return $@"(SolutionHTML IS NULL OR LEN(SolutionHTML) = 0)
	AND ({string.Join(" OR ", typeConditions)})
	AND {EscalationName}PointNotified = 0 AND {EscalationName}TimeEscalated = 0
	AND {EscalationName}Point IS NOT NULL AND {EscalationName}Point > GETDATE()
	AND ({_stateWhereClause})";
        }

        /// <summary>
        /// Filters types with a single IN list rather than per-type clauses, so it never reads
        /// NearMinutes and works when configuration was null.
        /// </summary>
        public string GetEscalatedConditionWhereExpression()
        {
            // Selects activities not yet escalated whose point has already passed.
            return $@"(SolutionHTML IS NULL OR LEN(SolutionHTML) = 0)
	AND {AsqlHelper.BuildInCondition("T(SPSCommonClassBase).TypeID", _typeIDs)}
	AND {EscalationName}TimeEscalated = 0
	AND {EscalationName}Point IS NOT NULL AND {EscalationName}Point < GETDATE()
	AND ({_stateWhereClause})";
        }

        public string GetNearEscalationConditionColumns()
        {
            // DATEDIFF counts minute boundaries from now to the point; a point 45 minutes ahead
            // gives Minutes = 45, and the near expression keeps this value positive.
            return $"T(SPSCommonClassBase).TypeID AS TypeID, [Expression-ObjectID] AS ObjID, DATEDIFF(Minute, GETDATE(), {EscalationName}Point) AS Minutes";
        }

        /// <summary>
        /// Selecting RecipientRole and Recipient lets the caller link the breached activity to its
        /// role and agent without another query.
        /// </summary>
        public string GetEscalatedConditionColumns()
        {
            // Column aliases must match the field names read in EscalatedCondition.Execute.
            return $"ID, T(SPSCommonClassBase).TypeID AS TypeID, [Expression-ObjectID] AS ObjID, {EscalationName}Point AS Point, RecipientRole, Recipient";
        }

        /// <summary>
        /// Reaction and OLA reaction share one journal action; solution and OLA solution share the
        /// other.
        /// </summary>
        public int GetEscalatedJournalEntryType()
        {
            switch (_type)
            {
                case EscalationType.Reaction:
                case EscalationType.OlaReaction:
                    return (int)ActivityAction.ReactionLongTime;
                case EscalationType.Solution:
                case EscalationType.OlaSolution:
                    return (int)ActivityAction.ResolveLongTime;
                default:
                    throw new Exception("Unsupported EscalationType value!");
            }
        }

        /// <summary>
        /// The SLA types return shared constants, and the OLA types return fixed GUID literals
        /// built on each call.
        /// </summary>
        public Guid GetNearEscalationCoRuID()
        {
            switch (_type)
            {
                case EscalationType.Reaction:
                    return SVMConst.CR_Tickets_Escalation_Reaction;
                case EscalationType.Solution:
                    return SVMConst.CR_Tickets_Escalation_Solution;
                case EscalationType.OlaReaction:
                    return new Guid("39832648-036F-CC09-4FF8-08DCB79333AF");
                case EscalationType.OlaSolution:
                    return new Guid("76CBC9EC-BDC1-C9FC-39E3-08DCB79E1168");
                default:
                    throw new Exception("Unsupported EscalationType value!");
            }
        }

        /// <summary>
        /// Returns the shared static read-only list itself, so callers cannot change it through
        /// this reference.
        /// </summary>
        private static IReadOnlyList<Guid> GetEscalationTypeIDs(EscalationType type)
        {
            switch (type)
            {
                case EscalationType.Reaction:
                case EscalationType.Solution:
                    return _slaEscalationTypeIDs;
                case EscalationType.OlaReaction:
                case EscalationType.OlaSolution:
                    return _olaEscalationTypeIDs;
                default:
                    throw new ArgumentException("Unknown escalation type!", nameof(type));
            }
        }

        /// <summary>
        /// Reaction and OlaReaction read the same configuration values, as do Solution and
        /// OlaSolution, so the OLA types use the SLA thresholds.
        /// </summary>
        private static IReadOnlyDictionary<Guid, int> GetNearMinuteDict(EscalationType type, IServiceDeskConfiguration config)
        {
            Dictionary<Guid, int> nearMinuteDict;
            switch (type)
            {
                case EscalationType.Reaction:
                case EscalationType.OlaReaction:
                    // All six activity types get an entry, so the four OLA type IDs are covered
                    // when the near expression indexes NearMinutes.
                    nearMinuteDict
                        = new Dictionary<Guid, int>
                        {
                            {SVMConst.TaskTypeId, config.TaskReactionPointNear},
                            {SVMConst.TicketTypeId, config.TicketReactionPointNear},
                            {SVMConst.IncidentTypeId, config.IncidentReactionPointNear},
                            {SVMConst.ServiceRequestTypeId, config.ServiceRequestReactionPointNear},
                            {SVMConst.ProblemTypeId, config.ProblemReactionPointNear},
                            {SVMConst.ChangeRequestTypeId, config.ChangeReactionPointNear}
                        };
                    break;
                case EscalationType.Solution:
                case EscalationType.OlaSolution:
                    nearMinuteDict
                        = new Dictionary<Guid, int>()
                        {
                            {SVMConst.TaskTypeId, config.TaskSolutionPointNear},
                            {SVMConst.TicketTypeId, config.TicketSolutionPointNear},
                            {SVMConst.IncidentTypeId, config.IncidentSolutionPointNear},
                            {SVMConst.ServiceRequestTypeId, config.ServiceRequestSolutionPointNear},
                            {SVMConst.ProblemTypeId, config.ProblemSolutionPointNear},
                            {SVMConst.ChangeRequestTypeId, config.ChangeSolutionPointNear}
                        };
                    break;
                default:
                    throw new ArgumentException("Escalation type not specified!", nameof(type));
            }
            return nearMinuteDict;
        }

        /// <summary>
        /// Reaction keeps only new states, OlaReaction also admits assigned states or any activity
        /// without a Recipient, and the solution types take any state that is not resolved.
        /// </summary>
        private static string GetStateWhereClause(EscalationType type)
        {
            switch (type)
            {
                case EscalationType.Solution:
                case EscalationType.OlaSolution:
                    // Produces, for example, T(SPSCommonClassBase).State NOT IN (220,204,10013).
                    return $"{_commonStateAttribute} NOT IN ({string.Join(",", _resolvedActivityStates)})";
                case EscalationType.Reaction:
                    // State 201 passes the OlaReaction filter but not this one, so an assigned
                    // activity stops counting for SLA reaction escalation.
                    return $"{_commonStateAttribute} IN ({string.Join(",", _newActivityStates)})";
                case EscalationType.OlaReaction:
                    // The clause is wrapped in parentheses by callers, so the OR Recipient IS NULL
                    // does not escape the surrounding AND conditions.
                    return $"{_commonStateAttribute} IN ({string.Join(",", _newOrAssignedActivityStates)}) OR Recipient IS NULL";
                default:
                    throw new ArgumentException("Escalation type not specified!", nameof(type));
            }
        }
    }
}
