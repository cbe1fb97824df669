/*
 * Exposes change-ticket operations through IChangeService by passing each call to a single Change
 * component built in the constructor. Every call except CreateChangeApprovals wraps the component
 * call in a using SpsBizLogicSecurityContext, which is disposed when the call returns or throws.
 * The static constructor registers CloseTicketProfile with the AutoMapper adapter registry before
 * any instance exists. BuildProgressChainForChange also runs inside a UI transaction from the
 * injected IDbProvider, and it is the only member that uses that provider.
 */
using System;
using AutoMapper;
using Valnonex.Common.DomainModel.Adapter;
using Valnonex.Contracts.ServiceManagement.DataContracts;
using Valnonex.Contracts.ServiceManagement.ServiceContracts;
using Valnonex.Contracts.Common;
using Valnonex.Persistence.Contracts;
using talnerex.ServiceManager.Common.Profiles;
using talnerex.SPS.Security;
using AddToSacChangeInfo = talnerex.SPS.Contracts.ServiceManager.DataContracts.AddToSacChangeInfo;
using Valnonex.ServiceRepository.Contracts.Components;
using talnerex.ServiceManager.BizLogic.Components;

namespace Valnonex.ServiceManager.BizLogic.Services
{
  public class ChangeService : IChangeService
  {
    private readonly IDbProvider _dbProvider;

    protected Change ChangeComponent { get; }

    /// <summary>
    /// A static constructor runs once per AppDomain, before the first instance or static access, so
    /// this constructor registers the profile just once.
    /// </summary>
    static ChangeService()
    {
      AutomapperTypeAdapterRegistry.RegisterProfile(new CloseTicketProfile());
    }

    public ChangeService(IDbProvider dbProvider)
    {
      // Stored without a null check; a null provider fails only when BuildProgressChainForChange
      // is called.
      _dbProvider = dbProvider;
      ChangeComponent = new Change();
    }

    public Guid Create(ChangeTicketInfo info)
    {
      // Returning inside the using still disposes the security context after Create has produced
      // its result.
      using (new SpsBizLogicSecurityContext())
      {
        return ChangeComponent.Create(info);
      }
    }

    public Guid[] Close(CloseChangeInfo closeChangeInfo)
    {
      using (new SpsBizLogicSecurityContext())
      {
        return ChangeComponent.Close(closeChangeInfo);
      }
    }

    public CreateChangeApprovalResult CreateChangeApprovals(CreateChangeApprovalInfo approvalInfos)
    {
      // Runs without the security context that every other operation here opens.
      return ChangeComponent.CreateChangeApprovals(approvalInfos);
    }

    public void Agree(AgreeChangeInfo agreeInfo)
    {
      using (new SpsBizLogicSecurityContext())
      {
        ChangeComponent.Agree(agreeInfo);
      }
    }

    public void Update(UpdateChangeInfo updateChangeInfo)
    {
      using (new SpsBizLogicSecurityContext())
      {
        ChangeComponent.Update(updateChangeInfo);
      }
    }

    public void DecideChangeApprovals(ChangeApprovalsDecision decisionInfo)
    {
      using (new SpsBizLogicSecurityContext())
      {
        ChangeComponent.DecideChangeApprovals(decisionInfo);
      }
    }

    public void DecideChangeApproval(ChangeApprovalDecision decisionInfo)
    {
      using (new SpsBizLogicSecurityContext())
      {
        ChangeComponent.DecideChangeApproval(decisionInfo);
      }
    }

    public void Withdraw(WithdrawInfo withdrawInfo)
    {
      using (new SpsBizLogicSecurityContext())
      {
        ChangeComponent.Withdraw(withdrawInfo);
      }
    }

    public void AddComment(CommentInfo commentInfo)
    {
      using (new SpsBizLogicSecurityContext())
      {
        ChangeComponent.AddComment(commentInfo);
      }
    }

    public Guid GetTemplate(Guid changeId)
    {
      using (new SpsBizLogicSecurityContext())
      {
        return ChangeComponent.GetTemplate(changeId);
      }
    }

    public ProgressStep[] BuildProgressChainForChange(Guid changeId, bool useImages = false)
    {
      using (new SpsBizLogicSecurityContext())
      {
        // The lambda captures changeId and useImages, and RunInUiTransaction returns the lambda's
        // array. The transaction begins after the security context opens and ends before the
        // context is disposed.
        return this._dbProvider.RunInUiTransaction<ProgressStep[]>(() => ChangeComponent.BuildProgressChainForChange(changeId, useImages));
      }
    }

    public ChangeAllowedActions GetChangeAllowedActions(Guid objectId)
    {
      using (new SpsBizLogicSecurityContext())
      {
        return ChangeComponent.GetChangeAllowedActions(objectId);
      }
    }

    public void AddToServiceAvailabilityCenter(Guid objectID, AddToSacChangeInfo info)
    {
      using (new SpsBizLogicSecurityContext())
      {
        ChangeComponent.AddToServiceAvailabilityCenter(objectID, info);
      }
    }

    public void RemoveFromServiceAvailabilityCenter(Guid changeID, bool removeServiceFromSac)
    {
      using (new SpsBizLogicSecurityContext())
      {
        ChangeComponent.RemoveFromServiceAvailabilityCenter(changeID, removeServiceFromSac);
      }
    }
  }
}
