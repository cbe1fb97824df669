/*
 * Builds select commands and runs them through a select connector. The static GetSQLForExpression
 * takes its connector from the given SchemaDataConnector and attaches a placeholder transaction
 * that is not running. It then asks that connector for one expression's SQL display expression and
 * FROM clause. An instance lazily obtains a select connector for the schema manager's default data
 * connector. FillDataSet then runs the connector's Fill between the materializer's PrepareFill and
 * PostFill.
 */
using Connector = talnerex.SPS.DataLayer.Persistence.Connector;
using SchemaDataConnector = talnerex.SPS.DataLayer.Schema.Internal.SchemaDataConnector;
using SchemaManager = talnerex.SPS.DataLayer.Schema.Internal.SchemaManager;
using SPSTransaction = talnerex.SPS.DataLayer.Transaction.SPSTransaction;
using talnerex.SPS.DataLayer.Persistence.Connector;
using talnerex.SPS.DataLayer.Query;

namespace talnerex.SPS.DataLayer.Persistence
{
    /// <summary>
    /// Klasse um SelectCommands zu erstellen
    /// </summary>
    internal class SelectCommandBuilder : CommandBuilder
    {
        private readonly IMaterializer _materializer;
        /// <summary>
        /// Created on first use by the SelectConnector property and reused for every later fill of
        /// this builder.
        /// </summary>
        private ISelectConnector _selectConnector;

        /// <summary>
        /// ließt die SQL-Parameter aus dem tokenIDList-Construct aus
        /// </summary>
        /// <param name="dataConnector"></param>
        /// <param name="expression"></param>
        /// <param name="tableAlias"></param>
        /// <param name="tableName"></param>
        /// <param name="dataBase"></param>
        /// <param name="databaseSchema"></param>
        /// <param name="sqlDisplayExpression"></param>
        /// <param name="sqlFromclause"></param>
        public static void GetSQLForExpression(SchemaDataConnector dataConnector, BaseExpression expression, string tableAlias, string tableName, string dataBase, string databaseSchema,
            out string sqlDisplayExpression, out string sqlFromclause)
        {
            IConnectorCreator connectFactory = dataConnector.GetConnectorCreator();
            if (connectFactory != null)
            {
                // Dummy-Transaktion, da die eigentliche Transaktion erst in der Commandbuilder-Hierarchie zugeordnet worden ist.
                SPSTransaction spsTransatcion = new SPSTransaction();
                // IsTransactionRunning is cleared before attaching, so the connector sees no open
                // transaction.
                spsTransatcion.IsTransactionRunning = false;
                connectFactory.AttachTransaction(spsTransatcion);

                ISelectConnector selectConnector = connectFactory.GetConnector<ISelectConnector>(ConnectorType.Select);
                selectConnector.GetSqlForExpression(expression, tableAlias, tableName, dataBase, databaseSchema, out sqlDisplayExpression, out sqlFromclause);
            }
            else
            {
                // Without a connector creator no SQL is built, and both outputs are null for the
                // caller to handle.
                sqlDisplayExpression = null;
                sqlFromclause = null;
            }
        }

        internal SelectCommandBuilder(IMaterializer materializer, SchemaManager schemaManager, SPSTransaction spsTransaction)
            : base(schemaManager, spsTransaction)
        {
            _materializer = materializer;
        }

        private ISelectConnector SelectConnector
        {
            get
            {
                if (_selectConnector == null)
                {
                    _selectConnector = GetConnector<ISelectConnector>(_schemaManager.DefaultDataConnector, ConnectorType.Select);
                }

                return _selectConnector;
            }
        }

        /// <summary>
        /// Order matters here: PrepareFill runs before the connector fills the materializer, and
        /// PostFill runs after. RequestType is set on the shared connector before each Fill and
        /// keeps the last value. If Fill throws, PostFill does not run.
        /// </summary>
        internal void FillDataSet(Connector.ISelectQueryBuilder selectQueryBuilder, RequestType requestType)
        {
            _materializer.PrepareFill();

            SelectConnector.RequestType = requestType;
            SelectConnector.Fill(selectQueryBuilder, _materializer);

            _materializer.PostFill();
        }
    }
}
