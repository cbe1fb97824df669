/*
 * Carries call details for the call tracker's AddJournalEntry, with nullable user and incident
 * references.
 */
using System;

namespace Valnonex.Contracts.ServiceManagement.DataContracts.CallTracker
{
  public class JournalInfo
  {
    public Guid? UserID { get; set; }

    public string UserName { get; set; }

    public string Phone { get; set; }

    public Guid? IncidentObjectID { get; set; }

    public bool IsCallAnswered { get; set; }
  }
}
