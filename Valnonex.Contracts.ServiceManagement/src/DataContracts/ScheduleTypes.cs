/*
 * Values start at 1, so a default 0 matches no member.
 */
namespace Valnonex.Contracts.ServiceManagement.DataContracts
{
  public enum ScheduleTypes
  {
    Daily = 1,
    Weekly = 2,
    Monthly = 3,
    Yearly = 4
  }
}
