/*
 * Creates, updates and closes task tickets, and finds the activities that should close once a
 * given task ends. Create fills a new object from the request, links any template, raises the
 * modifying event, saves it, and then writes a journal entry unless the action is Register. Update
 * loads an existing task, converts the update contract into the same info shape, and applies the
 * common update path. The template and default hooks fill TaskType, Priority and State only where
 * the request left them unset.
 */
namespace talnerex.ServiceManager.BizLogic.Components
{
    using System;
    using System.Linq;
    using System.Data;
    using System.Collections.Generic;

    using Common.DataContracts;
    using SPS.DataLayer;

    using Valnonex.BizLogic.Common.Journal;
    using Valnonex.Contracts.Platform.Journal;

    using SPSTicketInfo = SPS.Contracts.ServiceManager.DataContracts.TaskInfo;
    using SPSTicketCloseInfo = SPS.Contracts.ServiceManager.DataContracts.TaskCloseInfo;
    using SPSTicketAction = SPS.Contracts.ServiceManager.DataContracts.ActivityAction;
    using SPSTicketType = SPS.Contracts.ServiceManager.DataContracts.BaseTaskType;
    using SPSTicketState = SPS.Contracts.ServiceManager.DataContracts.TicketBaseState;
    using CMTemplateInfo = Valnonex.Contracts.ServiceManagement.DataContracts.TaskTemplateInfo;
    using CMUpdateTicketInfo = Valnonex.Contracts.ServiceManagement.DataContracts.UpdateTaskInfo;
    using ObjDescr = SPS.Contracts.ServiceManager.DataContracts.ObjectDescriptor;
    using TemplateInfo = Valnonex.Contracts.ServiceManagement.DataContracts.TemplateInfo;

    /// <summary>
    ///	Implementation of ActivityBase class for manipulate with tasks.
    /// </summary>
    public class ActivityTask : ActivityCommon
    {
        /// <summary>
        /// Starts with an empty ObjectId; Create assigns the real id later.
        /// </summary>
        public ActivityTask() : this(Guid.Empty) { }

        public ActivityTask(Guid objectId)
            : base(objectId, ActivityObjectType.Task)
        {
        }

        public override Guid TypeId => SVMConst.TaskTypeId;

        public ActivityTask Create(SPSTicketInfo info)
        {
            // A caller-supplied id is kept, so the created object's id is predictable to the
            // caller.
            if (info.ObjectID == Guid.Empty)
            {
                info.ObjectID = Guid.NewGuid();
            }

            SPSObject ticket = ObjectBroker.CreateObject(SVMConst.TaskTypeId, info.ObjectID);

            FillCommonProperties(info, ticket);

            // This only ever sets the flag to true, so a value already set on this instance
            // carries over.
            if (info.ActivityAction == SPSTicketAction.Register || info.SkipSettingOwner)
            {
                SkipSettingOwner = true;
            }

            if (info.Template != Guid.Empty)
            {
                ticket["SPSActivityClassBase"]["TaskTemplate"] = info.Template;
            }

            // ObjectId must be set before OnCreate and the journal entry, which both refer to it.
            ObjectId = ticket.ObjectID;

            OnCreate(ticket);

            FireModifyingDataObjectEvent(ticket);

            // The object is saved before the journal entry is added, so the entry only appears for
            // a task that was saved.
            ticket.Update();


            // Register creates the task silently, without a journal entry.
            if (info.ActivityAction != SPSTicketAction.Register)
            {
                var entry = new JournalEntry(ObjectId, SVMConst.TaskTypeId, 1)
                {
                    Comments = info.DescriptionHTML,
                    Creator = GetTicketCreator(info)
                };

                // If the recipient role cannot be parsed, Guid.Empty is logged as the role.
                entry.Parameters.Add(new JournalEntryDataObjectParameter("role", SVMConst.SPSScRoleClassBaseId,
                    Valnonex.Common.ConvertHelper.ParseGuid(ticket["SPSActivityClassBase"]["RecipientRole"],
                        Guid.Empty)));

                JournalManager.AddJournalEntry(entry);
            }

            return this;
        }

        public override ObjDescr[] GetAutoClosedTickets(ObjDescr ticket)
        {
            // Each row pairs a task with a related activity that closes on task completion, is
            // linked to the given ticket, and is not in either of the two states the loop treats
            // as complete.
            DataTable tbl = FragmentRequestBase.SimpleLoad(
                    SPSDataEngineSchemaReader.ClassGetIDFromName("SchemaRelation-SPSCommonClassBase2SPSActivityClassBase"),
                    "Tasks.[Expression-ObjectID] As RelatedActivityObjID, ConfigurationItems.[Expression-ObjectID] as TaskObjID, Tasks.T(SPSCommonClassBase).TypeID As TypeID, ConfigurationItems.T(SPSCommonClassBase).State as TaskState",
                    string.Format("Tasks[T(SPSActivityClassBase).CloseOnTasksCompletion = 1 AND T(SPSCommonClassBase).Tasks.[Expression-ObjectID] = '{0}' AND (T(SPSCommonClassBase).State <> {1} AND T(SPSCommonClassBase).State <> {2})]", ticket.ObjectID, 204, 10013));

            // Maps a related activity id to (no open task other than the given ticket has been
            // seen so far, activity type id).
            var statuses = new Dictionary<Guid, KeyValuePair<bool, Guid>>();

            foreach (DataRow row in tbl.Rows)
            {
                var taskObjID = (Guid)row["TaskObjID"];
                var typeID = (Guid)row["TypeID"];
                var relID = (Guid)row["RelatedActivityObjID"];
                bool taskIsComplete = (int)row["TaskState"] == 204 || (int)row["TaskState"] == 10013;
                bool isTicketFromParam = ticket.ObjectID == taskObjID;

                // Completed tasks other than the given one do not keep the activity open.
                if (!isTicketFromParam && taskIsComplete)
                {
                    continue;
                }

                KeyValuePair<bool, Guid> state;
                if (!statuses.TryGetValue(relID, out state))
                {
                    // The first row seen for an activity sets the flag: true only if that row is
                    // the given ticket.
                    statuses[relID] = new KeyValuePair<bool, Guid>(isTicketFromParam, typeID);
                    continue;
                }

                // Any other open task clears the flag, and it never becomes true again.
                if (state.Key && !isTicketFromParam)
                {
                    statuses[relID] = new KeyValuePair<bool, Guid>(false, typeID);
                }
            }

            // Example: activity A with the given task T and an open task U is excluded. If U is
            // complete, its row is skipped and A is returned.
            return statuses.Where(pair => pair.Value.Key)
                .Select(pair => new ObjDescr(pair.Key, pair.Value.Value)).ToArray();
        }

        public Guid[] Close(SPSTicketCloseInfo info)
        {
            // Activation ids are created before the base close runs and are returned to the
            // caller.
            Guid[] activationIds = CreateNewTicketActivation(200);

            base.Close(info);

            return activationIds;
        }

        public void Update(CMUpdateTicketInfo info)
        {
            if (info == null)
                throw new ArgumentException("Update task info is not specified");

            if (info.Id == Guid.Empty)
            {
                throw new ArgumentException("Task Object Id is not specified");
            }

            SPSObject ticket = ObjectRequest.GetSPSObject(SVMConst.TaskTypeId, info.Id);

            SPSTicketInfo spsInfo = new SPSTicketInfo();
            // Converts the update contract into a TaskInfo so that the common update code and the
            // creator lookup can use it.
            Task.FillTaskInfoFromTicketBaseInfo(spsInfo, info);

            UpdateCommonProperties(spsInfo, info, ticket);

            FireModifyingDataObjectEvent(ticket);
            // The modifying event fires before the changes are written.
            UpdateTicket(ticket, info, GetTicketCreator(spsInfo));
        }

        protected override TemplateInfo GetTemplateInfo(Guid templateID)
        {
            // Asks only for the TaskType field in addition to the base template data.
            return GetTemplateInfo<CMTemplateInfo>(templateID, null,
                new Dictionary<string, string>
                    {
                        { "TaskType", null }
                    }
            );
        }

        protected override void ApplyTemplate(SPSTicketInfo info, TemplateInfo templateInfo)
        {
            base.ApplyTemplate(info, templateInfo);

            var task = templateInfo as CMTemplateInfo;

            if (task != null)
            {
                // An explicit TaskType from the caller takes precedence over the template's value.
                if (info.TaskType == SPSTicketType.Default)
                {
                    info.TaskType = task.TaskType;
                }
            }
        }

        protected override void ApplyDefaultValues(SPSTicketInfo info)
        {
            base.ApplyDefaultValues(info);

            // Only negative priorities are replaced; 0 is kept as given.
            if (info.Priority < 0)
            {
                info.Priority = 2;
            }

            if (info.TaskType == SPSTicketType.Default)
            {
                info.TaskType = SPSTicketType.Normal;
            }

            if (info.State == SPSTicketState.Default)
            {
                info.State = SPSTicketState.Accepted;
            }
        }

        /// <summary>
        /// Makes the given activities active again: each is reopened (a paused one is unpaused on
        /// the way); ids that are no activity are skipped.
        /// </summary>
        public void ReactivateActivities(Guid[] activityTypeIds, Guid[] activityIds)
        {
            // Type ids are paired with activity ids by index, so activityTypeIds must be at least
            // as long as activityIds.
            for (int i = 0; i < activityIds.Length; i++)
                ActivityFactory.GetTypedActivity(activityTypeIds[i], activityIds[i])?.Reopen();
        }
    }
}
