/*
 * Completes an association table that is already in the base DataSet. Rows still lacking their
 * inner key are either dropped or filled from inserted rows of the update table. The changes are
 * then committed, and ID, if present, becomes the unique primary key.
 */
using System.Data;

namespace talnerex.SPS.DataLayer.Related
{
  internal class AssocTableBuilderN2M : AssocTableBuilder
  {
    internal AssocTableBuilderN2M(FragmentRequestRelatedN2M fragmentRequestRelated)
      : base(fragmentRequestRelated)
    {
    }

    internal override void Build()
    {
      // Without an existing association table there is nothing to complete.
      if (!this.BaseDataSet.Tables.Contains(this.fragmentRequestRelated.AssocTableName))
        return;
      DataTable table = this.BaseDataSet.Tables[this.fragmentRequestRelated.AssocTableName];
      DataRow[] pendingRows = table.Select("[" + this.fragmentRequestRelated.AssocTableInnerAttributeName + "] is null");
      // The view holds only rows whose inner key is set, sorted on the outer key so Find searches
      // that column. Being live, it also picks up rows filled in later in this loop.
      DataView dataView = new DataView(table, string.Format("[{0}] is not null", this.fragmentRequestRelated.AssocTableInnerAttributeName), this.fragmentRequestRelated.AssocTableOuterAttributeName, DataViewRowState.CurrentRows);
      foreach (DataRow row in pendingRows)
      {
        // An outer value already paired with an inner key makes this pending row a duplicate. For
        // example, with two rows for outer G where one already has its inner key, the null one is
        // deleted.
        if (dataView.Find(row[this.fragmentRequestRelated.AssocTableOuterAttributeName]) >= 0)
        {
          row.Delete();
        }
        else
        {
          DataRow[] updateRows = this.fragmentRequestRelated.UpdateTable.Select(string.Format("[{0}]=Convert('{1}', 'System.Guid') AND [Update-Status]={2}", this.fragmentRequestRelated.AssocTableOuterAttributeName, row[this.fragmentRequestRelated.AssocTableOuterAttributeName], (int) FragmentRequestRelated.UpdateStatus.Inserted));
          // No inserted update row for this outer key means the link can't be filled, so the row
          // is dropped; with several matches only the first is used.
          if (updateRows.Length == 0)
          {
            row.Delete();
          }
          else
          {
            DataRow dataRow = updateRows[0];
            row[this.fragmentRequestRelated.AssocTableInnerAttributeName] = dataRow[this.fragmentRequestRelated.AssocTableInnerAttributeName];
            row[this.fragmentRequestRelated.AssocTableOuterAttributeName] = dataRow[this.fragmentRequestRelated.AssocTableOuterAttributeName];
            if (table.Columns.Contains("ID") && this.fragmentRequestRelated.UpdateTable.Columns.Contains("ID"))
              row["ID"] = dataRow["ID"];
            if (table.Columns.Contains("TimeStamp") && this.fragmentRequestRelated.UpdateTable.Columns.Contains("TimeStamp"))
              row["TimeStamp"] = dataRow["TimeStamp"];
          }
        }
      }
      // Committing removes the deleted rows, so the uniqueness and primary key set below apply
      // only to surviving rows.
      table.AcceptChanges();
      if (!table.Columns.Contains("ID"))
        return;
      DataColumn column = table.Columns["ID"];
      column.Unique = true;
      table.PrimaryKey = new DataColumn[1]{ column };
    }
  }
}
