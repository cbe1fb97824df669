/*
 * Implements ISchemaWriteContext against the tables of a SchemaDataSet. Insert and Update fill the
 * object's row through a DataRowWriter, first with WriteBasicSchemaInfo and then with SaveSelf.
 * They then hand this context to SaveAdditionalInfo, so any relation rows the object writes go
 * through InsertRelationRow or SyncRelationRows into the same data set, and finish with
 * SaveAdditionalDataSetState. Rows are located by Rows.Find(ID), which needs a primary key on each
 * table. Deletes only mark rows, so they remain in the table with RowState Deleted.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Net.Http;
using talnerex.SPS.DataLayer.Schema.Internal;

namespace talnerex.SPS.DataLayer.Schema.Internal
{
    /// <summary>
    /// Writes schema objects into an in-memory SchemaDataSet instead of a
    /// database. Targets the DataTable bound to schemaObject.InstanceClassName, so
    /// attribute groups, types, classes, etc. each land in their own table.
    /// </summary>
    internal sealed class DataSetWriteContext : ISchemaWriteContext
    {
        private readonly SchemaDataSet _schemaDataSet;

        internal DataSetWriteContext(SchemaDataSet schemaDataSet)
        {
            this._schemaDataSet = schemaDataSet;
        }

        public void InsertRelationRow(String tableName, DictionaryWriter columns)
        {
            // 1. Build the row
            DataTable relationTable = this._schemaDataSet.Tables[tableName];
            // Only the names and values are used here; the DbType recorded by DictionaryWriter is
            // ignored.
            DataRow row             = relationTable.NewRow();

            foreach ((String colName, DbType dbType, Object value) in columns.Columns)
            {
                // Columns the table lacks are skipped without error, so a writer may carry extra
                // fields.
                if (relationTable.Columns.Contains(colName))
                    row[colName] = value;
            }

            relationTable.Rows.Add(row);
        }
        public void Insert(BasicSchemaClass schemaObject)
        {
            String tableName = schemaObject.InstanceClassName;
            if (!this._schemaDataSet.Tables.Contains(tableName))
            {
                throw new SPSSchemaBuilderException(typeof(BasicSchemaClass), "TableNotInInternalDataSet", tableName);
            }
            DataTable table = this._schemaDataSet.Tables[tableName];
            // A duplicate ID is rejected before anything is written, so a failed Insert leaves the
            // table unchanged.
            if (table.Rows.Find(schemaObject.ID) != null)
            {
                throw new SPSSchemaBuilderException(typeof(BasicSchemaClass), "TableAlreadyWithIDRow", tableName, schemaObject.ID);
            }

            // Name uniqueness is checked only on tables with a Name column; DataView.Find returns
            // -1 when no row matches NameSelectCondition in the view sorted by NameSortCondition.
            if (table.Columns.Contains("Name"))
            {
                DataView nameView = this._schemaDataSet.GetNameView(tableName, schemaObject.NameSortCondition);
                if (nameView.Find(schemaObject.NameSelectCondition) != -1)
                {
                    throw new SPSSchemaBuilderException(typeof(BasicSchemaClass), "TableAlreadyWithNameRow", tableName, schemaObject.Name);
                }
            }

            DataRow row             = table.NewRow();
            var     dataRowWriter   = new DataRowWriter(row);
            schemaObject.WriteBasicSchemaInfo(dataRowWriter);

            schemaObject.SaveSelf(dataRowWriter);
            // SaveSelf may already have attached the row; adding a row that already belongs to the
            // table would throw, hence the state check.
            if (row.RowState == DataRowState.Detached)
                table.Rows.Add(row);

            // This runs after the main row is in the table, so additional writes happen with the
            // object's own row already present.
            schemaObject.SaveAdditionalInfo(this);
            schemaObject.SaveAdditionalDataSetState(this._schemaDataSet);
        }

        public void Update(BasicSchemaClass schemaObject)
        {
            DataTable table = this._schemaDataSet.Tables[schemaObject.InstanceClassName];
            DataRow row     = table.Rows.Find(schemaObject.ID);
            // Update never falls back to inserting; the row must already exist.
            if (row == null)
                throw new SPSDataEngineException(typeof(BasicSchemaClass), "BaseRowNotExists!");
            // BeginEdit defers the row's change events until EndEdit, so the basic info and
            // SaveSelf values are committed as one edit.
            row.BeginEdit();
            var writer = new DataRowWriter(row);
            schemaObject.WriteBasicSchemaInfo(writer);

            schemaObject.SaveSelf(writer);
            row.EndEdit();

            schemaObject.SaveAdditionalInfo(this);
            schemaObject.SaveAdditionalDataSetState(this._schemaDataSet);
        }

        /// <summary>
        /// Writes a single column of the object's existing row.
        /// </summary>
        public void Update(BasicSchemaClass schemaObject, String columnName, Object value)
        {
            DataTable table = this._schemaDataSet.Tables[schemaObject.InstanceClassName];
            DataRow row     = table.Rows.Find(schemaObject.ID);
            if (row == null)
                throw new SPSDataEngineException(typeof(BasicSchemaClass), "BaseRowNotExists!");
            row.BeginEdit();
            var writer = new DataRowWriter(row);
            // Only this column changes; WriteBasicSchemaInfo and the additional-info steps are not
            // run.
            writer.Write(columnName, value);
            row.EndEdit();
        }

        public void Delete(BasicSchemaClass schemaObject)
        {
            String tableName = schemaObject.InstanceClassName;
            if (!this._schemaDataSet.Tables.Contains(tableName))
                throw new SPSDataEngineException(typeof(BasicSchemaClass), "TableNotInInternalDataSet", tableName);

            DataRow row = this._schemaDataSet.Tables[tableName].Rows.Find(schemaObject.ID);
            // A missing row is ignored, and an already deleted row is skipped, so deleting the
            // same object twice does nothing the second time. Deleting a row that was only added
            // and never accepted removes it outright.
            if (row?.RowState != DataRowState.Deleted)
                row?.Delete();
        }

        public void DeleteRelationRows(String tableName, String columnName, Guid value)
        {
        }

        public void ClearColumn(String tableName, String columnName, Guid value)
        {
            DataTable table = this._schemaDataSet.Tables[tableName];
            if (table == null) return;

            // Matching rows keep existing, with only the column set to DBNull.Value, rather than
            // being deleted.
            DataRow[] rows = table.Select($"{columnName}=Convert('{value}', 'System.Guid')");
            foreach (DataRow r in rows)
                r[columnName] = DBNull.Value;
        }

        /// <summary>
        /// Makes the non-deleted rows for parentId match memberIds exactly. Example: existing rows
        /// for members {A, B} and memberIds {B, C} delete A's row, keep B's row and insert a row
        /// built by rowFactory(C). Duplicate ids in memberIds collapse in the HashSet, so each
        /// member is inserted at most once.
        /// </summary>
        public void SyncRelationRows(
            String           tableName,
            String           parentColumn,
            Guid             parentId,
            String           memberColumn,
            IEnumerable<Guid> memberIds,
            Func<Guid, DictionaryWriter> rowFactory)
        {
            DataTable table = this._schemaDataSet.Tables[tableName];
            if (table == null) return;

            var remaining = new HashSet<Guid>(memberIds);

            DataRow[] existing = table.Select($"{parentColumn}=Convert('{parentId}', 'System.Guid')");
            foreach (DataRow row in existing)
            {
                // Fields of a deleted row cannot be read through the default row version, so these
                // rows are passed over.
                if (row.RowState == DataRowState.Deleted)
                    continue;

                var memberId = (Guid)row[memberColumn];
                // Remove succeeds only for the first row of each wanted member, so a second
                // existing row for the same member falls through and is deleted.
                if (remaining.Remove(memberId))
                    continue;

                row.Delete();
            }

            foreach (Guid memberId in remaining)
                this.InsertRelationRow(tableName, rowFactory(memberId));
        }
    }
}
