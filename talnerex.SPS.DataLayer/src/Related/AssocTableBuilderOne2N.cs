/*
 * Sets the relation's other-side key in each row of the related data table, taking the value from
 * the fragment ID, from pending update rows, or from a single object class row. It commits those
 * values, then fills a new association table from the table's inner and outer columns.
 */
using System.Data;

namespace talnerex.SPS.DataLayer.Related
{
  internal class AssocTableBuilderOne2N : AssocTableBuilder
  {
    internal AssocTableBuilderOne2N(FragmentRequestRelatedOne2N fragmentRequestRelated)
      : base(fragmentRequestRelated)
    {
    }

    internal override void Build()
    {
      DataTable table = this.BaseDataSet.Tables[this.fragmentRequestRelated.DataTableName];
      if (this.fragmentRequestRelated.HasFragmentId)
      {
        foreach (DataRow row in (InternalDataCollectionBase) table.Rows)
          row[this.fragmentRequestRelated.ObjectAttribute.RelationAttributeOtherSide.Name] = this.fragmentRequestRelated.FragmentID;
      }
      else
      {
        if (this.fragmentRequestRelated.UpdateTable != null && this.fragmentRequestRelated.UpdateTable.Rows.Count > 0)
        {
          DataRow[] rows = this.fragmentRequestRelated.UpdateTable.Select("[Update-Status]<>" + ((int) FragmentRequestRelated.UpdateStatus.Deleted).ToString());
          for (int index = 0; index < rows.Length; ++index)
          {
            DataRow dataRow = rows[index];
            // Rows.Find searches the table's primary key, so the outer value must be a key of that
            // table; update rows with no match are skipped.
            DataRow row = table.Rows.Find(dataRow[this.fragmentRequestRelated.AssocTableOuterAttributeName]);
            if (row != null)
            {
              row[this.fragmentRequestRelated.ObjectAttribute.RelationAttributeOtherSide.Name] = dataRow[this.fragmentRequestRelated.AssocTableInnerAttributeName];
            }
          }
        }
        else if (this.fragmentRequestRelated.ObjectClassTable.Rows.Count == 1)
        {
          // Only with no pending updates and exactly one object class row is its ID applied to
          // every row.
          System.Guid guid = System.Guid.Empty;
          // A deleted row's current values can't be read, so its ID comes from the Original
          // version.
          if (this.fragmentRequestRelated.ObjectClassTable.Rows[0].RowState == DataRowState.Deleted)
            guid = (System.Guid) this.fragmentRequestRelated.ObjectClassTable.Rows[0]["ID", DataRowVersion.Original];
          else
            guid = (System.Guid) this.fragmentRequestRelated.ObjectClassTable.Rows[0]["ID"];
          foreach (DataRow row in (InternalDataCollectionBase) table.Rows)
            row[this.fragmentRequestRelated.ObjectAttribute.RelationAttributeOtherSide.Name] = guid;
        }
      }
      table.AcceptChanges();
      DataTable assocTable = this.CreateAssocTable(table);
      // The association table is already in the base DataSet, so returning here leaves it empty.
      if (this.fragmentRequestRelated.DataTable.Rows.Count == 0)
        return;
      foreach (DataRow sourceRow in (InternalDataCollectionBase) table.Rows)
      {
        DataRow assocRow = assocTable.NewRow();
        assocRow[this.fragmentRequestRelated.AssocTableInnerAttributeName] = sourceRow[this.fragmentRequestRelated.AssocTableInnerAttributeName];
        assocRow[this.fragmentRequestRelated.AssocTableOuterAttributeName] = sourceRow[this.fragmentRequestRelated.AssocTableOuterAttributeName];
        assocTable.Rows.Add(assocRow);
      }
      assocTable.AcceptChanges();
    }
  }
}
