/*
 * Adds an AddJournalEntryInfo journal entry to the inherited ticket activity fields for creation.
 */
using Valnonex.Contracts.Platform.Data;
using Valnonex.Contracts.Platform.Journal;
using talnerex.SPS.Contracts.ServiceManager.DataContracts;

namespace Valnonex.Contracts.ServiceManagement.DataContracts
{
  public class TicketCreateInfo : TicketActivityInfo
  {
    public AddJournalEntryInfo JournalEntry { get; set; }
  }
}
