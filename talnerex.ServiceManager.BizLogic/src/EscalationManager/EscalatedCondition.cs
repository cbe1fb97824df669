/*
 * Finds activities whose escalation point for one escalation type has passed, writes a journal
 * entry for them, flags them as escalated, and links each activity's recipient role and agent
 * through the breaching-service-level relations. The constructor resolves both relation class IDs
 * and builds the column list and WHERE expression once, so every Execute reuses them. Execute
 * works in a fixed order: load and filter by UTC time, insert journal rows, stamp the activities,
 * then load existing relation links once per relation and add only the links that are missing.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

using talnerex.ServiceManager.BizLogic.Utility;
using talnerex.ServiceManager.Common.DataContracts;
using talnerex.SPS.DataLayer;
using talnerex.SPS.DataLayer.Command;

using Valnonex.Common;
using Valnonex.DataLayer.Persistence;
using Valnonex.Persistence.Contracts;

namespace talnerex.ServiceManager.BizLogic.EscalationManager
{
    /// <summary>
    /// Represents a related contract to <see cref="SVMConst.ActivityClassBaseId"/> for "Expired SLA".
    /// </summary>
    internal class EscalatedCondition : BaseEscalationCondition
    {
        /// <summary>
        /// Built for a single escalation type; supplies the query columns and WHERE expression, the
        /// journal entry type, and the escalation name used as a column prefix.
        /// </summary>
        private readonly EscalationHelper _helper;
        private readonly string _whereExpression;
        private readonly string _columns;
        private readonly ILog _logger;

        /// <summary>
        /// Relation class IDs are resolved from schema names once and used both to read existing
        /// links and to create new ones.
        /// </summary>
        private readonly Guid _relationRolesBreachingServiceLevelsId;
        private readonly Guid _relationAgentsBreachingServiceLevelsId;

        public EscalatedCondition(EscalationType type)
        {
            _helper = new EscalationHelper(type, null);
            _logger = LogFactory.GetLog(typeof(EscalatedCondition));

            _relationRolesBreachingServiceLevelsId = SPSDataEngineSchemaReader.ClassGetIDFromName("SchemaRelation-SPSActivityClassBase2SPSScRoleClassBase-Sys-0");
            _relationAgentsBreachingServiceLevelsId = SPSDataEngineSchemaReader.ClassGetIDFromName("SchemaRelation-SPSActivityClassBase2SPSUserClassBase-Sys-0");

            // Build WHERE expression outside query for better debugging.
            _whereExpression = _helper.GetEscalatedConditionWhereExpression();
            _columns = _helper.GetEscalatedConditionColumns();
        }

        /// <summary>
        /// A row with a null Point becomes DateTime.MinValue and so always passes the UTC filter;
        /// for example, a point of 10:00 UTC with the clock at 10:05 is selected, while a point of
        /// 10:10 is left for a later run.
        /// </summary>
        public override void Execute()
        {
            // Get escalated activities whose ReactionPoint or SolutionPoint for "Expired SLA" have been reached.
            var escalatedActivities = LoadData(_columns, _whereExpression, row => new
                {
                    TypeID = row.Field<Guid>("TypeID"),
                    ObjID = row.Field<Guid>("ObjID"),
                    ID = row.Field<Guid>("ID"),
                    Point = row.Field<DateTime?>("Point") ?? DateTime.MinValue,
                    RecipientRole = row.Field<Guid?>("RecipientRole"),
                    Recipient = row.Field<Guid?>("Recipient")
                })
                .Where(res => res.Point <= DateTime.UtcNow)
                .Select(r => new { r.ObjID, r.ID, r.RecipientRole, r.Recipient })
                .ToArray();

            // With nothing due, the method returns before any journal insert, stamp or relation
            // work.
            if (escalatedActivities.Length == 0)
                return;

            var journalType = _helper.GetEscalatedJournalEntryType();
            // A null portal-visibility setting counts as false, so the journal rows get
            // VisibleInPortal 0.
            bool visibleInPortal = DataHelper.GetVisibilityInPortal(journalType).GetValueOrDefault() ? true : false;

            // ObjID values feed the IN (@IDs) filter of both the journal insert and the stamp
            // update, while the ID values are used for the relation links below.
            var objectIds = escalatedActivities.Select(obj => obj.ObjID).ToArray();

            // Create an entry in "Journal" for any "Expired SLA"-escalated activity. 
            var journalInsertCmd = new InsertQueryCommand(
                SVMConst.JournalClassId,
                targetAttributes: "ActivityAction, CreatedDate, UsedInType, TypeID, VisibleInPortal",
                sourceDistinct: true,
                sourceClassID: SVMConst.ActivityClassBaseId,
                sourceColumns:
                    $@"	{journalType} AS ActivityAction,
	GETDATE() As CreatedDate,
	[Expression-ObjectID],
	T(SPSCommonClassBase).TypeID AS TypeID,
	{(visibleInPortal ? 1 : 0)} AS VisibleInPortal",
                sourceWhereString: $@"[Expression-ObjectID] IN (@IDs)"
            )
            {
                AsqlParameters = { { "@IDs", objectIds } }
            };
            // The insert selects distinct rows from the activity class: journal type, the database
            // server's GETDATE time, object ID, type ID and the visibility flag.
            journalInsertCmd.Execute();

            // Stamp each affected activity as being processed by "Expired SLA", thereby removing it from selection.
            string escalationName = _helper.EscalationName;
            // The flag column is named after the escalation, so an escalation name X sets only
            // XTimeEscalated to 1 and each escalation type keeps its own flag.
            var stampCmd = new UpdateQueryCommand(
                SVMConst.ActivityClassBaseId,
                $"{escalationName}TimeEscalated",
                $"1 AS {escalationName}TimeEscalated",
                "[Expression-ObjectID] IN (@IDs)")
            {
                AsqlParameters = { { "@IDs", objectIds } }
            };
            // If the journal insert throws, this update is never reached.
            DALHelper.ExecuteCommand(stampCmd);

            // Evaluate each activity being processed by "Expired SLA".
            var escalatedActivitiesIDS = escalatedActivities.Select(obj => obj.ID).ToArray();
            // Existing links are loaded in one query per relation for the whole batch, not once
            // per activity inside the loop.
            var relationRolesBreachingServiceLevels = GetRelationBreachingServiceLevels(escalatedActivitiesIDS, _relationRolesBreachingServiceLevelsId, "RolesBreachingServiceLevels", "ActivitiesWithBreachedServiceLevels");
            var relationAgentsBreachingServiceLevels = GetRelationBreachingServiceLevels(escalatedActivitiesIDS, _relationAgentsBreachingServiceLevelsId, "AgentsBreachingServiceLevels", "ActivitiesWithBreachedServiceLevels");
            foreach (var obj in escalatedActivities)
            {
                IEnumerable<Guid> actBreachedSlRoles;
                // A role is linked only if it is set, is not Guid.Empty, and is not already
                // linked; for example, an activity already linked to R1 with RecipientRole R2 gets
                // a new link, while RecipientRole R1 adds nothing.
                if (obj.RecipientRole != null && obj.RecipientRole != Guid.Empty && (!relationRolesBreachingServiceLevels.TryGetValue(obj.ID, out actBreachedSlRoles) || !actBreachedSlRoles.Contains(obj.RecipientRole.Value)))
                    AddRelationEscalations(_relationRolesBreachingServiceLevelsId, "RolesBreachingServiceLevels", "ActivitiesWithBreachedServiceLevels", obj.ID, obj.RecipientRole.Value);

                IEnumerable<Guid> actBreachedSlAgents;
                // The same rule applies to the recipient agent through the agent relation.
                if (obj.Recipient != null && obj.Recipient != Guid.Empty && (!relationAgentsBreachingServiceLevels.TryGetValue(obj.ID, out actBreachedSlAgents) || !actBreachedSlAgents.Contains(obj.Recipient.Value)))
                    AddRelationEscalations(_relationAgentsBreachingServiceLevelsId, "AgentsBreachingServiceLevels", "ActivitiesWithBreachedServiceLevels", obj.ID, obj.Recipient.Value);
            }
        }

        /// <summary>
        /// Loads the relation rows whose left column is one of the given activity IDs and groups
        /// them by that ID, giving each activity the right-side IDs already linked; an activity
        /// with no rows has no key, which the caller treats as needing a link.
        /// </summary>
        private static IDictionary<Guid, IEnumerable<Guid>> GetRelationBreachingServiceLevels(Guid[] escalatedActivityIds, Guid relationClassId, string relationLeft, string relationRight)
        {
            return FragmentRequestBase
                .SimpleLoad(relationClassId, $"{relationLeft}, {relationRight}", DALHelper.BuildInCondition(relationLeft, escalatedActivityIds))
                .Rows.Cast<DataRow>()
                .Select(row => new
                {
                    RelationLeftActivity = row.Field<Guid>(relationLeft),
                    RelationRightRole = row.Field<Guid>(relationRight)
                })
                .GroupBy(row => row.RelationLeftActivity)
                .ToDictionary(group => group.Key, group => group.Select(row => row.RelationRightRole));
        }

        /// <summary>
        /// Creates one relation fragment under a new GUID, fills both ends and saves it through a
        /// fragment adapter.
        /// </summary>
        private void AddRelationEscalations(Guid relationId, string relationLeft, string relationRight, Guid relationFragmentLeft, Guid relationFragmentRight)
        {
            try
            {
                var frag = FragmentRequest.CreateFragment(relationId, Guid.NewGuid());
                var row = frag.FragmentTable.Rows.OfType<DataRow>().First();
                row[relationLeft] = relationFragmentLeft;
                row[relationRight] = relationFragmentRight;

                var dbFragment = new DbFragment(frag.FragmentTable.TableName) { Adapter = new SpsFragmentAdapter(frag) };
                dbFragment.Adapter.Update();
            }
            catch (System.Data.Common.DbException dbEx)
            {
                // Only the message of a database error is logged and the exception is swallowed,
                // so one failed link does not stop the loop; other exception types propagate to
                // the caller.
                _logger.Error(dbEx.Message);
            }
        }
    }
}
