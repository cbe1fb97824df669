/*
 * Exposes incident operations through IIncidentService by passing each call to a single Incident
 * component built in the constructor. Most calls run inside a using SpsBizLogicSecurityContext.
 * Accept, Edit, Forward, ReturnToRole, Pause, TrackWorkingTime, GetQuickCalls(GetQuickCallsInfo)
 * and GetUserQuickCallsAudienceWhereExpression call the component directly. Both Update overloads
 * also open a HistoryContextScope around the component call. They build it from a fresh history
 * id, a fixed context id and the name DefaultTransmute. When the caller asks to skip the
 * compliance rule event, they set the compliance rule context id to the skip-processing constant.
 */
using System;
using Valnonex.Contracts.ServiceManagement.DataContracts;
using Valnonex.Contracts.ServiceManagement.ServiceContracts;
using talnerex.SPS.DataLayer.Transaction;
using talnerex.SPS.Security;
using talnerex.ServiceManager.BizLogic.Components;
using talnerex.SPS.Contracts.ServiceManager.DataContracts;

namespace Valnonex.ServiceManager.BizLogic.Services
{
  public class IncidentService : IIncidentService
  {
    /// <summary>
    /// One component per service instance, shared by every call; the getter-only property can be
    /// assigned only in the constructor.
    /// </summary>
    protected Incident IncidentComponent { get; }

    public IncidentService()
    {
      IncidentComponent = new Incident();
    }

    public bool IsAlreadyMerged(Guid[] ids)
    {
      using (new SpsBizLogicSecurityContext())
      {
        return IncidentComponent.IsAlreadyMerged(ids);
      }
    }

    public int GetStatus(Guid incidentID)
    {
      using (new SpsBizLogicSecurityContext())
      {
        return IncidentComponent.GetStatus(incidentID);
      }
    }

    public Guid[] GetQuickCalls()
    {
      using (new SpsBizLogicSecurityContext())
      {
        return IncidentComponent.GetQuickCalls();
      }
    }

    public string GetEmpirumAssetId(Guid assetId)
    {
      using (new SpsBizLogicSecurityContext())
      {
        return IncidentComponent.GetEmpirumAssetId(assetId);
      }
    }

    public string GetSilverbackAssetId(Guid assetId)
    {
      using (new SpsBizLogicSecurityContext())
      {
        return IncidentComponent.GetSilverbackAssetId(assetId);
      }
    }

    public void Close(CloseIncidentInfo info)
    {
      using (new SpsBizLogicSecurityContext())
      {
        IncidentComponent.Close(info);
      }
    }

    public Guid Create(IncidentTicketInfo info)
    {
      using (new SpsBizLogicSecurityContext())
      {
        return IncidentComponent.Create(info);
      }
    }

    public void Rate(RatingInfo info)
    {
      using (new SpsBizLogicSecurityContext())
      {
        IncidentComponent.Rate(info);
      }
    }

    public void Reopen(ReopenTicketCommonInfo info)
    {
      using (new SpsBizLogicSecurityContext())
      {
        IncidentComponent.Reopen(info);
      }
    }

    public void Withdraw(WithdrawInfo info)
    {
      using (new SpsBizLogicSecurityContext())
      {
        IncidentComponent.Withdraw(info);
      }
    }

    public void AddComment(CommentInfo commentInfo)
    {
      using (new SpsBizLogicSecurityContext())
      {
        IncidentComponent.AddComment(commentInfo);
      }
    }

    public void Accept(AcceptIncidentsInfo acceptInfo)
    {
      // Runs without the SpsBizLogicSecurityContext that most other operations here open; Edit,
      // Forward, ReturnToRole, Pause and TrackWorkingTime do the same.
      IncidentComponent.Accept(acceptInfo);
    }

    public void Edit(EditIncidentsInfo editInfo)
    {
      IncidentComponent.Edit(editInfo);
    }

    public void Forward(ForwardIncidentsInfo forwardInfo)
    {
      IncidentComponent.Forward(forwardInfo);
    }

    public void ReturnToRole(Guid objectId, string comments)
    {
      IncidentComponent.ReturnToRole(objectId, comments);
    }

    public void Pause(PauseIncidentsInfo pauseInfo)
    {
      IncidentComponent.Pause(pauseInfo);
    }

    public void Merge(MergeIncidentsInfo mergeInfo)
    {
      using (new SpsBizLogicSecurityContext())
      {
        IncidentComponent.Merge(mergeInfo);
      }
    }

    public void TrackWorkingTime(TrackTimeIncidentsInfo trackTimeInfo)
    {
      IncidentComponent.TrackWorkingTime(trackTimeInfo);
    }

    public void Update(UpdateIncidentInfo updateInfo)
    {
      using (new SpsBizLogicSecurityContext())
      {
        // A new Guid on each call, so no two updates share a history context id.
        Guid historyGuid = Guid.NewGuid();
        // Both Update overloads use this same fixed context id and name, so a change to one must
        // be made in both places.
        Guid contextGuid = new Guid("65D1A577-A97A-C1D8-EC65-08D60CC02DCC");
        HistoryContext context = new HistoryContext(historyGuid, contextGuid, "DefaultTransmute");
        // If SkipRaiseCoRuEvent is true, the id becomes the platform's skip-processing constant;
        // if false, it is Guid.Empty.
        context.ComplianceRuleContextId = updateInfo.SkipRaiseCoRuEvent ? 
          Valnonex.Contracts.Platform.ComplianceRules.Constants.ContextIdSkipProcessing : 
          Guid.Empty;

        // The history scope opens inside the security context and is disposed before it, so the
        // component's update runs with both in effect.
        using (new HistoryContextScope(context))
        {
          IncidentComponent.Update(updateInfo);
        }
      }
    }

    /// <summary>
    /// Same history setup as the other overload, but the skip flag arrives as a parameter and is
    /// also passed on to the component.
    /// </summary>
    public void Update(TicketTransmutationInfo info, bool skipRaiseCoRuEvent)
    {
      using (new SpsBizLogicSecurityContext())
      {
        Guid historyGuid = Guid.NewGuid();
        Guid contextGuid = new Guid("65D1A577-A97A-C1D8-EC65-08D60CC02DCC");
        HistoryContext context = new HistoryContext(historyGuid, contextGuid, "DefaultTransmute");
        context.ComplianceRuleContextId = skipRaiseCoRuEvent ? 
          Valnonex.Contracts.Platform.ComplianceRules.Constants.ContextIdSkipProcessing : 
          Guid.Empty;

        using (new HistoryContextScope(context))
        {
          // The flag drives both the history context's compliance rule id above and the
          // component's own handling.
          IncidentComponent.Update(info, skipRaiseCoRuEvent);
        }
      }
    }

    public IncidentTicketDetailsInfo[] GetIncidentsForMobile(GetIncidentsInfo getIncidentsInfo)
    {
      using (new SpsBizLogicSecurityContext())
      {
        return IncidentComponent.GetIncidentsForMobile(getIncidentsInfo);
      }
    }

    public QuickCallInfo[] GetQuickCalls(GetQuickCallsInfo info)
    {
      return IncidentComponent.GetQuickCalls(info);
    }

    public string GetUserQuickCallsAudienceWhereExpression(Guid userId)
    {
      return IncidentComponent.GetUserQuickCallsAudienceWhereExpression(userId);
    }

    public void Transmute(TransmutationInfo info)
    {
      using (new SpsBizLogicSecurityContext())
      {
        IncidentComponent.Transmute(info);
      }
    }
  }
}
