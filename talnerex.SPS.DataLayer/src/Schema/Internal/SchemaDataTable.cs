using System.Collections.Generic;
using System.Collections.Concurrent;
using System;
namespace talnerex.SPS.DataLayer.Schema.Internal
{
    /// <summary>
    /// Represents a table in the underlying database where a data table rule is placed.
    /// </summary>
    internal class SchemaDataTable : BasicSchemaClass 
    {
        /// <summary>
        /// The class name.
        /// </summary>
        public const string ClassName = "BasicSchemaDataTable";

        /// <summary>
        /// The primary table.
        /// </summary>
        public const string PrimaryTable = "SchemaDataTable";

        /// <summary>
        /// Represents the schemadataconnector which holds this datatable.
        /// </summary>
        private SchemaDataConnector _storedIn;

        /// <summary>
        /// Represents the data attributes of the table.
        /// </summary>
        private readonly ConcurrentDictionary<Guid, SchemaDataAttribute> _dataAttributes;

        /// <summary>
        /// Represents the data table rules assigned to the table.
        /// </summary>
        private DataTableRuleTable _dataTableRules;

        /// <summary>
        /// Represents the property which marks this datatable as primary table if true.
        /// </summary>
        private TableType _isPrimaryTable;

        /// <summary>
        /// Creates a data table instance in the given data connector.
        /// </summary>
        /// <param name="id">
        /// The id of the new data table.
        /// </param>
        /// <param name="name">
        /// The name of the new data table.
        /// </param>
        /// <param name="isPrimaryTable">
        /// Determines whether the data table is a primary table.
        /// </param>
        /// <param name="isSchemaObject" />
        /// <param name="context">
        /// The context of this call.
        /// </param>
        /// <param name="dataConnector">
        /// The data connector to save the table in.
        /// </param>
        /// <param name="schemaManager">
        /// The schema manager for class to use.
        /// </param>
        /// <returns>
        /// A new data table instance.
        /// </returns>
        internal static SchemaDataTable CreateNewDataTable(Guid id, string name, TableType isPrimaryTable, InternalType isSchemaObject, ISchemaWriteContext context, SchemaDataConnector dataConnector, SchemaManager schemaManager)
        {
            // The object initializer sets the table type, connector and schema flag before
            // InsertSelf runs, so the inserted row sees them; setting them after the insert would
            // leave the stored row without its connector.
            var dataTable = new SchemaDataTable(id, name, schemaManager)
            {
                _isPrimaryTable = isPrimaryTable,
                StoredIn = dataConnector,
                IsSchemaObject = isSchemaObject
            };
            // StoredIn must be non-null here, because saving reads the connector's ID and the name
            // lookup throws when no connector is set.
            dataTable.InsertSelf(context);
            return dataTable;
        }

        /// <summary>
        /// Initializes a new instance of the SchemaDataTable class.
        /// </summary>
        /// <param name="schemaManager">
        /// The schema manager for this instance to use.
        /// </param>
        internal SchemaDataTable(SchemaManager schemaManager) 
            : base(schemaManager)
        {
            // A concurrent dictionary keyed by attribute ID lets attributes be added, removed and
            // read from several threads without extra locking.
            _dataAttributes = new ConcurrentDictionary<Guid, SchemaDataAttribute>();
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="SchemaDataTable"/> class.
        /// </summary>
        /// <param name="id">
        /// The id of the table.
        /// </param>
        /// <param name="name">
        /// The name of the table.
        /// </param>
        /// <param name="schemaManager">
        /// The schema manager for this data table to use.
        /// </param>
        internal SchemaDataTable(Guid id, string name, SchemaManager schemaManager) 
            : base(id, name, schemaManager)
        {
            // Each constructor creates its own attribute dictionary, so a table never starts with
            // a null collection whatever constructor built it.
            _dataAttributes = new ConcurrentDictionary<Guid, SchemaDataAttribute>();
        }


        /// <summary>
        /// Initializes a new instance of the <see cref="SchemaDataTable"/> class.
        /// </summary>
        /// <param name="name">
        /// The name of the table.
        /// </param>
        /// <param name="isPrimaryTable">
        /// True if this table is a primary table.
        /// </param>
        /// <param name="dataConnector">
        /// The data connector that holds this table.
        /// </param>
        /// <param name="schemaManager">
        /// The schema manager for this table to use.
        /// </param>
        internal SchemaDataTable(string name, TableType isPrimaryTable, SchemaDataConnector dataConnector,
                                 SchemaManager schemaManager) 
            : this(Guid.Empty, name, schemaManager)
        {
            // This constructor passes Guid.Empty as the ID and sets the connector and table type
            // directly, without inserting anything into the store.
            _storedIn = dataConnector;
            _isPrimaryTable = isPrimaryTable;
        }

        /// <summary>
        /// Writes the instance to the given output.
        /// </summary>
        /// <param name="writer">
        /// The writer to write the instance to.
        /// </param>
        internal override void SaveSelf(ISchemaRowWriter writer)
        {
            // Only the owning connector's ID is written here; a null connector makes this line
            // throw a NullReferenceException, so the connector must be set before saving.
            writer.Write("StoredInSchemaDataConnector", _storedIn.ID);
        }

        /// <summary>
        /// Gets the sort condition for instances of this class.
        /// </summary>
        /// <value>Gets the sort condition for instances of this class.</value>
        internal override string NameSortCondition
        {
            get
            {
                // Tables sort first by owning connector and then by name, so names only need to be
                // ordered within one connector.
                return "StoredInSchemaDataConnector,Name";
            }
        }

        /// <summary>
        /// Gets the array of objects out of which the select condition for instances of SchemaDataTable is built.
        /// The total length of this array must be the same as the number of question marks in the 
        /// NameSelectConditionExpression.
        /// </summary>
        internal override object[] NameSelectCondition
        {
            get
            {
                // A table's name is only unique inside its connector, so the select condition
                // cannot be built without one and an exception is thrown instead.
                if (_storedIn == null)
                {
                    throw new SPSSchemaBuilderException(typeof(SchemaDataTable), "StoredInNoValue");
                }
                // Single quotes in the name are doubled for the SQL condition, so O'Hare becomes
                // O''Hare; the two values fill two placeholders, connector ID then name.
                return new object[] { _storedIn.ID, Name.Replace("'", "''") };

            }
        }

        /// <summary>
        /// Gets the name of the class this instance belongs to in the SPS runtime environment.
        /// </summary>
        /// <value>The name of the instance class in SPS environment.</value>
        public override string InstanceClassName
        {
            get
            {
                return ClassName;
            }
        }

        /// <summary>
        /// Gets the first SPSTable in the SPS database associated with this SPSClass.
        /// </summary>
        /// <value>The first SPSTable in the SPS database associated with this SPSClass.</value>
        internal override string SqlTableName
        {
            get { return PrimaryTable; }
        }

        /// <summary>
        /// Gets or sets the SchemaDataConnector which holds this DataTable.
        /// </summary>
        /// <value>
        /// The SchemaDataConnector which holds this DataTable.
        /// </value>
        public SchemaDataConnector StoredIn
        {
            get { return _storedIn; }
            // The setter only swaps the reference; it neither moves the table between connectors'
            // collections nor writes to the store.
            internal set { _storedIn = value; }
        }

        /// <summary>
        /// Used during build procedure only
        /// </summary>
        internal Guid StoredInId { get; set; }

        /// <summary>
        /// Gets a DataAttribute for this table via its id.
        /// </summary>
        /// <param name="id">The id of the dataattribute</param>
        /// <exception cref="KeyNotFoundException">key does not exist in the dictionary.</exception>
        /// <returns>
        /// The requested DataAttribute.
        /// </returns>
        public SchemaDataAttribute GetDataAttribute(Guid id)
        {
            // The indexer throws KeyNotFoundException for an unknown ID; callers that cannot be
            // sure should check ContainsDataAttribute first.
            return _dataAttributes[id];
        }

        /// <summary>
        /// Adds a new DataAttribute to this DataTable.
        /// </summary>
        /// <param name="dataAttribute">
        /// The new DataAttribute to add.
        /// </param>
        internal void AddDataAttribute(SchemaDataAttribute dataAttribute)
        {
            // Adding an attribute whose ID is already present replaces the earlier instance
            // instead of failing, so repeated adds keep only the last one.
            _dataAttributes.AddOrUpdate(dataAttribute.ID, dataAttribute, (u, v) => dataAttribute);
        }

        /// <summary>
        /// Determines whether a DataAttribute is part of this data table via its id.
        /// </summary>
        /// <param name="id">
        /// The id of the dataattribute
        /// </param>
        /// <returns>
        /// True if the dataattribute is part of this datatable.
        /// </returns>
        public bool ContainsDataAttribute(Guid id)
        {
            return _dataAttributes.ContainsKey(id);
        }

        /// <summary>
        /// Removes a DataAttribute from a DataTable.
        /// </summary>
        /// <param name="id">
        /// The id of the data attribute to remove.
        /// </param>
        internal void RemoveDataAttribute(Guid id)
        {
            SchemaDataAttribute dataAttribute;
            // Removing an ID that is not present is silently ignored, and the removed instance is
            // discarded.
            _dataAttributes.TryRemove(id, out dataAttribute);
        }

        /// <summary>
        /// Gets a collection of all DataAttribute in this DataTable.
        /// </summary>
        /// <value>A collection of all DataAttribute in this DataTable.</value>
        public ICollection<SchemaDataAttribute> DataAttributes
        {
            // Values returns a snapshot of the attributes, so later adds or removes do not change
            // a collection a caller already holds.
            get { return _dataAttributes.Values; }
        }

        /// <summary>
        /// Gets the DataTableRules assigned to this DataTable.
        /// </summary>
        /// <value>The DataTableRules assigned to this DataTable.</value>
        public DataTableRuleTable DataTableRules
        {
            get 
            {
                // The rule table is created lazily on first read; two threads racing here can each
                // create one, and only the last assignment is kept.
                return _dataTableRules ?? (_dataTableRules = new DataTableRuleTable());
            }
        }

        /// <summary>
        /// Gets a value indicating whether this table is a primary Table.
        /// </summary>
        public TableType IsPrimaryTable
        {
            get { return _isPrimaryTable; }
        }

        /// <summary>
        /// Kind of the table
        /// </summary>
        public enum TableType
        {
            /// <summary>
            /// Standard main object table
            /// </summary>
            PrimaryTable = 0,

            /// <summary>
            /// Standard auxiliary table
            /// </summary>
            SecondaryTable = 1,

            /// <summary>
            /// Table for virtual object. Regular rules should not use this table.
            /// </summary>
            VirtualTable = 2,
        }
    }
}
