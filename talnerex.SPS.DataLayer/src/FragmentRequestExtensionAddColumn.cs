/*
 * Keeps an already-filled DataSet table and loads only the columns it still lacks. Before the
 * build, it checks whether every requested column already exists in the container's table. If so,
 * it suppresses the main build. If not, it redirects the container's target table, and every
 * already-present additional-fragment table of the other extensions, to a temporary "-ColumnAdd"
 * table. After the load, the newly loaded columns are merged back into the original tables and the
 * temporary tables are dropped. FinalizeLoad relies on PrepareBuildCommand having created the name
 * map first.
 */
using System;
using System.Collections.Generic;
using System.Data;

using talnerex.SPS.DataLayer.Persistence;
using talnerex.SPS.DataLayer.Persistence.Connector;
using talnerex.SPS.DataLayer.Query;
using talnerex.SPS.DataLayer.Query.FunctionExpression;
using talnerex.SPS.DataLayer.Schema;
using talnerex.SPS.DataLayer.Schema.Internal;
using talnerex.SPS.DataLayer.Security;

// ReSharper disable once CheckNamespace
namespace talnerex.SPS.DataLayer
{
    class FragmentRequestExtensionAddColumn : FragmentRequestExtension
    {
        private string selectTableName;
        /// <summary>
        /// Maps each original table name (key) to the temporary table name it was redirected to
        /// (value). It stays empty when no column is missing, so FinalizeLoad then has nothing to
        /// merge.
        /// </summary>
        private Dictionary<string, string> additionalTableNames;

        internal override void PrepareBuildCommand()
        {
            base.PrepareBuildCommand();
            this.additionalTableNames = new Dictionary<string, string>();
            DataTable table = this.Container.DataSet.Tables[this.Container.ClassName];
            bool copy = false;
            // The first requested column whose DataSet column name is absent triggers the copy
            // path. Example: the table has ID and Name, and the expressions are ID, Name and Size;
            // Size is missing, so copy becomes true.
            foreach (BaseExpression expression in this.Container.ColumnExpressionTable)
            {
                if (!table.Columns.Contains(expression.DataSetColumnName))
                {
                    copy = true;
                    break;
                }
            }

            if (copy == false)
            {
                // Every column is present, so nothing needs loading.
                // FragmentRequestList.BuildCommand then skips PrepareSelectCommand for this
                // request and leaves it out of the fragments it finalizes.
                this.Container.SuppressMainBuild = true;
                return;
            }

            // Example: a select table "Article" becomes "Article-ColumnAdd". The query then fills
            // a separate table, not the existing one.
            this.selectTableName = this.Container.SelectTableName + "-ColumnAdd";
            this.additionalTableNames.Add(this.Container.SelectTableName, this.selectTableName);
            this.Container.SelectTableName = this.selectTableName;

            for (FragmentRequestExtension extension = this.Container.Extension; extension != null; extension = extension.SubExtension)
            {
                // Only other extensions that build an existing additional fragment are redirected,
                // and only when their target table is already in the DataSet.
                if (extension != this && extension.BuildsAdditionalFragments && extension.AdditionalFragment != null)
                {
                    FragmentRequestBase fragmentRequestBase = extension.AdditionalFragment;
                    if (this.Container.DataSet.Tables.Contains(fragmentRequestBase.SelectTableName))
                    {
                        string tableName = fragmentRequestBase.SelectTableName + "-ColumnAdd";
                        // Two fragments may share a table name. Dictionary.Add would throw on the
                        // duplicate key, so the second one reuses the existing entry.
                        if (!this.additionalTableNames.ContainsKey(fragmentRequestBase.SelectTableName))
                        {
                            this.additionalTableNames.Add(fragmentRequestBase.SelectTableName, tableName);
                        }

                        fragmentRequestBase.SelectTableName = tableName;
                    }
                }
            }
        }

        internal override void FinalizeLoad()
        {
            base.FinalizeLoad();

            foreach (string key in this.additionalTableNames.Keys)
            {
                string columnsName = this.additionalTableNames[key];
                // Tables[...] yields null for a missing table, which IncorporateChanges treats as
                // nothing to merge.
                IncorporateChanges(this.Container.DataSet.Tables[key], this.Container.DataSet.Tables[columnsName]);
            }

            foreach (string columnsName in this.additionalTableNames.Values)
            {
                // The existence check is needed because DataTableCollection.Remove throws for a
                // name it does not hold.
                if (this.Container.DataSet.Tables.Contains(columnsName))
                    this.Container.DataSet.Tables.Remove(columnsName);
            }
        }

        /// <summary>
        /// A column is added to the original table only if it is missing there and is not a
        /// computed column (non-empty Expression). Columns the original already has keep their own
        /// schema. Its type, nullability, caption, default, uniqueness and extended properties are
        /// copied from the temporary table.
        /// </summary>
        private static void IncorporateChanges(DataTable originalTable, DataTable extendedTable)
        {
            if (originalTable == null || extendedTable == null) return;
            List<string> columnNames = new List<string>();
            foreach (DataColumn column in extendedTable.Columns)
            {
                if (originalTable.Columns.Contains(column.ColumnName) == false && string.IsNullOrEmpty(column.Expression))
                {
                    DataColumn newcolumn = new DataColumn(column.ColumnName, column.DataType);
                    newcolumn.AllowDBNull = column.AllowDBNull;
                    newcolumn.Caption = column.Caption;
                    newcolumn.DefaultValue = column.DefaultValue;
                    if (newcolumn.DataType == typeof(string)) newcolumn.MaxLength = column.MaxLength;
                    newcolumn.Unique = column.Unique;
                    foreach(object key in column.ExtendedProperties.Keys)
                    {
                        newcolumn.ExtendedProperties.Add(key, column.ExtendedProperties[key]);
                    }
                    originalTable.Columns.Add(newcolumn);
                    columnNames.Add(column.ColumnName);
                }
            }

            // Only the names of the columns added here are passed along. If none were added, the
            // array is empty.
            DataStructureHelper.MoveChangesTableToTable(originalTable, extendedTable, columnNames.ToArray());
        }
    }
}
