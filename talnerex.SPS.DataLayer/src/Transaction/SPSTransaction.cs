using System;
using System.Data;
using System.Data.Common;
using talnerex.SPS.DataLayer.Persistence.Connector;
using talnerex.SPS.DataLayer.Schema;
using talnerex.SPS.DataLayer.Security;

namespace talnerex.SPS.DataLayer.Transaction
{
    /// <summary>
    /// Is used by the calling code to bind its repository calls 
    /// to an explicit shared database transaction.
    /// </summary>
    public class SPSTransaction : IDisposable
    {
        /// <summary>
        /// True when the caller supplied the history context; Dispose then leaves closing it to
        /// that caller.
        /// </summary>
        private readonly bool _isOuterContext;
        private bool _ignoreHistoryContext;
        private bool _consistent;
        private bool _setNotConsistent;

        /// <summary>
        /// Gets the transaction of the current context.
        /// </summary>
        public static SPSTransaction Current
        {
            get
            {
                // Reading Current inside a scope that already called Complete throws, so completed
                // scopes cannot hand out the transaction again.
                if (ContextData.CurrentData.CurrentTransaction != null && ContextData.CurrentData.CurrentTransactionScope != null)
                {
                    ContextData.CurrentData.CurrentTransactionScope.CheckComplete();
                }
                return ContextData.CurrentData.CurrentTransaction;
            }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="SPSTransaction" /> class 
        /// with a default ReadCommitted isolation level.
        /// </summary>
        /// <param name="historyContext">The history context.</param>
        public SPSTransaction(HistoryContext historyContext)
            : this(historyContext, IsolationLevel.ReadCommitted)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="SPSTransaction" /> class 
        /// with null as history context.
        /// </summary>
        /// <param name="isolationLevel"> Specifies the isolation level for the transaction.</param>
        public SPSTransaction(IsolationLevel isolationLevel)
            : this(null, isolationLevel)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="SPSTransaction"/> class 
        /// with ReadCommited isolation level and null as history context.
        /// </summary>
        public SPSTransaction()
            : this(null, IsolationLevel.ReadCommitted)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="SPSTransaction" /> class 
        /// with the given isolation level and the current schema context.
        /// </summary>
        public SPSTransaction(HistoryContext historyContext, IsolationLevel isolationLevel)
            : this(historyContext, isolationLevel, SchemaContextData.CurrentData.SchemaContext)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="SPSTransaction" /> class 
        /// with the given isolation level and schema context.
        /// </summary>
        public SPSTransaction(HistoryContext historyContext, IsolationLevel isolationLevel, string schemaContext)
        {
            // With no history context given, this transaction owns a fresh one for the schema
            // context and closes it in Dispose.
            if (historyContext == null)
            {
                HistoryContext = new HistoryContext(schemaContext);
                _isOuterContext = false;
            }
            else
            {
                HistoryContext = historyContext;
                _isOuterContext = true;
            }
            _ignoreHistoryContext = false;
            IsTransactionRunning = true;
            _consistent = false;
            _setNotConsistent = false;
            IsolationLevel = isolationLevel;
            CommandTimeout = SPSDataEngine.Instance().CommandTimeOut;
            // Fallback identity when no valid interactive user is known; the name stays "unknown"
            // and the class ID Guid.Empty.
            UserID = SequentialGuid.NewSqlGuid();
            UserClassID = Guid.Empty;
            UserName = "unknown";
            // Any failure while reading the interactive user is swallowed, so construction never
            // fails for lack of an identity and the fallback values stay.
            try
            {
                if (SecurityHelper.HasValidIdentity)
                {
                    UserID = SecurityHelper.GetInteractiveUserId;
                    UserClassID = SecurityHelper.GetInteractiveUserFragmentId;
                    UserName = SecurityHelper.GetInteractiveUserName;
                }
            }
            catch { }
        }

        private bool _isDisposed = false;

        /// <summary>
        /// Disposes this instance.
        /// </summary>
        public void Dispose()
        {
            // Guards against a second Dispose committing or rolling back twice.
            if (!this._isDisposed)
            {
                this._isDisposed = true;
                if (ConnectorTransaction != null)
                {
                    try
                    {
                        // The owned history context is closed before commit so its entries are
                        // written inside the same database transaction.
                        if (!_isOuterContext)
                        {
                            HistoryContext.CloseContext(this);
                        }
                        // Commits only if Consistent is still true; any participant that set it
                        // false forces a rollback.
                        if (_consistent)
                            ConnectorTransaction.CommitTransaction();
                        else
                            ConnectorTransaction.RollbackTransaction();
                    }
                    finally
                    {
                        // Runs even when commit or rollback throws, so the connector is always
                        // released and the isolation level reset.
                        ConnectorTransaction.Dispose();
                        ConnectorTransaction = null;
                        IsolationLevel = IsolationLevel.ReadCommitted;
                    }
                }
            }
        }

        /// <summary>
        /// Begins the transaction.
        /// </summary>
        public void BeginTransaction()
        {
            IsTransactionRunning = true;
            // Without a connector transaction only the running flag is set and nothing is started
            // on the database.
            if (ConnectorTransaction != null)
                ConnectorTransaction.BeginTransaction(IsolationLevel, TransactionScope);
        }

        /// <summary>
        /// Gets or sets the isolation level.
        /// </summary>
        /// <value>The isolation level.</value>
        public IsolationLevel IsolationLevel { get; private set; }

        /// <summary>
        /// Gets or sets a value indicating whether this SPSTransaction is consistent.
        /// </summary>
        /// <value><c>true</c> if consistent; otherwise, <c>false</c>.</value>
        public bool Consistent
        {
            get { return _consistent; }
            set
            {
                // Once set to false the value is latched: later attempts to set true or false are
                // ignored, so a single failing participant decides the outcome.
                if (!_setNotConsistent)
                {
                    if (value == false)
                        _setNotConsistent = true;
                    _consistent = value;
                }
            }
        }

        /// <summary>
        /// Gets or sets the command timeout.
        /// </summary>
        /// <value>The command timeout.</value>
        public int CommandTimeout { get; set; }

        /// <summary>
        /// Gets the native database transaction.
        /// </summary>
        /// <value>The database transaction.</value>
        public DbTransaction DbTransaction
        {
            get
            {
                if (ConnectorTransaction != null)
                    return ConnectorTransaction.DbTransaction;
                else
                    return null;
            }
        }

        /// <summary>
        /// Gets the database connection.
        /// </summary>
        /// <value>The database connection.</value>
        public DbConnection DbConnection
        {
            get
            {
                if (ConnectorTransaction != null)
                    return ConnectorTransaction.DbConnection;
                else
                    return null;
            }
        }

        internal System.Transactions.TransactionScope TransactionScope { get; set; }

        internal bool IgnoreHistoryContext
        {
            get { return _ignoreHistoryContext; }
            set
            {
                // can only be set true and at the end of a Transaction it gets reset
                if (value)
                {
                    _ignoreHistoryContext = true;
                }
            }
        }

        internal bool IsTransactionRunning { get; set; }

        internal HistoryContext HistoryContext { get; set; }

        internal Guid UserID { get; }

        internal Guid UserClassID { get; }

        internal string UserName { get; }

        internal IConnectorTransaction ConnectorTransaction { get; set; }

        public bool SimpleTransaction { get; set; }
    }
}
