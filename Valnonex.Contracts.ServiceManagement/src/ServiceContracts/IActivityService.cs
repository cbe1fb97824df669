/*
 * Activity ticket operations cover relations, journal entries, SLA and OLA lookup, templates,
 * search, queue updates and user history. AttachRelatedTickets, AddJournalEntry and
 * GetSLATimeDurationInfo are the only three with OperationContract. Under WCF, the other methods
 * are not part of the service contract.
 */
using System;
using System.ServiceModel;
using Valnonex.Contracts.Common;
using talnerex.SPS.Contracts.ServiceManager.DataContracts;
using Valnonex.Contracts.ServiceManagement.DataContracts;
using Valnonex.Contracts.ServiceManagement.DataContracts.SearchTickets;
using Valnonex.Contracts.ServiceManagement.DataContracts.EQM;
using Valnonex.Contracts.Platform.Journal;

namespace Valnonex.Contracts.ServiceManagement.ServiceContracts
{
  [ServiceContract]
  public interface IActivityService
  {
    [OperationContract]
    void AttachRelatedTickets(Guid ticketId, Guid[] relatedTicketIds);

    [OperationContract]
    void AddJournalEntry(JournalEntry entry);

    SlaInfo GetSuitableSLAsForTicket(TicketInfoForSla ticketInfo);

    QuickCallTemplateInfo GetQuickCallTemplateInfo(Guid quickCallId);

    TaskTemplateInfo GetTaskTemplateInfo(Guid fragmentId);

    ChangeTemplateInfo GetChangeTemplateInfo(Guid fragmentId);

    ChangeTemplateInfo GetDefaultChangeTemplate();

    CategoryInfo GetCategoryInfo(Guid categoryId);

    [OperationContract]
    SLATimeDurationInfo GetSLATimeDurationInfo(Guid activityId, int duration, GetSLATimeDurationInfo requestInfo);

    /// <summary>
    /// Accepts any TicketSearchRequest, so a ChangeSearchRequest or TaskSearchRequest carries its
    /// fixed TypeId here.
    /// </summary>
    TicketSearchResult Search(TicketSearchRequest ticketSearchRequest);

    ActivityTicketInfo GetTicketInfo(Guid objectId);

    /// <summary>
    /// The parameter type is fully qualified because its namespace is not imported by this file.
    /// </summary>
    Guid[] GetSuitableOLAsForTicket(Valnonex.ServiceManager.Contracts.ServiceContracts.TicketInfoForOla ticketInfo);

    void InformActivityChange(Guid objectId, TicketChangeType changeType);

    /// <summary>
    /// The false default for includeTicketFields is compiled into each call site.
    /// </summary>
    ActivityTicketInfo GetActivityInfo(Guid objectId, bool includeTicketFields = false);

    CloseTicketSolution GetSolutionFromKbArticle(Guid kbArticleId);


    /// <summary>
    /// One ActivityQueueInfo carries both the queue and all target activity object IDs.
    /// </summary>
    void UpdateQueueProfile(ActivityQueueInfo info);

    ActivityHistoryInfo[] GetUserActivities(UserActivitiesInfo info);
  }
}
