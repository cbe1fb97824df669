/*
 * Plain holder pairing an Id with a ticket number and a subject.
 */
using System;

namespace Valnonex.Contracts.ServiceManagement.DataContracts;

public class ActivityHistoryInfo
{
    public string TicketNumber { get; set; }
    public string Subject { get; set; }
    public Guid Id { get; set; }
}
