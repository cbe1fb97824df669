namespace talnerex.SPS.DataLayer.Persistence.Connector.Sql
{
    using System;
    using System.Data;
    using System.Data.Common;
    using System.Transactions;
    using talnerex.SPS.DataLayer.Persistence.Connector.Sql.Command;
    using talnerex.SPS.DataLayer.Schema.Builder;
    using talnerex.SPS.DataLayer.Transaction;

    /// <summary>
    /// The sps transaction sql.
    /// </summary>
    internal class SPSTransactionSql : IConnectorTransaction, IDisposable
    {
        /// <summary>
        /// The __m 42 connection fabric.
        /// </summary>
        private readonly Valnonex.DataLayer.Common.IM42ConnectionFabric _m42ConnectionFabric;

        /// <summary>
        /// The _sql connection.
        /// </summary>
        private DbConnection _sqlConnection;

        /// <summary>
        /// The _sql transaction.
        /// </summary>
        private DbTransaction _sqlTransaction;

        /// <summary>
        /// The _isolation level.
        /// </summary>
        private System.Data.IsolationLevel _isolationLevel;

        /// <summary>
        /// The _connect string.
        /// </summary>
        private string _connectString;

        /// <summary>
        /// The _user class id.
        /// </summary>
        private Guid _userClassId = Guid.Empty;

        /// <summary>
        /// The _user id.
        /// </summary>
        private Guid _userID = Guid.Empty;

        /// <summary>
        /// The _user name.
        /// </summary>
        private string _userName;

        /// <summary>
        /// The transaction guid.
        /// </summary>
        private Guid _transactionId = Guid.Empty;

        /// <summary>
        /// The _history context.
        /// </summary>
        private HistoryContext _historyContext;

        /// <summary>
        /// The _ansi.
        /// </summary>
        private SqlConnectorCreator.Ansi _ansi;

        /// <summary>
        /// The _is disposed.
        /// </summary>
        private bool _isDisposed = false;

        /// <summary>
        /// The _transaction started.
        /// </summary>
        private bool _transactionStarted = false;

        /// <summary>
        /// The _context is set.
        /// </summary>
        private bool _contextIsSet = false;

        /// <summary>
        /// The _context is closed.
        /// </summary>
        private bool _contextIsClosed = false;

        /// <summary>
        /// The _ignore history context.
        /// </summary>
        private bool _ignoreHistoryContext = false;

        /// <summary>
        /// The _command timeout.
        /// </summary>
        private int _commandTimeout = 0;

        /// <summary>
        /// The _connector creator.
        /// </summary>
        private IConnectorCreator _connectorCreator = null;
        #region Private Methods

        /// <summary>
        /// The open connection.
        /// </summary>
        /// <param name="connection">
        /// The connection.
        /// </param>
        private void OpenConnection(DbConnection connection)
        {
            // Session settings are applied only when this call actually opens the connection; an
            // already open connection keeps whatever settings it has.
            if (connection.State != ConnectionState.Open)
            {
                connection.Open();
                // All SET statements are collected into one batch so that the session is
                // configured with a single round trip.
                var sb = new System.Text.StringBuilder();

                // Die Sprache (Culture) nicht explizit gesetzt das gibt zu großen Problemen, besonders
                // wenn Oracle angesprochen wird.
                string cultureName = _connectorCreator.NameForCulture(System.Globalization.CultureInfo.CurrentUICulture);
                // A null or empty culture name from the connector creator means no SET LANGUAGE is
                // sent and the server default language stays in effect.
                if (!string.IsNullOrEmpty(cultureName))
                {
                    sb.AppendFormat("SET LANGUAGE '{0}';", cultureName);
                }

                // Manche Verbindungsstrings standardmäßig, einige aber nicht die Einstellungen
                // mssen deshalb fr alle verbindungen gesetzt werden.
                // Falls diese Flags schon vom Connectionstring gesetzt wurden, dann werden
                // Sie ignoriert wir überschreiben sie auf den selben Wert.
                if (_ansi.ArithAbort == false)
                {
                    // The SET statements are sent only for flags the Ansi settings report as off
                    // (or, for NUMERIC_ROUNDABORT, on), so each session ends up with ARITHABORT,
                    // CONCAT_NULL_YIELDS_NULL, ANSI_NULLS, ANSI_PADDING, QUOTED_IDENTIFIER and
                    // ANSI_WARNINGS on and NUMERIC_ROUNDABORT off.
                    sb.Append("SET ARITHABORT ON;");
                }

                if (_ansi.ConcatNull == false)
                {
                    sb.Append("SET CONCAT_NULL_YIELDS_NULL ON;");
                }

                if (_ansi.Nulls == false)
                {
                    sb.Append("SET ANSI_NULLS ON;");
                }

                // This flag is inverted compared with the others: it must end up OFF, so the
                // statement is sent when the setting reports true.
                if (_ansi.NumericRoundAbort == true)
                {
                    sb.Append("SET NUMERIC_ROUNDABORT OFF;");
                }

                if (_ansi.Padding == false)
                {
                    sb.Append("SET ANSI_PADDING ON;");
                }

                if (_ansi.QuotedIdentifier == false)
                {
                    sb.Append("SET QUOTED_IDENTIFIER ON;");
                }

                if (_ansi.Warnings == false)
                {
                    sb.Append("SET ANSI_WARNINGS ON;");
                }

                // If every setting already matches, nothing is sent and no extra command runs on
                // the connection.
                if (sb.Length != 0)
                {
                    IQueryCommand qc = new CommandFabric().GetCommand(connection);
                    qc.ExecuteNonQuery(sb.ToString(), null);
                }
            }
        }

        #endregion Private Methods

        /// <summary>
        /// Initializes a new instance of the <see cref="SPSTransactionSql"/> class. 
        /// </summary>
        internal SPSTransactionSql()
        {
            _ignoreHistoryContext = false;
            // The connection fabric is taken once from the engine singleton; GetAdapter relies on
            // it.
            _m42ConnectionFabric = SPSDataEngine.Instance().M42ConnectionFabric;
        }
        #region IDisposable Members

        /// <summary>
        /// The dispose.
        /// </summary>
        public void Dispose()
        {
            if (_isDisposed == false)
            {
                // The flag is set before anything is disposed, so a second Dispose call, even
                // after an exception here, does nothing.
                _isDisposed = true;
                try
                {
                    _sqlTransaction?.Dispose();
                }
                finally
                {
                    // The connection is disposed in finally so it is released even if disposing
                    // the transaction throws.
                    _sqlConnection?.Dispose();
                    _sqlTransaction = null;
                    _sqlConnection = null;
                    _connectorCreator = null;
                }
            }
        }

        #endregion IDisposable Members

        /// <summary>
        /// The get adapter.
        /// </summary>
        /// <returns>
        /// The <see cref="DbDataAdapter"/>.
        /// </returns>
        public DbDataAdapter GetAdapter()
        {
            return _m42ConnectionFabric.GetDataAdapter();
        }

        /// <summary>
        /// The begin transaction.
        /// </summary>
        /// <param name="isolationLevel">
        /// The isolation level.
        /// </param>
        public void BeginTransaction(System.Data.IsolationLevel isolationLevel)
        {
            BeginTransaction(isolationLevel, null);
        }

        /// <summary>
        /// The begin transaction.
        /// </summary>
        /// <param name="isolationLevel">
        /// The isolation level.
        /// </param>
        /// <param name="transactionScope">
        /// The transaction scope.
        /// </param>
        public void BeginTransaction(System.Data.IsolationLevel isolationLevel, TransactionScope transactionScope)
        {
            // A new begin resets the history-context state, so the next SetTransactionContext call
            // on this object writes the context again.
            this._contextIsSet = false;
            this._contextIsClosed = false;
            this._isolationLevel = isolationLevel;

            // A fresh connection is fetched from the engine on every begin and replaces any
            // previous one without closing it.
            this._sqlConnection = SPSDataEngine.Instance().GetConnection(_connectString);
            this.OpenConnection(this._sqlConnection);
            // No local DbTransaction is created when an ambient TransactionScope is supplied or
            // for simple transactions. _sqlTransaction then stays null, and commands run with a
            // null Transaction.
            if (transactionScope == null && !this.SimpleTransaction)
            {
                this._sqlTransaction = this._sqlConnection.BeginTransaction(this._isolationLevel);
            }
            else
            {
                this._sqlTransaction = null;
            }

            // The started flag is set even when no DbTransaction exists, so that Commit and
            // Rollback still close the connection.
            this._transactionStarted = true;
        }

        /// <summary>
        /// Setzt den Kontext der Historisierung, falls er noch nicht gesetzt ist.
        /// </summary>
        internal void SetTransactionContext()
        {
            // Simple transactions never write a history context, so the closed-context check is
            // skipped as well.
            if (SimpleTransaction)
            {
                return;
            }

            // After a context has been closed, the same TransactionID may not be reused for more
            // writes. A history context with a different TransactionID is allowed, and it gets set
            // below.
            if (_contextIsClosed && _transactionId == _historyContext.TransactionID)
            {
                throw new SQLConnectorException(typeof(SPSTransactionSql), "TranactionContextClosed");
            }

            // The context is written at most once per open context; later commands in the same
            // transaction reuse it.
            if (this._contextIsSet == false)
            {
                this.SetNewHistoryContext(_historyContext);
            }
        }

        /// <summary>
        /// Schliesst den HistoryContext zu einer bestehenden DB-Transaktion
        /// 
        /// 
        /// The transaction context close.
        /// </summary>
        public void TransactionContextClose()
        {
            // Closing does nothing if no context was set, unlike ForceTransactionContextClose.
            if (this._contextIsSet)
            {
                this.ForceTransactionContextClose();
            }
        }

        /// <summary>
        /// The force transaction context close.
        /// </summary>
        public void ForceTransactionContextClose()
        {
            if (this.SimpleTransaction)
            {
                return;
            }

            // A closed connection has no session whose context could be cleared, so this returns
            // quietly instead of throwing.
            if (this._sqlConnection.State != ConnectionState.Open)
            {
                return;
            }

            using (DbCommand cmd = this._sqlConnection.CreateCommand())
            {
                cmd.Transaction = this._sqlTransaction;
                cmd.CommandTimeout = this._commandTimeout;

                // When history is ignored, CONTEXT_INFO is simply cleared. The @P0 parameter is
                // still added below but is not referenced by this statement.
                if (this._ignoreHistoryContext)
                {
                    cmd.CommandText = "SET CONTEXT_INFO 0";
                }
                else
                {
                    // The procedure is called only if it exists as a stored procedure ('P'), so
                    // databases without the history schema run this without error.
                    cmd.CommandText = string.Format(
                        @"if exists (select * from sys.objects where object_id=object_id(N'[dbo].[{0}]') and type = 'P')
	exec dbo.[{0}] @TransactionID=@P0
",
                       SchemaBuilderHistory.CloseTransactionContextProcedure);
                }

                DbParameter param = cmd.CreateParameter();
                param.ParameterName = "@P0";

                param.DbType = DbType.Guid;
                param.Value = this._historyContext.TransactionID;
                cmd.Parameters.Add(param);
                cmd.ExecuteNonQuery();

                // The context is marked closed, so SetTransactionContext rejects further writes
                // for this TransactionID.
                this._contextIsSet = false;
                this._contextIsClosed = true;
            }
        }

        /// <summary>
        /// Die bestehende DB-Transaktion mitels Commit speichern
        /// 
        /// The commit transaction.
        /// </summary>
        public void CommitTransaction()
        {
            if (this._transactionStarted)
            {
                // _sqlTransaction is null under a TransactionScope or a simple transaction; then
                // only the connection is closed and the scope decides the outcome.
                if (this._sqlTransaction != null)
                {
                    this._sqlTransaction.Commit();
                }

                // The connection is closed after every commit; a new BeginTransaction is required
                // before more work.
                this._sqlConnection.Close();
                this._transactionStarted = false;
            }
        }

        /// <summary>
        /// Die bestehende DB-Transaktion verwerfen
        /// 
        /// The rollback transaction.
        /// </summary>
        public void RollbackTransaction()
        {
            // No explicit Rollback call is made. Closing the connection is what discards the
            // uncommitted local transaction.
            if (this._transactionStarted)
            {
                this._sqlConnection.Close();
                this._transactionStarted = false;
            }
        }

        /// <summary>
        /// Sets a value indicating whether ignore history context.
        /// Signalisiert dem Connector, ob die Prozeduren für den Transaktionskontext
        /// verwendet werden sollen
        /// </summary>
        public bool IgnoreHistoryContext
        {
            set
            {
                this._ignoreHistoryContext = value;
            }
        }

        /// <summary>
        /// Gets or sets the history context.
        /// </summary>
        public HistoryContext HistoryContext
        {
            get
            {
                return this._historyContext;
            }

            set
            {
                this._historyContext = value;
            }
        }

        /// <summary>
        /// Gets or sets the command timeout.
        /// Timeout für die Ausführung eines SQL Statements
        /// </summary>
        public int CommandTimeout
        {
            get
            {
                return this._commandTimeout;
            }

            set
            {
                this._commandTimeout = value;
            }
        }

        /// <summary>
        /// Gets or sets the user id.
        /// </summary>
        public Guid UserID
        {
            get
            {
                return this._userID;
            }

            set
            {
                this._userID = value;
            }
        }

        /// <summary>
        /// Gets or sets the user class id.
        /// </summary>
        public Guid UserClassID
        {
            get
            {
                return this._userClassId;
            }

            set
            {
                this._userClassId = value;
            }
        }

        /// <summary>
        /// Gets or sets the user name.
        /// </summary>
        public string UserName
        {
            get
            {
                return this._userName;
            }

            set
            {
                this._userName = value;
            }
        }

        /// <summary>
        /// Gets the db transaction.
        /// </summary>
        public DbTransaction DbTransaction
        {
            get
            {
                return this._sqlTransaction;
            }
        }

        /// <summary>
        /// Gets the db connection.
        /// </summary>
        public DbConnection DbConnection
        {
            get
            {
                return this._sqlConnection;
            }
        }

        /// <summary>
        /// The new history context.
        /// neuen HistoryContext festlegen
        /// </summary>
        /// <param name="newContext">
        /// The new context.
        /// </param>
        public void SetNewHistoryContext(HistoryContext newContext)
        {
            // Simple transactions do not even store newContext; the current _historyContext stays
            // as it was.
            if (SimpleTransaction)
            {
                return;
            }

            _historyContext = newContext;

            // The command is created from this transaction, so the context is set on the same
            // session and transaction as the later writes.
            IQueryCommand cmd = new CommandFabric().GetCommand(this);
            var corucontextid = Guid.Empty;
            if (this._historyContext != null)
            {
                corucontextid = this._historyContext.ComplianceRuleContextId;
            }

            // With history ignored, CONTEXT_INFO holds the text of the disabled transaction type,
            // the user class and the compliance rule context, cast to at most 128 bytes.
            if (this._ignoreHistoryContext)
            {
                cmd.ExecuteNonQuery(@"
	DECLARE @context_bin VARBINARY(128)

	SET @context_bin = CAST(@ctx AS VARBINARY(128))

	SET CONTEXT_INFO @context_bin",
                    new[]
                        {
                            cmd.CreateParameter("@ctx", DbType.AnsiString, 128, string.Format("{0}{1}{2}", SchemaBuilderHistory.DisabledTransactionTypeID, _userClassId, corucontextid))
                        });
            }
            else
            {
                // Here _historyContext is dereferenced without a null check; only
                // ComplianceRuleContextId above tolerates a null context.
                cmd.ExecuteNonQuery(@"if exists (select * from sys.objects where object_id=object_id(N'[dbo].[" + SchemaBuilderHistory.SetTransactionContextProcedure + @"]') and type = 'P')
	exec dbo.[" + SchemaBuilderHistory.SetTransactionContextProcedure + @"] @TransactionID=@P0, @TransactionTypeID=@P1,@TransactionTypeDescription=@P2,
		@UserName=@P3,@UserID=@P4,@UserClassID=@P5,@CoRuContextID=@P6",
                new[]
                    {
                         cmd.CreateParameter("@P0", DbType.Guid, this._historyContext.TransactionID),
                         cmd.CreateParameter("@P1", DbType.Guid, this._historyContext.TransactionTypeID),
                         cmd.CreateParameter("@P2", DbType.String, 255, this._historyContext.TransactionTypeDescription),
                        cmd.CreateParameter("@P3", DbType.String, 100, this._userName),
                        cmd.CreateParameter("@P4", DbType.Guid, this._userID),
                        cmd.CreateParameter("@P5", DbType.Guid, this._userClassId),
                        cmd.CreateParameter("@P6", DbType.Guid, corucontextid)
                    });
            }

            // The TransactionID is remembered so SetTransactionContext can tell whether a closed
            // context belongs to the current one.
            this._transactionId = this._historyContext != null ? this._historyContext.TransactionID : Guid.Empty;
            this._contextIsSet = true;
            // A context that already reports IsClosed counts as closed right away, so the next
            // SetTransactionContext call with the same TransactionID throws.
            this._contextIsClosed = newContext != null && newContext.IsClosed;
        }

        /// <summary>
        /// Verbindungszeichenfolge zur Datenquelle
        /// </summary>
        internal string ConnectString
        {
            set
            {
                this._connectString = value;
            }
        }

        /// <summary>
        /// DB-Engine-abhängige Verbindung zur Datenquelle (von Oracle unabhängiger ADO.NET-Objektname)
        /// </summary>
        internal DbConnection SqlConnection
        {
            get
            {
                return this._sqlConnection;
            }
        }

        /// <summary>
        /// transaction (von Oracle unabhängiger ADO.NET-Objektname)
        /// </summary>
        internal DbTransaction SqlTransaction
        {
            get
            {
                return this._sqlTransaction;
            }
        }

        /// <summary>
        /// Gets a value indicating whether transaction started.
        /// proprietäres Flag, um beim CommitTransaction zu prüfen,
        /// ob die Transaktion wirklich gestartet wurde.
        /// Die Flag _transactionStarted wird nur gesetzt, wenn
        /// eine BeginTransaction Anweisung zuvor ausgeführt wurde!
        /// </summary>
        internal bool TransactionStarted
        {
            get
            {
                return this._transactionStarted;
            }
        }

        /// <summary>
        /// Sets the ansi settings of the connection.
        /// </summary>
        internal SqlConnectorCreator.Ansi Ansi
        {
            set
            {
                this._ansi = value;
            }
        }

        /// <summary>
        /// Sets the connector creator.
        /// </summary>
        public IConnectorCreator ConnectorCreator
        {
            set
            {
                this._connectorCreator = value;
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether simple transaction.
        /// </summary>
        public bool SimpleTransaction { get; internal set; }
    }
}
