using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Reflection;
using Valnonex.BizLogic.Common.Journal;
using Valnonex.Common;
using Valnonex.Common.Html;
using Valnonex.Contracts.Platform.Journal;
using Valnonex.Contracts.ServiceManagement.DataContracts;
using Valnonex.Hosting.Contracts.DependencyResolver;
using Valnonex.Resources;
using Valnonex.ServiceRepository.Contracts.Components;
using talnerex.ServiceManager.BizLogic.Utility;
using talnerex.ServiceManager.Common.DataContracts;
using talnerex.SPS.Contracts.ServiceManager.DataContracts;
using talnerex.SPS.DatabaseFileStorage;
using talnerex.SPS.DataLayer;
using talnerex.SPS.DataLayer.Command;
using talnerex.SPS.DataLayer.DataReader;
using talnerex.SPS.Security;
using talnerex.SPS.Utility;
using ConvertHelper = Valnonex.Common.ConvertHelper;
using ObjectDescriptor = talnerex.SPS.Contracts.ServiceManager.DataContracts.ObjectDescriptor;
using TaskInfo = talnerex.SPS.Contracts.ServiceManager.DataContracts.TaskInfo;
using TemplateInfo = Valnonex.Contracts.ServiceManagement.DataContracts.TemplateInfo;

namespace talnerex.ServiceManager.BizLogic.Components
{
    /// <summary>
    /// The ticket life cycle of ActivityCommon: creating from an info (template, defaults, common
    /// properties), closing with the related tickets, pausing, reopening and the lookups these use.
    /// </summary>
    public abstract partial class ActivityCommon
    {
        #region Fields

        protected const string _activityClassName = SVMConst.CLASS_SPSActivityClassBase;
        protected const string _commonClassName = SVMConst.CLASS_SPSCommonClassBase;
        private const string _templateClassName = "SPSActivityTemplateClassBase";
        private const string _bookmarkColumn = "SUBQUERY(PLSLWorkflowBookmarkClassBase As WB, WB.ID, WB.ExternalObjectId = base.[Expression-ObjectID]) As BookmarkId";

        private static readonly ILog _logger = LogFactory.GetLog(typeof(ActivityCommon));

        #endregion

        #region Static lookups

        /// <summary>
        /// The ticket type of an activity type id; types that are no ticket give null.
        /// </summary>
        public static TicketType? GetTicketTypeFromTypeId(Guid typeId)
        {
            if (typeId == SVMConst.IncidentTypeId)
                return TicketType.Incident;
            if (typeId == SVMConst.ServiceRequestTypeId)
                return TicketType.ServiceRequest;
            if (typeId == SVMConst.ProblemTypeId)
                return TicketType.Problem;
            if (typeId == SVMConst.ChangeRequestTypeId)
                return TicketType.ChangeRequest;
            if (typeId == SVMConst.TaskTypeId)
                return TicketType.Task;
            if (typeId == SVMConst.TicketTypeId)
                return TicketType.Ticket;
            return null;
        }

        /// <summary>
        /// Priority from impact and urgency: the rounded-up mean of both, on their scale. A value
        /// that is not given (negative) leaves the other one; neither given gives -1.
        /// </summary>
        public static int GetPriorityFromImpactAndUrgency(int impact, int urgency)
        {
            if (impact < 0 || urgency < 0)
                return Math.Max(impact, urgency) < 0 ? -1 : Math.Max(impact, urgency);
            return (impact + urgency + 1) / 2;
        }

        /// <summary>
        /// The default responsible role of a category; Guid.Empty when it has none.
        /// </summary>
        public static Guid GetRoleFromCategory(Guid categoryId) =>
            ConvertHelper.ParseGuid(ClassReader.GetValue(SVMConst.CLASS_SPSScCategoryClassBase, categoryId, "DefaultRecipientRole"), Guid.Empty);

        /// <summary>
        /// The category and its responsible role; an empty category gives an empty info.
        /// </summary>
        protected static TemplateInfo GetCategoryInfo(Guid categoryId) =>
            new TemplateInfo
            {
                Category = categoryId,
                RecipientRole = categoryId == Guid.Empty ? Guid.Empty : GetRoleFromCategory(categoryId)
            };

        /// <summary>
        /// True when the HTML has no text: null, empty or only markup and white space.
        /// </summary>
        public static bool IsEmptyHtml(string html) =>
            string.IsNullOrEmpty(html) || string.IsNullOrWhiteSpace(HtmlConverter.ConvertHtmlToPlainText(html));

        protected static string GetPageString(string key) => GRM.GetString(typeof(ActivityCommon), key);

        /// <summary>
        /// Ends the pause of a ticket that is leaving the paused state: the time since the last
        /// pause entry of its journal is added to the paused minutes (and to the OLA's when it has
        /// one), the reminder is cleared and the escalation points move on by that time.
        /// </summary>
        public static void UnPauseTicket(SPSObject spsObject)
        {
            DataRow row = spsObject[SVMConst.CLASS_SPSActivityClassBase];
            DataTable pauses = FragmentRequestBase.SimpleLoad(SVMConst.JournalClassId, "CreatedDate",
                $"UsedInType = '{spsObject.ObjectID}' AND ActivityAction = {(int)ActivityAction.Pause} AND CreatedDate IS NOT NULL");
            DateTime? pausedSince = pauses.AsEnumerable().Select(r => r.Field<DateTime?>("CreatedDate")).Max();
            int minutes = pausedSince.HasValue ? (int)Math.Max(0, (DateTime.UtcNow - pausedSince.Value).TotalMinutes) : 0;

            SetIfColumn(row, SVMConst.PROP_ReminderDate, DBNull.Value);
            if (minutes == 0)
                return;

            AddMinutes(row, SVMConst.PROP_PausedMinutes, minutes);
            ShiftPoint(row, SVMConst.PROP_ReactionPoint, minutes);
            ShiftPoint(row, SVMConst.PROP_SolutionPoint, minutes);
            if (row.Table.Columns.Contains(SVMConst.PROP_OLA) && row[SVMConst.PROP_OLA] is Guid)
            {
                AddMinutes(row, SVMConst.PROP_OlaPausedMinutes, minutes);
                ShiftPoint(row, SVMConst.PROP_OlaReactionPoint, minutes);
                ShiftPoint(row, SVMConst.PROP_OlaSolutionPoint, minutes);
            }
        }

        private static void AddMinutes(DataRow row, string column, int minutes)
        {
            if (row.Table.Columns.Contains(column))
                row[column] = ConvertHelper.ParseInt(row[column], 0) + minutes;
        }

        private static void ShiftPoint(DataRow row, string column, int minutes)
        {
            if (row.Table.Columns.Contains(column) && row[column] is DateTime point)
                row[column] = point.AddMinutes(minutes);
        }

        private static void SetIfColumn(DataRow row, string column, object value)
        {
            if (row.Table.Columns.Contains(column))
                row[column] = value;
        }

        #endregion

        #region Loading

        /// <summary>
        /// Loads the activity with the given data and its solution fields; with
        /// <paramref name="withOperationData"/> also the data every operation needs (state, creator, ...).
        /// </summary>
        protected static SPSObject GetObjectWithSolutions(Guid typeId, Guid objectId, string[][] data, bool withOperationData)
        {
            string[][] solutionData =
            {
                new[] { SVMConst.CLASS_SPSCommonClassBase, SVMConst.PROP_State },
                new[] { SVMConst.CLASS_SPSActivityClassBase, SVMConst.PROP_Solution },
                new[] { SVMConst.CLASS_SPSActivityClassBase, SVMConst.PROP_SolutionHTML },
                new[] { SVMConst.CLASS_SPSActivityClassBase, SVMConst.PROP_ClosedDate },
                new[] { SVMConst.CLASS_SPSActivityClassBase, SVMConst.PROP_ErrorType }
            };
            string[][] all = MergeArrays(data, solutionData);
            ObjectRequest request = withOperationData
                ? GetObjectRequestForOperation(typeId, objectId, all)
                : DataHelper.GetObjectRequest(typeId, objectId, all);
            request.Load();
            return request.SpsObject;
        }

        /// <summary>
        /// The creator of the journal entry of a new ticket: the one given, else the current user.
        /// </summary>
        protected Guid GetTicketCreator(TaskInfo info) =>
            info != null && info.Creator != Guid.Empty ? info.Creator : CurrentUser;

        #endregion

        #region Templates and defaults

        /// <summary>
        /// Reads a template of the activity template class into <typeparamref name="T"/>. With a
        /// class name the template id is that class's fragment id, else that of the template class
        /// itself. Each extra field is read from the column named by its value (null: the field's
        /// own name) of that class and set to the property named by its key. An unknown template
        /// gives null.
        /// </summary>
        protected static T GetTemplateInfo<T>(Guid templateId, string className, IDictionary<string, string> extraFields) where T : TemplateInfo, new()
        {
            if (templateId == Guid.Empty)
                return null;

            string prefix = className == null ? string.Empty : $"T({className}).";
            var columns = new List<string>
            {
                "Name", "Summary", "DescriptionHTML", "SolutionHTML", "Category", "RecipientRole", "Recipient", "Priority"
            };
            if (extraFields != null)
                columns.AddRange(extraFields.Select(field => $"{prefix}{field.Value ?? field.Key} AS {field.Key}"));

            DataTable table = FragmentRequestBase.SimpleLoad(SPSDataEngineSchemaReader.ClassGetIDFromName(_templateClassName),
                string.Join(", ", columns), className == null ? $"ID = '{templateId}'" : $"{prefix}ID = '{templateId}'");
            if (table.Rows.Count == 0)
                return null;

            DataRow row = table.Rows[0];
            var result = new T
            {
                Name = row["Name"] as string,
                Summary = row["Summary"] as string,
                Description = row["DescriptionHTML"] as string,
                Solution = row["SolutionHTML"] as string,
                Category = ConvertHelper.ParseGuid(row["Category"], Guid.Empty),
                RecipientRole = ConvertHelper.ParseGuid(row["RecipientRole"], Guid.Empty),
                RecipientID = ConvertHelper.ParseGuid(row["Recipient"], Guid.Empty),
                Priority = ConvertHelper.ParseInt(row["Priority"], -1)
            };

            if (extraFields != null)
            {
                foreach (string field in extraFields.Keys)
                {
                    PropertyInfo property = typeof(T).GetProperty(field);
                    object value = row[field];
                    if (property == null || !property.CanWrite || value is DBNull)
                        continue;
                    Type target = Nullable.GetUnderlyingType(property.PropertyType) ?? property.PropertyType;
                    property.SetValue(result, target.IsInstanceOfType(value) ? value : Convert.ChangeType(value, target));
                }
            }

            return result;
        }

        /// <summary>
        /// Template values fill what the caller left open: texts and ids that are empty, a
        /// priority that is not given (negative).
        /// </summary>
        protected virtual void ApplyTemplate(TaskInfo info, TemplateInfo templateInfo)
        {
            if (string.IsNullOrEmpty(info.Subject))
                info.Subject = templateInfo.Summary;
            if (string.IsNullOrEmpty(info.DescriptionHTML) && !string.IsNullOrEmpty(templateInfo.Description))
                info.DescriptionHTML = templateInfo.Description;
            if (string.IsNullOrEmpty(info.SolutionHTML) && !string.IsNullOrEmpty(templateInfo.Solution))
                info.SolutionHTML = templateInfo.Solution;
            if (info.Category == Guid.Empty)
                info.Category = templateInfo.Category;
            if (info.ResponsibleRole == Guid.Empty)
                info.ResponsibleRole = templateInfo.RecipientRole;
            if (info.ResponsibleUser == Guid.Empty)
                info.ResponsibleUser = templateInfo.RecipientID;
            if (info.Priority < 0 && templateInfo.Priority >= 0)
                info.Priority = templateInfo.Priority;
        }

        /// <summary>
        /// Defaults of a new activity: the creation action, the default category of the type
        /// and the impact, urgency and priority the category gives for values not given (negative).
        /// State and priority without category default are left to the activity types.
        /// </summary>
        protected virtual void ApplyDefaultValues(TaskInfo info)
        {
            if (info.ActivityAction == ActivityAction.Unknown)
                info.ActivityAction = ActivityAction.Create;

            if (info.Category == Guid.Empty)
                info.Category = GetDefaultCategory(TypeId);

            if (info.Category != Guid.Empty && (info.Impact < 0 || info.Urgency < 0 || info.Priority < 0))
            {
                ClassReaderResult category = ClassReader.GetValues(SVMConst.CLASS_SPSScCategoryClassBase, info.Category,
                    "DefaultImpact, DefaultUrgency, DefaultPriority");
                if (info.Impact < 0)
                    info.Impact = ConvertHelper.ParseInt(category["DefaultImpact"], info.Impact);
                if (info.Urgency < 0)
                    info.Urgency = ConvertHelper.ParseInt(category["DefaultUrgency"], info.Urgency);
                if (info.Priority < 0)
                    info.Priority = ConvertHelper.ParseInt(category["DefaultPriority"], info.Priority);
            }
        }

        private static Guid GetDefaultCategory(Guid typeId)
        {
            var configuration = ServiceDeskConfiguration;
            if (typeId == SVMConst.IncidentTypeId)
                return configuration.DefaultCategoryIncidents;
            if (typeId == SVMConst.ServiceRequestTypeId)
                return configuration.DefaultCategoryServiceRequests;
            if (typeId == SVMConst.ProblemTypeId)
                return configuration.DefaultCategoryProblems;
            if (typeId == SVMConst.TaskTypeId)
                return configuration.DefaultCategoryTasks;
            if (typeId == SVMConst.ChangeRequestTypeId)
                return configuration.DefaultCategoryChanges;
            return typeId == SVMConst.TicketTypeId ? configuration.DefaultCategoryTickets : Guid.Empty;
        }

        private static Guid GetDefaultResponsibleRole(Guid typeId)
        {
            var configuration = ServiceDeskConfiguration;
            if (typeId == SVMConst.IncidentTypeId)
                return configuration.DefaultResponsibleRoleIncidents;
            if (typeId == SVMConst.ServiceRequestTypeId)
                return configuration.DefaultResponsibleRoleServiceRequests;
            if (typeId == SVMConst.ProblemTypeId)
                return configuration.DefaultResponsibleRoleProblems;
            if (typeId == SVMConst.TaskTypeId)
                return configuration.DefaultResponsibleRoleTasks;
            if (typeId == SVMConst.ChangeRequestTypeId)
                return configuration.DefaultResponsibleRoleChanges;
            return typeId == SVMConst.TicketTypeId ? configuration.DefaultResponsibleRoleTickets : Guid.Empty;
        }

        /// <summary>
        /// Fills a new activity from the info: the template's values, the defaults, then the common
        /// properties. Without a responsible role from the info, the role is worked out.
        /// </summary>
        protected void FillCommonProperties(TaskInfo info, SPSObject spsObject)
        {
            if (info.Template != Guid.Empty)
            {
                TemplateInfo templateInfo = GetTemplateInfo(info.Template);
                if (templateInfo != null)
                    ApplyTemplate(info, templateInfo);
            }

            ApplyDefaultValues(info);

            if (info.ResponsibleRole == Guid.Empty)
                info.RecalculateResponsibleRole = true;

            UpdateCommonProperties(info, null, spsObject);

            DataRow row = spsObject[SVMConst.CLASS_SPSActivityClassBase];
            SetIfColumn(row, "CloseOnTasksCompletion", info.CloseOnTasksCompletion);
            if (info.NewInformationReceived)
                row[SVMConst.PROP_NewInformationReceived] = 1;
        }

        /// <summary>
        /// Sets the responsible role from the first candidate found: queue, template, category,
        /// SLA, then the default role of the type. The role of the info itself is already set.
        /// </summary>
        protected void FillCommonPropertiesResponsibleRole(TaskInfo info, SPSObject spsObject, Guid category, Guid roleFromSla,
            Guid roleFromTemplate, Guid roleFromCategory, Guid roleFromQueue)
        {
            if (info.ResponsibleRole != Guid.Empty)
                return;

            Guid role = new[] { roleFromQueue, roleFromTemplate, roleFromCategory, roleFromSla, GetDefaultResponsibleRole(TypeId) }
                .FirstOrDefault(candidate => candidate != Guid.Empty);
            if (role != Guid.Empty)
                spsObject[SVMConst.CLASS_SPSActivityClassBase][SVMConst.PROP_RecipientRole] = role;
        }

        /// <summary>
        /// Sets the tightest SLA suitable for the ticket (type, priority, category, service, asset,
        /// initiator); none suitable leaves the SLA empty.
        /// </summary>
        protected void SetTightestSlaForTicket(SPSObject spsObject)
        {
            DataRow row = spsObject[SVMConst.CLASS_SPSActivityClassBase];
            TicketType? ticketType = GetTicketTypeFromTypeId(spsObject.TypeID);
            if (ticketType == null)
                return;

            DataTable incident = spsObject.ObjectDataSet.Tables["SPSActivityClassIncident"];
            var ticketInfo = new TicketInfo
            {
                TicketType = ticketType.Value,
                Priority = ConvertHelper.ParseInt(row[SVMConst.PROP_Priority], -1),
                Category = ConvertHelper.ParseGuid(row[SVMConst.PROP_Category], Guid.Empty),
                Service = ConvertHelper.ParseGuid(row[SVMConst.PROP_Service], Guid.Empty),
                Asset = incident != null && incident.Rows.Count > 0 && incident.Columns.Contains("Asset") ? ConvertHelper.ParseGuid(incident.Rows[0]["Asset"], Guid.Empty) : Guid.Empty,
                User = ConvertHelper.ParseGuid(row[SVMConst.PROP_Initiator], Guid.Empty),
                CreatedDate = row["CreatedDate"] is DateTime created ? created : DateTime.UtcNow
            };

            Guid tightest = ServiceLevelAgreement.GetSuitableSLAsForTicket(ticketInfo).TightestItem;
            row[SVMConst.PROP_SLA] = tightest == Guid.Empty ? (object)DBNull.Value : tightest;
        }

        #endregion

        #region Closing

        /// <summary>
        /// Closes the activity with the data of the close info.
        /// </summary>
        public void Close(TicketCloseInfo info) => CloseTicket(info);

        protected void CloseTicket(TicketCloseInfo info) => CloseTicket(info, null);

        /// <summary>
        /// Closes the activity: solution, reason, error type, category, notification flags; a
        /// journal entry; the workflow waiting on it is resumed unless DisableProceedWorkflow;
        /// then the tickets that close with it (GetAutoClosedTickets) are closed, with
        /// <paramref name="relatedTicketsClosingReason"/> as their reason when given. An activity
        /// that is already closed is left as it is.
        /// </summary>
        protected void CloseTicket(TicketCloseInfo info, int? relatedTicketsClosingReason)
        {
            if (info == null)
                throw new ArgumentNullException(nameof(info));

            string[][] data =
            {
                new[] { SVMConst.CLASS_SPSCommonClassBase, SVMConst.PROP_Reason },
                new[] { SVMConst.CLASS_SPSActivityClassBase, SVMConst.PROP_Recipient },
                new[] { SVMConst.CLASS_SPSActivityClassBase, SVMConst.PROP_ReminderDate },
                new[] { SVMConst.CLASS_SPSActivityClassBase, SVMConst.PROP_Category },
                new[] { SVMConst.CLASS_SPSActivityClassBase, SVMConst.PROP_NotifyResponsible },
                new[] { SVMConst.CLASS_SPSActivityClassBase, $"{SVMConst.PROP_NotifyAttachedUsersOnClose}, {SVMConst.PROP_NotifyInitiatorOnClose}" },
                new[] { SVMConst.CLASS_SPSActivityClassBase, _bookmarkColumn }
            };
            SPSObject o = GetObjectWithSolutions(TypeId, ObjectId, data, true);
            if (ConvertHelper.ParseInt(o[SVMConst.CLASS_SPSCommonClassBase][SVMConst.PROP_State], -1) == GetActionStateValue(ActivityAction.Close))
                return;

            string solutionHtml = !string.IsNullOrEmpty(info.SolutionHTML) ? info.SolutionHTML
                : !string.IsNullOrEmpty(info.SolutionText) ? HtmlConverter.ConvertPlainTextToHtml(info.SolutionText)
                : info.Comments;
            if (!string.IsNullOrEmpty(solutionHtml))
                solutionHtml = HtmlSanitizer.SanitizeHtml(solutionHtml);

            PrepareToClosing(o, new PrepareClosingInfo
            {
                Reason = info.ClosingReason,
                ErrorType = info.ErrorType,
                Solution = info.SolutionText,
                SolutionHtml = solutionHtml
            });

            DataRow row = o[SVMConst.CLASS_SPSActivityClassBase];
            if (info.TicketCategory != Guid.Empty)
                row[SVMConst.PROP_Category] = info.TicketCategory;
            if (info.NotifyResponsible.HasValue)
                row[SVMConst.PROP_NotifyResponsible] = info.NotifyResponsible.Value;
            bool? notifyUsers = SendMailToAttachedUsers ?? info.SendMailToUsers;
            if (notifyUsers.HasValue)
                row[SVMConst.PROP_NotifyAttachedUsersOnClose] = notifyUsers.Value;
            row[SVMConst.PROP_NotifyInitiatorOnClose] = SendMailToInitiator ?? info.SendMailToInitiator;

            FireModifyingDataObjectEvent(o);
            o.Update();

            var journalEntry = new JournalEntry(ObjectId, TypeId, info.ActivityAction != 0 ? info.ActivityAction : (int)ActivityAction.Close)
            {
                Creator = SpsPrincipal.Current.InteractivePrincipal.Identity.UserFragmentID,
                Comments = solutionHtml
            };
            JournalManager.AddJournalEntry(journalEntry);

            if (!info.DisableProceedWorkflow && row[_bookmarkColumnName] is Guid)
            {
                _logger.Debug("Resuming Workflow related to activity ID = {0}", ObjectId);
                ServiceLocator.Current.GetInstance<IWorkflowBookmark>().CloseObjectRelatedBookmarks(ObjectId, null);
            }

            foreach (ObjectDescriptor related in GetAutoClosedTickets(new ObjectDescriptor(ObjectId, TypeId)))
            {
                ActivityCommon ticket = GetRelatedTicketObject(related);
                if (ticket == null)
                    continue;

                TicketCloseInfo closeInfo = ticket.CreateSpecificCloseInfo();
                closeInfo.Id = ticket.ObjectId;
                closeInfo.ActivityAction = info.ActivityAction;
                closeInfo.Comments = info.Comments;
                closeInfo.ClosingReason = relatedTicketsClosingReason ?? info.ClosingReason;
                closeInfo.ErrorType = info.ErrorType;
                closeInfo.SolutionText = info.SolutionText;
                closeInfo.SolutionHTML = info.SolutionHTML;
                closeInfo.NotifyResponsible = SendMailToRelatedResponsibleUsersOnClose ?? info.NotifyResponsible;
                closeInfo.DisableProceedWorkflow = info.DisableProceedWorkflow;
                CloseRelatedTicket(ticket, closeInfo);
            }
        }

        private const string _bookmarkColumnName = "BookmarkId";

        /// <summary>
        /// Sets what every close writes: the closed state and date, the reason, the error type,
        /// the solution (plain and HTML kept in step) and clears the reminder; with ResetRecipient
        /// the current user becomes the recipient (the one who closed it).
        /// </summary>
        protected void PrepareToClosing(SPSObject spsObject, PrepareClosingInfo info)
        {
            DataRow row = spsObject[SVMConst.CLASS_SPSActivityClassBase];
            SetState(spsObject, GetActionStateValue(ActivityAction.Close));
            spsObject[SVMConst.CLASS_SPSCommonClassBase][SVMConst.PROP_Reason] = info.Reason;
            row[SVMConst.PROP_ClosedDate] = DateTime.UtcNow;
            SetIfColumn(row, SVMConst.PROP_ReminderDate, DBNull.Value);
            row[SVMConst.PROP_ErrorType] = info.ErrorType;
            if (info.ResetRecipient && CurrentUser != Guid.Empty)
                SetIfColumn(row, SVMConst.PROP_Recipient, CurrentUser);

            if (!string.IsNullOrEmpty(info.SolutionHtml))
            {
                row[SVMConst.PROP_SolutionHTML] = info.SolutionHtml;
                row[SVMConst.PROP_Solution] = !string.IsNullOrEmpty(info.Solution) ? info.Solution : HtmlConverter.ConvertHtmlToPlainText(info.SolutionHtml);
            }
            else if (!string.IsNullOrEmpty(info.Solution))
            {
                row[SVMConst.PROP_Solution] = info.Solution;
                row[SVMConst.PROP_SolutionHTML] = HtmlConverter.ConvertPlainTextToHtml(info.Solution);
            }
        }

        /// <summary>
        /// The business object of a ticket closed with this one; it sends mail to its users as
        /// this one does.
        /// </summary>
        protected virtual ActivityCommon GetRelatedTicketObject(ObjectDescriptor relatedTicket)
        {
            var ticket = ActivityFactory.GetTypedActivity(relatedTicket) as ActivityCommon;
            if (ticket != null)
                ticket.SendMailToAttachedUsers = SendMailToAttachedUsers;
            return ticket;
        }

        /// <summary>
        /// The open child incidents and service requests that close with the ticket: all of them
        /// when CloseRelatedIncidents is set, none when it is false, else those of a parent marked
        /// CloseRelatedIncidents.
        /// </summary>
        public virtual ObjectDescriptor[] GetAutoClosedTickets(ObjectDescriptor ticket)
        {
            if (CloseRelatedIncidents == false)
                return Array.Empty<ObjectDescriptor>();

            string where = string.Format("(UsedInTypeSPSActivityTypeServiceRequest IS NOT NULL OR UsedInTypeSPSActivityTypeIncident IS NOT NULL) AND ParentActivities.[Expression-ObjectID] = '{0}' AND T(SPSCommonClassBase).State <> {1}",
                ticket.ObjectID, (int)ActivityState.Closed);
            if (CloseRelatedIncidents == null)
                where += " AND ParentActivities.CloseRelatedIncidents = 1";

            return FragmentRequestBase.SimpleLoad(SVMConst.ActivityClassBaseId,
                    "[Expression-ObjectID] As ObjID, T(SPSCommonClassBase).TypeID As TypeID", where)
                .AsEnumerable()
                .Select(row => new ObjectDescriptor(row.Field<Guid>("ObjID"), row.Field<Guid>("TypeID")))
                .ToArray();
        }

        protected virtual void CloseRelatedTicket(ActivityCommon ticket, TicketCloseInfo closeInfo) => ticket.CloseTicket(closeInfo);

        /// <summary>
        /// The close info of the activity's type.
        /// </summary>
        protected virtual TicketCloseInfo CreateSpecificCloseInfo()
        {
            if (TypeId == SVMConst.IncidentTypeId || TypeId == SVMConst.ServiceRequestTypeId)
                return new IncidentCloseInfo();
            return TypeId == SVMConst.TaskTypeId ? new TaskCloseInfo() : new TicketCloseInfo();
        }

        /// <summary>
        /// Activates the tasks that wait (paused) on this activity, i.e. tasks linked to it as
        /// configuration item: they get <paramref name="state"/> and lose their reminder. Returns
        /// their object ids.
        /// </summary>
        protected Guid[] CreateNewTicketActivation(int state)
        {
            Guid[] waiting = FragmentRequestBase.SimpleLoad(SVMConst.ActivityClassBaseId, "[Expression-ObjectID] As ObjID",
                    $"UsedInTypeSPSActivityTypeBase IS NOT NULL AND ConfigurationItems.[Expression-ObjectID] = '{ObjectId}' AND T(SPSCommonClassBase).State = {(int)ActivityState.Paused}")
                .AsEnumerable()
                .Select(row => row.Field<Guid>("ObjID"))
                .ToArray();

            foreach (Guid taskId in waiting)
            {
                DataHelper.UpdateProperties(SVMConst.TaskTypeId, taskId, new object[]
                {
                    new object[] { SVMConst.CLASS_SPSCommonClassBase, SVMConst.PROP_State, state },
                    new object[] { SVMConst.CLASS_SPSActivityClassBase, SVMConst.PROP_ReminderDate, DBNull.Value }
                });
            }

            return waiting;
        }

        #endregion

        #region Pausing and reopening

        /// <summary>
        /// Pauses the activity until the reminder date, with a solution and reason; a parent
        /// given links it as merged into that parent. Writes a pause journal entry with the
        /// parameters given.
        /// </summary>
        internal void Pause(DateTime reminderDate, string solution, string solutionHtml, int reason, bool visibleInPortal,
            Guid parentActivityId, JournalEntryParameterCollection journalParams)
        {
            SPSObject o = ObjectBroker.GetObject(TypeId, ObjectId);
            if (ConvertHelper.ParseInt(o[SVMConst.CLASS_SPSCommonClassBase][SVMConst.PROP_State], -1) == GetActionStateValue(ActivityAction.Close))
                return;

            DataRow row = o[SVMConst.CLASS_SPSActivityClassBase];
            o[SVMConst.CLASS_SPSCommonClassBase][SVMConst.PROP_State] = GetActionStateValue(ActivityAction.Pause);
            o[SVMConst.CLASS_SPSCommonClassBase][SVMConst.PROP_Reason] = reason;
            row[SVMConst.PROP_ReminderDate] = reminderDate;
            if (!string.IsNullOrEmpty(solutionHtml))
                row[SVMConst.PROP_SolutionHTML] = solutionHtml;
            if (!string.IsNullOrEmpty(solution))
                row[SVMConst.PROP_Solution] = solution;

            if (parentActivityId != Guid.Empty && (TypeId == SVMConst.IncidentTypeId || TypeId == SVMConst.ServiceRequestTypeId))
                o["SPSActivityClassIncident"]["ParentMergedIncident"] = parentActivityId;
            if (parentActivityId != Guid.Empty && TypeId == SVMConst.ProblemTypeId)
                row["ParentMergedProblem"] = parentActivityId;

            FireModifyingDataObjectEvent(o);
            o.Update();

            var journal = new JournalEntry(ObjectId, TypeId, (int)ActivityAction.Pause)
            {
                Creator = SpsPrincipal.Current.InteractivePrincipal.Identity.UserFragmentID,
                Comments = solutionHtml,
                VisibleInPortal = visibleInPortal
            };
            if (journalParams != null)
            {
                foreach (var parameter in journalParams)
                    journal.Parameters.Add(parameter);
            }
            JournalManager.AddJournalEntry(journal);
        }

        /// <summary>
        /// Reopens the activity: the reopen state, no close reason and date, and a journal entry
        /// with the reasons (HTML, else the plain text as HTML).
        /// </summary>
        public void Reopen(string reasons, string reasonsHtml)
        {
            ObjectRequest request = GetObjectRequestForOperation(
                new[] { SVMConst.CLASS_SPSCommonClassBase, SVMConst.PROP_Reason },
                new[] { SVMConst.CLASS_SPSActivityClassBase, SVMConst.PROP_ClosedDate });
            request.Load();
            SPSObject o = request.SpsObject;

            SetState(o, GetActionStateValue(ActivityAction.Reopen));
            o[SVMConst.CLASS_SPSCommonClassBase][SVMConst.PROP_Reason] = DBNull.Value;
            o[SVMConst.CLASS_SPSActivityClassBase][SVMConst.PROP_ClosedDate] = DBNull.Value;
            FireModifyingDataObjectEvent(o);
            o.Update();

            JournalManager.AddJournalEntry(new JournalEntry(ObjectId, TypeId, (int)ActivityAction.Reopen)
            {
                Creator = SpsPrincipal.Current.InteractivePrincipal.Identity.UserFragmentID,
                Comments = !string.IsNullOrEmpty(reasonsHtml) ? reasonsHtml : HtmlConverter.ConvertPlainTextToHtml(reasons)
            });
        }

        #endregion

        #region Related tickets

        /// <summary>
        /// The type name of an activity type id (e.g. SPSActivityTypeIncident).
        /// </summary>
        public static string GetTicketTypeNameFromTypeId(Guid typeId) => SPSDataEngineSchemaReader.TypeGetNameFromID(typeId);

        /// <summary>
        /// Links the tickets (object ids) to this one as its child activities; tickets already
        /// linked and the ticket itself are left out.
        /// </summary>
        public void AttachRelatedTickets(Guid[] relatedTicketIds)
        {
            SPSObject o = ObjectRequest.GetSPSObject(TypeId, ObjectId);
            FragmentRequestRelated children = o.Related[SVMConst.CLASS_SPSActivityClassBase, "ChildActivities"];
            var current = children.GetRef();
            DataTable related = FragmentRequestBase.SimpleLoad(SVMConst.ActivityClassBaseId, "ID",
                DALHelper.BuildInCondition("[Expression-ObjectID]", relatedTicketIds.Where(id => id != ObjectId)));
            foreach (Guid id in related.AsEnumerable().Select(row => row.Field<Guid>("ID")))
            {
                if (!current.Contains(id))
                    children.AddRef(id);
            }
            FireModifyingDataObjectEvent(o);
            o.Update();
        }

        #endregion

        #region Time tracking

        /// <summary>
        /// Books working time on the activity as a time tracking record of it.
        /// </summary>
        public void TrackTime(TrackTimeInfo info)
        {
            const string timeTrackingClass = "SPSActivityClassTimeTracking";
            SPSObject o = ObjectBroker.GetObject(TypeId, ObjectId);
            DataRow record = o.CreateFragment(timeTrackingClass);
            record["Minutes"] = info.Minutes;
            record["Description"] = (object)info.Description ?? DBNull.Value;
            record["ActivityType"] = info.ActivityType;
            record["Begin"] = info.Begin;
            record["End"] = info.End;
            o.AddFragment(timeTrackingClass, record);
            o.Update();
        }

        #endregion

        #region Merging

        /// <summary>
        /// Copies the attachment files of the merged tickets to this ticket's folder.
        /// </summary>
        private void MigrateAttachments(Guid targetId, IEnumerable<Guid> mergedIds)
        {
            var fileIds = new List<Guid>();
            foreach (Guid mergedId in mergedIds)
            {
                DirectDbCommand.ExecuteReader(
                    command =>
                    {
                        command.CommandText = "SELECT UniqueFileId FROM DWPFileInfo WHERE ObjectId = @objectId";
                        var parameter = command.CreateParameter();
                        parameter.ParameterName = "@objectId";
                        parameter.Value = mergedId;
                        command.Parameters.Add(parameter);
                    },
                    reader => fileIds.Add(ConvertHelper.ParseGuid(reader["UniqueFileId"].ToString())));
            }

            if (fileIds.Count > 0)
                new StorageService().CopyFiles(fileIds, StorageService.GetFolderName(TypeId, targetId));
        }

        #endregion
    }
}
