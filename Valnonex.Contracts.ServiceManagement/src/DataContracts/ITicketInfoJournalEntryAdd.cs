/*
 * Implemented by UpdateTicketInfo and UpdateChangeInfo to carry journal text and a portal flag.
 */
namespace Valnonex.Contracts.ServiceManagement.DataContracts
{
  public interface ITicketInfoJournalEntryAdd
  {
    string JournalEntry { get; set; }

    bool JournalEntryVisibleInPortal { get; set; }
  }
}
