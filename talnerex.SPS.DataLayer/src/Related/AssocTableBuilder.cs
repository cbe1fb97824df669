/*
 * Base for builders that create an association table for a relation in the container's base
 * DataSet; each subclass fills it in Build. CreateAssocTable copies the relation table's extended
 * properties and only its inner and outer link columns, then registers the new table in the base
 * DataSet.
 */
using System.Collections;
using System.Data;

namespace talnerex.SPS.DataLayer.Related
{
  internal abstract class AssocTableBuilder
  {
    protected FragmentRequestRelated fragmentRequestRelated;

    internal abstract void Build();

    internal AssocTableBuilder(FragmentRequestRelated fragmentRequestRelated)
    {
      this.fragmentRequestRelated = fragmentRequestRelated;
    }

    protected DataSet BaseDataSet
    {
      get => this.fragmentRequestRelated.Container.BaseDataSet;
    }

    protected DataTable CreateAssocTable(DataTable relationDataTable)
    {
      DataTable dataTable = new DataTable(this.fragmentRequestRelated.AssocTableName);
      foreach (DictionaryEntry dictionaryEntry in (IEnumerable) relationDataTable.ExtendedProperties)
        dataTable.ExtendedProperties.Add(dictionaryEntry.Key, dictionaryEntry.Value);
      foreach (DataColumn sourceColumn in (InternalDataCollectionBase) relationDataTable.Columns)
      {
        // Only the two link columns named by the request are copied, with their type, extended
        // properties, MaxLength and Unique; any other column is left out.
        if (sourceColumn.ColumnName == this.fragmentRequestRelated.AssocTableInnerAttributeName || sourceColumn.ColumnName == this.fragmentRequestRelated.AssocTableOuterAttributeName)
        {
          DataColumn assocColumn = dataTable.Columns.Add(sourceColumn.ColumnName, sourceColumn.DataType);
          foreach (DictionaryEntry dictionaryEntry in (IEnumerable) sourceColumn.ExtendedProperties)
            assocColumn.ExtendedProperties.Add(dictionaryEntry.Key, dictionaryEntry.Value);
          assocColumn.MaxLength = sourceColumn.MaxLength;
          assocColumn.Unique = sourceColumn.Unique;
          // ID becomes the primary key only when it is one of the two link columns; otherwise the
          // table has no key.
          if (sourceColumn.ColumnName == "ID")
            dataTable.PrimaryKey = new DataColumn[1]{ assocColumn };
        }
      }
      // DataSet.Tables.Add throws on a duplicate table name, so the association table name must
      // not already be in the base DataSet.
      this.BaseDataSet.Tables.Add(dataTable);
      return dataTable;
    }
  }
}
