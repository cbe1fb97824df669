/*
 * Updates the rows of a DataTable that are in modified state, working out once which updatable
 * columns changed in any row. Those changed columns drive the protection logic. A row counts as
 * protection-relevant only if it changed a column whose attribute does not ignore data protection.
 * For pickup value classes, a protected row may not change its value column.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using talnerex.SPS.DataLayer.Query;
using talnerex.SPS.DataLayer.Schema;
using talnerex.SPS.DataLayer.Schema.Internal;
using AttributeType = talnerex.SPS.DataLayer.Schema.AttributeType;

namespace talnerex.SPS.DataLayer.Persistence.Connector
{
    internal class DataCommandDataTableUpdate : DataCommandDataTable
    {
        internal DataCommandDataTableUpdate(DataTable table, PrePostSecurity checkSecurity, AttributeSecurity attributeSecurity,
            ObjectClass baseClass, Guid typeId, BaseExpression securityCheckWhereExpression)
            : base(table, checkSecurity, attributeSecurity, baseClass, typeId, securityCheckWhereExpression)
        {
        }

        public override void AcceptVisitor(DataCommandVisitor visitor)
        {
            visitor.Visit(this);
        }

        /// <summary>
        /// True only when attribute security is checked, write-protected ids exist and the column
        /// maps to one of them; an unmapped column is never protected.
        /// </summary>
        internal bool IsColumnUpdateProtected(DataColumn changedColumn)
        {
            if (CheckAttributeSecurity != AttributeSecurity.NoCheck)
            {
                if (WriteProtectedAttributeIds != null && WriteProtectedAttributeIds.Count != 0)
                {
                    ObjectAttribute attribute = GetAttributeForColumn(changedColumn);
                    if (attribute != null && WriteProtectedAttributeIds.Contains(attribute.ID))
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        internal override DataRow[] GetChangedRows()
        {
            return GetChangedRows(DataViewRowState.ModifiedCurrent);
        }

        /// <summary>
        /// Builds and caches the union, over all modified rows, of updatable columns whose Original
        /// and Current values differ. Clearing a column's bit after its first hit lists each column
        /// once and skips it in later rows. Columns appear in the order they are first found.
        /// Example: row 1 changes column 3 and row 2 changes columns 1 and 3, giving [3, 1].
        /// </summary>
        internal List<DataColumn> GetChangedColumns()
        {
            if (_changedColumns == null)
            {
                _changedColumns = new List<DataColumn>();
                if (GetChangedRows().Length > 0)
                {
                    BitArray possibleColumns = GetUpdatableColumns();
                    foreach (DataRow row in GetChangedRows())
                    {
                        for (int i = 0; i < Table.Columns.Count; i++)
                        {
                            if (possibleColumns[i])
                            {
                                // Equals on the boxed values compares by value, so a field
                                // rewritten with the same value does not count as changed.
                                if (!row[i, DataRowVersion.Original].Equals(row[i, DataRowVersion.Current]))
                                {
                                    _changedColumns.Add(Table.Columns[i]);
                                    possibleColumns[i] = false;
                                }
                            }
                        }
                    }
                }
            }
            return _changedColumns;
        }

        /// <summary>
        /// Uses the command-wide changed columns but re-checks each one in this row. A row counts
        /// only if it itself changed a column whose attribute is NotIgnored; changes in other rows
        /// do not make it relevant. Attributes are non-null here because only mapped columns can be
        /// updatable.
        /// </summary>
        internal override bool HasProtectionRelevantChanges(DataRow changedRow)
        {
            List<DataColumn> changedColumns = GetChangedColumns();
            foreach (DataColumn column in changedColumns)
            {
                ObjectAttribute attribute = GetAttributeForColumn(column);
                if (attribute.DataProtectionIgnored == AttributeDataProtection.NotIgnored)
                {
                    if (IsChanged(column, changedRow))
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        private bool IsChanged(DataColumn column, DataRow changedRow)
        {
            return !changedRow[column, DataRowVersion.Original].Equals(changedRow[column, DataRowVersion.Current]);
        }

        /// <summary>
        /// For pickup value classes with a mapped value column, throws when a row that IsProtected
        /// reports holds a different value in that column. Other column changes on protected
        /// pickups pass.
        /// </summary>
        protected override void CheckDataChanges()
        {
            if (BaseClass.ClassType == ObjectClassType.PickupValueClass)
            {
                DataColumn valueColumn = GetColumnForAttribute(BaseClass.GetPickupValueAttribute);
                if (valueColumn != null)
                {
                    foreach (DataRow row in GetChangedRows())
                    {
                        Guid[] ciId = new Guid[2];
                        Guid[] ddId = new Guid[2];
                        if (IsProtected(row, ref ciId, ref ddId))
                        {
                            if (IsChanged(valueColumn, row))
                            {
                                throw new Security.SPSSecurityException(typeof(DataCommandDataTableUpdate), "ChangeOfValueColumnOfProtectedPickup");
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Bit i matches Table.Columns[i], which is how GetChangedColumns indexes the row values.
        /// </summary>
        private BitArray GetUpdatableColumns()
        {
            var columnTable = new BitArray(Table.Columns.Count);
            for (int i = 0; i < Table.Columns.Count; i++)
            {
                columnTable[i] = CanBeUpdated(Table.Columns[i]);
            }
            return columnTable;
        }

        /// <summary>
        /// Same rule as CanBeInserted, but primary-key columns are also excluded, so key changes
        /// are never listed among the changed columns.
        /// </summary>
        private bool CanBeUpdated(DataColumn column)
        {
            ObjectAttribute attribute = GetAttributeForColumn(column);
            return (attribute != null && attribute.AttributeValueType != AttributeType.ExpressionGuidType &&
                            attribute.IsTimeStamp == AttributeTimeStamp.NotTimeStamp &&
                            attribute.PrimaryKey == AttributePrimaryKey.NotPrimaryKey &&
                            attribute.ReadOnly != AttributeReadOnly.ReadOnly);
        }

        private List<DataColumn> _changedColumns;
    }
}
