/*
 * WCF contract for the change ticket lifecycle: create, update with a journal entry, close,
 * approvals, agreement, withdrawal, comments and the progress chain. All twelve methods carry
 * OperationContract, so every one is exposed.
 */
using System;
using System.ServiceModel;
using System.ServiceModel.Web;
using Valnonex.Contracts.Common;
using Valnonex.Contracts.ServiceManagement.DataContracts;

namespace Valnonex.Contracts.ServiceManagement.ServiceContracts
{
  [ServiceContract]
  public interface IChangeService
  {
    [OperationContract]
    Guid Create(ChangeTicketInfo changeInfo);

    /// <summary>
    /// UpdateChangeInfo adds JournalEntry and its portal visibility to the ChangeTicketInfo fields.
    /// </summary>
    [OperationContract]
    void Update(UpdateChangeInfo info);

    /// <summary>
    /// Close returns an array of GUIDs rather than a single ID.
    /// </summary>
    [OperationContract]
    Guid[] Close(CloseChangeInfo closeChangeInfo);

    [OperationContract]
    CreateChangeApprovalResult CreateChangeApprovals(CreateChangeApprovalInfo approvalInfos);

    [OperationContract]
    void Agree(AgreeChangeInfo agreeInfo);

    /// <summary>
    /// Takes one ChangeApprovalDecision, while DecideChangeApprovals takes a
    /// ChangeApprovalsDecision.
    /// </summary>
    [OperationContract]
    void DecideChangeApproval(ChangeApprovalDecision decisionInfo);

    [OperationContract]
    void DecideChangeApprovals(ChangeApprovalsDecision decisionInfo);

    [OperationContract]
    ChangeAllowedActions GetChangeAllowedActions(Guid objectId);

    [OperationContract]
    void Withdraw(WithdrawInfo withdrawInfo);

    [OperationContract]
    void AddComment(CommentInfo commentInfo);

    /// <summary>
    /// Maps a change ID to a template GUID.
    /// </summary>
    [OperationContract]
    Guid GetTemplate(Guid changeId);

    [OperationContract]
    ProgressStep[] BuildProgressChainForChange(Guid changeId, bool useImages);
  }
}
