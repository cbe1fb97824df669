using System;

namespace Valnonex.BizLogic.Common.Journal
{
  /// <summary>A stored journal entry as read back by JournalManager.GetObjectEntries.</summary>
  public class JournalObjectEntry
  {
    public Guid Id { get; set; }

    public Guid ObjectId { get; set; }

    public int EntryType { get; set; }

    public DateTime? CreatedDate { get; set; }

    public Guid? Creator { get; set; }

    /// <summary>The entry's text as HTML.</summary>
    public string Body { get; set; }

    public bool VisibleInPortal { get; set; }
  }
}
