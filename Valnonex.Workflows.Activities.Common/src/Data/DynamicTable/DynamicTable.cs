/*
 * Models a dynamic table held in HTML: columns, sorting, borders, fonts and an optional where
 * expression. Static helpers find, strip and deserialize the table list kept in a <CustomData>
 * section. DesirializeCustomSectionData extracts the text between the tags with
 * RegDynamicTablesData and passes it to DeserializeCustomDataWithTables. ReplaceCustomData removes
 * a section that ends the HTML. Fonts are kept both as a FontFamily and as a string for XML, and
 * each setter updates the other.
 */
namespace Valnonex.Workflows.Activities.Common.Data.DynamicTable
{
    using System;
    using System.Collections.Generic;
    using System.Text.RegularExpressions;
    using System.Windows.Media;
    using System.Xml.Serialization;
    using Valnonex.Workflows.Activities.Common.Managers;

    [Serializable]
    public enum SortDirection
    {
        Ascending,
        Descending
    }

    public class DynamicTable : DynamicTablePartBase
    {
        private FontFamily _fontFamily;
        private string _fontFamilyStr;
        private DynamicCellFontSize _cellFontSize;

        /// <summary>
        /// The backslashes escape &lt; and &gt; once these are formatted into the search pattern;
        /// the unescaped pair below builds the replace pattern.
        /// </summary>
        public const string REG_CUSTOM_DATA_SECTION_BEGIN = "<CustomData\\>";
        public const string REG_CUSTOM_DATA_SECTION_END = "</CustomData\\>";
        public const string CUSTOM_DATA_SECTION_BEGIN = "<CustomData>";
        public const string CUSTOM_DATA_SECTION_END = "</CustomData>";
        public const string WHERE_PARAMETERS_PREFIX = "WhereExpression";
        public const string TABLE_TAG_ID_PREFIX = "TableID_";

        /// <summary>
        /// The lookarounds keep the tags out of the match, and the greedy class spans from the
        /// first opening tag to the last closing one, e.g.
        /// "a&lt;CustomData&gt;X&lt;/CustomData&gt;" matches "X".
        /// </summary>
        public static readonly string DynamicTableDataSearchPattern =
            string.Format("(?<=\\{0})[.\\s\\S]+(?=\\{1})", REG_CUSTOM_DATA_SECTION_BEGIN, REG_CUSTOM_DATA_SECTION_END);

        /// <summary>
        /// Anchored with $, so the section, tags included, matches only at the end of the string or
        /// before a final newline; a section followed by other text is left in place.
        /// </summary>
        public static readonly string DynamicTableDataReplacePattern = string.Format("({0}[.\\s\\S]+{1})$",
            CUSTOM_DATA_SECTION_BEGIN, CUSTOM_DATA_SECTION_END);

        public static Regex RegDynamicTablesData =
            new Regex(DynamicTableDataSearchPattern, RegexOptions.Compiled);

        public static Regex RegReplcaeDynamicTablesData =
            new Regex(DynamicTableDataReplacePattern, RegexOptions.Compiled);

        public DynamicTable() : this(Guid.NewGuid())
        {
        }

        public DynamicTable(Guid id)
        {
            this.ID = id;
            this.BorderThikness = 1;
            this.BorderColor = Colors.Black;
            this.FontFamily = new FontFamily("Arial");
            this.HeaderBackground = Colors.White;
            this.DynamicColumns = new List<DynamicColumn>();
        }

        public SortDirection SortDirection { get; set; }

        public bool IsWidth100 { get; set; }

        public string SortColumn { get; set; }

        public double RowHeaderHeight { get; set; }

        public double RowDataHeight { get; set; }

        public ObjectExpression ObjectWhereExpression { get; set; }

        public string ShemaObjectName { get; set; }

        public double FontSize { get; set; }

        public DynamicCellFontSize CellFontSize
        {
            get
            {
                return _cellFontSize;
            }
            set
            {
                // A null assignment is ignored and keeps the old value; otherwise FontSize is
                // copied once and does not follow later changes to the DynamicCellFontSize object.
                if (value != null)
                {
                    this._cellFontSize = value;
                    FontSize = this._cellFontSize.FontSize;
                }
            }
        }

        /// <summary>
        /// XmlSerializer skips this property; FontFamilyStr carries the font through XML and
        /// rebuilds the FontFamily when set.
        /// </summary>
        [XmlIgnore]
        public FontFamily FontFamily
        {
            get
            {
                return this._fontFamily;
            }
            set
            {
                if (!object.ReferenceEquals(value, this._fontFamily))
                {
                    this._fontFamily = value;
                    this._fontFamilyStr = this._fontFamily.ToString();
                }
            }
        }

        public string FontFamilyStr
        {
            get
            {
                return this._fontFamilyStr;
            }
            set
            {
                this._fontFamilyStr = value;
                // Goes through the FontFamily setter, which replaces _fontFamilyStr again with the
                // new object's ToString result.
                this.FontFamily = new FontFamily(this._fontFamilyStr);
            }
        }

        public List<DynamicColumn> DynamicColumns { get; set; }

        public float BorderThikness { get; set; }

        public Color BorderColor { get; set; }

        public Color HeaderBackground { get; set; }
        public float Width { get; set; }
        public Guid ID { get; set; }
        /// <summary>
        /// Gives TABLE_TAG_ID_PREFIX followed by the Guid in its default hyphenated form, i.e.
        /// TableID_ plus 36 characters.
        /// </summary>
        public string IDWithPrefix
        {
            get
            {
                return string.Format("{0}{1}", TABLE_TAG_ID_PREFIX, this.ID);
            }
        }

        #region Methods

        /// <summary>
        /// Each name becomes "{ID}_{name}", e.g. Status becomes &lt;ID&gt;_Status; a second call
        /// adds the prefix again. Nothing happens if there is no where expression or no parameter
        /// list.
        /// </summary>
        public void MakeWhereParametersUnique()
        {
            if (this.ObjectWhereExpression != null && this.ObjectWhereExpression.Parameters != null)
            {
                this.ObjectWhereExpression.Parameters.ForEach(p =>
                    {
                        p.Name = string.Format("{0}_{1}", this.ID, p.Name);
                    });
            }
        }

        public void RemoveTableIDFromWhereParameters()
        {
            if (this.ObjectWhereExpression != null && this.ObjectWhereExpression.Parameters != null)
            {
                this.ObjectWhereExpression.Parameters.ForEach(p =>
                {
                    // String.Replace removes every "{ID}_" in the name, so a double prefix is
                    // stripped fully, including one that sits mid-name.
                    p.Name = p.Name.Replace(string.Format("{0}_", this.ID), string.Empty);
                });
            }
        }

        public override object Clone()
        {
            return this.DeepCloneXml();
        }

        public static string GetDBSortOrder(SortDirection sortDirection)
        {
            // Any value other than Ascending maps to DESC.
            return sortDirection == SortDirection.Ascending ? "ASC" : "DESC";
        }

        public void AddDynamicColumn(DynamicColumn dynamicColumn)
        {

            // The list is restored before the null check, so a null column still leaves an empty
            // list behind when the exception is thrown.
            if (this.DynamicColumns == null)
            {
                this.DynamicColumns = new List<DynamicColumn>();
            }

            if (dynamicColumn == null)
                throw new NullReferenceException("Dynamic column is null");

            this.DynamicColumns.Add(dynamicColumn);
        }

        public static List<DynamicTable> DesirializeCustomSectionData(string html)
        {
            // Null HTML counts as empty; with no <CustomData> section Value is empty and the
            // result is an empty list.
            var dynamicTableData = RegDynamicTablesData.Match(html ?? string.Empty).Value;
            return DeserializeCustomDataWithTables(dynamicTableData);
        }

        public static string ReplaceCustomData(string html)
        {
            var newHtml = html;
            if (!string.IsNullOrEmpty(newHtml))
            {
                newHtml = RegReplcaeDynamicTablesData.Replace(html, string.Empty);
            }

            return newHtml;
        }

        public static List<DynamicTable> DeserializeCustomDataWithTables(string customDataWithTables)
        {
            var dynamicTables = new List<DynamicTable>();
            // Null or empty text returns a new empty list without calling SerializationManager.
            if (!string.IsNullOrEmpty(customDataWithTables))
            {
                dynamicTables = SerializationManager.DeSerializeFromString<List<DynamicTable>>(customDataWithTables);
            }

            return dynamicTables;
        }

        #endregion
    }
}
