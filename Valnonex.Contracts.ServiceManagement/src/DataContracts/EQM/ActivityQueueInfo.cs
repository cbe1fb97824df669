/*
 * Pairs one queue ID with several activity object IDs for UpdateQueueProfile.
 */
using System;

namespace Valnonex.Contracts.ServiceManagement.DataContracts.EQM
{
  public class ActivityQueueInfo
  {
    public Guid QueueID { get; set; }
    public Guid[] ActivityObjectIDs { get; set; }
  }
}
