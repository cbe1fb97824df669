/*
 * Recurrence settings for the ticket identified by ObjectID. They include a schedule type; day,
 * week-mask and month parameters; a start time; limits through CycleLimit, EndAfter and MaxCycle;
 * and a Disabled flag. All members are plain settable properties with no checks.
 */
using System;

namespace Valnonex.Contracts.ServiceManagement.DataContracts;

public class RecurrencyTicketRequest
{
    public Guid ObjectID { get; set; }
    public bool Disabled { get; set; }
    public ScheduleTypes ScheduleType { get; set; }
    public int DaysPeriod { get; set; }
    public DaysWeek WeekMask { get; set; }
    public bool IsDay { get; set; }
    public int DayOfMonth { get; set; }
    public int MonthPeriod { get; set; }
    public int DayNumber { get; set; }
    public int ActivationDay { get; set; }
    public int NumberOfMonth { get; set; }
    public DateTime StartFrom { get; set; }
    public int CycleLimit { get; set; }
    public DateTime EndAfter { get; set; }
    public int MaxCycle { get; set; }
}
