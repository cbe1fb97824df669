/*
 * Deletes the rows of a DataTable that are in Deleted state. For a class with a single
 * self-referencing Guid relation, it returns those rows ordered deepest child first, using the
 * original parent values. For pickup value classes it refuses to delete any row that carries
 * protected ids.
 */
using System;
using System.Data;
using System.Linq;
using talnerex.SPS.DataLayer.Query;
using talnerex.SPS.DataLayer.Schema;
using talnerex.SPS.DataLayer.Schema.Internal;
using AttributeType = talnerex.SPS.DataLayer.Schema.AttributeType;

namespace talnerex.SPS.DataLayer.Persistence.Connector
{
    internal class DataCommandDataTableDelete : DataCommandDataTable
    {
        internal DataCommandDataTableDelete(DataTable table, PrePostSecurity checkSecurity,
            AttributeSecurity attributeSecurity, ObjectClass baseClass, Guid typeId, BaseExpression securityCheckWhereExpression)
            : base(table, checkSecurity, attributeSecurity, baseClass, typeId, securityCheckWhereExpression)
        {
            // The same class the base receives, kept here for the related-attribute lookup in
            // GetChangedRows.
            _baseClass = baseClass;
        }

        public override void AcceptVisitor(DataCommandVisitor visitor)
        {
            visitor.Visit(this);
        }

        /// <summary>
        /// Returns the name of the first write-protected attribute id when attribute security is
        /// checked and that id belongs to BaseClass; otherwise it returns null. The result does not
        /// depend on which rows are being deleted.
        /// </summary>
        internal string DeleteProtectedAttribute
        {
            get
            {
                if (CheckAttributeSecurity != AttributeSecurity.NoCheck)
                {
                    if (WriteProtectedAttributeIds != null && WriteProtectedAttributeIds.Count != 0)
                    {
                        if (BaseClass.AttributeTable.Contains(WriteProtectedAttributeIds[0]))
                        {
                            return BaseClass.AttributeTable[WriteProtectedAttributeIds[0]].Name;
                        }
                    }
                }
                return null;
            }
        }

        internal override DataRow[] GetChangedRows()
        {
            DataRow[] changedRows = GetChangedRows(DataViewRowState.Deleted);
            // check individual delete (no support in list/tree delete menu, but for synchronization, changes protection, mobile, etc.) 
            // with parent reference, which can be selfreferencing tree, or another table with child table hierachy
            ObjectAttribute[] attributes = _baseClass.RelatedAttributesTable.Where(w =>
                w.AttributeValueType == AttributeType.GuidType &&
                w.RelationAttributeOtherSide != null &&
                ReferenceEquals(w.RelationAttributeOtherSide.BelongsToSchemaObjectClass, w.BelongsToSchemaObjectClass)).ToArray();
            // Ordering applies only when exactly one Guid attribute points back to this same
            // class. With none or several, or when the table lacks that column, rows come back in
            // plain table order.
            if (changedRows.Length > 0 && attributes.Length == 1)
            {
                // we have a self reference
                DataColumn parentField;
                if (Table.Columns.Contains(attributes[0].Name))
                    parentField = Table.Columns[attributes[0].Name];
                else
                    return changedRows;

                DataColumn idField = Table.Columns["ID"];

                // Deleted rows hold only original values, so id and parent are read from the
                // Original version; a DBNull parent becomes null.
                var rows = changedRows.Select(s => new { id = (Guid)s[idField, DataRowVersion.Original], dbParent = s[parentField, DataRowVersion.Original] }).
                    Select(s => new { id = s.id, parent = s.dbParent == DBNull.Value ? (Guid?)null : (Guid)s.dbParent }).ToArray();

                // Counts how many ancestors of a row are themselves being deleted, walking up
                // parent links until a parent is missing from the set or has no parent. Example:
                // deleting A (no parent), B under A and C under B gives levels 0, 1 and 2.
                Func<object, int> level = null;
                level = r =>
                {
                    if (r == DBNull.Value)
                    {
                        return 0;
                    }
                    Guid parent = (Guid)r;
                    int level_of_parent = 0;

                    while (true)
                    {
                        var top = rows.FirstOrDefault(f => f.id == parent);
                        if (top == null)
                            break;
                        ++level_of_parent;
                        if (top.parent == null)
                            break;
                        parent = top.parent.Value;
                    }

                    return level_of_parent;
                };

                // Sorting by descending level puts children before parents, for example C, B, A,
                // so a child is removed before the row it references. The sorted array is built on
                // each call and is not cached.
                var result = changedRows.Select(s => new { row = s, level = level(s[parentField, DataRowVersion.Original]) })
                    .OrderByDescending(x => x.level).Select(s => s.row).ToArray();

                return result;
            }
            return changedRows;
        }

        /// <summary>
        /// For pickup value classes, deleting any row that IsProtected reports throws, whichever
        /// columns it has.
        /// </summary>
        protected override void CheckDataChanges()
        {
            if(BaseClass.ClassType == ObjectClassType.PickupValueClass)
            {
                foreach (DataRow row in GetChangedRows())
                {
                    Guid[] ciId = new Guid[2];
                    Guid[] ddId = new Guid[2];
                    if (IsProtected(row, ref ciId, ref ddId))
                    {
                        throw new Security.SPSSecurityException(typeof(DataCommandDataTableDelete), "DeleteProtectedPickupData");
                    }
                }
            }
        }

        private readonly ObjectClass _baseClass;
    }
}
