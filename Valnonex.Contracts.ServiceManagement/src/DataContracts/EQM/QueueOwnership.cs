/*
 * Links queues to optional cost center, location and org unit IDs, together with activity IDs.
 */
using System;
using System.Collections.Generic;

namespace Valnonex.Contracts.ServiceManagement.DataContracts.EQM
{
  public class QueueOwnership
  {
    public IEnumerable<Guid> QueueIDs { get; set; }

    public Guid? CostCenterID { get; set; }
    public Guid? LocationID { get; set; }
    public Guid? OrgUnitID { get; set; }

    /// <summary>
    /// ActivityCount is a separate field, and nothing here ties it to ActivityIDs.
    /// </summary>
    public int ActivityCount { get; set; }
    public IEnumerable<Guid> ActivityIDs { get; set; }
  }
}
