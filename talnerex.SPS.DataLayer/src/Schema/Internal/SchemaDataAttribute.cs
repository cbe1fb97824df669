/*
 * Represents one stored column of a schema data table, linking the SchemaDataTable it lives in to
 * the ObjectAttribute whose values it holds, along with value type, length, scale and precision.
 * The factory sets both directions of the attribute link before persisting the object through
 * InsertSelf, SaveSelf writes the fields to a row writer, and DeleteSelf removes the row and
 * detaches the object from its table.
 */
using System;
using talnerex.SPS.DataLayer.Schema.Internal;

namespace talnerex.SPS.DataLayer.Schema.Internal
{
    /// <summary>
    /// This class is only used by the schema builder and other internal classes. 
    /// </summary>
    internal class SchemaDataAttribute : BasicSchemaClass
    {
        #region constants
        public const string ClassName = "BasicSchemaDataAttribute";
        public const string PrimaryTable = "SchemaDataAttribute";
        #endregion
        #region private variables
        SchemaDataTable _storedIn;
        ObjectAttribute _storesAttribute;
        private readonly DataTableRuleTable _dataTableRules;
        string _dataValueType;
        int _dataValueTypeLength;
        #endregion
        #region Factory-Methods

        /// <summary>
        /// The attribute link is set on both objects before InsertSelf, so both references are in
        /// place when the new row is written.
        /// </summary>
        public static SchemaDataAttribute CreateNewDataAttribute(Guid id, string name, string dataValueType, int dataValueTypeLength, int scale, int precision, InternalType isSchemaObject, ISchemaWriteContext context, SchemaDataTable dataTable, ObjectAttribute objectAttribute, SchemaManager schemaManager) {
            SchemaDataAttribute dataAttribute = new SchemaDataAttribute(id, name, dataTable, schemaManager);
            dataAttribute.DataValueType = dataValueType;
            dataAttribute.DataValueTypeLength = dataValueTypeLength;
            dataAttribute.Scale = scale;
            dataAttribute.Precision = precision;
            dataAttribute.IsSchemaObject = isSchemaObject;
            dataAttribute.StoresSchemaObjectAttribute = objectAttribute;
            objectAttribute.StoredInSchemaDataAttribute = dataAttribute;
            dataAttribute.InsertSelf(context);
            return dataAttribute;
        }
        #endregion

        /// <summary>
        /// This constructor registers the new object with its table through AddDataAttribute,
        /// unlike the name-only constructor below, which uses Guid.Empty and does not register it.
        /// </summary>
        public SchemaDataAttribute(Guid id, string name, SchemaDataTable storedIn, SchemaManager schemaManager)
            : base(id, name, schemaManager) {
            _storedIn = storedIn;
            _dataTableRules = new DataTableRuleTable();
            _storedIn.AddDataAttribute(this);
        }
        public SchemaDataAttribute(string name, SchemaDataTable storedIn, SchemaManager schemaManager)
            : base(Guid.Empty, name, schemaManager) {
            _storedIn = storedIn;
            _dataTableRules = new DataTableRuleTable();
        }

        /// <summary>
        /// Field initializers run before this body, so Precision starts at 18 and is then set to 0
        /// here; the other constructors keep 18.
        /// </summary>
        public SchemaDataAttribute(SchemaManager schemaManager)
            : base(schemaManager) {
            _dataTableRules = new DataTableRuleTable();
            _precision = 0;
            _scale = 0;
        }

        internal override string NameSortCondition {
            get { return "StoredInSchemaDataTable,Name"; }
        }

        internal override object[] NameSelectCondition {
            get {
                if (_storedIn == null) {
                    throw new SPSSchemaBuilderException(typeof(SchemaDataAttribute), "StoredInNoValue");
                }
                // Single quotes in the name are doubled, so a name O'Neil is passed as O''Neil
                // together with the table ID.
                return new object[] { _storedIn.ID, Name.Replace("'", "''") };
            }
        }

        /// <summary>
        /// Removes the object in the data base
        /// </summary>
        internal override void DeleteSelf(ISchemaWriteContext context) {
            // The base row is deleted first, then the object is removed from its table if the
            // table still lists it, and both references are cleared.
            base.DeleteSelf(context);
            if (_storedIn.ContainsDataAttribute(ID)) {
                _storedIn.RemoveDataAttribute(ID);
            }
            _storedIn = null;
            _storesAttribute = null;
        }

        internal override void SaveSelf(ISchemaRowWriter writer) {
            // Both StoresSchemaObjectAttribute and StoredInSchemaDataTable are dereferenced here,
            // so they must be set before saving.
            UpdateWriter(writer, "BelongsToSchemaObjectAttribute", StoresSchemaObjectAttribute.ID);
            UpdateWriter(writer, "StoredInSchemaDataTable", StoredInSchemaDataTable.ID);
            UpdateWriter(writer, "DataValueType", DataValueType);
            UpdateWriter(writer, "DataValueTypeLength", DataValueTypeLength);
            // Scale and Precision are written only when the target writer has those columns.
            if (writer.HasColumn("Scale")) UpdateWriter(writer, "Scale", _scale);
            if (writer.HasColumn("Precision")) UpdateWriter(writer, "Precision", _precision);
        }

        public override string InstanceClassName {
            get { return ClassName; }
        }

        internal override string SqlTableName {
            get { return PrimaryTable; }
        }


        #region Properties

        public SchemaDataTable StoredInSchemaDataTable {
            get { return _storedIn; }
            set { _storedIn = value; }
        }

        /// <summary>
        /// These nullable IDs are separate from the object references above and are not kept in
        /// step with them by this class.
        /// </summary>
        public Guid? StoredInSchemaDataTableId {
            get;
            set;
        }

        public ObjectAttribute StoresSchemaObjectAttribute {
            get { return _storesAttribute; }
            set { _storesAttribute = value; }
        }

        public Guid? StoresSchemaObjectAttributeId {
            get;
            set;
        }

        public string DataValueType {
            get { return _dataValueType; }
            set { _dataValueType = value; }
        }

        public int DataValueTypeLength {
            get { return _dataValueTypeLength; }
            set { _dataValueTypeLength = value; }
        }

        private int _scale = 0;
        public int Scale {
            get { return _scale; }
            set { _scale = value; }
        }

        private int _precision = 18;
        public int Precision {
            get { return _precision; }
            set { _precision = value; }
        }

        public DataTableRuleTable DataTableRules {
            get { return _dataTableRules; }
        }

        #endregion
    }
}
