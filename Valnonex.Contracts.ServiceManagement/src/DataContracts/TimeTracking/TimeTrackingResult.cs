/*
 * Total plus nullable Items, which may hold personal or manager records typed as the base.
 */
#nullable enable
using System.Collections.Generic;

namespace Valnonex.Contracts.ServiceManagement.DataContracts.TimeTracking
{
  public class TimeTrackingResult
  {
    public int Total { get; set; }
    public IEnumerable<TimeTrackingRecordBase>? Items { get; set; }
  }
}
