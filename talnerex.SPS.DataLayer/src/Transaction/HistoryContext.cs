using System;
using talnerex.SPS.DataLayer.Persistence.Connector;
using talnerex.SPS.DataLayer.Schema;
using talnerex.SPS.DataLayer.Schema.Builder;

namespace talnerex.SPS.DataLayer.Transaction
{
    /// <summary>
    /// Holds the Custom History Context set by the consuming applications.
    /// </summary>
    [Serializable()]
    public class HistoryContext
    {
        private readonly Guid _transactionID;

        private readonly Guid _transactionTypeID;

        private readonly string _transactionTypeDescription;

        private bool _isClosed;

        private readonly string _schemaContext;

        /// <summary>
        /// Constructor of the History Context class.
        /// </summary>
        /// <param name="transactionID"></param>
        /// <param name="transactionTypeID"></param>
        /// <param name="transactionTypeDescription"></param>
        public HistoryContext(Guid transactionID, Guid transactionTypeID, string transactionTypeDescription)
            : this(transactionID, transactionTypeID, transactionTypeDescription, SchemaContextData.CurrentData.SchemaContext)
        {
        }

        /// <summary>
        /// Rejects an empty transaction ID, an empty type ID, or an empty description.
        /// </summary>
        internal HistoryContext(Guid transactionID, Guid transactionTypeID, string transactionTypeDescription, string schemaContext)
        {
            if (transactionID == Guid.Empty)
            {
                throw new ArgumentException(ResourceHelper.GetString(typeof(HistoryContext), "EmptyGuid"), "transactionID");
            }

            if (transactionTypeID == Guid.Empty)
            {
                throw new ArgumentException(ResourceHelper.GetString(typeof(HistoryContext), "EmptyGuid"), "transactionTypeID");

            }

            if (string.IsNullOrEmpty(transactionTypeDescription))
            {
                throw new ArgumentException(ResourceHelper.GetString(typeof(HistoryContext), "NullOrEmpty"), "transactionTypeDescription");
            }

            this._isClosed = false;

            this._transactionID = transactionID;
            this._transactionTypeID = transactionTypeID;
            this._transactionTypeDescription = transactionTypeDescription;
            this._schemaContext = schemaContext;
        }

        /// <summary>
        /// Uses a new sequential SQL GUID with the default transaction type, so IDs increase in SQL
        /// Server sort order.
        /// </summary>
        internal HistoryContext()
            : this(SequentialGuid.NewSqlGuid(), SchemaBuilderHistory.DefaultTransactionTypeID, SchemaBuilderHistory.DefaultTransactionTypeDescription, SchemaContextData.CurrentData.SchemaContext)
        {
        }

        internal HistoryContext(string schemaScope)
            : this(SequentialGuid.NewSqlGuid(), SchemaBuilderHistory.DefaultTransactionTypeID, SchemaBuilderHistory.DefaultTransactionTypeDescription, schemaScope)
        {
        }
        /// <summary>
        /// Gets/Sets the Id of the Compliance Rule Context.
        /// </summary>
        public Guid ComplianceRuleContextId { get; set; }


        /// <summary>
        /// Closes the History Context.
        /// </summary>
        public void CloseContext()
        {
            SPSDataEngine spsDataEngine = SPSDataEngine.Instance();
            // When the connector cannot be found, nothing happens and IsClosed stays false.
            IConnectorCreator connectorCreator = spsDataEngine.GetConnectorCreatorByName(_schemaContext);

            if (connectorCreator != null)
            {
                // The close runs in its own completed transaction scope, which carries this
                // context.
                using (SPSTransactionScope transactionScope = new SPSTransactionScope(this))
                {
                    SPSTransaction transaction = SPSTransaction.Current;

                    connectorCreator.AttachTransaction(transaction);

                    transaction.ConnectorTransaction.ForceTransactionContextClose();

                    transactionScope.Complete();
                }

                this._isClosed = true;
            }
        }

        internal void CloseContext(SPSTransaction spsTransaction)
        {
            // Without an active connector transaction, this falls back to the public close, which
            // opens its own scope.
            if (spsTransaction == null || spsTransaction.ConnectorTransaction == null)
                CloseContext();
            else
                spsTransaction.ConnectorTransaction.TransactionContextClose();
        }


        /// <summary>
        /// Tells whether the context is closed or not.
        /// </summary>
        public bool IsClosed
        {
            get
            {
                return this._isClosed;
            }
        }

        /// <summary>
        /// Gets the Transaction Id of the custom history context.
        /// </summary>
        public Guid TransactionID
        {
            get
            {
                return this._transactionID;
            }
        }

        /// <summary>
        /// Gets the Transaction Type Id of the custom history context.
        /// </summary>
        public Guid TransactionTypeID
        {
            get
            {
                return this._transactionTypeID;
            }
        }

        /// <summary>
        /// Gets the Transaction Type Description of the custom history context.
        /// </summary>
        public string TransactionTypeDescription
        {
            get
            {
                return this._transactionTypeDescription;
            }
        }
    }

    /// <summary>
    /// Class that defines the scope of the History Context for a block of code. 
    /// </summary>
    public class HistoryContextScope : IDisposable
    {
        private bool _isDisposed = false;

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="context">HistoryContext Type parameter</param>
        public HistoryContextScope(HistoryContext context)
        {
            if (context == null)
            {
                throw new ArgumentNullException("context");
            }

            // Scopes do not nest: only one external context is allowed per thread.
            if (ContextData.CurrentData.ExternalHistoryContext != null)
            {
                throw new InvalidOperationException("Cannot open a new HistoryContextScope, the scope is already set.");
            }

            ContextData.CurrentData.ExternalHistoryContext = context;
        }

        /// <summary>
        /// Implements the IDispose's Dispose method
        /// </summary>
        public void Dispose()
        {
            if (_isDisposed == false)
            {
                HistoryContext tempContext = ContextData.CurrentData.ExternalHistoryContext;
                // Cleared before CloseContext, so the thread is free again even if the close
                // throws.
                ContextData.CurrentData.ExternalHistoryContext = null;

                this._isDisposed = true;
                tempContext.CloseContext();
            }
        }

    }
}
