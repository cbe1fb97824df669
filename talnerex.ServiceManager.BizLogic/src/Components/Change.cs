/*
 * Implements the change-service operations by checking the input and handing the work to
 * ActivityChangeRequest and ActivityChangeApproval objects, which are created fresh on each call,
 * so the class holds no state between calls. Creating approvals reads the change's relations,
 * turns decision roles and decision makers into approval tasks, and can link all of those tasks to
 * a single workflow bookmark. Deciding approvals either uses an approval ID that is given directly
 * or finds a pending approval that belongs to the current user or the users they represent.
 * Progress-chain items are mapped recursively into ProgressStep trees for display.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Valnonex.BizLogic.Common.Components;
using Valnonex.Common;
using Valnonex.Common.DomainModel;
using Valnonex.Common.Html;
using Valnonex.Contracts.Platform.Journal;
using Valnonex.Contracts.Common;
using Valnonex.Contracts.ServiceManagement.DataContracts;
using Valnonex.Contracts.ServiceManagement.ServiceContracts;
using Valnonex.Hosting.Contracts.DependencyResolver;
using Valnonex.ServiceRepository.Contracts.Components;
using Valnonex.ServiceRepository.Contracts.DataContracts;
using talnerex.SPS.Contracts.Portal.DataContracts;
using talnerex.SPS.DataLayer;
using talnerex.SPS.DataLayer.Command;
using talnerex.SPS.DataLayer.DataReader;
using talnerex.SPS.Security;
using AddToSacChangeInfo = talnerex.SPS.Contracts.ServiceManager.DataContracts.AddToSacChangeInfo;
using HtmlSanitizer = talnerex.SPS.Utility.HtmlSanitizer;

namespace talnerex.ServiceManager.BizLogic.Components
{
    /// <summary>
    /// This class is used to perform the required business logics for all operations on Change.
    /// </summary>    
    public class Change : IChangeService
    {
        /// <summary>
        /// Creates a new Change.
        /// </summary>
        /// <param name="info">Information for Change to be created.</param>
        /// <returns>Object Id of newly created Change.</returns>
        public Guid Create(ChangeTicketInfo info)
        {
            // default(Guid) is Guid.Empty, so unlike Update and Close no existing Id is passed in.
            // The notification flag is copied onto the instance before Create runs.
            var changeTicket = new ActivityChangeRequest(default(Guid));
            changeTicket.SendMailToAttachedUsers = info.NotifyRelatedUsers;
            return changeTicket.Create(info);
        }

        /// <summary>
        /// Update a Change.
        /// </summary>
        /// <param name="info">Information for Change to be updated.</param>
        public void Update(UpdateChangeInfo info)
        {
            // Works on the change identified by info.Id, with the notification flag set before
            // Update is called.
            var changeTicket = new ActivityChangeRequest(info.Id);
            changeTicket.SendMailToAttachedUsers = info.NotifyRelatedUsers;
            changeTicket.Update(info);
        }

        /// <summary>
        /// Close Change.
        /// </summary>
        /// <param name="closeChangeInfo">Information to close a Change.</param>
        /// <returns>Close Activity result.</returns>
        public Guid[] Close(CloseChangeInfo closeChangeInfo)
        {
            var ticket = new ActivityChangeRequest(closeChangeInfo.Id);
            // The workflow is terminated before the change itself is closed.
            if (closeChangeInfo.TerminateWorkflow)
            {
                ticket.TerminateRelatedWorkflow(closeChangeInfo.Id);
            }
            
            ticket.SendMailToAttachedUsers = closeChangeInfo.SendMailToUsers;
            ticket.SendMailToInitiator = closeChangeInfo.SendMailToInitiator;
            ticket.InformFurtherUsers = closeChangeInfo.InformFurtherUsers;
            // The service contract is adapted to the SPS ChangeCloseInfo type that
            // ActivityChangeRequest.Close takes. The unadapted closeChangeInfo is still used for
            // the related approvals and tasks below.
            var adaptedCloseInfo = TypeAdapterFactory.CreateAdapter().Adapt<talnerex.SPS.Contracts.ServiceManager.DataContracts.ChangeCloseInfo>(closeChangeInfo);

            var results = ticket.Close(adaptedCloseInfo);

            // Related approvals and tasks are closed only after the change is closed. The result
            // of Close is returned unchanged.
            ticket.CloseRelatedChangeApprovals(closeChangeInfo);
            ticket.CloseRelatedTasks(closeChangeInfo);
            return results;
        }

        /// <summary>
        /// Create Change Approvals.
        /// </summary>
        /// <param name="approvalInfos">The Change Approvals to be created.</param>
        /// <returns><see cref="CreateChangeApprovalResult"/>.</returns>
        public CreateChangeApprovalResult CreateChangeApprovals(CreateChangeApprovalInfo approvalInfos)
        {
            if (approvalInfos == null)
            {
                throw new ArgumentNullException(nameof(approvalInfos));
            }

            if (approvalInfos.ChangeObjectId == Guid.Empty)
            {
                throw new ArgumentException("Object ID of Change is not defined");
            }

            var changeApprovalIds = new List<Guid>();

            // Reads one set of values for the change. The aliases ActivityID, ChangeOU, ChangeCC
            // and ChangeLocation are the keys read back below, so renaming one here breaks the
            // record setup.
            var changeAttributes = ObjectReader.GetValues("SVMChangeRequestType", approvalInfos.ChangeObjectId,
                "RelatedSVMActivityClassChange.ID As ActivityID, RelatedSPSCommonClassBase.OU AS ChangeOU, RelatedSPSCommonClassBase.CostCenter AS ChangeCC, RelatedSPSCommonClassBase.Location AS ChangeLocation");
            
            // An empty result means no change with that object ID exists, and nothing has been
            // created at this point.
            if (changeAttributes.Count == 0)
            {
                throw new InvalidOperationException($"Change Object with ID = '{approvalInfos.ChangeObjectId}' not found");
            }

            // One record serves as the template for every task created in this call. Only
            // Recipient and RecipientRole change between Create calls, so every task carries the
            // same change, OU, cost center, location and AllRelatedMustBeDecided flag.
            var approvalTaskRecord = new ChangeApprovalTaskRecord {
                Change = (Guid)changeAttributes["ActivityID"],
                ChangeCostCenter = ConvertHelper.ParseGuid(changeAttributes["ChangeCC"]),
                ChangeOU = ConvertHelper.ParseGuid(changeAttributes["ChangeOU"]),
                ChangeLocation = ConvertHelper.ParseGuid(changeAttributes["ChangeLocation"]),
                AllRelatedMustBeDecided = approvalInfos.EverbodyMustAgree,
            };

            // The role branch runs only when at least one role is given. Either case of its inner
            // if can run together with the per-user loop below.
            if (approvalInfos.DecisionMakerRoles != null && approvalInfos.DecisionMakerRoles.Any())
            {
                // get People belongs to required Roles

                var clause = AsqlHelper.BuildInCondition("", approvalInfos.DecisionMakerRoles);
                // The same IN clause is applied to both the object ID and the role ID, so
                // DecisionMakerRoles may hold either kind of identifier.
                var condition = $@"[Expression-ObjectID] {clause} OR T(SPSSecurityClassRole).ID {clause}";

                // When agreement from everybody is not required, one task is created for each
                // matched role. For example, two matched roles give two tasks, each with Recipient
                // set to Guid.Empty and its own RecipientRole.
                if (!approvalInfos.EverbodyMustAgree)
                {
                    // any member of Role must decide => create Approval task
                    var roles = FragmentRequestBase.SimpleLoad(
                        talnerex.SPS.DataLayer.SPSDataEngineSchemaReader.ClassGetIDFromName("SPSScRoleClassBase"),
                        "ID", condition);

                    approvalTaskRecord.Recipient = Guid.Empty;
                    foreach (DataRow row in roles.Rows)
                    {
                        approvalTaskRecord.RecipientRole = (Guid)row["ID"];
                        var taskId = ActivityChangeApproval.Create(approvalTaskRecord);
                        changeApprovalIds.Add(taskId);
                        LogHelper.DebugFormat(
                            "CHM: Change Approval Task (Object ID = '{0}') is created for Change (Object ID = '{1}') and assigned to Decision Role (ID = '{2}')",
                            taskId, approvalInfos.ChangeObjectId, approvalTaskRecord.RecipientRole);
                    }
                }
                else
                {
                    // all Agree needed => extend Decision Makers

                    // find all Users that belongs to Union between Decision Roles and this Decision Makers
                    var unionDecisionMakers =
                        FragmentRequestBase.SimpleLoad(
                            talnerex.SPS.DataLayer.SPSDataEngineSchemaReader.ClassGetIDFromName("SPSUserClassBase"),
                            "ID", $"MemberOf[{condition}]");

                    // When agreement from everybody is required, the role members are merged into
                    // the explicit decision makers without duplicates. For example, DecisionMakers
                    // {A} plus role members {A, B} gives {A, B}. A null DecisionMakers starts the
                    // list as empty.
                    var decisionMakersList = new List<Guid>(approvalInfos.DecisionMakers ?? Enumerable.Empty<Guid>());
                    foreach (DataRow row in unionDecisionMakers.Rows)
                    {
                        var userId = (Guid) row["ID"];
                        if (!decisionMakersList.Contains(userId))
                        {
                            decisionMakersList.Add(userId);
                        }
                    }
                    // Writes the expanded list back onto the caller's object, so the per-user loop
                    // below creates one task for each user, and the caller also sees the expanded
                    // array.
                    approvalInfos.DecisionMakers = decisionMakersList.ToArray();
                }
            }
            
            // create Approval Task for each Decision Maker
            if (approvalInfos.DecisionMakers != null && approvalInfos.DecisionMakers.Any())
            {
                // RecipientRole may still hold the last role from the role loop, so it is cleared
                // to keep user tasks from carrying a role.
                approvalTaskRecord.RecipientRole = Guid.Empty;
                foreach (var decisionMakerId in approvalInfos.DecisionMakers)
                {
                    approvalTaskRecord.Recipient = decisionMakerId;
                    var taskId = ActivityChangeApproval.Create(approvalTaskRecord);
                    changeApprovalIds.Add(taskId);
                    LogHelper.DebugFormat(
                        "CHM: Change Approval Task (Object ID = '{0}') is created for Change (Object ID = '{1}') and assigned to Decision Maker (ID = '{2}')",
                        taskId, approvalInfos.ChangeObjectId, approvalTaskRecord.Recipient);
                }
            }

            // Stays Guid.Empty in the result when no workflow instance is given or no task was
            // created.
            Guid processBookmarkId = Guid.Empty;

            // Create Workflow Bookmark id provided
            if (approvalInfos.WorkflowProcessInstanceId != Guid.Empty && changeApprovalIds.Any())
            {
                var bookmark = ServiceLocator.Current.GetInstance<IWorkflowBookmark>();
                // One bookmark is created for the whole set of tasks. It points at the first
                // created task, so none is created when no role or decision maker produced a
                // task. Afterwards, every task created in this call is updated to reference the
                // same bookmark.
                processBookmarkId =
                    bookmark.CreateBookmark(
                        new CreateWorkflowBookmarkInfo
                        {
                            Summary = "Approval Task Decision",
                            WorkflowProcessInstanceId = approvalInfos.WorkflowProcessInstanceId,
                            ExternalObjectId = changeApprovalIds[0]
                        });

                // update all Approval Tasks bookmark
                new UpdateQueryCommand(talnerex.SPS.DataLayer.SPSDataEngineSchemaReader.ClassGetIDFromName(ActivityChangeApproval.ChangeApprovalClassName), "WorkflowBookmark",
                    $@"'{processBookmarkId}' As WorkflowBookmark", AsqlHelper.BuildInCondition("[Expression-ObjectID]", changeApprovalIds)).Execute();
            }

            // ApprovalTaskIds lists the role tasks first, then the user tasks, in the order they
            // were created.
            return new CreateChangeApprovalResult {ApprovalTaskIds = changeApprovalIds.ToArray(), WorkflowBookmarkId = processBookmarkId};
        }

        /// <summary>
        /// Agree Change.
        /// </summary>
        /// <param name="agreeInfo">Change agree information.</param>
        public void Agree(AgreeChangeInfo agreeInfo)
        {
            if (agreeInfo == null)
            {
                throw new ArgumentNullException(nameof(agreeInfo));
            }

            if (agreeInfo.ChangeObjectId == Guid.Empty)
            {
                throw new ArgumentException("Object ID of Change is not defined");
            }
            
            // Only the object ID is checked here. All agreement handling is done by
            // ActivityChangeRequest.Agree.
            var ticket = new ActivityChangeRequest(agreeInfo.ChangeObjectId);
            
            ticket.Agree(agreeInfo);
        }

        /// <summary>
        /// Decide Change Approvals.
        /// </summary>
        /// <param name="approvals">Change Approvals decision.</param>
        public void DecideChangeApprovals(ChangeApprovalsDecision approvals)
        {
            // A null argument is ignored without any error, unlike the other methods in this
            // class, which throw.
            if (approvals == null)
            {
                return;
            }

            // Change IDs take precedence. If both arrays are filled, ChangeApprovalsObjectId is
            // ignored completely.
            if (approvals.ChangesObjectId != null && approvals.ChangesObjectId.Any())
            {
                foreach (var changeId in approvals.ChangesObjectId)
                {
                    var approval = new ChangeApprovalDecision {ChangeObjectId = changeId};
                    approval.Agreed = approvals.Agreed;
                    approval.Comments = approvals.Comments;
                    // Each change is resolved through DecideChangeApproval, which finds the
                    // current user's pending approval for that change. An exception there stops
                    // the loop, and the remaining entries are not processed.
                    DecideChangeApproval(approval);
                }
            }
            else if(approvals.ChangeApprovalsObjectId != null && approvals.ChangeApprovalsObjectId.Any())
            {
                foreach (var approvalId in approvals.ChangeApprovalsObjectId)
                {
                    var approval = new ChangeApprovalDecision();
                    approval.ChangeApprovalObjectId = approvalId;
                    approval.Agreed = approvals.Agreed;
                    approval.Comments = approvals.Comments;
                    // Here the approval ID is set, so DecideChangeApproval decides it directly
                    // without looking up a user.
                    DecideChangeApproval(approval);
                }
            }
            else
            {
                // When both arrays are empty or null, a warning is logged and nothing is decided.
                LogHelper.WarnFormat("Neither Object ID of Change Approvals nor Changes is defined");
            }
        }

        /// <summary>
        /// Gets Change allowed actions.
        /// </summary>
        /// <param name="objectId">Object Id of Change.</param>
        public ChangeAllowedActions GetChangeAllowedActions(Guid objectId)
        {
            // The current user is widened to include the users they represent, so a person acting
            // for someone else sees that person's approvals.
            var userId = SpsPrincipal.Current.InteractivePrincipal.Identity.UserFragmentID;
            var userIds = ProxyPerson.GetUserRepresentatives(userId);

            // Matches approvals of this change that are in state 10022 and are addressed either
            // directly to one of these users or to a role that has one of them as a member. This
            // is the same filter DecideChangeApproval uses.
            var approvals = FragmentRequestBase.SimpleLoad(
                talnerex.SPS.DataLayer.SPSDataEngineSchemaReader.ClassGetIDFromName(ActivityChangeApproval.ChangeApprovalClassName), 
                "[Expression-ObjectID] As ObjId", 
                $@"T(SPSCommonClassBase).State = {10022}  AND Change.[Expression-ObjectID] = '{objectId}' AND (RecipientRole IN 
						SUBQUERY(SPSScRoleClassBase as sc, sc.ID, sc.=T(SPSSecurityClassRole).=Members.=ID in ({AsqlHelper.Join(",", userIds)}))
					    OR Recipient IN ({AsqlHelper.Join(",", userIds)}))") ; 

            // Decide is true as soon as one matching approval exists. No other action is computed.
            return new ChangeAllowedActions { Decide = (approvals.Rows.Count > 0) };
        }

        /// <summary>
        /// Decide Change Approval.
        /// </summary>
        /// <param name="decisionInfo">Change Approval decision.</param>
        public void DecideChangeApproval(ChangeApprovalDecision decisionInfo)
        {
            if (decisionInfo == null)
            {
                throw new ArgumentNullException(nameof(decisionInfo));
            }

            // At least one of the two IDs must be set. When both are set, the approval ID wins.
            if (decisionInfo.ChangeApprovalObjectId == Guid.Empty && decisionInfo.ChangeObjectId == Guid.Empty)
            {
                throw new ArgumentException("Neither Object ID of Change Approval nor Chnage is not defined");
            }

            // Without an approval ID, the approval is looked up from the change ID and the current
            // user, in the same way as in GetChangeAllowedActions.
            if (decisionInfo.ChangeApprovalObjectId == Guid.Empty)
            {
                // get Change Approval based on logged on user
                var userId = SpsPrincipal.Current.InteractivePrincipal.Identity.UserFragmentID;
                var userIds = ProxyPerson.GetUserRepresentatives(userId);

                // search for pending Change Approval
                var approvals = FragmentRequestBase.SimpleLoad(
                    talnerex.SPS.DataLayer.SPSDataEngineSchemaReader.ClassGetIDFromName(ActivityChangeApproval.ChangeApprovalClassName), 
                    "[Expression-ObjectID] As ObjId, AllRelatedMustBeDecided", 
                    $@"T(SPSCommonClassBase).State = {10022}  AND Change.[Expression-ObjectID] = '{decisionInfo.ChangeObjectId}' AND (RecipientRole IN 
						SUBQUERY(SPSScRoleClassBase as sc, sc.ID, sc.=T(SPSSecurityClassRole).=Members.=ID in ({AsqlHelper.Join(",", userIds)}))
					    OR Recipient IN ({AsqlHelper.Join(",", userIds)}))") ; 

                // When nothing matches, a warning is logged and the method returns without
                // deciding or throwing.
                if (approvals.Rows.Count == 0)
                {
                    LogHelper.WarnFormat("CHM: Change (Object Id = {0}) was agreed and Workflow '{1}' has been started for Change processing", userId, decisionInfo.ChangeObjectId);

                    return;
                }

                // When several approvals match, the first returned row is used, and the query sets
                // no ordering.
                decisionInfo.ChangeApprovalObjectId = (Guid)approvals.Rows[0]["ObjId"];
            }

            // An approval ID that is passed in is used as given, with no recipient check in this
            // method.
            var approval = new ActivityChangeApproval(decisionInfo.ChangeApprovalObjectId);
            approval.Decide(decisionInfo);
        }

        /// <summary>
        /// Withdraw Change.
        /// </summary>
        /// <param name="withdrawInfo">Change Withdraw information.</param>
        public void Withdraw(WithdrawInfo withdrawInfo)
        {
            if (withdrawInfo == null)
            {
                throw new ArgumentNullException(nameof(withdrawInfo));
            }

            if (withdrawInfo.ObjectId == Guid.Empty)
            {
                throw new ArgumentException("Object ID of Change is not defined");
            }

            // The change is withdrawn first, and only then are its approvals, tasks and workflow
            // closed.
            var ticket = new ActivityChangeRequest(withdrawInfo.ObjectId);

            // The reason is turned into both a plain-text form and an HTML form, whichever format
            // it arrives in. Only the HTML form is sanitized before it is stored.
            var isHtmlFormat = HtmlConverter.IsHtml(withdrawInfo.Reason);
            var plainText = isHtmlFormat ? HtmlConverter.ConvertHtmlToPlainText(withdrawInfo.Reason) : withdrawInfo.Reason;
            var html = isHtmlFormat ? withdrawInfo.Reason : HtmlConverter.ConvertPlainTextToHtml(withdrawInfo.Reason);

            ticket.Withdraw(plainText, HtmlSanitizer.SanitizeHtml(html), withdrawInfo.JournalEntryVisibleInPortal);

            // A local close request is built with fixed action and closing-reason codes, which are
            // used only for the related approvals and tasks. The change itself is not closed
            // through Close.
            var closeInfo = new CloseChangeInfo();
            closeInfo.Id = withdrawInfo.ObjectId;
            closeInfo.ActivityAction = 62;
            // The raw reason is used as the comment, not the converted or sanitized text.
            closeInfo.Comments = withdrawInfo.Reason;
            closeInfo.ApprovalsClosingReason = 10001;
            closeInfo.TasksClosingReason = 411;
            ticket.CloseRelatedChangeApprovals(closeInfo);
            ticket.CloseRelatedTasks(closeInfo);
            // The workflow is terminated last, after the approvals and tasks are closed.
            ticket.TerminateRelatedWorkflow(closeInfo.Id);
        }

        /// <summary>
        /// Add Comment.
        /// </summary>
        /// <param name="commentInfo">Comment information.</param>
        public void AddComment(CommentInfo commentInfo)
        {
            if (commentInfo == null)
            {
                throw new ArgumentNullException(nameof(commentInfo));
            }

            if (commentInfo.ObjectId == Guid.Empty)
            {
                throw new ArgumentException("Object ID of Change is not defined");
            }

            List<JournalEntryParameterBase> displayParams = null;

            // An attachment parameter is added whenever FileIds is not null. An empty collection
            // still produces a parameter with an empty array.
            if (commentInfo.FileIds != null)
            {
                displayParams = new List<JournalEntryParameterBase>
                {
                    new JournalEntryAttachmentParameter("attachments", commentInfo.FileIds.ToArray())
                };
            }
            
            var ticket = new ActivityChangeRequest(commentInfo.ObjectId);
            // With no files, displayParams stays null and null is passed on, not an empty array.
            ticket.AddComment(commentInfo.Comment, commentInfo.JournalEntryVisibleInPortal, displayParams?.ToArray());
        }

        /// <summary>
        /// Get Template Change Id of a Change.
        /// </summary>
        /// <param name="changeId">Change Id</param>
        /// <returns>Guid of Template Change, or Guid.Empty if there is no reference of Template</returns>
        public Guid GetTemplate(Guid changeId)
        {
            // Returns Guid.Empty in three cases: the ID is empty, no object is found, or the
            // ChangeTemplate field is null.
            var templateChangeId = Guid.Empty;
            if (changeId != Guid.Empty)
            {
                var change = ObjectRequest.GetSPSObject(
                    talnerex.SPS.DataLayer.SPSDataEngineSchemaReader.TypeGetIDFromName("SVMChangeRequestType"),
                    changeId);
                if (change == null)
                    return templateChangeId;
                               
                // The template reference is read from the SVMActivityClassChange fragment of the
                // loaded object.
                if (change["SVMActivityClassChange"].IsNull("ChangeTemplate"))
                    return templateChangeId;
                else
                    return (Guid)change["SVMActivityClassChange"]["ChangeTemplate"];

            }
            else
                return templateChangeId;
        }

        /// <summary>
        /// Builds progress chain for the given ticket.
        /// </summary>
        /// <param name="changeId">An ID of the change for which to build progress chain.</param>
        /// <param name="useImages">Indicates whether to use image based presentation.</param>
        public ProgressStep[] BuildProgressChainForChange(Guid changeId, bool useImages)
        {
            // ChangeProgress builds the raw chain, and the conversion below turns it into display
            // steps.
            var items = new ChangeProgress().BuildProgressChain(changeId);
            return ConvertProgressChainToSteps(items, useImages);
        }

        private ProgressStep[] ConvertProgressChainToSteps(ProgressChainItem[] progressChainItems, bool useImages)
        {
            // A null chain gives an empty array, so callers never get null back.
            if (progressChainItems == null)
            {
                return new ProgressStep[0];
            }

            return progressChainItems.ToArray()
                .Select(pci => ToProgressStep(pci, useImages))
                .ToArray();
        }

        /// <summary>
        /// Converts progress chain item to progress step.
        /// </summary>
        /// <param name="progressChainItem">Progress chain item.</param>
        /// <param name="useImages">Indicates whether should use image if exists.</param>
        /// <returns>progress step</returns>
        public ProgressStep ToProgressStep(ProgressChainItem progressChainItem, bool useImages)
        {
            var step = new ProgressStep();

            // A null item still produces a ProgressStep, with every property left at its default.
            if (progressChainItem != null)
            {
                step.Title = progressChainItem.Title;
                step.Description = progressChainItem.Text1;
                step.Status = progressChainItem.Text2;
                step.Date = progressChainItem.CreatedDate;
                // The condition is (IsNullOrWhiteSpace(Icon) || useImages). For example, Icon "x"
                // with useImages false keeps "x", while a blank Icon or useImages true gives
                // ImageUrl.
                step.Icon = string.IsNullOrWhiteSpace(progressChainItem.Icon) || useImages ? progressChainItem.ImageUrl : progressChainItem.Icon;
                step.Active = progressChainItem.IsActiveStep;

                // Children are converted recursively with the same useImages flag. Steps stays
                // unset when ChildItems is null.
                if (progressChainItem.ChildItems != null)
                {
                    List<ProgressStep> steps = new List<ProgressStep>();
                    foreach (var childStep in progressChainItem?.ChildItems)
                    {
                        steps.Add(ToProgressStep(childStep,useImages));
                    }
                    step.Steps = steps.ToArray();
                }
            }
            return step;
        }

        /// <summary>
        /// Adds Change to Service Availability Center
        /// </summary>
        /// <param name="objectID">Object Id of Change.</param>
        /// <param name="info">Add to SAC Info.</param>
        public void AddToServiceAvailabilityCenter(Guid objectID, AddToSacChangeInfo info)
        {
            // The info argument is checked before the object ID, so a call with both missing
            // throws ArgumentNullException.
            if (info == null)
            {
                throw new ArgumentNullException("info");
            }

            if (objectID == Guid.Empty)
            {
                throw new ArgumentException("Object ID of Change is not defined");
            }

            var ticket = new ActivityChangeRequest(objectID);
            ticket.AddToServiceAvailabilityCenter(info);
        }

        /// <summary>
        /// Removes Change from Service Availability Center.
        /// </summary>
        /// <param name="changeID">Guid of the Change.</param>
        /// <param name="removeServiceFromSac">Indicates whether service should be removed from SAC as well.</param>
        public void RemoveFromServiceAvailabilityCenter(Guid changeID, bool removeServiceFromSac)
        {
            if (changeID == Guid.Empty)
            {
                throw new ArgumentException("ID of Change is not defined");
            }

            // Only the ID is checked here. Removing the service from SAC as well is decided inside
            // ActivityChangeRequest.
            var ticket = new ActivityChangeRequest(changeID);
            ticket.RemoveFromServiceAvailabilityCenter(removeServiceFromSac);
        }
    }
}
