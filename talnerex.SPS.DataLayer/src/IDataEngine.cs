using System;

namespace talnerex.SPS.DataLayer
{
    /// <summary>
    /// How the data engine initializes: with or without schema update and history installer.
    /// </summary>
    public enum DataEngineInitOption
    {
        None,
        InitWithoutHistoryInstaller,
        InitWithUpdate,
        InitWithoutUpdate,
        InitWithUpdateWithoutHistory
    }

    /// <summary>
    /// Starting, stopping and configuring the data engine.
    /// </summary>
    public interface IDataEngine
    {
        bool IsInitialized { get; }
        string HistoryDatabaseName { get; }
        bool IsDeveloperMode { get; }
        bool AllowInternalSchemaUpdates { get; set; }
        int CommandTimeout { get; }
        int InstallationCommandTimeout { get; }
        void RemoveHideMode(string connectionString);
        void ResetHideMode(string connectionString);
        void Initialize(string connectionString);
        void Initialize(DataEngineInitOption mode, string connectionString);
        void Renitialize();
        void Uninitialize();
        void ChangeHistoryDatabase(string databaseName, Action<int> progressCallBack = null);
        void SetHistoryDatabase(string databaseName, Action<int> progressCallBack = null);
    }
}
