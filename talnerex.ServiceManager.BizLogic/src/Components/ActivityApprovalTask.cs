/*
 * Records a forward of an approval task in the journal. The base class performs the forward first.
 * The task then unpacks the forward data and picks a journal action from which of role and user
 * are set. Role and user references are attached as typed parameters, and the entry is written
 * through the journal manager.
 */
using Valnonex.BizLogic.Common.Journal;
using Valnonex.Contracts.Platform.Journal;

using talnerex.SPS.Contracts.ServiceManager.DataContracts;
using talnerex.SPS.DataLayer;
using talnerex.SPS.Security;

using System;
using talnerex.ServiceManager.Common.DataContracts;
using talnerex.ServiceManager.BizLogic;

namespace talnerex.ServiceManager.BizLogic.Components
{
    /// <summary>
    /// The Activity Approval Task class.
    /// </summary>
    public class ActivityApprovalTask : ActivityBase
    {
        /// <summary>
        /// Construcor for ActivityApprovalTask.
        /// </summary>
        /// <param name="objectId">The object id of the approval task.</param>
        public ActivityApprovalTask(Guid objectId)
            : base(objectId, ActivityObjectType.ApprovalTask) { }

        /// <summary>
        /// Construcor for ActivityApprovalTask.
        /// </summary>
        /// <param name="objectId">The object id of the approval task.</param>
        /// <param name="type">The activity object type.</param>
        protected ActivityApprovalTask(Guid objectId, ActivityObjectType type)
            : base(objectId, type) { }

        /// <inheritdoc />
        public override Guid TypeId
        {
            get { return SVMConst.ApprovalTaskTypeId; }
        }

        /// <inheritdoc />
        public override void Forward(ForwardActivityData data)
        {
            // The base forward runs first, so the journal entry is only written if it returns
            // without throwing.
            base.Forward(data);

            // The third element of the data is discarded; only role, user and comments reach the
            // journal.
            var (roleId, userId, _, comments) = data;
            // Role and user together give Assign, a role alone gives AssignRole, and no role gives
            // AssignSelf; for example, roleId null with userId set yields AssignSelf.
            var journalAction = roleId.HasValue && userId.HasValue ? ActivityAction.Assign : (roleId.HasValue ? ActivityAction.AssignRole : ActivityAction.AssignSelf);

            var journalEntry = new JournalEntry(this.ObjectId, this.TypeId, (int)journalAction)
            {
                Creator = SpsPrincipal.Current.InteractivePrincipal.Identity.UserFragmentID,
                Comments = comments
            };

            // Each reference stores the schema class id looked up by class name alongside the
            // object id, and a null id adds no parameter.
            if (roleId.HasValue)
                journalEntry.Parameters.Add(new JournalEntryDataObjectParameter("role", SPSDataEngineSchemaReader.ClassGetIDFromName("SPSScRoleClassBase"), roleId.Value));

            if (userId.HasValue)
                journalEntry.Parameters.Add(new JournalEntryDataObjectParameter("user", SPSDataEngineSchemaReader.ClassGetIDFromName("SPSUserClassBase"), userId.Value));

            JournalManager.AddJournalEntry(journalEntry);
        }
    }
}
