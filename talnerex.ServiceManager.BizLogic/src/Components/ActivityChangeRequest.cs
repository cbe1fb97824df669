/*
 * Implements the change-request ticket: it creates and updates changes from template and caller
 * data, moves them to Agreed and starts the template's workflow, closes them together with their
 * approvals, tasks and linked incidents or problems, and publishes them to or withdraws them from
 * the service availability center. Creation runs Create or CreateChange, then
 * FillSpecificChangeAttributes and CreateInternal, which saves the object before any workflow
 * starts. Close stores its ChangeCloseInfo in _closingInfo for the duration of the call, and the
 * close-related overrides read it. If the field is null, GetAutoClosedTickets falls back to the
 * per-change flags stored on the parent activity.
 */
using talnerex.SPS.DataLayer.DataReader;
using talnerex.SPS.Security;
using Valnonex.Contracts.ServiceManagement.DataContracts;
using Valnonex.Services.Workflow;
using System;
using System.Data;
using System.Text;
using Valnonex.Contracts.Platform.Journal;
using Valnonex.BizLogic.Common;
using Valnonex.ServiceRepository.Contracts;
using Valnonex.ServiceRepository.Contracts.Components.Monitoring;
using talnerex.ServiceManager.Common;
using talnerex.SPS.BizLayer.Client;
using talnerex.SPS.Contracts;
using talnerex.SPS.Contracts.ServiceManager.DataContracts;
using talnerex.SPS.DataLayer;
using talnerex.SPS.Config;
using Valnonex.Contracts.ServiceManagement;
using System.Collections.Generic;
using JournalEntry = Valnonex.Contracts.Platform.Journal.JournalEntry;
using System.Linq;
using Valnonex.BizLogic.Common.Contexts;
using Valnonex.Common;
using Valnonex.Common.Html;
using talnerex.SPS.DataLayer.Command;
using SVMCnst = talnerex.ServiceManager.Common.DataContracts.SVMConst;
using talnerex.SPS.Contracts.Common;
using talnerex.SPS.DataLayer.Transaction;

namespace talnerex.ServiceManager.BizLogic.Components
{
    /// <summary>
    /// Change-specific layer over ActivityCommon. It maps generic activity states and actions onto
    /// ChangeState values and supplies change templates and defaults to the shared ticket logic.
    /// </summary>
    public class ActivityChangeRequest : ActivityCommon
    {
        /// <summary>
        /// Fragment class that holds the change-only columns: template, type, classification, risk
        /// texts, dates and SAC status flags.
        /// </summary>
        private const string _changeClassName = "SVMActivityClassChange";
        /// <summary>
        /// Class that change templates are read from, both by GetTemplateInfo and by
        /// ExtractChangeTemplate.
        /// </summary>
        private const string _changeTemplateClassName = "SVMChangeTemplateClassBase";
        /// <summary>
        /// Communication fragments of this class are added by AddToServiceAvailabilityCenter and
        /// deleted by RemoveFromServiceAvailabilityCenter.
        /// </summary>
        private const string _communicationClassName = "ESMActivityClassCommunication";
        /// <summary>
        /// Non-null only while Close runs. Overrides called in that window take closing reasons,
        /// mail flags and which linked tickets to close from it.
        /// </summary>
        private ChangeCloseInfo _closingInfo = null;
        /// <summary>
        /// Class id that the IncludeInServiceAvailabilityCenter updates run against, with rows
        /// further restricted to the service article type.
        /// </summary>
        private readonly Guid _articleClassId = new Guid("6A357121-4580-4579-A85D-86B2A431BA21");

        /// <summary>
        /// The Change object type passed to the base lets the shared activity code treat this
        /// object as a change.
        /// </summary>
        public ActivityChangeRequest(Guid objectId)
            : base(objectId, ActivityObjectType.Change)
        {
        }

        /// <summary>
        /// Every object request and journal entry this class makes for the change itself uses this
        /// type id.
        /// </summary>
        public override Guid TypeId
        {
            get
            {
                return SVMCnst.ChangeRequestTypeId;
            }
        }

        /// <summary>
        /// Returns the result of CreateNewTicketActivation, called with the New change state, and
        /// then closes the ticket.
        /// </summary>
        public Guid[] Close(ChangeCloseInfo info)
        {
            // Set before both calls so that any override run inside them sees the caller's choices
            // instead of the stored per-change defaults.
            this._closingInfo = info;
            Guid[] result = this.CreateNewTicketActivation((int)ChangeState.SVMChange_New);
            CloseTicket(info);
            // Cleared after closing so that later calls on this instance return to the defaults
            // used when _closingInfo is null.
            this._closingInfo = null;
            return result;
        }

        /// <summary>
        /// Closes every approval of this change that is not already in the Close approval state.
        /// Each approval gets the change's action and comments, plus the approval-specific reason
        /// and notify flag.
        /// </summary>
        public void CloseRelatedChangeApprovals(CloseChangeInfo closeChangeInfo)
        {
            FragmentRequestBase changeApprovalsRequest = new FragmentRequestBase("SVMChangeApprovalClassBase", ColumnSelectOption.Basic, string.Empty)
            {
                Where = string.Format("Change.[Expression-ObjectID] = '{0}' AND T(SPSCommonClassBase).State <> {1}", closeChangeInfo.Id, (int)ApprovalState.Close)
            };
            // Loads the matching rows in one query, and each approval is then closed one by one.
            changeApprovalsRequest.Load();

            foreach (DataRow changeApprovalRow in changeApprovalsRequest.DataSet.Tables[0].Rows)
            {
                Guid changeApprovalObjectId = ConvertHelper.ParseGuid(changeApprovalRow["Expression-ObjectID"], Guid.Empty);
                // Rows whose object id does not parse are skipped rather than failing the whole
                // loop.
                if (changeApprovalObjectId == Guid.Empty)
                    continue;
                ActivityChangeApproval changeApproval = new ActivityChangeApproval(changeApprovalObjectId);
                CloseTicketInfo approvalCloseInfo = new CloseTicketInfo()
                {
                    Id = changeApproval.ObjectId,
                    ActivityAction = closeChangeInfo.ActivityAction,
                    Comments = closeChangeInfo.Comments,
                    Reason = closeChangeInfo.ApprovalsClosingReason,
                    NotifyResponsible = closeChangeInfo.InformApprovalsDecisionMakers
                };
                changeApproval.Close(approvalCloseInfo);
            }
        }

        /// <summary>
        /// Closes every task that is still open and linked to this change through its
        /// ConfigurationItems reference. The change comments become the task solution.
        /// </summary>
        public void CloseRelatedTasks(CloseChangeInfo closeChangeInfo)
        {
            FragmentRequestBase taskRequest = new FragmentRequestBase("SPSActivityClassBase", ColumnSelectOption.Basic, string.Empty)
            {
                Where =
                    string.Format("UsedInTypeSPSActivityTypeBase IS NOT NULL AND ConfigurationItems.T(SVMActivityClassChange).[Expression-ObjectID] = '{0}' AND T(SPSCommonClassBase).State <> {1}", closeChangeInfo.Id, (int)TaskState.SVMTask_Closed)
            };
            // The filter requires UsedInTypeSPSActivityTypeBase so that only task-typed activities
            // are returned, and it excludes tasks already in SVMTask_Closed.
            taskRequest.Load();
            foreach (DataRow taskRow in taskRequest.DataSet.Tables[0].Rows)
            {
                Guid taskObjectId = ConvertHelper.ParseGuid(taskRow["Expression-ObjectID"], Guid.Empty);
                // Unparsable ids are skipped, as in CloseRelatedChangeApprovals.
                if (taskObjectId == Guid.Empty)
                    continue;
                ActivityTask taskActivity = new ActivityTask(taskObjectId);
                TaskCloseInfo taskCloseInfo = new TaskCloseInfo()
                {
                    ClosingReason = closeChangeInfo.TasksClosingReason,
                    ActivityAction = closeChangeInfo.ActivityAction,
                    Id = taskActivity.ObjectId,
                    SolutionHTML = closeChangeInfo.Comments,
                    SolutionText = HtmlConverter.ConvertHtmlToPlainText(closeChangeInfo.Comments),
                    NotifyResponsible = closeChangeInfo.InformTasksResponsibles
                };
                taskActivity.Close(taskCloseInfo);
            }
        }

        /// <summary>
        /// Cancels the running change-management workflow of the given change, if there is one.
        /// When no process is found, or it lacks a workflow name or instance id, nothing happens
        /// and no error is raised.
        /// </summary>
        public void TerminateRelatedWorkflow(Guid changeId)
        {
            ProcessBasicInfo processInfo = ActivityHelper.FindTicketActiveChangeManagermentProcess(changeId);
            if (processInfo != null)
            {
                if (!string.IsNullOrEmpty(processInfo.WorkflowName) && processInfo.WorkflowInstanceId != Guid.Empty)
                {
                    var workflowService = new Valnonex.Services.Workflow.WorkflowManagementFactory();
                    workflowService.Cancel(processInfo.WorkflowInstanceId, processInfo.ProcessId);
                }
            }
        }

        /// <summary>
        /// Accepts state numbers in generic activity terms. A value that is a defined ActivityState
        /// is translated to its ChangeState, and any other number goes to the base check unchanged.
        /// </summary>
        protected override int ValidateState(int state)
        {
            var states = Enum.GetValues(typeof(ActivityState)) as ActivityState[];
            // Array.IndexOf tests membership among the defined enum values. A cast alone would
            // accept any int.
            if (states != null && Array.IndexOf(states, (ActivityState)state) >= 0)
                return (int)ConvertActivityStateToChangeState((ActivityState)state);
            return base.ValidateState(state);
        }

        /// <summary>
        /// Maps task-style states to change states. Initial maps to Decided, and Working, Accepted
        /// and any unlisted state all map to New.
        /// </summary>
        private static ChangeState ConvertActivityStateToChangeState(ActivityState activityState)
        {
            ChangeState state;
            switch (activityState)
            {
                case ActivityState.SVMTask_Closed:
                    state = ChangeState.SVMChange_Closed;
                    break;
                case ActivityState.SVMTask_Initial:
                    state = ChangeState.SVMChange_Decided;
                    break;
                case ActivityState.SVMTask_Rejected:
                    state = ChangeState.SVMChange_Rejected;
                    break;
                case ActivityState.SVMTask_Working:
                case ActivityState.SVMTask_Accepted:
                    state = ChangeState.SVMChange_New;
                    break;
                default:
                    state = ChangeState.SVMChange_New;
                    break;
            }
            return state;
        }

        /// <summary>
        /// State a change takes on each action. Accept, ConfirmOption and Reject all lead to
        /// Decided, Decline leads to Rejected, and CheckIn leads to Agreed.
        /// </summary>
        protected override int GetActionStateValue(ActivityAction action)
        {
            switch (action)
            {
                case ActivityAction.Close:
                    return (int)ChangeState.SVMChange_Closed;
                case ActivityAction.CheckIn:
                    return (int)ChangeState.SVMChange_Agreed;
                case ActivityAction.Accept:
                case ActivityAction.ConfirmOption:
                case ActivityAction.Reject:
                    return (int)ChangeState.SVMChange_Decided;
                case ActivityAction.Decline:
                    return (int)ChangeState.SVMChange_Rejected;
                case ActivityAction.CreateNew:
                case ActivityAction.Reopen:
                    return (int)ChangeState.SVMChange_New;
                // Any action not listed, CreateNew and Reopen included, leaves or puts the change
                // in New.
                default:
                    return (int)ChangeState.SVMChange_New;
            }
        }

        /// <summary>
        /// During Close, mail settings on the linked ticket come from the close dialog. Incidents
        /// use the incidents flag for both attached users and initiator, and problems use the
        /// problems flag for attached users.
        /// </summary>
        protected override ActivityCommon GetRelatedTicketObject(ObjectDescriptor relatedTicket)
        {
            ActivityCommon relatedTicketObj = base.GetRelatedTicketObject(relatedTicket);
            // Outside Close, the related ticket object is returned exactly as the base built it.
            if (this._closingInfo != null)
            {
                if (relatedTicketObj is ActivityIncident)
                {
                    relatedTicketObj.SendMailToAttachedUsers = this._closingInfo.SendMailToIncidentsUsers;
                    ((ActivityIncident)relatedTicketObj).SendMailToInitiator = this._closingInfo.SendMailToIncidentsUsers;
                }

                if (relatedTicketObj.TypeId == SVMCnst.ProblemTypeId)
                    relatedTicketObj.SendMailToAttachedUsers = this._closingInfo.SendMailToProblemsUsers;
            }
            return relatedTicketObj;
        }

        /// <summary>
        /// Lists the open child tickets of a change that should be auto-closed with it, as id/type
        /// pairs read from the database.
        /// </summary>
        public override ObjectDescriptor[] GetAutoClosedTickets(ObjectDescriptor ticket)
        {
            // When the caller chose to close neither incidents nor problems, no query is made at
            // all.
            if (this._closingInfo != null && this._closingInfo.CloseRelatedIncidents != true && this._closingInfo.CloseRelatedProblems != true)
                return Array.Empty<ObjectDescriptor>();

            List<ObjectDescriptor> ticketsTemp = new List<ObjectDescriptor>();
            var ticketsWhereBuilder = new StringBuilder();

            // The outer clause limits results to children of this ticket that are not closed as a
            // task or as a change. The opening parenthesis is matched by the Append(")") after the
            // type filters.
            ticketsWhereBuilder.AppendFormat("ParentActivities.[Expression-ObjectID] = '{0}' AND T(SPSCommonClassBase).State not in ({1}, {2}) AND (", ticket.ObjectID, (int)TaskState.SVMTask_Closed, (int)ChangeState.SVMChange_Closed);
            // Outside Close, both branches are added, and each also requires the parent change's
            // own CloseRelated flag to be 1. Inside Close, the caller's choice replaces that flag
            // check.
            if (this._closingInfo == null || this._closingInfo.CloseRelatedIncidents == true)
            {
                ticketsWhereBuilder.AppendFormat("((UsedInTypeSPSActivityTypeIncident IS NOT NULL OR UsedInTypeSPSActivityTypeServiceRequest IS NOT NULL) {0})",
                    this._closingInfo == null ? " AND ParentActivities.CloseRelatedIncidents = 1" : string.Empty);
                // The OR is added only when the problems branch will follow. Example: incidents
                // true and problems false gives a single incident/service-request group inside the
                // parentheses.
                if (this._closingInfo == null || this._closingInfo.CloseRelatedProblems == true)
                    ticketsWhereBuilder.Append(" OR ");
            }
            if (this._closingInfo == null || this._closingInfo.CloseRelatedProblems == true)
            {
                // Problems are matched by the group-ticket type column.
                ticketsWhereBuilder.AppendFormat("(UsedInTypeSPSActivityTypeGroupTicket IS NOT NULL {0})",
                    this._closingInfo == null ? " AND ParentActivities.CloseRelatedProblems = 1" : string.Empty);
            }
            ticketsWhereBuilder.Append(")");
            // Only the object id and type id are read, because ObjectDescriptor needs nothing
            // more.
            DataTable dbTickets = FragmentRequestBase.SimpleLoad(SPSDataEngineSchemaReader.ClassGetIDFromName("SPSActivityClassBase"), "[Expression-ObjectID] As ObjID, T(SPSCommonClassBase).TypeID As TypeID", ticketsWhereBuilder.ToString());

            foreach (DataRow dbTicket in dbTickets.Rows)
                ticketsTemp.Add(new ObjectDescriptor((Guid)dbTicket["ObjID"], (Guid)dbTicket["TypeID"]));

            return ticketsTemp.ToArray();
        }

        /// <summary>
        /// Before the base closes a linked ticket, fills in closing reason, error type, service and
        /// asset availability and category from the incidents or problems section of the close
        /// dialog. Which section is used depends on the ticket's type.
        /// </summary>
        protected override void CloseRelatedTicket(ActivityCommon ticket, TicketCloseInfo closeInfo)
        {
            if (this._closingInfo != null)
            {
                // Service requests share the incident settings. Tickets of any other type keep
                // whatever closeInfo already held.
                if (ticket.TypeId == SVMCnst.IncidentTypeId || ticket.TypeId == SVMCnst.ServiceRequestTypeId)
                {
                    closeInfo.ClosingReason = this._closingInfo.IncidentsClosingReason;
                    closeInfo.ErrorType = this._closingInfo.IncidentsErrorType;
                    closeInfo.ServicesAvailability = this._closingInfo.IncidentsServicesAvailability;
                    closeInfo.AssetsAvailability = this._closingInfo.IncidentsAssetsAvailability;
                    closeInfo.TicketCategory = this._closingInfo.IncidentsCategory;
                }
                else if (ticket.TypeId == SVMCnst.ProblemTypeId)
                {
                    closeInfo.ClosingReason = this._closingInfo.ProblemsClosingReason;
                    closeInfo.ErrorType = this._closingInfo.ProblemsErrorType;
                    closeInfo.ServicesAvailability = this._closingInfo.ProblemsServicesAvailability;
                    closeInfo.AssetsAvailability = this._closingInfo.ProblemsAssetsAvailability;
                    closeInfo.TicketCategory = this._closingInfo.ProblemsCategory;
                }
            }
            base.CloseRelatedTicket(ticket, closeInfo);
        }

        /// <summary>
        /// Gives the base a ChangeCloseInfo, so that change-specific close fields exist on the
        /// object the base fills.
        /// </summary>
        protected override TicketCloseInfo CreateSpecificCloseInfo()
        {
            return new ChangeCloseInfo();
        }

        /// <summary>
        /// Reads a change template through the generic loader. Each attribute name is paired with
        /// the name of its HTML column, or with null where no HTML column is named.
        /// </summary>
        protected override TemplateInfo GetTemplateInfo(Guid templateID)
        {
            return GetTemplateInfo<ChangeTemplateInfo>(templateID, _changeTemplateClassName,
                new Dictionary<string, string>()
                {
                    {"Impact", null},
                    {"Urgency", null},
                    {"TypeOfChange", null},
                    {"ChangeClassification", null},
                    {"KnownRisks", "KnownRisksHTML"},
                    {"Counteractions", "CounteractionsHTML"},
                    {"RollbackStrategy", "RollbackStrategyHTML"},
                    {"CostEstimation", "CostEstimationHTML"},
                    {"RequiredRessources", "RequiredRessourcesHTML"},
                    {"Timeline", "TimelineHTML"}
                });
        }

        /// <summary>
        /// Template values fill only fields that are still unset (zero or negative). Values
        /// supplied by the caller win. Example: Impact 3 stays, Impact 0 becomes the template's
        /// impact.
        /// </summary>
        protected override void ApplyTemplate(TaskInfo info, TemplateInfo templateInfo)
        {
            base.ApplyTemplate(info, templateInfo);
            // Both objects must be change-specific, otherwise only the base template handling
            // runs.
            if (info is ChangeInfo && templateInfo is ChangeTemplateInfo)
            {
                ChangeTemplateInfo changeTemplate = templateInfo as ChangeTemplateInfo;
                ChangeInfo changeInfo = (ChangeInfo)info;

                if (changeInfo.Impact <= 0)
                    changeInfo.Impact = changeTemplate.Impact;

                if (changeInfo.Urgency <= 0)
                    changeInfo.Urgency = changeTemplate.Urgency;

                if (changeInfo.TypeOfChange <= 0)
                    changeInfo.TypeOfChange = changeTemplate.TypeOfChange;

                if (changeInfo.Classification <= 0)
                    changeInfo.Classification = changeTemplate.ChangeClassification;
            }
        }

        /// <summary>
        /// Fills change defaults after the base defaults: type Normal when 0, and entry source SSP
        /// for self-service new requests, otherwise WebClient.
        /// </summary>
        protected override void ApplyDefaultValues(TaskInfo info)
        {
            base.ApplyDefaultValues(info);

            var changeInfo = info as ChangeInfo;
            if (changeInfo != null)
            {
                if (changeInfo.TypeOfChange == 0)
                    changeInfo.TypeOfChange = (int)ChangeType.SVMChange_Normal;

                changeInfo.EntryBy = changeInfo.EntryBy ?? (changeInfo.ActivityAction == ActivityAction.SSPNewRequest ? IncidentEntry.SSP : IncidentEntry.WebClient);
                // A negative priority means none was given, so it is derived from impact and
                // urgency.
                if (info.Priority < 0)
                {
                    info.Priority = GetPriorityFromImpactAndUrgency(info.Impact, info.Urgency);
                }

                // State 0 is treated as unset, and a new change starts in New.
                if (info.State == 0)
                    info.State = (int)ChangeState.SVMChange_New;
            }
        }

        /// <summary>
        /// Writes text into both a plain column and its "HTML" companion. HTML input is stored as
        /// is and converted to plain text. Plain input is stored as is and converted to HTML. Null
        /// or empty text leaves both columns untouched.
        /// </summary>
        private static void SetHtmlTextAttribute(String text, string textAttrName, DataRow row)
        {
            if (!String.IsNullOrEmpty(text))
            {
                if (HtmlConverter.IsHtml(text))
                {
                    row[textAttrName + "HTML"] = text;
                    row[textAttrName] = HtmlConverter.ConvertHtmlToPlainText(text);
                }
                else
                {
                    row[textAttrName + "HTML"] = HtmlConverter.ConvertPlainTextToHtml(text);
                    row[textAttrName] = text;
                }
            }
        }

        /// <summary>
        /// Creates a change from the public ticket contract and returns its new object id, which
        /// CreateInternal sets. A template is required here, unlike in CreateChange.
        /// </summary>
        public Guid Create(ChangeTicketInfo info)
        {
            if (info.Template == Guid.Empty)
                throw new ArgumentException("Change Template is a mandatory for Change");

            // The id is generated up front because ObjectBroker.CreateObject needs it.
            ChangeInfo taskInfo = new ChangeInfo()
            {
                TypeOfChange = info.TypeOfChange, ObjectID = Guid.NewGuid()
            };

            Task.FillTaskInfoFromTicketBaseInfo(taskInfo, info);
            taskInfo.RelatedIncidents = info.RelatedIncidents;
            taskInfo.RelatedProblems = info.RelatedProblems;
            taskInfo.RelatedServices = info.RelatedServices;
            taskInfo.StartWorkflowImmediately = info.StartWorkflowImmediately;
            // SSPCreate marks self-service creation, and CreateInternal then skips setting the
            // owner.
            taskInfo.ActivityAction = info.CreateFromSSP ? ActivityAction.SSPCreate : ActivityAction.Create;
            taskInfo.NotificationMode = info.NotificationMode;
            taskInfo.EntryBy = (IncidentEntry)info.EntryBy;
            SPSObject objChange = ObjectBroker.CreateObject(SVMCnst.ChangeRequestTypeId, taskInfo.ObjectID);

            // The template values are applied first, so the explicit attributes written by
            // FillSpecificChangeAttributes override them.
            ActivityHelper.UpdateChangeByTemplate(objChange, taskInfo.Template);
            FillSpecificChangeAttributes(info, objChange);
            CreateInternal(taskInfo, objChange);

            return ObjectId;
        }

        /// <summary>
        /// Internal creation path that needs a subject, not a template, and returns this instance
        /// for chaining. A null info also throws, because info?.Subject is then null.
        /// </summary>
        internal ActivityChangeRequest CreateChange(ChangeInfo info)
        {
            if (string.IsNullOrEmpty(info?.Subject))
                throw new ArgumentException("Subject is a mandatory for Change");

            if (info.ObjectID == Guid.Empty)
            {
                info.ObjectID = Guid.NewGuid();
            }

            SPSObject objChange = ObjectBroker.CreateObject(SVMCnst.ChangeRequestTypeId, info.ObjectID);

            ActivityHelper.UpdateChangeByTemplate(objChange, info.Template);

            CreateInternal(info, objChange);
            return this;
        }

        /// <summary>
        /// Shared save path for both creation methods. It writes defaults into the change row,
        /// saves the object, optionally starts the template workflow and journals the creation.
        /// </summary>
        private void CreateInternal(ChangeInfo info, SPSObject objChange)
        {
            FillCommonProperties(info, objChange);

            DataRow changeRow = objChange[_changeClassName];
            // Without a template the change still gets the dummy template id, so that
            // ExtractChangeTemplate below finds a template row.
            if (info.Template == Guid.Empty)
                info.Template = SVMCnst.Dummy_ChangeTemplateID;
            changeRow["ChangeTemplate"] = info.Template;
            // A type of -1 means not supplied. If the row then still holds no parsable type,
            // Normal is written.
            if (info.TypeOfChange != -1)
                changeRow["ChangeType"] = info.TypeOfChange;
            if (ConvertHelper.ParseInt(changeRow["ChangeType"], -1) == -1)
                changeRow["ChangeType"] = ChangeType.SVMChange_Normal;
            if (info.EntryBy != null)
                changeRow["EntryBy"] = info.EntryBy.Value;
            // If neither the caller nor earlier fills supplied an entry source, Recipient is used.
            if (ConvertHelper.ParseInt(changeRow["EntryBy"], -1) == -1)
                changeRow["EntryBy"] = IncidentEntry.Recipient;

            // This works out to: skip setting the owner for SSP new requests, for SSP creation, or
            // when the caller asked to skip it.
            if (!(info.ActivityAction != ActivityAction.SSPNewRequest && !info.SkipSettingOwner) || info.ActivityAction == ActivityAction.SSPCreate)
                SkipSettingOwner = true;

            // ObjectId must be set before the save and before StartChangeWorkflow, which reloads
            // the change by this id.
            ObjectId = objChange.ObjectID;
            OnCreate(objChange);
            FireModifyingDataObjectEvent(objChange);

            // The object must be stored before the workflow starts, because StartChangeWorkflow
            // loads it again and sets its state to Agreed.
            objChange.Update();

            ClassReaderResult changeTemplate = ExtractChangeTemplate(ConvertHelper.ParseGuid(changeRow["ChangeTemplate"]));

            // The workflow starts when the caller asks for it or when the template's
            // InitializeWorkflowsDirectly flag is set.
            if (info.StartWorkflowImmediately || InitializeWorkflowsDirectly(changeTemplate))
                StartChangeWorkflow(changeTemplate);

            // SSP new requests get no creation journal entry. All other actions journal the
            // description as comments.
            if (info.ActivityAction != ActivityAction.SSPNewRequest)
            {
                JournalEntry jEntry = new JournalEntry(ObjectId, SVMCnst.ChangeRequestTypeId, (int)info.ActivityAction)
                {
                    Comments = info.DescriptionHTML, Creator = GetTicketCreator(info)
                };
                Valnonex.BizLogic.Common.Journal.JournalManager.AddJournalEntry(jEntry);
            }
        }

        /// <summary>
        /// Copies the change-only fields of the public contract onto the change row and its
        /// references. Both Create and Update call it, so -1 and null values act as "leave
        /// unchanged".
        /// </summary>
        private static void FillSpecificChangeAttributes(ChangeTicketInfo info, SPSObject objChange)
        {
            DataRow changeRow = objChange[_changeClassName];
            if (info.TypeOfChange != -1)
                changeRow["ChangeType"] = info.TypeOfChange;
            if (ConvertHelper.ParseInt(changeRow["ChangeType"], -1) == -1)
                changeRow["ChangeType"] = ChangeType.SVMChange_Normal;

            if (info.Classification != -1)
                changeRow["ChangeClassification"] = info.Classification;
            if (info.EntryBy != -1)
                changeRow["EntryBy"] = info.EntryBy;

            // The rollback, cost, timeline and resources texts each go into a plain column and an
            // HTML column via SetHtmlTextAttribute.
            SetHtmlTextAttribute(info.KnownRisks, "KnownRisks", changeRow);
            SetHtmlTextAttribute(info.Counteractions, "Counteractions", changeRow);
            SetHtmlTextAttribute(info.RollbackStrategy, "RollbackStrategy", changeRow);
            SetHtmlTextAttribute(info.CostEstimation, "CostEstimation", changeRow);
            SetHtmlTextAttribute(info.Timeline, "Timeline", changeRow);
            SetHtmlTextAttribute(info.RequiredResources, "RequiredRessources", changeRow);

            // Incidents and problems are both added as child activities of the change.
            // GetAutoClosedTickets later finds them through the ParentActivities reference.
            FragmentRequestRelated relatedActivity = objChange.Related["SPSActivityClassBase", "ChildActivities"];
            
            if (info.RelatedIncidents != null && info.RelatedIncidents.Length > 0)
                foreach (Guid objectId in info.RelatedIncidents)
                    relatedActivity.AddRef(objectId);
            
            if (info.RelatedProblems != null && info.RelatedProblems.Length > 0)
                foreach (Guid objectId in info.RelatedProblems)
                    relatedActivity.AddRef(objectId);
            
            if (info.RelatedServices != null && info.RelatedServices.Length > 0)
            {
                // Services are only added here, never removed. Replacing the set happens in
                // AddToServiceAvailabilityCenter.
                var servicesRef = objChange.Related["SPSActivityClassBase", "Services"];
                foreach (Guid objectId in info.RelatedServices)
                    servicesRef.AddRef(objectId);
            }

            if (info.Reviewers != null && info.Reviewers.Length > 0)
            {
                var reviewersRef = objChange.Related[_changeClassName, "Reviewers"];
                foreach (Guid objectId in info.Reviewers)
                    reviewersRef.AddRef(objectId);
            }
        }

        /// <summary>
        /// Updates an existing change. A null info or empty id throws before anything is loaded.
        /// </summary>
        public void Update(UpdateChangeInfo info)
        {
            if (info == null)
                throw new ArgumentException("Update change info is not specified");
            if (info.Id == Guid.Empty)
                throw new ArgumentException("Change Object Id is not specified");

            SPSObject objChange = ObjectRequest.GetSPSObject(SVMCnst.ChangeRequestTypeId, info.Id);
            // As in Create, the template is applied before the explicit attributes, so the
            // caller's values take precedence.
            ActivityHelper.UpdateChangeByTemplate(objChange, info.Template);

            // A plain TaskInfo carries the common ticket fields for UpdateCommonProperties and for
            // finding the journal creator.
            TaskInfo taskInfo = new TaskInfo();
            Task.FillTaskInfoFromTicketBaseInfo(taskInfo, info);

            FillSpecificChangeAttributes(info, objChange);
            UpdateCommonProperties(taskInfo, info, objChange);

            UpdateTicket(objChange, info, GetTicketCreator(taskInfo));
        }

        /// <summary>
        /// Agrees the change under the given template, recalculates priority if the template
        /// changed, saves, then starts the template's workflow. The workflow id is journaled as a
        /// parameter of the Agree entry.
        /// </summary>
        public void Agree(AgreeChangeInfo agreeInfo)
        {
            if (agreeInfo.ChangeTemplateId == Guid.Empty)
                throw new ArgumentException("ID of Change Template is not defined");

            // Loads just the columns that template updates and priority recalculation read or
            // overwrite, plus Creator.
            ObjectRequest changeRequest = GetObjectRequestForOperation(
                new[] {_changeClassName, "ChangeTemplate"},
                new[] {_activityClassName, "Category"},
                new[] {_activityClassName, "Impact"},
                new[] {_activityClassName, "Urgency"},
                new[] {_activityClassName, "Recipient"},
                new[] {_activityClassName, "RecipientRole"},
                new[] {_activityClassName, "SLA"},
                new[] {_activityClassName, "Subject"},
                new[] {_activityClassName, "Description"},
                new[] {_activityClassName, "DescriptionHTML"},
                new[] {_activityClassName, "Priority"},
                new[] {_changeClassName, "ChangeType"},
                new[] {_changeClassName, "KnownRisks"},
                new[] {_changeClassName, "KnownRisksHTML"},
                new[] {_changeClassName, "Counteractions"},
                new[] {_changeClassName, "CounteractionsHTML"},
                new[] {_changeClassName, "RollBackStrategy"},
                new[] {_changeClassName, "RollBackStrategyHTML"},
                new[] {_changeClassName, "CostEstimation"},
                new[] {_changeClassName, "CostEstimationHTML"},
                new[] {_changeClassName, "RequiredRessources"},
                new[] {_changeClassName, "RequiredRessourcesHTML"},
                new[] {_changeClassName, "ChangeClassification"},
                new[] {_changeClassName, "TimeLine"},
                new[] {_changeClassName, "TimeLineHTML"},
                new[] { _activityClassName, "Creator" });
            changeRequest.Load();

            SPSObject objChange = changeRequest.SpsObject;
            // The previous template is kept to pass to UpdateChangeByTemplate and to tell whether
            // priority needs recalculating.
            Guid oldChangeTemplateId = ConvertHelper.ParseGuid(objChange[_changeClassName]["ChangeTemplate"]);

            objChange[_changeClassName]["ChangeTemplate"] = agreeInfo.ChangeTemplateId;
            object oldState = objChange[_commonClassName]["State"];
            objChange[_commonClassName]["State"] = ChangeState.SVMChange_Agreed;
            // The agreeing user becomes creator only when a current user is known.
            if (CurrentUser != Guid.Empty)
            {
                objChange[_activityClassName]["Creator"] = CurrentUser;
            }
            ActivityHelper.UpdateChangeByTemplate(objChange, agreeInfo.ChangeTemplateId, oldChangeTemplateId);

            // Example: switching templates may change impact or urgency, so priority is derived
            // again from the stored values. Keeping the same template leaves priority as saved.
            if (oldChangeTemplateId != agreeInfo.ChangeTemplateId)
            {
                int impact = ConvertHelper.ParseInt(objChange[_activityClassName]["Impact"]);
                int urgency = ConvertHelper.ParseInt(objChange[_activityClassName]["Urgency"]);
                objChange[_activityClassName]["Priority"] = GetPriorityFromImpactAndUrgency(impact, urgency);
            }

            // The agreement is saved before the workflow starts. If the start fails, the catch
            // block below undoes only the state.
            objChange.Update();

            Guid worlflowInstId;
            try
            {
                worlflowInstId = StartChangeWorkflow(agreeInfo.ChangeTemplateId);
            }
            catch
            {
                // On failure, only the State column is reloaded and reset, and only when the old
                // state was an int other than Agreed. The exception is then rethrown to the
                // caller.
                var current = FragmentRequest.GetSPSFragment(
                    SPSDataEngineSchemaReader.ClassGetIDFromName(_commonClassName),
                    (Guid)objChange[_commonClassName]["ID"], "State");

                if (oldState is int && (int) oldState != (int) ChangeState.SVMChange_Agreed)
                {
                    current["State"] = oldState;
                    current.Update();
                }
                
                throw;
            }


            // The entry's parameter refers to the template's workflow component, through the value
            // StartChangeWorkflow returns.
            JournalEntry jEntry = new JournalEntry(this.ObjectId, SVMCnst.ChangeRequestTypeId, (int)ActivityAction.Agree)
            {
                Creator = SpsPrincipal.Current.InteractivePrincipal.Identity.UserFragmentID,
            };
            jEntry.Parameters.Add(new JournalEntryDataObjectParameter("workflow", SPSDataEngineSchemaReader.ClassGetIDFromName("PLSLXamlComponentClassBase"), worlflowInstId));
            Valnonex.BizLogic.Common.Journal.JournalManager.AddJournalEntry(jEntry);
        }

        /// <summary>
        /// For changes created elsewhere, starts the template workflow only when the template's
        /// InitializeWorkflowsDirectly flag is set.
        /// </summary>
        public void HandleExternalChangeCreation(Guid changeTemplateId)
        {
            ClassReaderResult readerResult = ExtractChangeTemplate(changeTemplateId);

            if (InitializeWorkflowsDirectly(readerResult))
                StartChangeWorkflow(readerResult);
        }

        /// <summary>
        /// Publishes the change to the service availability center inside one transaction scope. It
        /// sets the title, the visibility flag, the dates and the status flags, adds a scheduled
        /// communication and journals the action. Complete is reached only when every step before
        /// it succeeds.
        /// </summary>
        public void AddToServiceAvailabilityCenter(AddToSacChangeInfo info)
        {
            using (var tr = new SPSTransactionScope())
            {
                SPSObject objChange = ObjectRequest.GetSPSObject(this.TypeId, ObjectId);
                var objActivityClassBase = objChange["SPSActivityClassBase"];
                var objChangeClass = objChange[_changeClassName];

                objActivityClassBase["CommunicationTitle"] = info.Summary;
                objActivityClassBase["VisibleInServiceAvailabilityCenter"] = 1;

                objChangeClass["StartDateChange"] = info.StartDateChange;
                objChangeClass["EndDateChange"] = info.EndDateChange;
                objChangeClass["SetServiceStatusOnChangeStart"] = info.SetServiceStatusOnChangeStart;
                objChangeClass["SetServiceStatusOnChangeEnd"] = info.SetServiceStatusOnChangeEnd;

                // When services are given, the Services references are made to match them exactly.
                // Example: existing {A,B} and requested {B,C} adds C and removes A. A null or
                // empty list leaves the services unchanged.
                if (info.AffectedServiceIDs?.Length > 0)
                {
                    var existingServices = ((FragmentRequestRelated)(objChange.Related["SPSActivityClassBase", "Services"])).GetRef().Cast<Guid>().ToArray();
                    var serviceToRemove = existingServices.Except(info.AffectedServiceIDs);
                    var servicesToAdd = info.AffectedServiceIDs.Except(existingServices);

                    foreach (var service in servicesToAdd)
                        objChange.AddRef("SPSActivityClassBase", "Services", service);

                    foreach (var rdef in serviceToRemove)
                        objChange.RemoveRef("SPSActivityClassBase", "Services", rdef);
                }

                // The communication message is copied from the change's current HTML description,
                // stamped with the UTC time and marked scheduled.
                DataRow objComm = objChange.CreateFragment(_communicationClassName);
                objComm["Message"] = objActivityClassBase["DescriptionHTML"];
                objComm["Status"] = CommunicationUpdateStatus.SAC_Scheduled;
                objComm["CreatedDate"] = DateTime.UtcNow;
                objChange.AddFragment(_communicationClassName, objComm);
                objChange.Update();

                // The services are read again after Update so that this flag covers the
                // synchronized set. Only rows of the service article type are marked.
                if (info.IncludeAffectedServiceInSac)
                {
                    var existingServices = ((FragmentRequestRelated) (objChange.Related["SPSActivityClassBase", "Services"])).GetRef().Cast<Guid>().ToArray();
                    new UpdateQueryCommand(
                        this._articleClassId,
                        "IncludeInServiceAvailabilityCenter",
                        "1 AS IncludeInServiceAvailabilityCenter",
                        AsqlHelper.BuildInCondition("ID", existingServices)
                        + " AND UsedInTypeSPSArticleTypeService IS NOT NULL")
                        .Execute();
                }

                // The title is also written by a direct update. Single quotes are doubled so that
                // a summary such as "it's down" stays inside the string literal.
                new UpdateQueryCommand(
                    SVMCnst.ActivityClassBaseId,
                    "CommunicationTitle",
                    String.Format("'{0}' AS CommunicationTitle", info.Summary.Replace("'", "''")),
                    String.Format("[Expression-ObjectID] = '{0}'", ObjectId))
                .Execute();

                JournalEntry jEntry = new JournalEntry(ObjectId, SVMCnst.ChangeRequestTypeId, (int)ActivityAction.AddToSac)
                { 
                    Creator = SpsPrincipal.Current.InteractivePrincipal.Identity.UserFragmentID 
                };
                Valnonex.BizLogic.Common.Journal.JournalManager.AddJournalEntry(jEntry);

                tr.Complete();
            }
        }

        /// <summary>
        /// Withdraws the change from the service availability center in one transaction scope. It
        /// clears the title and the visibility flag, turns off both service status flags, deletes
        /// this change's communication rows and journals the removal.
        /// </summary>
        public void RemoveFromServiceAvailabilityCenter(bool removeServiceFromSac)
        {
            using (var tr = new SPSTransactionScope())
            {
                new UpdateQueryCommand(
                    SVMCnst.ActivityClassBaseId,
                    "CommunicationTitle, VisibleInServiceAvailabilityCenter",
                    "NULL AS CommunicationTitle, 0 AS VisibleInServiceAvailabilityCenter",
                    $"[Expression-ObjectID] = '{this.ObjectId}'")
                .Execute();

                new UpdateQueryCommand(
                    SVMCnst.ChangeRequestClassId,
                    "SetServiceStatusOnChangeStart, SetServiceStatusOnChangeEnd",
                    "0 AS SetServiceStatusOnChangeStart, 0 AS SetServiceStatusOnChangeEnd",
                    $"[Expression-ObjectID] = '{this.ObjectId}'")
                .Execute();

                // Every communication row of this change is deleted, not only the latest one.
                DirectDbCommand.ExecuteNonQuery(
                    $"DELETE FROM {_communicationClassName} WHERE [Expression-ObjectID] = '{this.ObjectId}'");

                // If asked, the change's related services are also taken out of the center. When
                // the change has no services, no update is made.
                if (removeServiceFromSac)
                {
                    var objChange = ObjectRequest.GetSPSObject(TypeId, ObjectId);
                    if (objChange != null)
                    {
                        var existingServices = ((FragmentRequestRelated) (objChange.Related["SPSActivityClassBase", "Services"])).GetRef().Cast<Guid>().ToArray();
                        if (existingServices.Length > 0)
                        {
                            new UpdateQueryCommand(_articleClassId,
                                    "IncludeInServiceAvailabilityCenter",
                                    "0 AS IncludeInServiceAvailabilityCenter",
                                    AsqlHelper.BuildInCondition("ID", existingServices)
                                    + " AND UsedInTypeSPSArticleTypeService IS NOT NULL")
                                .Execute();
                        }

                    }
                }

                JournalEntry jEntry = new JournalEntry(ObjectId, SVMCnst.ChangeRequestTypeId, (int)ActivityAction.RemoveFromSac)
                {
                    Creator = SpsPrincipal.Current.InteractivePrincipal.Identity.UserFragmentID
                };
                Valnonex.BizLogic.Common.Journal.JournalManager.AddJournalEntry(jEntry);

                tr.Complete();
            }
        }

        /// <summary>
        /// Reads the template's InitializeWorkflowsDirectly flag, which CreateInternal and
        /// HandleExternalChangeCreation use to decide whether to start the workflow.
        /// </summary>
        private static bool InitializeWorkflowsDirectly(ClassReaderResult readerResult)
        {
            return Convert.ToBoolean(readerResult["InitializeWorkflowsDirectly"]);
        }

        /// <summary>
        /// Looks up the template by id, then starts its workflow, which makes this overload throw
        /// ArgumentException for unknown templates.
        /// </summary>
        private Guid StartChangeWorkflow(Guid changeTemplateId)
        {
            ClassReaderResult changeTemplate = ExtractChangeTemplate(changeTemplateId);
            return StartChangeWorkflow(changeTemplate);
        }

        /// <summary>
        /// Sets the change to Agreed and saves it, then starts the template's workflow with the
        /// change id as ChangeObjectId and a reference to the change. It returns the template's
        /// Workflow id, not a value from StartWorkflow.
        /// </summary>
        private Guid StartChangeWorkflow(ClassReaderResult changeTemplate)
        {
            string workflowName = changeTemplate["WorkflowName"].ToString();
            WorkflowFactoryAsync workflowFactory = new WorkflowFactoryAsync(workflowName);

            // An empty column list loads the change only so that its State can be set before the
            // workflow runs.
            ObjectRequest changeRequest = GetObjectRequestForOperation(new string[0][]);
            changeRequest.Load();
            SPSObject changeObject = changeRequest.SpsObject;
            changeObject[_commonClassName]["State"] = ChangeState.SVMChange_Agreed;
            changeObject.Update();

            // The workflow is started inside WorkflowSystemCultureContext, which is disposed once
            // StartWorkflow returns.
            using (new WorkflowSystemCultureContext())
            {
                ObjectReference changeObjectReference = new ObjectReference {
                    ObjectId = this.ObjectId, TypeId = this.TypeId, Type = ObjectReferenceType.SPS
                };

                workflowFactory.StartWorkflow(new WorkflowArgument[] {new WorkflowArgument("ChangeObjectId", ObjectId)},
                    new ObjectReference[] {changeObjectReference});
            }

            LogHelper.InfoFormat("CHM: Change (Object Id = {0}) was agreed and Workflow '{1}' has been started for Change processing", ObjectId, workflowName);
            return (Guid)changeTemplate["Workflow"];
        }

        /// <summary>
        /// Reads the id, the direct-start flag, the workflow reference and its component name from
        /// a change template.
        /// </summary>
        private static ClassReaderResult ExtractChangeTemplate(Guid changeTemplateId)
        {
            ClassReaderResult templateResult = ClassReader.GetValues(_changeTemplateClassName, changeTemplateId,
                "ID, InitializeWorkflowsDirectly, Workflow, Workflow.T(PLSLComponentClassBase).Name as WorkflowName");
            // A missing template yields no Guid ID and is reported as an ArgumentException naming
            // the requested id.
            if (!(templateResult["ID"] is Guid))
                throw new ArgumentException(string.Format("Change Template with Fragment Id = '{0}' not found", changeTemplateId));

            return templateResult;
        }
    }
}
