/*
 * Implements the incident service. Each write operation validates its request object, turns
 * comment, reason, description or solution text into a plain-text and HTML pair, and hands the
 * work to an activity wrapper (ActivityIncident, ActivityTicket, ActivityServiceRequest) or to
 * CommonActivityService or IncidentService. Read operations build query-language select lists and
 * where clauses as strings, load them through FragmentRequestBase, and map each DataRow into a
 * contract object with a fallback value per column. The class keeps no instance state. The only
 * shared data are three type-name constants, which GetGenericTicketActivity,
 * AddTransmutationJournalEntry and the transmutation Update switch on to pick a class, a journal
 * action or configuration defaults.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Threading;
using Valnonex.BizLogic.Common.Journal;
using Valnonex.Common;
using Valnonex.Common.Html;
using Valnonex.Contracts.Platform;
using Valnonex.Contracts.Platform.Journal;
using Valnonex.Contracts.ServiceManagement;
using Valnonex.Contracts.ServiceManagement.DataContracts;
using Valnonex.Contracts.ServiceManagement.ServiceContracts;
using Valnonex.Hosting.Contracts;
using Valnonex.Resources;
using Valnonex.ServiceManager.Contracts.ServiceContracts;
using talnerex.ServiceManager.BizLogic.Services;
using talnerex.ServiceManager.Common;
using talnerex.ServiceManager.Common.DataContracts;
using talnerex.SPS.Config;
using talnerex.SPS.Contracts.ServiceManager.DataContracts;
using talnerex.SPS.DataLayer;
using talnerex.SPS.DataLayer.Schema.Internal;
using talnerex.SPS.Security;
using talnerex.SPS.Utility.GlobalConfiguration;
using Enumerable = System.Linq.Enumerable;
using HtmlSanitizer = talnerex.SPS.Utility.HtmlSanitizer;

namespace talnerex.ServiceManager.BizLogic.Components
{
    /// <summary>
    /// Holds no fields besides constants, so every call builds its own activity or service objects
    /// and no call depends on an earlier one.
    /// </summary>
    public class Incident : IIncidentService
    {
        /// <summary>
        /// These names are matched by exact, case-sensitive string comparison in the switches
        /// below, so a caller's type name must match one of them character for character to reach
        /// its branch.
        /// </summary>
        private const string _ticketTypeName = "SPSActivityTypeTicket";
        private const string _incidentTypeName = "SPSActivityTypeIncident";
        private const string _serviceRequestTypeName = "SPSActivityTypeServiceRequest";

        #region IIncidentService Members

        /// <summary>
        /// Closes one incident. A null request throws ArgumentNullException and an empty Id throws
        /// ArgumentException. Otherwise the close options are copied into an IncidentCloseInfo, the
        /// solution text is split into plain and HTML forms, and the close is delegated to an
        /// ActivityIncident built for the Id.
        /// </summary>
        public void Close(CloseIncidentInfo info)
        {
            if (info == null)
            {
                throw new ArgumentNullException("info");
            }
            if (info.Id == Guid.Empty)
            {
                throw new ArgumentException("Object ID of Incident is not defined");
            }
            // Most options copy across under the same name; Reason becomes ClosingReason and
            // CategoryId becomes TicketCategory.
            var incidentInfo = new IncidentCloseInfo
            {
                ActivityAction = info.ActivityAction,
                AffectedAsset = info.AffectedAsset,
                AffectedService = info.AffectedService,
                AssetsAvailability = info.AssetsAvailability,
                ServicesAvailability = info.ServicesAvailability,
                CloseRelatedIncidents = info.CloseRelatedIncidents,
                ClosingReason = info.Reason,
                DisableProceedWorkflow = info.DisableProceedWorkflow,
                ErrorType = info.ErrorType,
                InformFurtherUsers = info.InformFurtherUsers,
                NotifyResponsible = info.NotifyResponsible,
                RetireAnnouncement = info.RetireAnnouncement,
                SendMailToInitiator = info.SendMailToInitiator,
                SendMailToRelatedResponsibleUsers = info.SendMailToRelatedResponsibleUsers,
                SendMailToUsers = info.SendMailToUsers,
                TicketCategory = info.CategoryId,
                CausedByTickets = info.CausedByTickets,
            };
            // Comments may arrive as HTML or as plain text. IsHtml decides which form is kept as
            // given and which is derived by conversion, so both SolutionText and SolutionHTML are
            // filled. Example: the plain input "Restarted spooler" is stored as is in
            // SolutionText, and its converted HTML goes to SolutionHTML.
            var useHtmlEditor = HtmlConverter.IsHtml(info.Comments);
            incidentInfo.SolutionText = useHtmlEditor ? HtmlConverter.ConvertHtmlToPlainText(info.Comments) : info.Comments;
            incidentInfo.SolutionHTML = useHtmlEditor ? info.Comments : HtmlConverter.ConvertPlainTextToHtml(info.Comments);
            // Some mail and related-ticket flags are set on both the info object and the activity,
            // because Close reads from both; SendMailToUsers is exposed here as
            // SendMailToAttachedUsers.
            var activity = new ActivityIncident(info.Id)
            {
                SendMailToAttachedUsers = info.SendMailToUsers,
                SendMailToInitiator = info.SendMailToInitiator,
                CloseRelatedIncidents = info.CloseRelatedIncidents,
                InformFurtherUsers = info.InformFurtherUsers,
                CausedByTickets = info.CausedByTickets,
            };
            activity.Close(incidentInfo);
        }

        /// <summary>
        /// Creates an incident and returns its object ID. Only a null request is rejected. The
        /// activity is constructed without an ID, and ObjectId is read after CreateIncident has
        /// run, so the returned value is the one the activity holds once creation completes.
        /// </summary>
        public Guid Create(IncidentTicketInfo info)
        {
            if (info == null)
            {
                throw new ArgumentNullException("info");
            }
            var incidentBase = new ActivityIncident();
            var incidentInfo = new IncidentInfo
            {
                ActivityAction = info.CreateFromSSP ? ActivityAction.CreateFromSSP : ActivityAction.Create,
                ObjectID = info.Id,
                Subject = info.Subject,
            };
            // Description and solution are classified separately: one may be HTML while the other
            // is plain text, and each gets its own conversion.
            var useHtmlEditor = HtmlConverter.IsHtml(info.Description);
            incidentInfo.Description = useHtmlEditor ? HtmlConverter.ConvertHtmlToPlainText(info.Description) : info.Description;
            incidentInfo.DescriptionHTML = useHtmlEditor ? info.Description : HtmlConverter.ConvertPlainTextToHtml(info.Description);
            incidentInfo.Category = info.Category;
            incidentInfo.Template = info.Template;
            incidentInfo.Asset = info.ComputerId;
            incidentInfo.User = info.User;
            incidentInfo.RelatedUsers = info.RelatedUsers;
            incidentInfo.Impact = info.Impact;
            incidentInfo.Urgency = info.Urgency;
            incidentInfo.Priority = info.Priority;
            // Nullable inputs are flattened: a missing Service or SLA becomes Guid.Empty and a
            // missing Deadline becomes DateTime.MinValue, so downstream code sees default values
            // instead of null.
            incidentInfo.Service = info.Service.GetValueOrDefault();
            // useHtmlEditor is reused here, but IsHtml is evaluated again for Solution, so the
            // result of the description check does not carry over.
            useHtmlEditor = HtmlConverter.IsHtml(info.Solution);
            incidentInfo.Solution = useHtmlEditor ? HtmlConverter.ConvertHtmlToPlainText(info.Solution) : info.Solution;
            incidentInfo.SolutionHTML = useHtmlEditor ? info.Solution : HtmlConverter.ConvertPlainTextToHtml(info.Solution);
            incidentInfo.NewInformationReceived = info.NewInformationReceived;
            incidentInfo.Creator = info.Creator;
            incidentInfo.Deadline = info.Deadline.GetValueOrDefault();
            // EntryBy is cast to a nullable IncidentEntry, so an absent value stays null instead
            // of mapping to an enum member.
            incidentInfo.EntryBy = (IncidentEntry?)info.EntryBy;
            incidentInfo.NotificationMode = info.NotificationMode;
            incidentInfo.NotifyResponsible = info.NotifyResponsible;
            incidentInfo.RelatedAssets = info.RelatedAssets;
            incidentInfo.RelatedTasks = info.RelatedTasks;
            incidentInfo.SLA = info.SLA.GetValueOrDefault();
            incidentInfo.ResponsibleUser = info.ResponsibleUser;
            incidentInfo.ResponsibleRole = info.ResponsibleRole;
            incidentInfo.TaskType = info.TaskType;
            incidentInfo.CloseOnTasksCompletion = info.CloseOnTasksCompletion;
            incidentInfo.AffectedAsset = info.AffectedAsset;
            incidentInfo.AffectedService = info.AffectedService;
            incidentInfo.UserReachableAt = info.UserReachableAt;
            // Creation from the self-service path skips setting the owner; every other creation
            // lets CreateIncident set it.
            incidentInfo.SkipSettingOwner = info.CreateFromSSP;
            incidentBase.CreateIncident(incidentInfo);
            return incidentBase.ObjectId;
        }

        /// <summary>
        /// Rates a ticket of any of the three known kinds. After the null and empty-Id checks, the
        /// entity type picks the activity class (blank means incident), and the rate is converted
        /// to int before it is passed on with the comment.
        /// </summary>
        public void Rate(RatingInfo info)
        {
            if (info == null)
            {
                throw new ArgumentNullException("info");
            }
            if (info.Id == Guid.Empty)
            {
                throw new ArgumentException("Object ID of Incident is not defined");
            }
            var ticket = GetGenericTicketActivity(info.Id, info.EntityType);
            ticket.Rate((int)info.Rate, info.Comments);
        }

        /// <summary>
        /// Reopens one or more tickets with a shared reason. A null request, a null ID list and an
        /// empty ID list all throw the same ArgumentException, so null does not produce
        /// ArgumentNullException here.
        /// </summary>
        public void Reopen(ReopenTicketCommonInfo info)
        {
            if (info?.ObjectIds == null || info.ObjectIds.Length == 0)
            {
                throw new ArgumentException("Incident object ids are not defined");
            }

            // The reason is converted once, outside the loop, and the same plain and HTML strings
            // are used for every ticket.
            var useHtmlEditor = HtmlConverter.IsHtml(info.Reason);
            string reasonText = useHtmlEditor ? HtmlConverter.ConvertHtmlToPlainText(info.Reason) : info.Reason;
            string reasonHtml = useHtmlEditor ? info.Reason : HtmlConverter.ConvertPlainTextToHtml(info.Reason);
            // Select is lazy, so each activity is created inside the foreach. All IDs share one
            // EntityType, so an unknown type throws on the first element, before any ticket is
            // reopened.
            var ticketActivities = info.ObjectIds.Select(objectId => GetGenericTicketActivity(objectId, info.EntityType));

            foreach (var ticketActivity in ticketActivities)
            {
                // Only the HTML form is sanitized; the plain text is passed as it is. Tickets are
                // reopened one after another, so an exception partway leaves the earlier tickets
                // reopened.
                ticketActivity.Reopen(reasonText, HtmlSanitizer.SanitizeHtml(reasonHtml));
            }
        }

        /// <summary>
        /// Withdraws a ticket, and only the ticket's initiator may do so. The checks run in order:
        /// null request, empty ID, entity type, then initiator.
        /// </summary>
        public void Withdraw(WithdrawInfo info)
        {
            if (info == null)
            {
                throw new ArgumentNullException("info");
            }
            var id = info.ObjectId;
            if (id == Guid.Empty)
            {
                throw new ArgumentException("Object ID of Incident is not defined");
            }
            // The activity is resolved before the permission check, so an unknown entity type
            // fails with ArgumentException before the initiator is loaded.
            var ticket = GetGenericTicketActivity(id, info.EntityType);

            // Loads the Initiator column of the base activity class for this object ID and takes
            // the first row. First throws InvalidOperationException when no row matches. A null
            // initiator yields a null Guid?, which never equals the current user's ID, so the
            // check below rejects it.
            var initiator = Enumerable.First(Enumerable.Select(Enumerable.Cast<DataRow>(FragmentRequestBase.SimpleLoad(
                SPSDataEngineSchemaReader.ClassGetIDFromName("SPSActivityClassBase"),
                "Initiator",
                string.Format("[Expression-ObjectID] = '{0}'", id)).Rows),
                (Func<DataRow, Guid?>)(row => row.Field<Guid?>("Initiator"))));
            // The comparison uses the interactive principal's user ID, so the signed-in user must
            // be the initiator; any other user gets a ServiceManagerException.
            if (initiator != SpsPrincipal.Current.InteractivePrincipal.Identity.UserFragmentID)
            {
                throw new ServiceManagerException("Operation is not allowed for current user", (Exception)null);
            }

            var useHtmlEditor = HtmlConverter.IsHtml(info.Reason);
            string reasonText = useHtmlEditor ? HtmlConverter.ConvertHtmlToPlainText(info.Reason) : info.Reason;
            string reasonHtml = useHtmlEditor ? info.Reason : HtmlConverter.ConvertPlainTextToHtml(info.Reason);
            // The portal-visibility flag goes with the sanitized HTML reason, so the withdraw
            // journal entry is shown in the portal only when the caller asks for it.
            ticket.Withdraw(reasonText, HtmlSanitizer.SanitizeHtml(reasonHtml), info.JournalEntryVisibleInPortal);
        }

        /// <summary>
        /// Changes the type of each listed ticket from SourceTypeName to TargetTypeName and writes
        /// a journal entry per ticket. Tickets are handled one at a time, so a failure partway
        /// leaves the earlier ones transmuted and journaled.
        /// </summary>
        public void Transmute(TransmutationInfo info)
        {
            if (info?.ObjectIds != null && info.ObjectIds.Length > 0)
            {
                foreach (var objectId in info.ObjectIds)
                {
                    // The source type name chooses the wrapper class that performs the
                    // transmutation; a blank name means incident and an unknown name throws
                    // ArgumentException.
                    var sourceTypeActivity = GetGenericTicketActivity(objectId, info.SourceTypeName);
                    sourceTypeActivity.Transmute(info.TargetTypeName, info.RaiseCoRuTypeInsertEvent);

                    // A second wrapper is built under the target type name, so the journal entry
                    // is recorded with that activity's ObjectId and TypeId.
                    var targetTypeActivity = GetGenericTicketActivity(objectId, info.TargetTypeName);
                    AddTransmutationJournalEntry(targetTypeActivity, info.SourceTypeName, info.TargetTypeName);
                }
            }
            else
            {
                throw new ArgumentException("Object ID is not defined");
            }
        }

        /// <summary>
        /// Picks the journal action from the source type and writes one entry for the transmuted
        /// ticket. Incident and service-request sources have their own actions, a plain ticket
        /// source splits by target, and any other source uses the generic action, which also
        /// records both type display names as parameters.
        /// </summary>
        private static void AddTransmutationJournalEntry(ActivityBase activity, string sourceTypeName, string targetTypeName)
        {
            ActivityAction activityAction;
            switch (sourceTypeName)
            {
                case _incidentTypeName:
                    activityAction = ActivityAction.IncidentTransmutationInvolvedParty;
                    break;
                case _serviceRequestTypeName:
                    activityAction = ActivityAction.ServiceRequestTransmutationInvolvedParty;
                    break;
                case _ticketTypeName:
                    // Only an exact incident target gives the incident variant; any other target
                    // name gives the service-request variant. Example: source
                    // SPSActivityTypeTicket with target SPSActivityTypeServiceRequest gives
                    // TicketTransmutationSourceTypeServiceRequest.
                    activityAction = targetTypeName == _incidentTypeName ? ActivityAction.TicketTransmutationSourceTypeIncident : ActivityAction.TicketTransmutationSourceTypeServiceRequest;
                    break;
                default:
                    activityAction = ActivityAction.GenericTransmutationInvolvedParty;
                    break;
            }

            // The entry's creator is the interactive principal's user, which is the same identity
            // Withdraw checks.
            var journalEntry = new JournalEntry(activity.ObjectId, activity.TypeId, (int)activityAction)
            {
                Creator = SpsPrincipal.Current.InteractivePrincipal.Identity.UserFragmentID
            };

            // Only the generic action carries parameters, because the specific actions already
            // identify both types. The parameters hold display names in the current culture, not
            // the internal type names.
            if (activityAction == ActivityAction.GenericTransmutationInvolvedParty)
            {
                // Both type names are looked up in the schema's ObjectTypes; the display names
                // read from them are the values stored under the parameter keys sourceTypeName and
                // targetTypeName.
                var sourceType = SPSDataEngineSchemaReader.ObjectTypes[sourceTypeName] as BasicSchemaPublicClass;
                var sourceTypeDisplayName = sourceType.CurrentCultureDisplayName;
                var targetType = SPSDataEngineSchemaReader.ObjectTypes[targetTypeName] as BasicSchemaPublicClass;
                var targetTypeDisplayName = targetType.CurrentCultureDisplayName;

                journalEntry.Parameters.Add(new JournalEntryParameter("sourceTypeName", sourceTypeDisplayName));
                journalEntry.Parameters.Add(new JournalEntryParameter("targetTypeName", targetTypeDisplayName));
            }

            JournalManager.AddJournalEntry(journalEntry);
        }

        /// <summary>
        /// Maps an entity type name to the matching activity wrapper for an existing object.
        /// Examples: null or "  " gives ActivityIncident, SPSActivityTypeTicket gives
        /// ActivityTicket, and any other unlisted name throws ArgumentException("Unknown Ticket
        /// Type").
        /// </summary>
        private static ActivityTicketCommon GetGenericTicketActivity(Guid objectId, string entityType)
        {
            // default empty value should be 'Incident' in the current implementation
            if (string.IsNullOrWhiteSpace(entityType))
            {
                entityType = _incidentTypeName;
            }

            switch (entityType)
            {
                case _incidentTypeName:
                    return new ActivityIncident(objectId);

                case _ticketTypeName:
                    return new ActivityTicket(objectId);

                case _serviceRequestTypeName:
                    return new ActivityServiceRequest(objectId);

                default:
                    throw new ArgumentException("Unknown Ticket Type");
            }
        }

        /// <summary>
        /// Adds a journal comment, always through ActivityIncident whatever kind the object is.
        /// Files are attached through one parameter named attachments. A null FileIds collection
        /// sends no parameters at all (null is passed), while an empty collection still sends the
        /// parameter with an empty array.
        /// </summary>
        public void AddComment(CommentInfo commentInfo)
        {
            if (commentInfo == null)
            {
                throw new ArgumentNullException("commentInfo");
            }
            if (commentInfo.ObjectId == Guid.Empty)
            {
                throw new ArgumentException("Object ID of Incident is not defined");
            }

            List<JournalEntryParameterBase> jeps = null;

            if (commentInfo.FileIds != null)
            {
                jeps = new List<JournalEntryParameterBase>(1)
                {
                    new JournalEntryAttachmentParameter("attachments", commentInfo.FileIds.ToArray())
                };
            }

            var incidentBase = new ActivityIncident(commentInfo.ObjectId);
            // Unlike the other write methods, the comment is passed as received, with no
            // plain-text or HTML conversion.
            incidentBase.AddComment(commentInfo.Comment, commentInfo.JournalEntryVisibleInPortal, jeps?.ToArray());
        }

        /// <summary>
        /// Accepts several activities of one type. AcceptActivities takes parallel arrays, so a
        /// type array of the same length is filled with the single TypeId. Example: three object
        /// IDs with TypeId T give [T, T, T].
        /// </summary>
        public void Accept(AcceptIncidentsInfo acceptInfo)
        {
            if (acceptInfo?.ObjectIds == null || acceptInfo.ObjectIds.Length == 0)
            {
                throw new ArgumentException("Incident object ids are not defined");
            }
            var typeIds = new Guid[acceptInfo.ObjectIds.Length];
            for (var i = 0; i < acceptInfo.ObjectIds.Length; i++)
            {
                typeIds[i] = acceptInfo.TypeId;
            }
            CommonActivityService service = new CommonActivityService();
            service.AcceptActivities(typeIds, acceptInfo.ObjectIds);
        }

        /// <summary>
        /// Opens several activities of one type for editing, building the same parallel type array
        /// as Accept before calling EditActivities.
        /// </summary>
        public void Edit(EditIncidentsInfo editInfo)
        {
            if (editInfo?.ObjectIds == null || editInfo.ObjectIds.Length == 0)
            {
                throw new ArgumentException("Incident object ids are not defined");
            }
            var typeIds = new Guid[editInfo.ObjectIds.Length];
            for (var i = 0; i < editInfo.ObjectIds.Length; i++)
            {
                typeIds[i] = editInfo.TypeId;
            }
            CommonActivityService service = new CommonActivityService();
            service.EditActivities(typeIds, editInfo.ObjectIds);
        }

        /// <summary>
        /// Forwards activities to a role, a user or both; at least one of RoleId and UserId must be
        /// non-empty. Each ID is paired with the one TypeId as an ObjectDescriptor.
        /// </summary>
        public void Forward(ForwardIncidentsInfo forwardInfo)
        {
            var objectIds = forwardInfo?.ObjectIds;
            if (objectIds == null || objectIds.Length == 0)
            {
                throw new ArgumentException("Incident object ids are not defined");
            }
            if (forwardInfo.RoleId == Guid.Empty && forwardInfo.UserId == Guid.Empty)
            {
                throw new ArgumentException("Forward Role or User is not set");
            }
            var links = objectIds.Select(objectId => new ObjectDescriptor(objectId, forwardInfo.TypeId)).ToArray();

            var service = new CommonActivityService();
            // Only an HTML form is forwarded: HTML input is kept and plain text is converted, so
            // no plain-text comment is derived here.
            var forwardComments = HtmlConverter.IsHtml(forwardInfo.Comments) ? forwardInfo.Comments : HtmlConverter.ConvertPlainTextToHtml(forwardInfo.Comments);
            service.Forward(forwardInfo.RoleId, forwardInfo.UserId, forwardInfo.OlaId, links, forwardComments);
        }

        /// <summary>
        /// Returns an incident to its role through Postback. The type is fixed to
        /// SVMConst.IncidentTypeId, so only incidents are addressed, and both the plain and the
        /// HTML comment forms are sent.
        /// </summary>
        public void ReturnToRole(Guid objectId, string comments)
        {
            if (objectId == Guid.Empty)
            {
                throw new ArgumentException("object id is empty");
            }
            var service = new CommonActivityService();
            var useHtmlInput = HtmlConverter.IsHtml(comments);
            var plain = useHtmlInput ? HtmlConverter.ConvertHtmlToPlainText(comments) : comments;
            var html = useHtmlInput ? comments : HtmlConverter.ConvertPlainTextToHtml(comments);
            service.Postback(SVMConst.IncidentTypeId, objectId, plain, html);
        }

        /// <summary>
        /// Pauses several activities of one type until a reminder date. DateTime.MinValue, the
        /// default for an unset DateTime, counts as missing and raises an ArgumentException
        /// carrying a localized message.
        /// </summary>
        public void Pause(PauseIncidentsInfo pauseInfo)
        {
            if (pauseInfo?.ObjectIds == null || pauseInfo.ObjectIds.Length == 0)
            {
                throw new ArgumentException("Incident object ids are not defined");
            }
            if (pauseInfo.ReminderDate == DateTime.MinValue)
            {
                // The message is read from this class's resources through GetPageString, so it
                // appears in the caller's language and not as a fixed English text.
                var message = GetPageString("ReminderDateMandatory.Message");
                throw new ArgumentException(message);
            }
            var service = new CommonActivityService();
            var useHtmlEditor = HtmlConverter.IsHtml(pauseInfo.Comments);
            string commentsPlain = useHtmlEditor ? HtmlConverter.ConvertHtmlToPlainText(pauseInfo.Comments) : pauseInfo.Comments;
            string commentsHtml = useHtmlEditor ? pauseInfo.Comments : HtmlConverter.ConvertPlainTextToHtml(pauseInfo.Comments);
            // Parallel type array again: one entry of pauseInfo.TypeId per object ID, as
            // PauseActivities expects TypeIds and ObjectIds of equal length.
            var ids = new Guid[pauseInfo.ObjectIds.Length];
            for (var i = 0; i < pauseInfo.ObjectIds.Length; i++)
            {
                ids[i] = pauseInfo.TypeId;
            }
            // The fully qualified name selects the PauseTicketsInfo from the SPS service-manager
            // contracts, out of the several contract namespaces imported above.
            var info = new talnerex.SPS.Contracts.ServiceManager.DataContracts.PauseTicketsInfo
            {
                TypeIds = ids,
                ObjectIds = pauseInfo.ObjectIds,
                Comments = commentsPlain,
                CommentsHtml = commentsHtml,
                NotEscalateWhilePaused = pauseInfo.NotEscalateWhilePaused,
                Reason = pauseInfo.Reason,
                ReminderDate = pauseInfo.ReminderDate
            };
            service.PauseActivities(info);
        }

        /// <summary>
        /// Merges incidents into a target incident. Only the ID list and the target ID are checked
        /// here; everything else is passed to IncidentService.MergeIncidents in the original
        /// request object.
        /// </summary>
        public void Merge(MergeIncidentsInfo mergeInfo)
        {
            if (mergeInfo?.ObjectIds == null || mergeInfo.ObjectIds.Length == 0)
            {
                throw new ArgumentException("Incident object ids are not defined");
            }
            if (mergeInfo.TargetObjectId == Guid.Empty)
            {
                throw new ArgumentException("Target Incident Object Id is empty");
            }
            var incidentService = new IncidentService();
            incidentService.MergeIncidents(mergeInfo);
        }

        /// <summary>
        /// Records the same working-time entry on each listed incident. The type ID is fixed to
        /// incidents, and Minutes is converted to float for TrackTimeInfo.
        /// </summary>
        public void TrackWorkingTime(TrackTimeIncidentsInfo trackTimeInfo)
        {
            if (trackTimeInfo?.ObjectIds == null || trackTimeInfo.ObjectIds.Length == 0)
            {
                throw new ArgumentException("Incident object ids are not defined");
            }
            var service = new CommonActivityService();
            // The lazy Select is run by the foreach, so one TrackTime call is made per ID in turn;
            // if one fails, the entries recorded before it remain.
            var infos = Enumerable.Select(trackTimeInfo.ObjectIds, objectId => new TrackTimeInfo
            {
                TypeId = SVMConst.IncidentTypeId,
                ObjectId = objectId,
                ActivityType = trackTimeInfo.ActivityType,
                Begin = trackTimeInfo.Begin,
                End = trackTimeInfo.End,
                Description = trackTimeInfo.Description,
                Minutes = (float)trackTimeInfo.Minutes,
            });
            foreach (var info in infos)
            {
                service.TrackTime(info);
            }
        }

        /// <summary>
        /// Updates one incident from the given info; a null info is dereferenced without a check.
        /// NotifyRelatedUsers controls whether attached users are mailed.
        /// </summary>
        public void Update(UpdateIncidentInfo info)
        {
            var activity = new ActivityIncident(info.Id)
            {
                SendMailToAttachedUsers = info.NotifyRelatedUsers
            };
            activity.Update(info);
        }

        /// <summary>
        /// Applies a ticket transmutation's new category, SLA, OLA and responsible role to every
        /// listed ticket by calling the single-ticket Update for each. When InitDefaultValues is
        /// false, the caller's Category, Sla, Ola and RecipientRole are used unchanged.
        /// </summary>
        public void Update(TicketTransmutationInfo info, bool skipRaiseCoRuEvent)
        {
            if (info.InitDefaultValues)
            {
                // Category and role defaults come from the service desk configuration: incident
                // defaults for an incident target, service-request defaults for any other target
                // name.
                info.Category = info.TargetTypeName == _incidentTypeName
                    ? GlobalConfigurationProvider.Instance.ServiceDeskConfiguration.DefaultCategoryIncidents
                    : GlobalConfigurationProvider.Instance.ServiceDeskConfiguration.DefaultCategoryServiceRequests;
                info.RecipientRole = info.TargetTypeName == _incidentTypeName
                    ? GlobalConfigurationProvider.Instance.ServiceDeskConfiguration.DefaultResponsibleRoleIncidents
                    : GlobalConfigurationProvider.Instance.ServiceDeskConfiguration.DefaultResponsibleRoleServiceRequests;

                // If no IActivityService is registered, the defaults for category and role still
                // apply, but Sla and Ola keep whatever the caller supplied.
                IActivityService service = ContainerFactory.Resolver.Get<IActivityService>();
                if (service != null)
                {
                    // Only the first ticket is read, so with several IDs the SLA and OLA are
                    // chosen from that ticket's asset, service, impact, urgency and user and then
                    // applied to all. ObjectIds must hold at least one entry here.
                    var currentInfo = service.GetTicketInfo(info.ObjectIds[0]);
                    var slaInfo = service.GetSuitableSLAsForTicket(new TicketInfoForSla()
                    {
                        Asset = currentInfo.Asset == Guid.Empty ? currentInfo.AssetAffected : currentInfo.Asset,
                        Category = info.Category,
                        Impact = currentInfo.Impact,
                        Urgency = currentInfo.Urgency,
                        Priority = -1,
                        Service = currentInfo.Service == Guid.Empty ? currentInfo.ServiceAffected : currentInfo.Service,
                        TicketType = info.TargetTypeName == _incidentTypeName
                            ? TicketType.Incident
                            : TicketType.ServiceRequest,
                        User = currentInfo.User,
                    });
                    // From the suitable SLAs, TightestItem is the one applied.
                    info.Sla = slaInfo.TightestItem;

                    var olas = service.GetSuitableOLAsForTicket(new TicketInfoForOla()
                    {
                        RoleID = info.RecipientRole,
                        ObjectIDs = info.ObjectIds,
                        TicketType = info.TargetTypeName,
                    });

                    // The first suitable OLA is used, and Guid.Empty when the result is null or
                    // empty.
                    info.Ola = olas != null && olas.Length > 0 ? olas[0] : Guid.Empty;
                }
            }

            foreach (var id in info.ObjectIds)
            {
                var updateInfo = new UpdateIncidentInfo()
                {
                    Id = id,
                    Category = info.Category,
                    SLA = info.Sla,
                    OLA = info.Ola,
                    ResponsibleRole = info.RecipientRole,
                    ActivityTicketType = info.TargetTypeName == _incidentTypeName
                        ? TicketType.Incident
                        : TicketType.ServiceRequest,
                    SkipRaiseCoRuEvent = skipRaiseCoRuEvent
                };

                Update(updateInfo);
            }
        }

        /// <summary>
        /// Loads one page of incident details for the mobile client. The method assembles an
        /// ordered column list, a where clause of ANDed conditions, and a page size and offset,
        /// loads them in one FragmentRequestBase query, and maps the rows through
        /// GetIncidentsDetailsInfo. A null request throws ArgumentException.
        /// </summary>
        public IncidentTicketDetailsInfo[] GetIncidentsForMobile(GetIncidentsInfo getIncidentsInfo)
        {
            if (getIncidentsInfo == null)
            {
                throw new ArgumentException("getIncidentsInfo is not defined");
            }
            // The order string is split on commas and each piece trimmed: the default
            // "CreatedDate, Desc" becomes ["CreatedDate", "Desc"]. Empty pieces are dropped before
            // trimming, so ",," gives no order (null) while " " gives one empty entry.
            var orderBy = !string.IsNullOrEmpty(getIncidentsInfo.OrderBy) ? getIncidentsInfo.OrderBy : "CreatedDate, Desc";
            var orders = orderBy.Split(new[] { "," }, StringSplitOptions.RemoveEmptyEntries);
            for (int i = 0; i < orders.Length; i++)
            {
                orders[i] = orders[i].Trim();
            }

            if (orders.Length == 0)
            {
                orders = null;
            }

            // get all meta information
            var userDisplay = SPSDataEngineSchemaReader.ClassGetMetaInfo("SPSUserClassBase", "DisplayExpression");
            var roleDisplay = SPSDataEngineSchemaReader.ClassGetMetaInfo("SPSScRoleClassBase", "DisplayExpression");
            var ouDisplay = SPSDataEngineSchemaReader.ClassGetMetaInfo("SPSOrgUnitClassBase", "DisplayExpression");
            var costCenterDisplay = SPSDataEngineSchemaReader.ClassGetMetaInfo("SPSCostCenterClassBase", "DisplayExpression");
            var locationDisplay = SPSDataEngineSchemaReader.ClassGetMetaInfo("SPSLocationClassBase", "DisplayExpression");
            var accountDisplay = SPSDataEngineSchemaReader.ClassGetMetaInfo("SPSAccountClassBase", "DisplayExpression");
            var assetDisplay = SPSDataEngineSchemaReader.ClassGetMetaInfo("SPSAssetClassBase", "DisplayExpression");

            // get the attributes we want to load
            var attributes = new List<string>
            {
                "ID, [Expression-ObjectId] as ObjectID, Subject as Subject, TicketNumber as TicketNumber, CreatedDate as CreatedDate, ClosedDate as ClosedDate, ProcessUntilDate",
            };
            // With a user given, AllowRate is computed per row unless rating is disabled. It is 1
            // when the ticket is completed for a reason other than closed and this user has no
            // rating created after ClosedDate. Placeholders: {0} is the user ID, {1} the COMPLETED
            // state value, {2} the CLOSED reason value. The disabled text has no placeholders, so
            // Format leaves it as it is.
            if (getIncidentsInfo.UserId != Guid.Empty)
            {
                var allowRate = GlobalConfigurationProvider.Instance.ServiceDeskConfiguration.DisableIncidentRating ? "0 AS AllowRate" : (
@"CASE WHEN (T(SPSCommonClassBase)[State = {1} AND Reason <> {2}] AND NOT EXISTS(SUBQUERY(SPSRatingClassBase As R, R.ID," +
@" R.[Expression-ObjectID] = base.[Expression-ObjectID] AND R.User = '{0}' AND base.ClosedDate < R.CreatedDate))) THEN 1 ELSE 0 END AS AllowRate");
                attributes.Add(string.Format(allowRate, getIncidentsInfo.UserId, (int)State.COMPLETED, (int)CompletenessReason.CLOSED));
            }
            else
            {
                // Without a user, nobody is rated against, so every row reports AllowRate 0.
                attributes.Add("0 as AllowRate");
            }

            // Placeholder order is {0} user, {1} role, {2} cost center, {3} location, {4} org unit
            // and {5} account display expressions. Initiator, Recipient and Creator are exposed as
            // User, ResponsibleUser and Owner, the aliases GetIncidentsDetailsInfo reads.
            attributes.Add(string.Format(
@"Initiator as User, Initiator[{0}] as UserDisplayString, Initiator.PrimaryAccount as UserPrimaryAccount,
				Initiator.PrimaryAccount[{5}] as UserPrimaryAccountString,
				Initiator.T(SPSCommonClassBase).CostCenter as UserCostCenter, Initiator.T(SPSCommonClassBase).CostCenter[{2}] as UserCostCenterName, 
				Initiator.T(SPSCommonClassBase).OU as UserOU, Initiator.T(SPSCommonClassBase).OU[{4}] as UserOUName,
				Initiator.T(SPSCommonClassBase).Location as UserLocation, Initiator.T(SPSCommonClassBase).Location[{3}] as UserLocationName, Initiator.MailAddress as UserMail, Initiator.Photo as UserPhoto,	 	 	 
				Recipient as ResponsibleUser, Recipient[{0}] as ResponsibleUserDisplayString, Recipient.Photo as ResponsibleUserPhoto, RecipientRole as ResponsibleRole, RecipientRole[{1}] as ResponsibleRoleDisplayString, 
				Creator as Owner, Creator[{0}] as OwnerDisplayString, Creator.Photo as OwnerPhoto",
                userDisplay, roleDisplay, costCenterDisplay, locationDisplay, ouDisplay, accountDisplay));
            attributes.Add("Category, Category.Parent as CategoryParent, Category.Name as CategoryName");
            attributes.Add("Priority as Priority, Priority.Description as PriorityDisplayString");
            attributes.Add("T(SPSCommonClassBase).State as State, T(SPSCommonClassBase).State.DisplayString as StateDisplayString");
            attributes.Add("T(SPSCommonClassBase).Reason as Reason, T(SPSCommonClassBase).Reason.DisplayString as ReasonDisplayString");
            attributes.Add("T(SPSActivityClassIncident).UserReachableAt as UserReachableAt");
            // Rate is the average taken from the rating summary, so it reflects all ratings on the
            // ticket, not only the current user's.
            attributes.Add("AcceptedDate, T(SPSRatingSummaryClassBase).Average as Rate, Description, DescriptionHTML, Solution, SolutionHTML");
            attributes.Add("Impact, Impact.DisplayString as ImpactDisplayString");
            attributes.Add("Urgency, Urgency.DisplayString as UrgencyDisplayString");
            attributes.Add("SLA, SLA.Name as SLAName");
            // Asset columns use the asset display expression in the same bracket form, so each row
            // carries both the asset ID and its name.
            attributes.Add("T(SPSActivityClassIncident).Asset as Asset, T(SPSActivityClassIncident).Asset[" + assetDisplay + "] as AssetName");
            attributes.Add("T(SPSActivityClassIncident).AssetAffected as AffectedAsset, T(SPSActivityClassIncident).AssetAffected[" + assetDisplay + "] as AffectedAssetName");
            // For services, the self-service name is preferred and the plain name is used when
            // that is null.
            attributes.Add("Service, ISNULL(Service.SSPName, Service.Name) as ServiceName");
            attributes.Add("T(SPSActivityClassIncident).ServiceAffected as AffectedService, ISNULL(T(SPSActivityClassIncident).ServiceAffected.SSPName, T(SPSActivityClassIncident).ServiceAffected.Name) as AffectedServiceName");
            attributes.Add("NotificationMode, NotificationMode.DisplayString as NotificationModeDisplayString");
            attributes.Add("T(SPSActivityClassIncident).QuickCall as QuickCall, T(SPSActivityClassIncident).QuickCall.T(SPSActivityTemplateClassBase).Name as QuickCallName");
            attributes.Add("T(SPSActivityClassBase).NotifyResponsible as NotifyResponsible");
            attributes.Add("T(SPSActivityClassIncident).EntryBy as ReportedPer, T(SPSActivityClassIncident).EntryBy.DisplayString  as ReportedPerDisplayString");
            // Every alias here must match a column name read in GetIncidentsDetailsInfo; a row
            // read of a missing column would throw there.
            attributes.Add("T(SPSActivityClassIncident).Callback as Phone");

            // get the global page size
            int pageSize = Provider.Settings.GetInt("talnerex.SPS.Console-gridPageSize", 10);

            // set the select command
            var select = string.Join(",", attributes.ToArray());

            // get count
            var count = getIncidentsInfo.Count > 0 ? getIncidentsInfo.Count : pageSize;

            // get starting page
            var start = getIncidentsInfo.Start >= 0 ? getIncidentsInfo.Start : 0;

            // set where condition
            var whereConditions = new List<string>()
            {
                "(UsedInTypeSPSActivityTypeIncident IS NOT NULL)",
            };
            // A user filter keeps tickets the user initiated or is attached to through the
            // activity-to-user relation; the same user ID fills both placeholders.
            if (getIncidentsInfo.UserId != Guid.Empty)
            {
                whereConditions.Add(string.Format(
@"(Initiator = '{0}' OR EXISTS(SUBQUERY([SchemaRelation-SPSActivityClassBase2SPSUserClassBase] as attachedUsers,
				attachedUsers.ID, attachedUsers.AttachedUsers = base.ID AND attachedUsers.AttachedActivities = '{0}')))",
                    getIncidentsInfo.UserId));
            }
            // The caller's Where text is appended as given, joined to the other conditions with
            // AND.
            if (!string.IsNullOrEmpty(getIncidentsInfo.Where))
            {
                whereConditions.Add(getIncidentsInfo.Where);
            }

            var fragmentRequest = new FragmentRequestBase("SPSActivityClassBase", ColumnSelectOption.All, select, count, start, orders)
            {
                Where = string.Join(" AND ", whereConditions.ToArray()),
            };

            fragmentRequest.Load();

            // The result table is named after the request's class name and is read by that name.
            var dt = fragmentRequest.DataSet.Tables[fragmentRequest.ClassName];

            List<IncidentTicketDetailsInfo> incidents;
            GetIncidentsDetailsInfo(dt, out incidents);

            return incidents.ToArray();
        }

        /// <summary>
        /// Maps the loaded rows in two passes. The first builds one details object per row with
        /// fallbacks (Guid.Empty, empty string, -1 for codes, the epoch for dates) and collects the
        /// distinct initiator IDs. The second runs a single account query for all those users and
        /// stores each user's account names, joined with commas, on their tickets.
        /// </summary>
        private void GetIncidentsDetailsInfo(DataTable dataTable, out List<IncidentTicketDetailsInfo> incidentsDetails)
        {
            incidentsDetails = new List<IncidentTicketDetailsInfo>();
            // The Unix epoch in UTC stands for a missing date, so clients see 1970-01-01 instead
            // of DateTime.MinValue.
            var defaultDateTime = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);

            var users = new List<Guid>();
            foreach (DataRow row in dataTable.Rows)
            {
                var incidentDetails = new IncidentTicketDetailsInfo
                {
                    Id = ConvertHelper.ParseGuid(row["ID"], Guid.Empty),
                    ObjectId = ConvertHelper.ParseGuid(row["ObjectID"], Guid.Empty),
                    Subject = ConvertHelper.ParseString(row["Subject"], string.Empty),
                    TicketNumber = ConvertHelper.ParseString(row["TicketNumber"], string.Empty),
                    CreatedDate = ConvertHelper.ParseDateTime(row["CreatedDate"], defaultDateTime),
                    ClosedDate = ConvertHelper.ParseDateTime(row["ClosedDate"], defaultDateTime),
                    AllowRate = ConvertHelper.ParseInt(row["AllowRate"], 0) == 1,
                    User = ConvertHelper.ParseGuid(row["User"], Guid.Empty),
                    UserFullName = ConvertHelper.ParseString(row["UserDisplayString"], string.Empty),
                    UserPhoto = ConvertHelper.ParseString(row["UserPhoto"], string.Empty),
                    ResponsibleUser = ConvertHelper.ParseGuid(row["ResponsibleUser"], Guid.Empty),
                    ResponsibleUserFullName = ConvertHelper.ParseString(row["ResponsibleUserDisplayString"], string.Empty),
                    ResponsibleUserPhoto = ConvertHelper.ParseString(row["ResponsibleUserPhoto"], string.Empty),
                    ResponsibleRole = ConvertHelper.ParseGuid(row["ResponsibleRole"], Guid.Empty),
                    ResponsibleRoleName = ConvertHelper.ParseString(row["ResponsibleRoleDisplayString"], string.Empty),
                    Owner = ConvertHelper.ParseGuid(row["Owner"], Guid.Empty),
                    OwnerFullName = ConvertHelper.ParseString(row["OwnerDisplayString"], string.Empty),
                    OwnerPhoto = ConvertHelper.ParseString(row["OwnerPhoto"], string.Empty),
                    Category = ConvertHelper.ParseGuid(row["Category"], Guid.Empty),
                    ParentCategory = ConvertHelper.ParseGuid(row["CategoryParent"], Guid.Empty),
                    CategoryName = ConvertHelper.ParseString(row["CategoryName"], string.Empty),
                    Priority = ConvertHelper.ParseInt(row["Priority"], -1),
                    PriorityString = ConvertHelper.ParseString(row["PriorityDisplayString"], string.Empty),
                    State = ConvertHelper.ParseInt(row["State"], -1),
                    StateString = ConvertHelper.ParseString(row["StateDisplayString"], string.Empty),
                    ReachableAt = ConvertHelper.ParseString(row["UserReachableAt"], string.Empty),
                    UserOU = ConvertHelper.ParseGuid(row["UserOU"], Guid.Empty),
                    UserOUName = ConvertHelper.ParseString(row["UserOUName"], string.Empty),
                    UserCostCenter = ConvertHelper.ParseGuid(row["UserCostCenter"], Guid.Empty),
                    UserCostCenterName = ConvertHelper.ParseString(row["UserCostCenterName"], string.Empty),
                    UserLocation = ConvertHelper.ParseGuid(row["UserLocation"], Guid.Empty),
                    UserLocationName = ConvertHelper.ParseString(row["UserLocationName"], string.Empty),
                    UserEmail = ConvertHelper.ParseString(row["UserMail"], string.Empty),
                    AcceptedDate = ConvertHelper.ParseDateTime(row["AcceptedDate"], defaultDateTime),
                    Rate = ConvertHelper.ParseDecimal(row["Rate"], 0),
                    Description = ConvertHelper.ParseString(row["Description"], string.Empty),
                    DescriptionHtml = ConvertHelper.ParseString(row["DescriptionHTML"], string.Empty),
                    Solution = ConvertHelper.ParseString(row["Solution"], string.Empty),
                    SolutionHtml = ConvertHelper.ParseString(row["SolutionHTML"], string.Empty),
                    Impact = ConvertHelper.ParseInt(row["Impact"], -1),
                    ImpactString = ConvertHelper.ParseString(row["ImpactDisplayString"], string.Empty),
                    Urgency = ConvertHelper.ParseInt(row["Urgency"], -1),
                    UrgencyString = ConvertHelper.ParseString(row["UrgencyDisplayString"], string.Empty),
                    SLA = ConvertHelper.ParseGuid(row["SLA"], Guid.Empty),
                    SLAName = ConvertHelper.ParseString(row["SLAName"], string.Empty),
                    NotificationMode = (ActivityNotificationMode)ConvertHelper.ParseInt(row["NotificationMode"], -1),
                    NotificationModeName = ConvertHelper.ParseString(row["NotificationModeDisplayString"], string.Empty),
                    Asset = ConvertHelper.ParseGuid(row["Asset"], Guid.Empty),
                    AssetName = ConvertHelper.ParseString(row["AssetName"], string.Empty),
                    AffectedAsset = ConvertHelper.ParseGuid(row["AffectedAsset"], Guid.Empty),
                    AffectedAssetName = ConvertHelper.ParseString(row["AffectedAssetName"], string.Empty),
                    Service = ConvertHelper.ParseGuid(row["Service"], Guid.Empty),
                    ServiceName = ConvertHelper.ParseString(row["ServiceName"], string.Empty),
                    AffectedService = ConvertHelper.ParseGuid(row["AffectedService"], Guid.Empty),
                    AffectedServiceName = ConvertHelper.ParseString(row["AffectedServiceName"], string.Empty),
                    QuickCall = ConvertHelper.ParseGuid(row["QuickCall"], Guid.Empty),
                    QuickCallName = ConvertHelper.ParseString(row["QuickCallName"], string.Empty),
                    NotifyResponsible = ConvertHelper.ParseInt(row["NotifyResponsible"], 0) == 1,
                    ReportedPer = ConvertHelper.ParseInt(row["ReportedPer"], -1),
                    ReportedPerString = ConvertHelper.ParseString(row["ReportedPerDisplayString"], string.Empty),
                    Deadline = ConvertHelper.ParseDateTime(row["ProcessUntilDate"], defaultDateTime),
                    Reason = ConvertHelper.ParseInt(row["Reason"], -1),
                    ReasonString = ConvertHelper.ParseString(row["ReasonDisplayString"], string.Empty),
                    Phone = ConvertHelper.ParseString(row["Phone"], string.Empty),
                };

                // Each initiator is listed once, so the account query below gets no duplicates in
                // its IN condition.
                if (incidentDetails.User != Guid.Empty && !users.Contains(incidentDetails.User))
                {
                    users.Add(incidentDetails.User);
                }

                incidentsDetails.Add(incidentDetails);
            }

            var accountDisplay = SPSDataEngineSchemaReader.ClassGetMetaInfo("SPSAccountClassBase", "DisplayExpression");
            var accountClassId = SPSDataEngineSchemaReader.ClassGetIDFromName("SPSAccountClassBase");
            // One IN query over all collected users loads every account's display text and owner
            // in a single round trip instead of one per ticket.
            var dt = FragmentRequestBase.SimpleLoad(accountClassId, "(" + accountDisplay + ") AS Display, Owner",
                AsqlHelper.BuildInCondition("Owner", users));

            var allAccounts = new Dictionary<Guid, List<string>>();
            foreach (DataRow row in dt.Rows)
            {
                var user = ConvertHelper.ParseGuid(row["Owner"], Guid.Empty);
                var account = ConvertHelper.ParseString(row["Display"], string.Empty);

                // An empty display is skipped only when it would start a user's list; once a list
                // exists, later values are appended as they come. Example: "acc1" then "" gives
                // ["acc1", ""], joined as "acc1,".
                if (!allAccounts.ContainsKey(user))
                {
                    if (!string.IsNullOrEmpty(account))
                    {
                        allAccounts.Add(user, new List<string> { account });
                    }
                }
                else
                {
                    allAccounts[user].Add(account);
                }
            }

            foreach (var incidentDetails in incidentsDetails)
            {
                List<string> accounts;
                // Tickets whose initiator has no account entry keep Accounts at its default.
                if (allAccounts.TryGetValue(incidentDetails.User, out accounts) && accounts != null)
                {
                    incidentDetails.Accounts = string.Join(",", accounts.ToArray());
                }
            }
        }

        /// <summary>
        /// Lists quick calls visible to a user, paged and ordered. The default order is "Name,
        /// asc", and an empty UserId falls back to the current identity. The audience filter and
        /// the caller's Filter are ANDed into the where clause.
        /// </summary>
        public QuickCallInfo[] GetQuickCalls(GetQuickCallsInfo info)
        {
            if (info == null)
            {
                throw new ArgumentException("GetQuickCalls info is not defined");
            }
            // set the orderBy
            var orderBy = !string.IsNullOrEmpty(info.OrderBy) ? info.OrderBy : "Name, asc";
            var orders = orderBy.Split(new[] { "," }, StringSplitOptions.RemoveEmptyEntries);
            for (var i = 0; i < orders.Length; i++)
            {
                orders[i] = orders[i].Trim();
            }
            if (orders.Length == 0)
            {
                orders = null;
            }

            // set the current user ID
            var userId = info.UserId != Guid.Empty ? info.UserId : SpsIdentity.Current.UserFragmentID;

            // set page size & page number
            var start = info.Start > 0 ? info.Start : 0;
            // Only 0 is replaced by the default of 20; any other Count, negative included, is
            // passed on unchanged. A Start of zero or less becomes 0.
            var count = info.Count == 0 ? 20 : info.Count;

            // get all meta information
            var categoryDisplay = SPSDataEngineSchemaReader.ClassGetMetaInfo("SPSScCategoryClassBase", "DisplayExpression") ?? @"Name";

            // prepare the select attributes
            var attributes = new List<string>
            {
                @"[Expression-ObjectId] as ObjectId, ID, T(SPSActivityTemplateClassBase).Name as Name",
                @"T(SPSActivityTemplateClassBase).Description as Description",
                @"T(SPSActivityTemplateClassBase).DescriptionHtml as DescriptionHtml",
                @"T(SPSActivityTemplateClassBase).Solution AS Solution",
                @"T(SPSActivityTemplateClassBase).SolutionHTML AS SolutionHtml",
                @"T(SPSActivityTemplateClassBase).Summary as Summary",
                @"T(SPSActivityTemplateClassBase).Priority as Priority",
                @"T(SPSActivityTemplateClassBase).Category as Category",
                @"T(SPSActivityTemplateClassBase).Category[" + categoryDisplay + "] as CategoryName",
                @"T(SPSActivityTemplateClassBase).Category.DefaultImpact as CategoryDefaultImpact",
                @"T(SPSActivityTemplateClassBase).Category.DefaultUrgency as CategoryDefaultUrgency",
                @"T(SPSActivityTemplateClassBase).Category.DefaultPriority as CategoryDefaultPriority",
                @"Impact, Urgency",
            };

            var whereExpressions = new List<string>();

            // SkipAudienceCheck removes the audience restriction. With that and no Filter, the
            // where clause is an empty string.
            if (!info.SkipAudienceCheck)
            {
                whereExpressions.Add(ActivityHelper.GetUserQuickCallsAudienceWhereExpression(userId));
            }
            if (!string.IsNullOrEmpty(info.Filter))
            {
                whereExpressions.Add(info.Filter);
            }

            var fragment = new FragmentRequestBase("SPSQuickCallClassBase", ColumnSelectOption.All, string.Join(",", attributes.ToArray()), count, start, orders)
            {
                Where = string.Join(" AND ", whereExpressions.ToArray()),
            };
            fragment.Load();

            var quickcalls = new List<QuickCallInfo>();
            // The first table of the result set holds the quick-call rows read here.
            foreach (DataRow row in fragment.DataSet.Tables[0].Rows)
            {
                var quickcall = new QuickCallInfo
                {
                    Id = ConvertHelper.ParseGuid(row["Id"], Guid.Empty),
                    ObjectId = ConvertHelper.ParseGuid(row["ObjectId"], Guid.Empty),
                    Name = ConvertHelper.ParseString(row["Name"], string.Empty),
                    Summary = ConvertHelper.ParseString(row["Summary"], string.Empty),
                    Description = ConvertHelper.ParseString(row["Description"], string.Empty),
                    DescriptionHtml = ConvertHelper.ParseString(row["DescriptionHtml"], string.Empty),
                    Solution = ConvertHelper.ParseString(row["Solution"], string.Empty),
                    SolutionHtml = ConvertHelper.ParseString(row["SolutionHtml"], string.Empty),
                    CategoryId = ConvertHelper.ParseGuid(row["Category"], Guid.Empty),
                    CategoryName = ConvertHelper.ParseString(row["CategoryName"], string.Empty),
                    CategoryDefaultImpact = ConvertHelper.ParseInt(row["CategoryDefaultImpact"], -1),
                    CategoryDefaultUrgency = ConvertHelper.ParseInt(row["CategoryDefaultUrgency"], -1),
                    CategoryDefaultPriority = ConvertHelper.ParseInt(row["CategoryDefaultPriority"], -1),
                };

                quickcalls.Add(quickcall);
            }

            return quickcalls.ToArray();
        }

        /// <summary>
        /// A public wrapper so callers can build the same audience condition that GetQuickCalls
        /// uses.
        /// </summary>
        public string GetUserQuickCallsAudienceWhereExpression(Guid userId)
        {
            return ActivityHelper.GetUserQuickCallsAudienceWhereExpression(userId);
        }

        /// <summary>
        /// Delegates the check to the IIncidentManagementService resolved from the container.
        /// </summary>
        public bool IsAlreadyMerged(Guid[] ids)
        {
            var service = ContainerFactory.Resolver.Get<IIncidentManagementService>();
            return service.IsAlreadyMerged(ids);
        }

        /// <summary>
        /// Returns the State value of the incident whose ID matches, or -1 when no row is found or
        /// the state is null. The filter is on ID, not on the object ID expression used elsewhere.
        /// </summary>
        public int GetStatus(Guid incidentID)
        {
            var row = SPSDataEngineSchemaReader.ClassGetIDFromName("SPSActivityClassIncident");
            var data = FragmentRequestBase.SimpleLoad(row, "T(SPSCommonClassBase).State AS Status", string.Format("ID = '{0}'", incidentID));
            var status = Enumerable.Select(Enumerable.Cast<DataRow>(data.Rows), r => r.Field<int?>("Status")).FirstOrDefault();

            return status.GetValueOrDefault(-1);
        }

        /// <summary>
        /// Returns the IDs of the quick calls the current thread's user may see. The identity's
        /// user ID is tried first and the interactive principal's second. When
        /// Thread.CurrentPrincipal is not an SpsPrincipal, Guid.Empty is passed to the audience
        /// expression.
        /// </summary>
        public Guid[] GetQuickCalls()
        {
            var principal = Thread.CurrentPrincipal as SpsPrincipal;

            var userId = principal?.Identity.UserFragmentID ?? Guid.Empty;
            if (userId == Guid.Empty)
            {
                userId = principal?.InteractivePrincipal?.Identity.UserFragmentID ?? Guid.Empty;
            }

            var data = FragmentRequestBase.SimpleLoad(SPSDataEngineSchemaReader.ClassGetIDFromName("SPSQuickCallClassBase"), "ID",
                GetUserQuickCallsAudienceWhereExpression(userId));

            // Rows with a null ID are dropped before the cast to Guid, so the array holds only
            // real IDs.
            return Enumerable.ToArray(Enumerable.Select(Enumerable.Where(Enumerable.Cast<DataRow>(data.Rows), row => !row.IsNull("ID")), row => row.Field<Guid>("ID")));
        }

        /// <summary>
        /// Returns the client ID from the first inventory row for the asset, as text. It returns
        /// "-1" when a row exists but the value does not parse as an int, and an empty string when
        /// no row exists.
        /// </summary>
        public string GetEmpirumAssetId(Guid assetId)
        {
            var resultsCollection = FragmentRequestBase.SimpleLoad(SPSDataEngineSchemaReader.ClassGetIDFromName("SPSInventoryClassBase"),
                "EmpirumClientID", $"[Expression-ObjectID] = '{assetId}'").Rows;

            return resultsCollection.Count > 0 ? ConvertHelper.ParseInt(resultsCollection[0]["EmpirumClientID"], -1).ToString() : string.Empty;
        }

        /// <summary>
        /// Returns the device ID string from the first mobile-asset row for the asset, or an empty
        /// string when there is no row or the value is missing.
        /// </summary>
        public string GetSilverbackAssetId(Guid assetId)
        {
            var resultsCollection = FragmentRequestBase.SimpleLoad(SPSDataEngineSchemaReader.ClassGetIDFromName("SPSAssetClassMobile"),
                "MDMSilverbackDeviceID", $"[Expression-ObjectID] = '{assetId}'").Rows;

            return resultsCollection.Count > 0 ? ConvertHelper.ParseString(resultsCollection[0]["MDMSilverbackDeviceID"], string.Empty) : string.Empty;
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Reads a localized string from the resources keyed by this class's type; Pause uses it
        /// for its validation message.
        /// </summary>
        private static string GetPageString(string id)
        {
            var resourceType = typeof(Incident);
            return GRM.GetString(resourceType, id);
        }
        #endregion
    }
}
