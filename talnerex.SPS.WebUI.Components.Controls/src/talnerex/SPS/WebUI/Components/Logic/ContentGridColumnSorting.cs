/*
 * Two typed data sets, each holding one typed table created in its constructor and found again by
 * table name. Each table overrides CreateInstance, GetRowType and NewRowFromBuilder, so rows made
 * by NewRow, Clone, Copy or a Merge into the set are the typed row classes, and the casts in the
 * accessors hold. Row properties read and write cells by column name, so those names must match
 * the columns added in the table constructors.
 */
using System;
using System.Data;

namespace talnerex.SPS.WebUI.Components.Logic
{
    /// <summary>
    /// Typed data set of the columns of a grid layout (rows of SPSContentClassGridLayoutColumn,
    /// merged into the table ContentGridColumnPosition by DbConnect, or built from the schema by
    /// GridLayoutManager). Null integer cells read as 0, null text cells as null.
    /// </summary>
    [Serializable]
    public class ContentGridColumnSorting : DataSet
    {
        public ContentGridColumnSorting()
        {
            DataSetName = "ContentGridColumnSorting";
            // The table must be added here: the ContentGridColumnPosition property looks it up by
            // name and gives null without it, and a Merge into this set then fills this typed
            // table instead of creating a plain one.
            Tables.Add(new ContentGridColumnPositionDataTable());
        }

        public ContentGridColumnPositionDataTable ContentGridColumnPosition
        {
            // The name must equal the one passed to the table's base constructor.
            get { return (ContentGridColumnPositionDataTable)Tables["ContentGridColumnPosition"]; }
        }

        /// <summary>
        /// The non-generic IEnumerable lets foreach walk the rows directly; each item is an object
        /// that must be cast to ContentGridColumnPositionRow.
        /// </summary>
        public class ContentGridColumnPositionDataTable : DataTable, System.Collections.IEnumerable
        {
            /// <summary>The rows, as a typed table enumerates them.</summary>
            public System.Collections.IEnumerator GetEnumerator()
            {
                // Enumerates Rows in their order, which still includes rows marked deleted until
                // AcceptChanges; reading the properties of those rows throws.
                return Rows.GetEnumerator();
            }

            public ContentGridColumnPositionDataTable()
                : base("ContentGridColumnPosition")
            {
                // No primary key is declared, so Merge appends incoming rows instead of matching
                // them by ID.
                Columns.Add("ID", typeof(Guid));
                Columns.Add("InternalColumnName", typeof(string));
                Columns.Add("DisplayColumnName", typeof(string));
                Columns.Add("ColumnPosition", typeof(int));
                Columns.Add("ColumnWidth", typeof(string));
                Columns.Add("ColumnColor", typeof(string));
                Columns.Add("Format", typeof(string));
                Columns.Add("Align", typeof(int));
                Columns.Add("Sorting", typeof(int));
                Columns.Add("ForcedType", typeof(int));
                Columns.Add("DisplayColumn", typeof(int));
                Columns.Add("IsKeyword", typeof(int));
                Columns.Add("RelationDisplayExpression", typeof(string));
            }

            public ContentGridColumnPositionRow NewContentGridColumnPositionRow()
            {
                // The cast holds because NewRow builds rows through NewRowFromBuilder below; the
                // returned row stays detached until AddContentGridColumnPositionRow adds it.
                return (ContentGridColumnPositionRow)NewRow();
            }

            public void AddContentGridColumnPositionRow(ContentGridColumnPositionRow row)
            {
                // Rows.Add throws when the row already belongs to this or another table.
                Rows.Add(row);
            }

            protected override DataTable CreateInstance()
            {
                // Clone and Copy call this, so copies keep the typed table and rows.
                return new ContentGridColumnPositionDataTable();
            }

            protected override Type GetRowType()
            {
                return typeof(ContentGridColumnPositionRow);
            }

            protected override DataRow NewRowFromBuilder(DataRowBuilder builder)
            {
                return new ContentGridColumnPositionRow(builder);
            }
        }

        public class ContentGridColumnPositionRow : DataRow
        {
            internal ContentGridColumnPositionRow(DataRowBuilder builder)
                : base(builder)
            {
            }

            private int GetInt(string column)
            {
                // A DBNull cell reads as 0, so a stored 0 and an empty cell look alike. Other
                // values go through Convert.ToInt32, e.g. a long 3 or the string "3" both read as
                // 3, while a non-numeric string throws FormatException.
                return IsNull(column) ? 0 : Convert.ToInt32(this[column]);
            }

            public Guid ID
            {
                // ID has no null default: a DBNull cell makes the unboxing cast throw
                // InvalidCastException.
                get { return (Guid)this["ID"]; }
                set { this["ID"] = value; }
            }

            public string InternalColumnName
            {
                get { return this["InternalColumnName"] as string; }
                set { this["InternalColumnName"] = value; }
            }

            public string DisplayColumnName
            {
                get { return this["DisplayColumnName"] as string; }
                set { this["DisplayColumnName"] = value; }
            }

            public int ColumnPosition
            {
                get { return GetInt("ColumnPosition"); }
                // Setters store the value as given; only the getters apply the null-to-0 rule.
                set { this["ColumnPosition"] = value; }
            }

            public string ColumnWidth
            {
                get { return this["ColumnWidth"] as string; }
                set { this["ColumnWidth"] = value; }
            }

            public string ColumnColor
            {
                get { return this["ColumnColor"] as string; }
                set { this["ColumnColor"] = value; }
            }

            public string Format
            {
                get { return this["Format"] as string; }
                set { this["Format"] = value; }
            }

            public int Align
            {
                get { return GetInt("Align"); }
                set { this["Align"] = value; }
            }

            public int Sorting
            {
                get { return GetInt("Sorting"); }
                set { this["Sorting"] = value; }
            }

            public int ForcedType
            {
                get { return GetInt("ForcedType"); }
                set { this["ForcedType"] = value; }
            }

            public int DisplayColumn
            {
                get { return GetInt("DisplayColumn"); }
                set { this["DisplayColumn"] = value; }
            }

            public int IsKeyword
            {
                get { return GetInt("IsKeyword"); }
                set { this["IsKeyword"] = value; }
            }

            public string RelationDisplayExpression
            {
                get { return this["RelationDisplayExpression"] as string; }
                set { this["RelationDisplayExpression"] = value; }
            }

            /// <summary>
            /// Null checks exist only for ColumnWidth, Format, Align, ForcedType and
            /// RelationDisplayExpression; other columns need IsNull with the column name.
            /// </summary>
            public bool IsColumnWidthNull() { return IsNull("ColumnWidth"); }

            public bool IsFormatNull() { return IsNull("Format"); }

            /// <summary>
            /// Align and ForcedType read 0 when empty, so these checks tell an unset value from a
            /// stored 0.
            /// </summary>
            public bool IsAlignNull() { return IsNull("Align"); }

            public bool IsForcedTypeNull() { return IsNull("ForcedType"); }

            public bool IsRelationDisplayExpressionNull() { return IsNull("RelationDisplayExpression"); }
        }
    }

    /// <summary>
    /// Typed data set of a grid layout's base row (SPSContentClassGridLayoutBase, merged into the
    /// table ContentGridLayoutBaseInfo by DbConnect).
    /// </summary>
    [Serializable]
    public class ContentGridLayoutBase : DataSet
    {
        public ContentGridLayoutBase()
        {
            DataSetName = "ContentGridLayoutBase";
            // Built like the column set: the one table is added here under the name the accessor
            // looks up.
            Tables.Add(new ContentGridLayoutBaseInfoDataTable());
        }

        public ContentGridLayoutBaseInfoDataTable ContentGridLayoutBaseInfo
        {
            get { return (ContentGridLayoutBaseInfoDataTable)Tables["ContentGridLayoutBaseInfo"]; }
        }

        /// <summary>
        /// Unlike the column table it has no IEnumerable or typed NewRow and Add helpers; new rows
        /// come from NewRow and need a cast to ContentGridLayoutBaseInfoRow.
        /// </summary>
        public class ContentGridLayoutBaseInfoDataTable : DataTable
        {
            public ContentGridLayoutBaseInfoDataTable()
                : base("ContentGridLayoutBaseInfo")
            {
                Columns.Add("ID", typeof(Guid));
                Columns.Add("IsDefaultKeyword", typeof(int));
            }

            protected override DataTable CreateInstance()
            {
                return new ContentGridLayoutBaseInfoDataTable();
            }

            protected override Type GetRowType()
            {
                return typeof(ContentGridLayoutBaseInfoRow);
            }

            protected override DataRow NewRowFromBuilder(DataRowBuilder builder)
            {
                return new ContentGridLayoutBaseInfoRow(builder);
            }
        }

        public class ContentGridLayoutBaseInfoRow : DataRow
        {
            internal ContentGridLayoutBaseInfoRow(DataRowBuilder builder)
                : base(builder)
            {
            }

            public int IsDefaultKeyword
            {
                // Same rule as GetInt of the column rows: DBNull reads 0, other values go through
                // Convert.ToInt32.
                get { return IsNull("IsDefaultKeyword") ? 0 : Convert.ToInt32(this["IsDefaultKeyword"]); }
                set { this["IsDefaultKeyword"] = value; }
            }
        }
    }
}
