/*
 * Service contract for actions on activities of any ticket type. Most bulk methods take a typeIds
 * and an objectIds array side by side, the same pair PauseTicketsInfo carries as parallel arrays;
 * TakeOverActivities takes only object ids, and Forward takes ObjectDescriptor items instead.
 * Searches use the TicketSearchAdvanced contracts, and SLA choice uses TicketInfo.
 */
using System;
using System.Collections.Generic;
using talnerex.SPS.Contracts.ServiceManager.DataContracts;

namespace talnerex.SPS.Contracts.ServiceManager.ServiceContracts
{
  /// <summary>
  /// Actions shared by all ticket types (incidents, service requests, changes, tasks): state
  /// changes, forwarding, mails, time tracking and the escalation and priority rules.
  /// </summary>
  public interface ICommonActivityService
  {
    void CloseActivities(Guid[] typeIds, Guid[] objectIds);

    void ReopenActivities(Guid[] typeIds, Guid[] objectIds);

    void Reopen(Guid typeId, Guid activityId, string reasons, string reasonsHtml);

    void AcceptActivities(Guid[] typeIds, Guid[] objectIds);

    void TakeOverActivities(Guid[] objectIds);

    void MarkAsReadActivities(Guid[] typeIds, Guid[] objectIds);

    void MarkAsUnreadActivities(Guid[] typeIds, Guid[] objectIds);

    void EditActivities(Guid[] typeIds, Guid[] objectIds);

    void Forward(Guid roleID, Guid userID, Guid olaID, ObjectDescriptor[] selectedObjects, string commentHtml);

    void Postback(Guid typeId, Guid objectId, string comments, string commentsHTML);

    void PauseActivities(PauseTicketsInfo info);

    void SendEmail(Guid typeId, Guid activityId, EmailInfo info);

    void Notify(Guid typeId, Guid activityId, int action, Guid[] recipients, Guid[] recipientRoles);

    void TrackTime(TrackTimeInfo info);

    int GetPriorityFromImpactAndUrgency(int impact, int urgency);

    ObjectDescriptor[] GetAutoClosedTickets(ObjectDescriptor ticket);

    Guid GetResponsibleRoleFromCategory(Guid categoryId);

    /// <summary>
    /// The two overloads differ only in ticketType, passed as an int rather than a TicketType;
    /// pausedMinutes is one int total, not a list of pausing periods.
    /// </summary>
    ActivityEscalationData CalculateEscalationPoints(Guid slaId, int priority, DateTime ticketCreatedDate, int pausedMinutes);

    ActivityEscalationData CalculateEscalationPoints(Guid slaId, int priority, int ticketType, DateTime ticketCreatedDate, int pausedMinutes);

    void AddConfigurationItem(Guid activityTypeId, Guid activityId, Guid[] objectIds, Guid objectTypeID);

    /// <summary>
    /// Takes the ticket data the SLAs are chosen by and returns the ids of the suitable SLAs as an
    /// array.
    /// </summary>
    Guid[] GetSuitableSLAsForTicket(TicketInfo ticketInfo);

    void ReactivateActivities(Guid[] activityTypeIds, Guid[] activityIds);

    TicketSearchResultset ExecuteSearch(TicketSearchAdvanced filters);

    /// <summary>
    /// Besides baseImpact it takes assets and services, plus linkedAssets and linkedServices as
    /// separate collections.
    /// </summary>
    int CalculateImpact(Guid activityObjectId, Guid activityObjectTypeId, int baseImpact, ICollection<Guid> assets, ICollection<Guid> services, ICollection<Guid> linkedAssets, ICollection<Guid> linkedServices);
  }
}
