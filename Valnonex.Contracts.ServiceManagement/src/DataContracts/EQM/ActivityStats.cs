/*
 * One activity's state, type and dates, listed under ProfileStats.Activities; LastJournalDate is
 * an int, not a DateTime.
 */
using System;

namespace Valnonex.Contracts.ServiceManagement.DataContracts.EQM
{
  public class ActivityStats
  {
    public Guid Id { get; set; }

    public string State { get; set; }

    public DateTime CreatedDate { get; set; }

    public int LastJournalDate { get; set; }

    public string Type { get; set; }

    public Guid ObjectId { get; set; }
  }
}
