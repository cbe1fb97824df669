/*
 * Describes a database connector of the schema: its type, connector string, database name and
 * schema, compatibility level and the data tables it holds. The Guid constructor fills database
 * name and schema from the data engine for the manager's schema context, and the factory then sets
 * the name and database name and persists the connector through InsertSelf. GetConnectorCreator
 * turns this description into a connector creator from the data engine, falling back to the
 * engine's default connector.
 */
using System;
using talnerex.SPS.DataLayer.Schema.Internal;
using Valnonex.Resources;
using talnerex.SPS.DataLayer.Persistence.Connector;
using talnerex.SPS.DataLayer.Persistence.Connector.Sql;

namespace talnerex.SPS.DataLayer.Schema.Internal
{
    /// <summary>
    /// This class is only used by the schema builder and other internal classes. 
    /// </summary>
    internal class SchemaDataConnector : BasicSchemaClass
    {
        #region constants
        public const string ClassName = "BasicSchemaDataConnector";
        public const string PrimaryTable = "SchemaDataConnector";
        public static Guid AttributeDatabaseNameID = new Guid("{038332a9-a4e6-46a7-be74-9c9b4b82a17b}");
        #endregion

        private string _connectorType;
        /// <summary>
        /// the name of the database to use.
        /// </summary>
        private string _databaseName;

        private string _databaseSchema;

        private readonly string _connectorString;
        private readonly SchemaDataTableTable _dataTableTable;

        #region Factory-Methods

        /// <summary>
        /// The chained constructor passes a null name to the base class, so Name is set afterwards;
        /// the given databaseName then replaces the one the constructor obtained from the data
        /// engine.
        /// </summary>
        public static SchemaDataConnector CreateNewDataConnector(Guid id, string connectorType, string connectorString, string name, string databaseName, InternalType isSchemaObject, ISchemaWriteContext context, SchemaManager schemaManager) {
            SchemaDataConnector dataConnector = new SchemaDataConnector(id, connectorType, connectorString, schemaManager);
            dataConnector.Name = name;
            dataConnector._databaseName = databaseName;
            dataConnector.IsSchemaObject = isSchemaObject;
            dataConnector.InsertSelf(context);
            return dataConnector;
        }
        #endregion

        public SchemaDataConnector(Guid id, string connectorType, string connectorString, SchemaManager schemaManager)
            : this(id, schemaManager) {
            _connectorType = connectorType;
            _connectorString = connectorString;
        }

        public SchemaDataConnector(Guid id, SchemaManager schemaManager)
            : base(id, null, schemaManager) {
            _dataTableTable = new SchemaDataTableTable();
            // Database name and schema are requested from the data engine for the manager's schema
            // context and written straight into the fields through the out parameters.
            if (_databaseName == null || _databaseSchema == null)
            {
                SPSDataEngine.Instance().GetDatabaseforContext(schemaManager.SchemaContext, out _databaseName, out _databaseSchema);
            }
        }
        /// <summary>
        /// This constructor does not ask the data engine, so DatabaseName and DatabaseSchema stay
        /// null until set.
        /// </summary>
        public SchemaDataConnector(SchemaManager schemaManager)
            : base(schemaManager) {
            _dataTableTable = new SchemaDataTableTable();
        }
        internal override void SaveSelf(ISchemaRowWriter writer) {
            // ConnectorType is always written, while DatabaseName and CompatibilityLevel are
            // written only when the writer has those columns; the connector string and database
            // schema are not written here.
            writer.Write("ConnectorType", _connectorType);
            if (writer.HasColumn("DatabaseName")) {
                writer.Write("DatabaseName", _databaseName);
            }
            if (writer.HasColumn("CompatibilityLevel")) {
                writer.Write("CompatibilityLevel", CompatibilityLevel);
            }
        }

        public override string InstanceClassName {
            get { return ClassName; }
        }

        internal override string SqlTableName {
            get { return PrimaryTable; }
        }

        internal string ConnectorType {
            get { return _connectorType; }
            set { _connectorType = value; }
        }

        /// <summary>
        /// Gets the connectorString, which should not be used anymore since a database name and a database schema are stored separately.
        /// </summary>
        public string ConnectorString {
            get { return _connectorString; }
        }

        #region Properties

        /// <summary>
        /// Gets or sets the name of the Database
        /// </summary>
        /// <value>The name of the database.</value>
        public string DatabaseName {
            get { return _databaseName; }
            set { _databaseName = value; }
        }
        /// <summary>
        /// Gets or sets the sql server compatibility level of the database
        /// </summary>
        public SqlCompatibilityLevel CompatibilityLevel { get; set; }

        /// <summary>
        /// Gets or sets the name of the database schema.
        /// </summary>
        public string DatabaseSchema {
            get { return _databaseSchema; }
            set { _databaseSchema = value; }
        }

        public SchemaDataTableTable DataTables {
            get { return _dataTableTable; }
        }

        #endregion

        public IConnectorCreator GetConnectorCreator() {
            var sde = SPSDataEngine.Instance();
            // A creator registered under this connector's Name is returned unchanged; otherwise
            // the engine's default creator is used and given this connector's database name and
            // schema.
            IConnectorCreator result = sde.GetConnectorCreatorByName(Name);
            if (result == null) {
                result = sde.GetDefaultConnector();
                result.DatabaseName = DatabaseName;
                result.DatabaseSchema = DatabaseSchema;
                return result;
            }
            return result;
        }
        public ISelectQueryBuilder GetSelectQueryBuilder() {
            return new SqlSelectQueryBuilder();
        }
    }
}
