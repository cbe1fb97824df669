/*
 * Finds open tickets, incidents and service requests whose recipient has left them unchanged for a
 * configured number of days, and raises one no-progress reminder event per recipient. Settings
 * from the service desk configuration decide whether the run happens, which states and ages
 * qualify and how often a ticket is reminded again. Qualifying rows are filtered by the repeat
 * cycle, grouped by recipient and stamped with a new LastResponsibleRemindDate. The event is then
 * passed to the compliance rule engine, where a disabled rule surfaces as ComplianceRuleException
 * and is only logged.
 */
namespace talnerex.ServiceManager.BizLogic.Services
{
  using Valnonex.Common;
  using Valnonex.Hosting.Contracts;
  using Valnonex.Runtime.CompilerServices;
  using System;
  using System.Collections.Generic;
  using System.Data;
  using System.Linq;
  using talnerex.ServiceManager.Common.DataContracts;
  using talnerex.SPS.ComplianceRules;
  using talnerex.SPS.ComplianceRules.Base.Core;
  using talnerex.SPS.Contracts.ComplianceRules;
  using talnerex.SPS.DataLayer;
  using talnerex.SPS.DataLayer.Command;
  using talnerex.SPS.Utility.GlobalConfiguration;

  public class ResponsibleReminderService
  {
    /// <summary>
    /// Expression-bodied, so the service is resolved from the container again on each access.
    /// </summary>
    private static IComplianceRuleEventService _complianceRuleEngine => ContainerFactory.Resolver.Get<IComplianceRuleEventService>();

    [ProfilePerformance]
    [LogAspect]
    public void SendResponsibleReminderMails()
    {
      var config = GlobalConfigurationProvider.Instance.ServiceDeskConfiguration;
      // The whole run is skipped when no-progress reminders are turned off.
      if (!config.NoProgressActivitiesRemind)
      {
        LogHelper.WriteFormat(LogType.DEBUG, "Service Desk - Responsible Reminder manager: Responsible reminder mails are disabled.");
        return;
      }

      // The state list from configuration is placed directly inside IN (...); a ticket qualifies
      // once the days since LastChangeDate reach the start day, e.g. start day 3 and a change 4
      // days ago.
      var tickets = FragmentRequestBase.SimpleLoad(
        SVMConst.ActivityClassBaseId,
        "T(SPSCommonClassBase).TypeID AS TypeID, [Expression-ObjectID] AS ObjectID, Recipient AS Recipient, LastChangeDate AS LastChangeDate, LastResponsibleRemindDate AS LastResponsibleRemindDate",
        string.Format($@"T(SPSCommonClassBase).TypeID IN ('{SVMConst.TicketTypeId}', '{SVMConst.IncidentTypeId}', '{SVMConst.ServiceRequestTypeId}')
	AND T(SPSCommonClassBase).State IN ({config.NoProgressRemindWhereStatusIn})
	AND Recipient IS NOT NULL
	AND DATEDIFF(Day, LastChangeDate, GETDATE()) >= {config.NoProgressStartReminderDay}")).Rows;

      if (tickets.Count == 0)
      {
        LogHelper.WriteFormat(LogType.INFO, "Service Desk - Responsible Reminder manager: No tickets found for responsible reminder.");
        return;
      }

      // Tuple fields: Item1 recipient, Item2 type, Item3 object ID, Item4 last remind date, which
      // is DateTime.MinValue when the ticket has never been reminded.
      var data = tickets.Cast<DataRow>()
        .Select(row => new ValueTuple<Guid, Guid, Guid, DateTime>(row.Field<Guid?>("Recipient") ?? Guid.Empty, row.Field<Guid?>("TypeID") ?? Guid.Empty, row.Field<Guid?>("ObjectID") ?? Guid.Empty, row.Field<DateTime?>("LastResponsibleRemindDate") ?? DateTime.MinValue))
        .ToArray();

      // Cycle 3 keeps only tickets never reminded; cycle 2 keeps those reminded at least
      // NoProgressRemindEvery days ago (every 7, last reminder 8 days ago: kept), and
      // never-reminded ones pass because MinValue gives a huge gap; other values keep all rows.
      if (config.NoProgressRepeatNotificationCycle == 3)
      {
        data = data.Where(t => t.Item4 == DateTime.MinValue).ToArray();
      }
      else if (config.NoProgressRepeatNotificationCycle == 2)
      {
        data = data.Where(t => (DateTime.UtcNow - t.Item4).Days >= config.NoProgressRemindEvery).ToArray();
      }

      // One group per recipient, so each recipient gets one event item covering all of their
      // tickets.
      var groups = data.GroupBy(r => r.Item1).ToDictionary(g => g.Key, g => g);
      var ticketsToUpdateIds = new List<Guid>();

      var eventContext = new EventContextDTO(SVMConst.CR_Ticket_RemindNoProgress_Id);
      foreach (var ticket in groups)
      {
        // The item always uses the ticket type ID and the first ticket's ID; the full list travels
        // in TicketObjectIDs.
        var item = new EventItem(SVMConst.TicketTypeId, ticket.Value.FirstOrDefault().Item3, DateTime.UtcNow);

        var ticketIds = ticket.Value.Select(t => t.Item3).ToArray();
        ticketsToUpdateIds.AddRange(ticketIds);

        // IDs are quoted and comma-joined, e.g. two tickets give 'id1', 'id2'.
        var eventItemData = new EventItemData("TicketObjectIDs", "'" + string.Join("', '", ticketIds) + "'");
        item.Data.Add(eventItemData);

        eventContext.Items.Add(item);
      }

      // The remind date is stamped before the event is registered, so it is kept even when the
      // rule turns out to be disabled.
      var command = new UpdateQueryCommand(SVMConst.ActivityClassBaseId, "LastResponsibleRemindDate", string.Format("'{0}' as LastResponsibleRemindDate", DateTime.UtcNow), AsqlHelper.BuildInCondition("[Expression-ObjectID]", ticketsToUpdateIds));
      command.Execute();


      try
      {
        _complianceRuleEngine.RegisterEvent(eventContext);
      }
      catch (ComplianceRuleException)
      {
        LogHelper.WriteFormat(LogType.DEBUG, "SVM: The Compliance Rule (SPSComplianceRuleClassBase.[Expression-ObjectID] = '{0}') is not executed because it is disabled.", SVMConst.CR_Ticket_RemindNoProgress_Id);
      }
    }
  }
}
