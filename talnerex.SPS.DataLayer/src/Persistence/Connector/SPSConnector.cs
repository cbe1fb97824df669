/*
 * Declares the connector contracts of the data layer. IConnectorCreator holds the connection
 * settings, can be cloned and disposed, and hands out typed connectors through GetConnector<T>
 * keyed by ConnectorType. Every connector implements IConnector, which only attaches an
 * IConnectorTransaction. That transaction exposes the DbConnection, the DbTransaction, the user
 * identity and a HistoryContext. IConnectorBase adds the members that run SQL, fill data through
 * an IMaterializer and turn expressions into SQL.
 */
using System;
using System.Data;
using System.Data.Common;

using talnerex.SPS.DataLayer.Persistence.Connector.Sql;
using talnerex.SPS.DataLayer.Query;
using talnerex.SPS.DataLayer.Schema.Internal;
using talnerex.SPS.DataLayer.Transaction;

namespace talnerex.SPS.DataLayer.Persistence.Connector
{
    internal interface IConnectorBase: IConnector
    {
        #region Methods to manage the SQL stream
        // Get data from database
        void ExecuteNonQuery(string sqlCommandText);
        void ExecuteNonQuery(string sqlCommandText, string database);
        void ExecuteNonQuery(DbCommand command, string database);
        object ExecuteScalar(string sqlCommandText);
        object ExecuteScalar(string sqlCommandText, string database, SPSParameterCollection spsParameters);
        object ExecuteScalar(DbCommand dbCommand, string database);
        object ExecuteScalar(ScalarExpressionCommand cmd);
        DbDataReader ExecuteReader(DbCommand dbCommand, CommandBehavior behavior = CommandBehavior.Default);
        
        void FillDataSet(string sqlText, IMaterializer materializer, SPSParameterCollection spsParameters);
        /// <summary>
        /// startRecord and maxRecords default to -1 and 0, the same defaults that
        /// IMaterializer.Fill declares.
        /// </summary>
        void FillDataSet(DbCommand selectCommand, IMaterializer materializer, SPSParameterCollection spsParameters, int startRecord = -1, int maxRecords = 0);

        /// <summary>
        /// Returns two SQL fragments through out parameters, a display expression and a FROM
        /// clause, for one expression on the named table.
        /// </summary>
        void GetSqlForExpression(BaseExpression expression, string tableAlias, string tableName, string dataBase, string databaseSchema, out string sqlDisplayExpression, out string sqlFromclause);

        bool QueryHasResult(string tableName, string tableDatabase, string tableDatabaseSchema, BaseExpression whereExpression);
        #endregion
    }


    public interface IConnectorCreator: IDisposable
    {
        string ConnectorType { get; }

        string ConnectString { get; set; }

        string ConnectorName { get; set; }
        string DatabaseSchema { get; set; }

        string DatabaseName { get; set; }
        string HistoryDatabaseName { get; set; }
        /// <summary>
        /// The creator attaches an SPSTransaction, while connectors attach an
        /// IConnectorTransaction.
        /// </summary>
        void AttachTransaction(SPSTransaction transaction);
        IConnectorCreator Clone();
        void CheckAnsiSettings();
        SqlCompatibilityLevel CheckServerVersion();
        void InitLanguageTable();
        string NameForCulture(System.Globalization.CultureInfo culture);

        /// <summary>
        /// The constraint limits T to IConnector types, for example IConnectorBase.
        /// </summary>
        T GetConnector<T>(ConnectorType type) where T : IConnector;
    }

    public interface IConnector
    {
        void AttachTransaction(IConnectorTransaction transaction);
    }

    

    public interface IConnectorTransaction: IDisposable
    {
        #region Transaction
        void BeginTransaction(IsolationLevel isolationLevel);
        void BeginTransaction(IsolationLevel isolationLevel, System.Transactions.TransactionScope transactionScope);
        void CommitTransaction();
        void RollbackTransaction();
        #endregion

        Guid UserID { get; set; }
        Guid UserClassID { get; set; }
        string UserName { get; set; }

        DbTransaction DbTransaction { get; }
        DbConnection DbConnection { get; }

        void ForceTransactionContextClose();
        void TransactionContextClose();

        /// <summary>
        /// Write-only: the creator can be set on the transaction but not read back through this
        /// interface.
        /// </summary>
        IConnectorCreator ConnectorCreator { set; }

        HistoryContext HistoryContext { get; set; }

        void SetNewHistoryContext(HistoryContext newContext);
    }
}
