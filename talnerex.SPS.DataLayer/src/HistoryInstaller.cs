/*
 * Keeps track of the history database attached to the main schema. It stores the name both here
 * and in the ConnectionManager, and installs or updates history schemas through an
 * IHistoryInstaller loaded by assembly and type name. Changing or setting the history database
 * requires a schema version of at least 1.20. Those operations lock on the SPSDataEngine type and
 * run in one serializable SPSTransaction, which is marked consistent only after every step has
 * run. The schema helpers do nothing during the full-initialization modes or when no connect
 * string is given.
 */
using System;
using System.Data;
using System.Data.Common;
using talnerex.SPS.DataLayer.Persistence.Connector;
using talnerex.SPS.DataLayer.Schema.Builder;
using talnerex.SPS.DataLayer.Schema.Internal;
using talnerex.SPS.DataLayer.Transaction;
using talnerex.SPS.History.Installer;

namespace talnerex.SPS.DataLayer {
    internal class HistoryInstaller {

        /// <summary>
        /// The connection manager's history name is updated along with HistoryDatabaseName.
        /// </summary>
        private readonly ConnectionManager _connectionManager;

        public HistoryInstaller(ConnectionManager connectionManager) {
            _connectionManager = connectionManager;
        }

        public string HistoryDatabaseName { get; set; }
        /// <summary>
        /// This is false only in the three full-initialization modes; in those, every schema check
        /// and install here returns without doing anything.
        /// </summary>
        private bool IsEnabled =>
            !(Modes == InitializationModes.FullInitialization ||
            Modes == InitializationModes.FullInitializationOverRolledBackSchema ||
            Modes == InitializationModes.FullInitializationNoVersionCheck);
        public InitializationModes Modes { get; set; }

        /// <summary>
        /// Only the name is recorded; no checks and no schema work happen here.
        /// </summary>
        public void AddHistoryDatabase(string historyDbName) {
            HistoryDatabaseName = historyDbName;
            _connectionManager.SetHistoryDatabaseName(historyDbName);
        }

        public void CheckHistoryVersion(SPSTransaction outerTransaction, SchemaManager manager) {

            if (!IsEnabled)
                return;

            var connector = _connectionManager.GetDefaultConnector();
            // The schema is checked only when there is no outer transaction and the default
            // connector already has a history database.
            if (outerTransaction == null && connector.HistoryDatabaseName != null)
                CheckAndUpdateSchema(connector.ConnectString, "History");
        }

        public void ChangeHistoryDatabase(string newHistoryDatabaseName, SchemaManager schemaManager, int installationCommandTimeOut,
            Action<int> progressCallBack) {
            // The names are compared ignoring case, so the same name with different casing, or two
            // nulls, counts as no change.
            if (string.Compare(HistoryDatabaseName, newHistoryDatabaseName, StringComparison.OrdinalIgnoreCase) == 0)
                return;

            var defaultConnector = _connectionManager.GetDefaultConnector();
            // This also returns when the default connector already points at the new name, even if
            // the field does not.
            if (string.Compare(defaultConnector.HistoryDatabaseName, newHistoryDatabaseName, StringComparison.OrdinalIgnoreCase) == 0)
                return;

            //Only if history enableded and alredy initialized
            if (schemaManager == null || schemaManager.VersionMain < 1 || (schemaManager.VersionMain == 1 && schemaManager.VersionMinor < 20))
                return;

            // Locking on the type object allows only one history install to run at a time within
            // the process.
            lock (typeof(SPSDataEngine)) {
                using (var scope = new SPSTransaction(IsolationLevel.Serializable)) {
                    scope.CommandTimeout = installationCommandTimeOut;

                    using (var builder = new SchemaBuilderHistory(schemaManager, scope)) {
                        // This is read before the name changes and is true only when there was no
                        // history database before, so the initial history is created only once.
                        var createInitialHistory = HistoryDatabaseName == null;
                        builder.CreateHistoryDataConnector(newHistoryDatabaseName);
                        _connectionManager.SetHistoryDatabaseName(newHistoryDatabaseName);
                        InstallArchiveDbSchema(defaultConnector.ConnectString, newHistoryDatabaseName);

                        if (createInitialHistory) {
                            CheckAndUpdateSchema(defaultConnector.ConnectString, "History");
                            SchemaBuilderHistory.InitializeHistory(schemaManager, newHistoryDatabaseName, scope, progressCallBack);
                        }
                        builder.CreateTransactionProcedures();
                        builder.SaveChanges(false);
                        // The field is updated only after SaveChanges has returned.
                        HistoryDatabaseName = newHistoryDatabaseName;
                    }
                    // Consistent is set only when every step above has finished; if any step
                    // throws, this line is skipped.
                    scope.Consistent = true;
                }
            }
        }

        ///  <summary>
        /// Initializes the history database without Re-Init.<br/>
        /// 
        /// </summary>
        ///  <param name="historyDatabaseName">The name of the history database. <c>null</c> removes the history.</param>
        /// <param name="installationCommandTimeOut">The installation command time out in seconds.</param>
        /// <param name="progressCallBack">The progress call back.</param>
        public void SetHistoryDatabase(string historyDatabaseName, SchemaManager schemaManager, int installationCommandTimeOut, Action<int> progressCallBack) {
            if (string.Compare(HistoryDatabaseName, historyDatabaseName, StringComparison.OrdinalIgnoreCase) == 0)
                return;

            //Only if history enableded and alredy initialized
            if (schemaManager == null || schemaManager.VersionMain < 1 || (schemaManager.VersionMain == 1 && schemaManager.VersionMinor < 20))
                throw new SPSDataEngineException(typeof(SPSDataEngine), "HistoryWithoutInitialize");
            var defaultConnector = _connectionManager.GetDefaultConnector();
            lock (typeof(SPSDataEngine)) {
                using (var scope = new SPSTransaction(IsolationLevel.Serializable)) {
                    scope.CommandTimeout = installationCommandTimeOut;

                    // A null name removes history, but only when a history connector exists.
                    // History context is ignored during the removal.
                    if (historyDatabaseName == null) {
                        var data = schemaManager.GetHistoryConnector();
                        if (data != null) {
                            scope.IgnoreHistoryContext = true;
                            SchemaBuilderHistory.RemoveHistory(schemaManager, scope);
                            _connectionManager.SetHistoryDatabaseName(null);
                        }
                    }
                    else {
                        SchemaBuilderHistory.CreateHistoryDataConnector(schemaManager, historyDatabaseName, scope);
                        _connectionManager.SetHistoryDatabaseName(historyDatabaseName);
                        CheckAndUpdateSchema(defaultConnector.ConnectString, "History");
                        InstallArchiveDbSchema(defaultConnector.ConnectString, historyDatabaseName);
                        SchemaBuilderHistory.InitializeHistory(schemaManager, historyDatabaseName, scope, progressCallBack);
                    }
                    // The field becomes null even when there was no connector to remove.
                    HistoryDatabaseName = historyDatabaseName;
                    scope.Consistent = true;
                }
            }
        }

        public void CheckAndUpdateSchema(string connectString, string historyDbSchema) {
            if (connectString == null
                || !IsEnabled)
                return;

            var historyInstaller = Valnonex.Common.DynamicInstanceProvider.Load<IHistoryInstaller>(
                "talnerex.SPS.History.Installer",
                "talnerex.SPS.History.Installer.Installer");

            // If loading the installer yields null, the schema check is skipped.
            historyInstaller?.CheckAndUpdateProductionSchema(connectString, historyDbSchema);
        }

        public void InstallArchiveDbSchema(string connectionString, string historyDatabaseName) {
            if (connectionString == null
                || !IsEnabled
                || historyDatabaseName == null)
                return;

            // The main connection string is copied with Initial Catalog replaced, so the archive
            // schema is installed in the history database. For example, "Initial Catalog=Main;…"
            // becomes "Initial Catalog=<history name>;…".
            var connB = new DbConnectionStringBuilder {
                ConnectionString = connectionString
            };
            //HACK for MatrixOne Archive DB
            connB["Initial Catalog"] = historyDatabaseName;

            var historyInstaller = Valnonex.Common.DynamicInstanceProvider.Load<IHistoryInstaller>(
                "talnerex.SPS.History.Installer",
                "talnerex.SPS.History.Installer.Installer");

            historyInstaller?.CheckAndUpdateSchema(connB.ConnectionString);
        }

    }
}
