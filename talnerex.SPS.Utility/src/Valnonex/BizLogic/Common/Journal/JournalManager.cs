using System;
using System.Collections.Generic;
using System.Data;
using Valnonex.Common.Html;
using Valnonex.Contracts.Platform.Journal;
using talnerex.SPS.DataLayer;
using talnerex.SPS.Security;

namespace Valnonex.BizLogic.Common.Journal
{
  /// <summary>
  /// Writes journal entries of objects (orders, tickets, licences, ...) as fragments of the journal
  /// class and reads them back. An entry is stored under the object it belongs to (UsedInType) and
  /// that object's type (TypeID); its entry type goes to ActivityAction, its comments to
  /// SolutionHTML (and as plain text to Solution), its parameters serialized to SolutionParams.
  /// </summary>
  public static class JournalManager
  {
    public const string JournalClassName = "SPSJournalClassBase";

    private static Guid JournalClassId => SPSDataEngineSchemaReader.ClassGetIDFromName(JournalManager.JournalClassName);

    /// <summary>
    /// Stores the entry and returns the ID of the new journal fragment. An entry whose Publish is
    /// cleared is held back: nothing is written and Guid.Empty is returned. Without a creator the
    /// current user is written as creator.
    /// </summary>
    public static Guid AddJournalEntry(JournalEntry entry)
    {
      if (entry == null)
        throw new ArgumentNullException(nameof (entry));
      if (!entry.Publish)
        return Guid.Empty;
      Guid entryId = Guid.NewGuid();
      SPSFragment fragment = FragmentRequest.CreateFragment(JournalManager.JournalClassId, entryId);
      fragment["UsedInType"] = entry.ObjectId;
      fragment["TypeID"] = entry.ObjectTypeId;
      fragment["ActivityAction"] = entry.EntryType;
      fragment["CreatedDate"] = DateTime.UtcNow;
      Guid? creator = entry.Creator ?? SpsIdentity.Current?.UserFragmentID;
      if (creator.HasValue)
        fragment["Creator"] = creator.Value;
      if (entry.Comments != null)
      {
        fragment["SolutionHTML"] = entry.Comments;
        fragment["Solution"] = HtmlConverter.ConvertHtmlToPlainText(entry.Comments);
      }
      fragment["VisibleInPortal"] = entry.VisibleInPortal;
      fragment["SolutionParams"] = entry.Parameters.Serialize();
      fragment.Update();
      return entryId;
    }

    /// <summary>
    /// Journal entries of one object, oldest first. With visibleInPortal only the entries shown in
    /// the portal; filter (a where clause on the journal class, may be empty) narrows them further.
    /// </summary>
    public static IEnumerable<JournalObjectEntry> GetObjectEntries(Guid objectId, bool visibleInPortal, string filter)
    {
      string where = string.Format("UsedInType = '{0}'", objectId);
      if (visibleInPortal)
        where += " AND VisibleInPortal = 1";
      if (!string.IsNullOrEmpty(filter))
        where += " AND (" + filter + ")";
      DataTable table = FragmentRequestReport.SimpleLoad(JournalManager.JournalClassId,
        "ID, ActivityAction, CreatedDate, Creator, SolutionHTML, VisibleInPortal", where);
      List<JournalObjectEntry> entries = new List<JournalObjectEntry>();
      foreach (DataRow row in table.Rows)
        entries.Add(new JournalObjectEntry()
        {
          Id = (Guid) row["ID"],
          ObjectId = objectId,
          EntryType = row["ActivityAction"] is DBNull ? 0 : Convert.ToInt32(row["ActivityAction"]),
          CreatedDate = row["CreatedDate"] is DBNull ? (DateTime?) null : (DateTime) row["CreatedDate"],
          Creator = row["Creator"] is DBNull ? (Guid?) null : (Guid) row["Creator"],
          Body = row["SolutionHTML"] as string,
          VisibleInPortal = !(row["VisibleInPortal"] is DBNull) && Convert.ToBoolean(row["VisibleInPortal"])
        });
      entries.Sort((a, b) => Nullable.Compare(a.CreatedDate, b.CreatedDate));
      return entries;
    }
  }
}
