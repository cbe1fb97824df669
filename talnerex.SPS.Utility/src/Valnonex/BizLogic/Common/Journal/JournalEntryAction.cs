namespace Valnonex.BizLogic.Common.Journal
{
  /// <summary>
  /// Entry types (JournalEntry.EntryType, stored in ActivityAction) of journal entries that the
  /// business logic writes itself.
  /// </summary>
  public static class JournalEntryAction
  {
    /// <summary>The ticket was taken into process (accepted) by the business logic: ActivityAction Accept.</summary>
    public const int InProgressModifiedInBizlogic = 3;
  }
}
