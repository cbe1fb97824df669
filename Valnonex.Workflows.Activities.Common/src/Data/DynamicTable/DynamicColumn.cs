/*
 * Describes one dynamic-table column: its ID, database column name, position, width and format,
 * plus separate DynamicCell objects for the header and data rows. The shorter constructors pass a
 * new Guid and an empty column name to the full one. Setting AttributeType also sets ColumnType
 * through DataTypeManager, and Clone delegates to DeepCloneXml.
 */
namespace Valnonex.Workflows.Activities.Common.Data.DynamicTable
{
    using System;
    using System.Windows.Media;
    using Telerik.Windows.Documents.Layout;
    using Valnonex.Contracts.Platform.Schema.DataContracts;
    using System.Xml.Serialization;

    public class DynamicColumn : DynamicTablePartBase
    {
        /// <summary>
        /// Leaves ColumnID as Guid.Empty, DbColumnName null and both cells null.
        /// </summary>
        public DynamicColumn()
        {
        }

        /// <summary>
        /// A flexible column gets width -1 and a fixed one 100, e.g. (2, false, size) gives Index 2
        /// and Width 100.
        /// </summary>
        public DynamicColumn(int index, bool isWidthFlexible, DynamicCellFontSize cellFontSize) :
            this(Guid.NewGuid(), string.Empty, index, isWidthFlexible ? -1 : 100, isWidthFlexible, cellFontSize)
        {
        }

        public DynamicColumn(int index, double width, bool isWidthFlexible, DynamicCellFontSize cellFontSize) :
            this(Guid.NewGuid(), string.Empty, index, width, isWidthFlexible, cellFontSize)
        {
        }

        public DynamicColumn(Guid id, string dbColumnName, int index, double width, bool isWidthFlexible, DynamicCellFontSize cellFontSize)
        {
            this._columnID = id;
            this._dbColumnName = dbColumnName;
            this.Index = index;
            this.Width = width;
            this.IsWidthFlexible = isWidthFlexible;
            // Header and data cells get separate FontFamily instances but share the same
            // cellFontSize reference.
            var fontFamilyData = new FontFamily("Arial");
            var fontFamilyHeader = new FontFamily("Arial");
            this.DynamicCellHeader = this.CreateDynamicCell(this, cellFontSize, fontFamilyHeader);
            this.DynamicCellData = this.CreateDynamicCell(this, cellFontSize, fontFamilyData);
        }

        private DynamicCell CreateDynamicCell(DynamicColumn dynamicColumn, DynamicCellFontSize cellFontSizeVm, FontFamily fontFamily)
        {
            return new DynamicCell(dynamicColumn, cellFontSizeVm, fontFamily);
        }

        public string Alias { get; set; }

        public bool IsWidthFlexible { get; set; }
        public RadTextAlignment Alignment { get; set; }

        public DynamicColumnFormat Format { get; set; }

        public string Expression { get; set; }

        private AttributeType _attributeType;

        public AttributeType AttributeType
        {
            get
            {
                return this._attributeType;
            }
            set
            {
                this._attributeType = value;
                // Every AttributeType assignment recomputes ColumnType, overwriting any value set
                // directly through ColumnType.
                this.ColumnType = DataTypeManager.Instance.GetGeneralType(this._attributeType);
            }
        }
        private Type _columnType;
        /// <summary>
        /// XmlSerializer skips this property, so after XML deserialization its value comes only
        /// from the AttributeType setter.
        /// </summary>
        [XmlIgnore]
        public Type ColumnType
        {
            get
            {
                return this._columnType;
            }
            set
            {
                this._columnType = value;
            }
        }
        public DynamicCell DynamicCellHeader { get; set; }
        public DynamicCell DynamicCellData { get; set; }

        private Guid _columnID;
        /// <summary>
        /// Only a constructor assigns this; XmlSerializer does not serialize get-only properties
        /// such as this and DbColumnName.
        /// </summary>
        public Guid ColumnID
        {
            get
            {
                return this._columnID;
            }
        }

        private string _dbColumnName;
        public string DbColumnName
        {
            get
            {
                return this._dbColumnName;
            }
        }

        public int Index { get; set; }

        public double Width { get; set; }

        public override object Clone()
        {
            return this.DeepCloneXml();
        }
    }
}
