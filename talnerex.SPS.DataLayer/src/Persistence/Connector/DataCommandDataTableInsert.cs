/*
 * Inserts the rows of a DataTable that are in Added state, and can report a write-protected
 * attribute whose column was given a value in any new row.
 */
using System;
using System.Data;
using talnerex.SPS.DataLayer.Query;
using talnerex.SPS.DataLayer.Schema.Internal;

namespace talnerex.SPS.DataLayer.Persistence.Connector
{
    internal class DataCommandDataTableInsert : DataCommandDataTable
    {
        internal DataCommandDataTableInsert(DataTable table, PrePostSecurity checkSecurity, AttributeSecurity attributeSecurity,
            ObjectClass baseClass, Guid typeId, BaseExpression securityCheckWhereExpression)
            : base(table, checkSecurity, attributeSecurity, baseClass, typeId, securityCheckWhereExpression)
        {
        }

        public override void AcceptVisitor(DataCommandVisitor visitor)
        {
            visitor.Visit(this);
        }

        /// <summary>
        /// Works only when attribute security is on and write-protected ids exist. It finds the
        /// columns mapped to those attributes and returns the name of the first one whose value in
        /// some row differs from the column's DefaultValue, scanning rows in order. It returns null
        /// when nothing qualifies or no rows are given. The static Equals treats two DBNull values
        /// as equal, so a protected column left at a DBNull default is not reported.
        /// </summary>
        internal string InsertProtectedAttribute(DataRow[] changedRows)
        {
            if (CheckAttributeSecurity != AttributeSecurity.NoCheck && changedRows.Length != 0)
            {
                if (WriteProtectedAttributeIds != null && WriteProtectedAttributeIds.Count != 0)
                {
                    var writeProtectedColumns = new System.Collections.Generic.List<DataColumn>();

                    foreach (DataColumn column in Table.Columns)
                    {
                        ObjectAttribute attribute = GetAttributeForColumn(column);
                        if (attribute != null && WriteProtectedAttributeIds.Contains(attribute.ID))
                        {
                            writeProtectedColumns.Add(column);
                        }
                    }
                    foreach (DataRow row in changedRows)
                    {
                        foreach (DataColumn column in writeProtectedColumns)
                        {
                            if (!Equals(row[column], column.DefaultValue))
                            {
                                return GetAttributeForColumn(column).Name;
                            }
                        }
                    }
                }
            }
            return null;
        }

        internal override DataRow[] GetChangedRows()
        {
            return GetChangedRows(DataViewRowState.Added);
        }
    }
}
