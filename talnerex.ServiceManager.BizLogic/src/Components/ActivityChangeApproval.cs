/*
 * Manages change approval tasks: Create stores a new Running approval from a
 * ChangeApprovalTaskRecord, Decide closes a Running one as approved or denied, and Close closes
 * one with a reason supplied by the caller. Decide loads the approval with a count of Running
 * approvals that share its workflow bookmark. It saves and journals the decision, then either
 * waits for those sibling approvals or deletes them and closes the bookmark. Both Decide and Close
 * journal the current interactive user as creator.
 */
using System;
using System.Data;
using System.Linq;
using talnerex.ServiceManager.Common.DataContracts;
using talnerex.SPS.Contracts.Portal.DataContracts;
using talnerex.SPS.Contracts.ServiceManager.DataContracts;
using DependencyResolver = Valnonex.Hosting.Contracts.DependencyResolver;
using talnerex.SPS.DataLayer;
using talnerex.SPS.Security;
using Valnonex.BizLogic.Common.Journal;
using Valnonex.Common;
using Valnonex.Common.Html;
using Valnonex.Contracts.Platform.Journal;
using Valnonex.Contracts.ServiceManagement.DataContracts;
using Valnonex.Hosting.Contracts.DependencyResolver;
using Valnonex.ServiceRepository.Contracts;
using Valnonex.ServiceRepository.Contracts.Components;

namespace talnerex.ServiceManager.BizLogic.Components
{
    /// <summary>
    /// The class ActivityChangeApproval
    /// </summary>
    class ActivityChangeApproval : ActivityApprovalTask
    {
        /// <summary>
        /// The change approval type name
        /// </summary>
        public static readonly string ChangeApprovalTypeName = "SVMChangeApprovalType";

        /// <summary>
        /// The change approval class name
        /// </summary>
        public static readonly string ChangeApprovalClassName = "SVMChangeApprovalClassBase";

        /// <summary>
        /// Build activity object from specified ID.
        /// </summary>
        /// <param name="objectId">
        /// ChangeApproval Object ID
        /// </param>
        public ActivityChangeApproval(Guid objectId) : base(objectId, ActivityObjectType.ChangeApproval)
        {
        }

        /// <summary>
        /// The unique database type id.
        /// </summary>
        public override Guid TypeId => SVMConst.ChangeApprovalTypeId;

        /// <summary>
        /// Decides the ChangeApproval
        /// </summary>
        /// <param name="decisionInfo">ChangeApproval decision info.</param>
        /// <exception cref="System.InvalidOperationException">Rejecting ChangeApproval failed, because the Reason has no text.</exception>
        /// <exception cref="System.InvalidOperationException">ChangeApproval decision failed, because the Object is in a wrong State.</exception>
        public void Decide(ChangeApprovalDecision decisionInfo)
        {
            // A denial must carry a comment, while an approval may have none; the check runs
            // before anything is loaded, so a rejected call changes nothing.
            if (!decisionInfo.Agreed && string.IsNullOrEmpty(decisionInfo.Comments))
            {
                throw new InvalidOperationException("The reason of Change Approval rejection is not defined");
            }

            // Besides the fields written later, this requests AllRelatedMustBeDecided,
            // WorkflowBookmark and OpenCount, which counts approvals with the same bookmark that
            // are still Running. OpenCount is taken at load time, so it includes this approval;
            // with three undecided siblings in total it is 3.
            ObjectRequest objectRequest =
                GetObjectRequestForOperation(new[]
                    {
                        new[] {"SPSCommonClassBase", "Reason"},
                        new[] {ChangeApprovalClassName, "Recipient"},
                        new[] {ChangeApprovalClassName, "ClosedDate"},
                        new[] {ChangeApprovalClassName , 
                            string.Format("AllRelatedMustBeDecided, Reason, "
                                + "WorkflowBookmark, SUBQUERY(SVMChangeApprovalClassBase AS A, COUNT(A.*), A.WorkflowBookmark = base.WorkflowBookmark AND A.T(SPSCommonClassBase).State = {0}) as OpenCount",
                                (int)ApprovalTaskState.Running)}
                    });

            objectRequest.Load();

            // A missing or unparsable State becomes -1 and fails this check, so only a Running
            // approval can be decided, and deciding a closed one throws.
            if (ConvertHelper.ParseInt(objectRequest.SpsObject["SPSCommonClassBase"]["State"], -1) != (int) ApprovalTaskState.Running)
            {
                throw new InvalidOperationException("Change Approval decision failed, because the Object is in a wrong State");
            }

            // Recipient is overwritten with the user who actually decided; the InitialDecider
            // fields written by Create are left alone and keep the original assignee.
            objectRequest.SpsObject[ChangeApprovalClassName]["Recipient"] = SpsPrincipal.Current.InteractivePrincipal.Identity.UserFragmentID;
            objectRequest.SpsObject[ChangeApprovalClassName]["ClosedDate"] = DateTime.UtcNow;
            objectRequest.SpsObject["SPSCommonClassBase"]["State"] = ApprovalTaskState.Closed;
            objectRequest.SpsObject["SPSCommonClassBase"]["Reason"] = (decisionInfo.Agreed ? ApprovalTaskCloseReason.Approved : ApprovalTaskCloseReason.Denied);
            // Comments are stored only when not empty, so an approval without comments leaves any
            // existing Reason text as it was.
            if (!string.IsNullOrEmpty(decisionInfo.Comments))
            {
                objectRequest.SpsObject[ChangeApprovalClassName]["Reason"] = decisionInfo.Comments;
            }
            objectRequest.SpsObject.Update();

            LogHelper.InfoFormat("CHM: Change Approval (Object Id = {0}) has been decided.", ObjectId);

            // CHM: journal entry
            var journalEntry = new JournalEntry(decisionInfo.ChangeApprovalObjectId, TypeId, (int)(decisionInfo.Agreed ? ActivityAction.Approved : ActivityAction.Denied))
            {
                Comments = HtmlConverter.ConvertPlainTextToHtml(decisionInfo.Comments),
                Creator = SpsPrincipal.Current.InteractivePrincipal.Identity.UserFragmentID
            };
            // The journal action mirrors the decision (Approved or Denied), and the comment is
            // converted from plain text to HTML first.
            JournalManager.AddJournalEntry(journalEntry);

            // Missing values fall back to defaults: the flag becomes false, the count 0 and the
            // bookmark Guid.Empty.
            var allRelatedMustBeDecided = ConvertHelper
                .ParseBool(objectRequest.SpsObject[ChangeApprovalClassName]["AllRelatedMustBeDecided"], false);
            var openCount = ConvertHelper.ParseInt(objectRequest.SpsObject[ChangeApprovalClassName]["OpenCount"], 0);
            var workflowBookmark = ConvertHelper.ParseGuid(objectRequest.SpsObject[ChangeApprovalClassName]["WorkflowBookmark"], Guid.Empty);
            // Wait for the other approvals if all related ones must be decided and this one was approved
            if (allRelatedMustBeDecided && openCount != 1 && decisionInfo.Agreed) return;

            // This is reached when the approval was denied, when the flag is off, or when this was
            // the last open approval. For example, with the flag on, OpenCount 3 and a denial, the
            // two other approvals are deleted and the bookmark is closed with "0". With the flag
            // off, OpenCount 2 and an approval, the one sibling is deleted and the first decision
            // wins.
            if(openCount > 1)
            {
                // Remove all other open approvals
                DataTable otherChanges = FragmentRequestBase.SimpleLoad(SPSDataEngineSchemaReader.ClassGetIDFromName(ChangeApprovalClassName), "[Expression-ObjectID] As ObjId",
                    $"WorkflowBookmark = '{workflowBookmark}' AND T(SPSCommonClassBase).State = {(int)ApprovalTaskState.Running}");
                // The query filters on Running, and this approval was already saved as Closed, so
                // only siblings are returned. The deletes run inside an SpsBizLogicSecurityContext
                // that the using block disposes when the loop ends or a delete throws.
                using (new SpsBizLogicSecurityContext())
                {
                    foreach (DataRow item in otherChanges.Rows)
                    {
                        // Each sibling is deleted rather than closed, so no close reason or
                        // journal entry is written for it.
                        var otherApproval = ObjectRequest.GetSPSObject(SVMConst.ChangeApprovalTypeId, (Guid) item["ObjId"]);
                        otherApproval.Delete();
                    }
                }
            }

            // The bookmark is closed whenever the method gets past the wait check, including when
            // OpenCount is 0 or 1 and nothing was deleted; the decision is passed on as "1" or
            // "0".
            IWorkflowBookmark workflowBookmarkInstance = DependencyResolver.ServiceLocator.Current.GetInstance<IWorkflowBookmark>();
            workflowBookmarkInstance.CloseBookmark(workflowBookmark, decisionInfo.Agreed ? "1" : "0");
        }

        /// <summary>
        /// Creates the ChangeApproval (SVMChangeApprovalClassBase) with the specified record.
        /// </summary>
        /// <param name="record">
        /// Record with change approval data. Null value is not allow.
        /// </param>
        /// <returns>
        /// The unique identifier of the new record
        /// </returns>
        public static Guid Create(ChangeApprovalTaskRecord record)
        {
            // The new approval starts Running with a UTC CreatedDate; record must not be null
            // because its fields are read directly.
            SPSObject approvalObject = ObjectRequest.CreateObject(SVMConst.ChangeApprovalTypeId);
            approvalObject[ChangeApprovalClassName]["CreatedDate"] = DateTime.UtcNow;
            // Optional Guid fields are written only when they are not Guid.Empty, so empty values
            // leave the attributes unset. Recipient and role are also copied into the
            // InitialDecider fields, which keep the first assignee after Decide replaces
            // Recipient.
            if (record.Recipient != Guid.Empty)
            {
                approvalObject[ChangeApprovalClassName]["Recipient"] = record.Recipient;
                approvalObject[ChangeApprovalClassName]["InitialDecider"] = record.Recipient;
            }
            if (record.RecipientRole != Guid.Empty)
            {
                approvalObject[ChangeApprovalClassName]["RecipientRole"] = record.RecipientRole;
                approvalObject[ChangeApprovalClassName]["InitialDeciderRole"] = record.RecipientRole;
            }
            approvalObject["SPSCommonClassBase"]["State"] = ApprovalTaskState.Running;
            if (record.ChangeOU != Guid.Empty)
            {
                approvalObject["SPSCommonClassBase"]["OU"] = record.ChangeOU;
            }
            if (record.ChangeCostCenter != Guid.Empty)
            {
                approvalObject["SPSCommonClassBase"]["CostCenter"] = record.ChangeCostCenter;
            }
            if (record.ChangeLocation != Guid.Empty)
            {
                approvalObject["SPSCommonClassBase"]["Location"] = record.ChangeLocation;
            }
            approvalObject[ChangeApprovalClassName]["Change"] = record.Change;
            // The flag is stored as the integer 1 or 0; Decide reads it back with ParseBool and
            // treats a missing value as false.
            approvalObject[ChangeApprovalClassName]["AllRelatedMustBeDecided"] = (record.AllRelatedMustBeDecided ? 1 : 0);
            approvalObject.Update();
            // The ID is read after Update, once the object has been persisted.
            return approvalObject.ID;
        }

        /// <summary>
        /// Close Change Approval task
        /// </summary>
        /// <param name="closeTicket"></param>
        public void Close(CloseTicketInfo closeTicket)
        {
            // Load object
            string[][] properties = new[] {
                new[]{ "SPSCommonClassBase", "Reason" },
                new[] { ChangeApprovalClassName, "ClosedDate" }
            };
            // The object is loaded by closeTicket.Id, and Reason and ClosedDate are requested so
            // they can be written.
            ObjectRequest objectRequest = GetObjectRequestForOperation(SVMConst.ChangeApprovalTypeId, closeTicket.Id, properties);
            objectRequest.Load();

            // Close
            SPSObject issueObject = objectRequest.SpsObject;
            int currentState = (int)issueObject["SPSCommonClassBase"]["State"];
            // Any state other than Closed, Running included, can be closed here. An approval that
            // is already closed returns before Update, so a repeated call writes no second journal
            // entry.
            if (currentState == (int)ApprovalTaskState.Closed)
            {
                // Approval already closed
                return;
            }

            issueObject["SPSCommonClassBase"]["State"] = ApprovalTaskState.Closed;
            issueObject["SPSCommonClassBase"]["Reason"] = closeTicket.Reason;
            issueObject[ChangeApprovalClassName]["ClosedDate"] = DateTime.UtcNow;

            issueObject.Update();

            // journal entry
            ActivityAction action = (ActivityAction)closeTicket.ActivityAction;
            // Only Canceled is remapped, to CanceledByCaller, for the journal; every other action
            // is used as it came in.
            if (action == ActivityAction.Canceled) // Canceled -> CanceledByCaller
            {
                action = ActivityAction.CanceledByCaller;
            }
            var journalEntry = new JournalEntry(ObjectId, TypeId, (int)action)
            {
                Creator = SpsPrincipal.Current.InteractivePrincipal.Identity.UserFragmentID,
                Comments = closeTicket.Comments
            };

            // CHM: save Close Reason as object ID in JEP parameter as value
            journalEntry.Parameters.Add(new JournalEntryPickupValueParameter("closeReason",
                "SPSCommonPickupObjectStateReason", ConvertHelper.ParseInt(issueObject["SPSCommonClassBase"]["Reason"], 0)));

            // The close reason is read back from the updated object, parsed to an int with 0 as
            // the default, and attached as the "closeReason" pickup parameter on the
            // SPSCommonPickupObjectStateReason list before the entry is saved.
            JournalManager.AddJournalEntry(journalEntry);
        }

    }
}
