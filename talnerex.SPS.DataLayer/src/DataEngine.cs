/*
 * Exposes the data layer engine as an object by forwarding every property and method to whatever
 * SPSDataEngine.Instance() returns, except developer mode, which comes from the static
 * SPSDataEngine.GetDeveloperMode. This class keeps no state of its own, so initialization, the
 * history database, timeouts and schema-update permission all live in that engine. Initialize
 * chooses one of the engine's initialization routines by option and always names the same
 * connector type.
 */
using System;
using System.Diagnostics.Contracts;

namespace talnerex.SPS.DataLayer
{
    /// <summary>
    /// DataLayer Engine
    /// </summary>
    public sealed class DataEngine : IDataEngine, IDisposable
    {
        /// <summary>
        /// Connector type handed to every initialization routine below, so this class only ever
        /// initializes the engine with this one connector.
        /// </summary>
        private const string DatabaseConnectorType = "SQLServer";

        public bool IsInitialized => SPSDataEngine.Instance().IsInitialized;

        public string HistoryDatabaseName => SPSDataEngine.Instance().HistoryDatabaseName;

        public bool IsDeveloperMode => SPSDataEngine.GetDeveloperMode();
        public bool AllowInternalSchemaUpdates
        {
            get { return SPSDataEngine.Instance().AllowInternalSchemaUpdates; }
            // Writes straight through to the engine; no copy is held here, so reading the property
            // back returns the engine's value.
            set { SPSDataEngine.Instance().AllowInternalSchemaUpdates = value; }
        }

        public int CommandTimeout => SPSDataEngine.Instance().CommandTimeOut;

        public int InstallationCommandTimeout => SPSDataEngine.Instance().InstallationCommandTimeOut;

        public void RemoveHideMode(string connectionString)
        {
            SPSDataEngine.Instance().RemoveHideMode(connectionString);
        }

        public void ResetHideMode(string connectionString)
        {
            SPSDataEngine.Instance().ResetHideMode(connectionString);
        }

        public void Initialize(string connectionString)
        {
            // DataEngineInitOption.None has no case in the switch below, so this overload always
            // reaches the default Initialize routine.
            Initialize(DataEngineInitOption.None, connectionString);
        }

        public void Initialize(DataEngineInitOption mode, string connectionString)
        {
            // Each of the four named options maps to its own engine routine; None or any other
            // value, including an undefined enum value, falls to the default routine.
            switch (mode)
            {
                case DataEngineInitOption.InitWithoutHistoryInstaller:
                    SPSDataEngine.Instance().InitializeWithoutHistoryInstaller(connectionString, DatabaseConnectorType);
                    break;
                case DataEngineInitOption.InitWithUpdate:
                    SPSDataEngine.Instance().InitializeWithUpdate(connectionString, DatabaseConnectorType);
                    break;
                case DataEngineInitOption.InitWithoutUpdate:
                    SPSDataEngine.Instance().InitializeWithoutUpdate(connectionString, DatabaseConnectorType);
                    break;
                case DataEngineInitOption.InitWithUpdateWithoutHistory:
                    SPSDataEngine.Instance().InitializeWithUpdateWithoutHistory(connectionString, DatabaseConnectorType);
                    break;
                default:
                    SPSDataEngine.Instance().Initialize(connectionString, DatabaseConnectorType);
                    break;
            }
        }

        public void Renitialize()
        {
            SPSDataEngine.Instance().ReInitialize();
        }

        public void Uninitialize()
        {
            SPSDataEngine.Instance().UnInitialize();
        }

        public void ChangeHistoryDatabase(string databaseName, Action<int> progressCallBack = null)
        {
            // The callback, null unless given, is passed to the engine unchanged; when and with
            // what numbers it is called is decided there.
            SPSDataEngine.Instance().ChangeHistoryDatabase(databaseName, progressCallBack);
        }

        public void SetHistoryDatabase(string databaseName, Action<int> progressCallBack = null)
        {
            SPSDataEngine.Instance().SetHistoryDatabase(databaseName, progressCallBack);
        }

        #region IDisposable Pattern

        /// <summary>
        /// Disposing does not call Uninitialize, so the engine stays initialized after this object
        /// is disposed.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            
        }

        private void Dispose(bool dispose)
        {
        }

        #endregion
    }
}
