/*
 * Keeps a table of connector creators keyed by schema context name, with the default one stored
 * under "DefaultConnector", and hands out clones of them. InitDefaultSqlConnector resets both
 * tables, registers a SQL prototype with the ConnectorDisposer and builds the default entry from
 * it. AddNewConnectorCreator builds further entries the same way. Each new entry is cloned from
 * the prototype registered under "SQLServer", filled in and checked against the server before it
 * is stored. Building any entry therefore needs the prototype that InitDefaultSqlConnector
 * registers.
 */
using System;
using System.Collections.Concurrent;
using talnerex.SPS.DataLayer.Persistence.Connector.Sql;
using Valnonex.Common.Db;
using talnerex.SPS.DataLayer.Schema.Internal;

namespace talnerex.SPS.DataLayer.Persistence.Connector
{
    internal class ConnectionManager
    {
        /// <summary>
        /// Prototype registry; GetNewConnectorCreator clones its "SQLServer" entry for every
        /// context it builds.
        /// </summary>
        private readonly ConnectorDisposer _connectorDisposer = new ConnectorDisposer();

        /// <summary>
        /// Maps context names to creators. This class never hands out a stored instance: readers
        /// get clones, and SetHistoryDatabaseName swaps entries instead of changing them.
        /// </summary>
        private readonly ConcurrentDictionary<String, IConnectorCreator> _connectorCreatorTable =
            new ConcurrentDictionary<String, IConnectorCreator>();

        /// <summary>
        /// Taken from the Database part of the connection string passed to InitDefaultSqlConnector,
        /// and set only there.
        /// </summary>
        public string DatabaseName { get; private set; }

        public void InitDefaultSqlConnector(string connectionString)
        {
            // The prototype registry is reset first, so GetNewConnectorCreator below only finds
            // the prototype registered in this call.
            _connectorDisposer.Clear();

            DatabaseName = GetDatabaseName(connectionString);

            // ADD Connector
            IConnectorCreator sqlConnectorCreator = new SqlConnectorCreator();
            _connectorDisposer.AddConnectorCreator(sqlConnectorCreator);

            // The default entry is fully built, including the server version check, before the
            // table is cleared. If building throws, the previous entries stay in the table.
            IConnectorCreator defaultConnectorCreator = GetNewConnectorCreator("DefaultConnector", connectionString, "dbo");

            _connectorCreatorTable.Clear();
            _connectorCreatorTable.TryAdd(defaultConnectorCreator.ConnectorName, defaultConnectorCreator);
        }

        public IConnectorCreator GetDefaultConnector()
        {
            return GetConnectorCreator("DefaultConnector");
        }

        internal IConnectorCreator GetConnectorCreator(String schemaContext)
        {
            IConnectorCreator connectorCreator;
            // A missing key leaves connectorCreator null, which leads to the null return below.
            _connectorCreatorTable.TryGetValue(schemaContext, out connectorCreator);
            if (connectorCreator != null)
            {
                // Callers get a copy, so changes they make do not reach the stored entry.
                return connectorCreator.Clone();
            }
            return null;
        }

        internal bool TryGetConnectorCreator(String schemaContext, out IConnectorCreator creator)
        {
            var success = _connectorCreatorTable.TryGetValue(schemaContext, out creator);
            // On success the caller gets a clone; when the key is missing, creator stays null and
            // false is returned.
            creator = creator?.Clone();
            return success;
        }

        public void SetHistoryDatabaseName(string historyDatabaseName)
        {
            // Does nothing when no default entry exists, for example before
            // InitDefaultSqlConnector or after Clear.
            if (_connectorCreatorTable.TryGetValue("DefaultConnector", out IConnectorCreator oldConnector))
            {
                // The stored entry is replaced by a changed clone rather than modified in place.
                // Clones handed out earlier are separate instances and keep the old value.
                IConnectorCreator newConnector = oldConnector.Clone();
                newConnector.HistoryDatabaseName = historyDatabaseName;
                // Both factories return the same instance, so this inserts or overwrites whether
                // or not the key still exists.
                _connectorCreatorTable.AddOrUpdate("DefaultConnector", _ => newConnector, (_, __) => newConnector);
            }
        }

        public void Clear()
        {
            _connectorCreatorTable.Clear();
            _connectorDisposer.Clear();
        }

        public void RemoveConnectorCreator(string contextName)
        {
            // Removing an unknown name is silently ignored.
            _connectorCreatorTable.TryRemove(contextName, out _);
        }

        public void AddNewConnectorCreator(string contextName, string connectionString, string databaseSchema)
        {
            IConnectorCreator connectorCreator = GetNewConnectorCreator(contextName, connectionString, databaseSchema);
            // An existing entry with the same context name is replaced. The creator was fully
            // built and checked beforehand, so a failure while building leaves the table
            // unchanged.
            _connectorCreatorTable.AddOrUpdate(contextName, s => connectorCreator, (s, creator) => connectorCreator);
        }

        private static string GetDatabaseName(string connectionString)
        {
            ConnectionString connection = new ConnectionString(connectionString);
            String errors;
            // Validate reports its problems through errors, and that text is embedded in the
            // exception message.
            if (!connection.Validate(out errors))
            {
                throw new ArgumentException("Invalid connection string: " + errors + ".");
            }
            return connection.Database;
        }

        private IConnectorCreator GetNewConnectorCreator(string schemaContext, string connectionString, string databaseSchema)
        {
            // Works on a clone of the registered prototype, so context data is written to the copy
            // and not to the prototype.
            IConnectorCreator newConnectorCreator = _connectorDisposer.GetConnectorCreator("SQLServer");

            ConnectionString connection = new ConnectionString(connectionString);

            newConnectorCreator.ConnectorName = schemaContext;
            newConnectorCreator.ConnectString = connectionString;
            newConnectorCreator.DatabaseName = connection.Database;
            newConnectorCreator.DatabaseSchema = databaseSchema;


            // The server is queried using the settings just assigned, so they must be set first.
            // Anything below Sql2008 is rejected with the "SQLWrongVersion" error.
            SqlCompatibilityLevel compatibilityLevel = newConnectorCreator.CheckServerVersion();

            if (compatibilityLevel < SqlCompatibilityLevel.Sql2008)
                throw new SPSDataEngineException(typeof(SPSDataEngine), "SQLWrongVersion");

            newConnectorCreator.CheckAnsiSettings();
            newConnectorCreator.InitLanguageTable();

            return newConnectorCreator;
        }
    }
}
