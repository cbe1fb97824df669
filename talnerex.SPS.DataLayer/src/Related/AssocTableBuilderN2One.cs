/*
 * Builds the association table for an N-to-one relation from the object class table. Candidate
 * links come from pending update rows and from object class rows that point at each loaded row.
 * Distinct links are added, limited to the fragment ID when one is set, and loaded rows left
 * without a link are deleted. Both tables are committed at the end.
 */
using System.Collections;
using System.Data;

namespace talnerex.SPS.DataLayer.Related
{
  internal class AssocTableBuilderN2One : AssocTableBuilder
  {
    internal AssocTableBuilderN2One(FragmentRequestRelatedN2One fragmentRequestRelated)
      : base(fragmentRequestRelated)
    {
    }

    internal override void Build()
    {
      DataTable objectClassTable = this.fragmentRequestRelated.ObjectClassTable;
      DataTable assocTable = this.CreateAssocTable(objectClassTable);
      if (this.fragmentRequestRelated.DataTable.Rows.Count > 0)
      {
        // Candidates are detached rows from NewRow; only those added below join the table.
        ArrayList candidateLinks = new ArrayList();
        int candidateCount = 0;
        if (this.fragmentRequestRelated.UpdateTable != null && this.fragmentRequestRelated.UpdateTable.Rows.Count > 0)
        {
          // Update rows marked Deleted contribute no link; the rest are taken as outer/inner pairs
          // as they stand.
          DataRow[] rows = this.fragmentRequestRelated.UpdateTable.Select("[Update-Status]<>" + ((int) FragmentRequestRelated.UpdateStatus.Deleted).ToString());
          for (int index = 0; index < rows.Length; ++index)
          {
            DataRow row = assocTable.NewRow();
            row[this.fragmentRequestRelated.AssocTableOuterAttributeName] = rows[index][this.fragmentRequestRelated.AssocTableOuterAttributeName];
            row[this.fragmentRequestRelated.AssocTableInnerAttributeName] = rows[index][this.fragmentRequestRelated.AssocTableInnerAttributeName];
            candidateLinks.Add(row);
            ++candidateCount;
          }
        }
        foreach (DataRow loadedRow in (InternalDataCollectionBase) this.fragmentRequestRelated.DataTable.Rows)
        {
          // Each object class row whose outer key equals the loaded row's ID yields a link from
          // that row's ID (inner) to the loaded ID (outer).
          DataRow[] rows = objectClassTable.Select("[" + this.fragmentRequestRelated.AssocTableOuterAttributeName + "]=Convert('" + loadedRow["ID"]?.ToString() + "', 'System.Guid')");
          for (int index = 0; index < rows.Length; ++index)
          {
            DataRow linkRow = assocTable.NewRow();
            linkRow[this.fragmentRequestRelated.AssocTableInnerAttributeName] = rows[index]["ID"];
            linkRow[this.fragmentRequestRelated.AssocTableOuterAttributeName] = loadedRow["ID"];
            candidateLinks.Add(linkRow);
            ++candidateCount;
          }
        }
        if (candidateCount > 0)
        {
          int candidateIndex = 0;
          while (candidateIndex < candidateCount)
          {
            DataRow dataRow = candidateLinks[candidateIndex] as DataRow;
            // With a fragment ID, a candidate is skipped unless its inner key equals that ID;
            // otherwise it is added only if the same pair is not yet present. With fragment A and
            // candidates (A,x), (B,y), (A,x), a single (A,x) row results.
            if (this.fragmentRequestRelated.HasFragmentId && (System.Guid) dataRow[this.fragmentRequestRelated.AssocTableInnerAttributeName] != this.fragmentRequestRelated.FragmentID)
            {
            }
            else if (assocTable.Select(string.Format("[{0}]=Convert('{1}', 'System.Guid') AND [{2}]=Convert('{3}', 'System.Guid')", this.fragmentRequestRelated.AssocTableInnerAttributeName, dataRow[this.fragmentRequestRelated.AssocTableInnerAttributeName], this.fragmentRequestRelated.AssocTableOuterAttributeName, dataRow[this.fragmentRequestRelated.AssocTableOuterAttributeName])).Length == 0)
              assocTable.Rows.Add(dataRow);
            ++candidateIndex;
          }
          // Unlinked rows are collected first and deleted afterwards, so Rows is not altered while
          // it is being enumerated.
          ArrayList unlinkedRows = new ArrayList();
          foreach (DataRow loadedRow in (InternalDataCollectionBase) this.fragmentRequestRelated.DataTable.Rows)
          {
            if (assocTable.Select("[" + this.fragmentRequestRelated.AssocTableOuterAttributeName + "]=Convert('" + loadedRow["ID"]?.ToString() + "', 'System.Guid')").Length == 0)
              unlinkedRows.Add(loadedRow);
          }
          foreach (DataRow dataRow in unlinkedRows)
            dataRow.Delete();
        }
        else
          this.fragmentRequestRelated.DataTable.Clear();
        this.fragmentRequestRelated.DataTable.AcceptChanges();
      }
      assocTable.AcceptChanges();
    }
  }
}
