using System;
using System.Collections;
using System.Data;
using System.Data.Common;
using talnerex.SPS.DataLayer.Persistence;
using talnerex.SPS.DataLayer.Profiling;
using talnerex.SPS.DataLayer.Query;
using talnerex.SPS.DataLayer.Schema.Internal;
using talnerex.SPS.DataLayer.Transaction;

namespace talnerex.SPS.DataLayer.Command
{
    /// <summary>
    /// Base class for all command
    /// </summary>
    public abstract class CommandBase : IDisposable
    {
        #region IDisposable members

        private bool _isDisposed = false;

        /// <summary>
        /// Runs at most once; the flag is set before the transaction is disposed so a second
        /// Dispose call does nothing.
        /// </summary>
        private void Dispose(bool disposing)
        {
            if (!this._isDisposed)
            {
                this._isDisposed = true;
                if (disposing)
                    if (_spsTransaction != null)
                        _spsTransaction.Dispose();
            }
        }

        /// <summary>
        /// Dispose is only reachable through the interface, so callers must cast to IDisposable or
        /// use a using block.
        /// </summary>
        void IDisposable.Dispose()
        {
            Dispose(true);
        }

        #endregion
        /// <summary>
        /// Default constructor of the CommandBaseClass.
        /// </summary>
        internal CommandBase()
        {
            _commandBaseList = new ArrayList();
            _transactionStarted = false;
            AsqlParameters = new AsqlParameterCollection();
        }
        /// <summary>
        /// Enhanced constructor of the command base class
        /// </summary>
        /// <param name="commandBase">is aattached if different to null.</param>
        internal CommandBase(CommandBase commandBase)
            : this()
        {
            // Takes over the other command's builder and, when this command already has its own
            // builder, also its transaction state.
            Attach(commandBase);
        }
        #region AsqlTrackedParameter
        /// <summary>
        /// ADO.NET DBParameters that can be adde
        /// </summary>
        public AsqlParameterCollection AsqlParameters { get; private set; }
        /// <summary>
        /// if set to true, auto Parameter are suppressed but explicit parameters ar taken into effect.
        /// </summary>
        public bool SuppressAutoParameter { get; set; }

        #endregion

        #region BaseClass members
        private CommandBuilder _commandBuilder;
        private SPSTransaction _spsTransaction;
        private readonly ArrayList _commandBaseList;
        private IsolationLevel _isolationLevel;
        private bool _breakExecution;
        private bool _transactionStarted;
        internal IsolationLevel IsolationLevel
        {
            get
            {
                return _isolationLevel;
            }
        }
        /// <summary>
        /// the command is executed in transaction scope and every exeption is raised
        /// </summary>
        public virtual void Execute()
        {
            Profiler.LogBatchExecutionStart(this);
            // Holds the automatic scope opened only when no transaction is attached; it stays null
            // otherwise.
            SPSTransactionScope autoTransaction = null;
            bool transactionCreated = false;
            try
            {
                //if no TransactionScope is active, we open an auomatic transaction
                if (_spsTransaction == null)
                {
                    // The scope has to exist before SPSTransaction.Current is read, because the
                    // setter then hands that transaction to the builder and to every child.
                    autoTransaction = new SPSTransactionScope();
                    SPSTransaction = SPSTransaction.Current;
                    transactionCreated = true;
                }
                // The parent runs its own work first; children run afterwards in the order they
                // were added.
                ExecuteInternal();
                for (int i = 0; i < _commandBaseList.Count; i++)
                {
                    // The break flag is checked before each child, so setting it stops every child
                    // that has not started yet.
                    if (_breakExecution)
                        break;
                    CommandBase cb = _commandBaseList[i] as CommandBase;
                    if (cb != null)
                    {
                        // Attach happens before the child executes so the child shares this
                        // builder and transaction and does not open its own scope.
                        cb.Attach(this);
                        // Parent parameters are merged into the child on every run, so a child
                        // sees the parameters its parent has collected by now.
                        cb.AsqlParameters.Merge(AsqlParameters);
                        //Propagate setting for auto-parameterization to children.
                        cb.SuppressAutoParameter = SuppressAutoParameter;

                        // Copies the child's break state before deciding whether that child runs,
                        // so a child whose break flag was set before execution is skipped and
                        // stops the rest.
                        this._breakExecution = cb._breakExecution;
                        //propagate the break state of the subChild to the parent
                        if (_commandBaseList[i] != this) //not the executing commandBase
                            if (!_breakExecution) //only execute if allowed
                            {
                                // Runs the child recursively, so grandchildren are handled by the
                                // same loop in the child.
                                cb.Execute();

                                if (_commandBuilder != null)
                                {
                                    _commandBuilder.MergeConnectorCreators(cb._commandBuilder);
                                }

                                // The break state is read back after the child runs, so a child
                                // can stop its later siblings.
                                _breakExecution = cb._breakExecution;
                            }
                    }
                }

                // The automatic scope is completed only when all work finished without an
                // exception; otherwise disposing it leaves the scope incomplete.
                if (autoTransaction != null)
                    autoTransaction.Complete();
            }
            finally
            {
                // Nested try keeps the transaction reset and the end log running even if disposing
                // the scope throws.
                try
                {
                    //always dispose tokens created
                    if (autoTransaction != null)
                        autoTransaction.Dispose();
                }
                finally
                {
                    // The transaction is cleared only when this call created it, so an explicitly
                    // begun transaction survives Execute.
                    if (transactionCreated)
                        this._spsTransaction = null;
                    Profiler.LogBatchExecutionEnd(this);
                }
            }
        }
        /// <summary>
        /// adds CommandBase to Collection of CommandBases for Execution
        /// </summary>
        /// <param name="commandBase">Command,that should be appended to another command.</param>
        public void Add(CommandBase commandBase)
        {
            _commandBaseList.Add(commandBase);
        }
        /// <summary>
        /// if set to true, all further child commands are not executed.
        /// </summary>
        public bool BreakExecution
        {
            set { this._breakExecution = value; }
        }

        /// <summary>
        /// When this command has no builder it only takes the parent's builder. When it has one it
        /// takes the parent's transaction instead and attaches it to its own builder.
        /// </summary>
        private void Attach(CommandBase commandBase)
        {
            if (commandBase._commandBuilder != null)
            {
                if (_commandBuilder == null)
                {
                    _commandBuilder = commandBase._commandBuilder;
                }
                else
                {
                    _transactionStarted = commandBase._transactionStarted;
                    _spsTransaction = commandBase._spsTransaction;
                    _commandBuilder.AttachTransaction(_spsTransaction);
                }
            }
        }

        internal CommandBuilder InternalCommandBuilder
        {
            get
            {
                return _commandBuilder;
            }
            set
            {
                _commandBuilder = value;
            }
        }

        /// <summary>
        /// The setter attaches the transaction to the builder when one is assigned. The setter also
        /// pushes the transaction down through all children.
        /// </summary>
        internal SPSTransaction SPSTransaction
        {
            get
            {
                return _spsTransaction;
            }
            set
            {
                _spsTransaction = value;
                if (_commandBuilder != null)
                    _commandBuilder.AttachTransaction(value);

                for (int i = 0; i < _commandBaseList.Count; i++)
                {
                    CommandBase cb = _commandBaseList[i] as CommandBase;
                    if (cb != null && cb != this)
                    {
                        cb.SPSTransaction = _spsTransaction;
                    }
                }
            }
        }

        #endregion
        #region Transaction members
        /// <summary>
		/// starts a transaction with the given IsolationLevel
		/// </summary>
		/// <param name="isolationLevel"></param>
		public void BeginTransaction(IsolationLevel isolationLevel)
		{
			// Uses the engine's default timeout and no history context.
			this.BeginTransaction(isolationLevel, null,SPSDataEngine.Instance().CommandTimeOut,false);
        }
        /// <summary>
        /// starts a transaction with the given IsolationLevel and a commandTimeOut desired.
        /// </summary>
        /// <param name="isolationLevel">isolationlevel active in DBMS</param>
        /// <param name="commandTimeOut">commandTimeOut that defaults to SPSDataEngine timeout.</param>
        public void BeginTransaction(IsolationLevel isolationLevel, int commandTimeOut)
        {
            BeginTransaction(isolationLevel, null, commandTimeOut,false);
        }
        /// <summary>
        /// starts a transaction with the given IsolationLevel, the hisoryContext and the given commandTimeOut.
        /// </summary>
        /// <param name="isolationLevel"></param>
        /// <param name="context"></param>
        /// <param name="commandTimeOut"></param>
        public void BeginTransaction(IsolationLevel isolationLevel, HistoryContext context, int commandTimeOut)
        {
            BeginTransaction(isolationLevel, context, commandTimeOut, false);
        }
        /// <summary>
        /// starts a transaction with the given IsolationLevel, the hisoryContext and the given commandTimeOut.
        /// </summary>
        /// <param name="isolationLevel"></param>
        /// <param name="context">if supplied, all changes are tracking</param>
        /// <param name="commandTimeOut"></param>
        /// <param name="ignoreHistoryContext">if true all changes are ignored although a historyContext was supplied</param>
        public void BeginTransaction(IsolationLevel isolationLevel, HistoryContext context, int commandTimeOut, bool ignoreHistoryContext)
        {
            _isolationLevel = isolationLevel;
            // The property setter is used on purpose so children and the builder receive the new
            // transaction.
            this.SPSTransaction = new SPSTransaction(context, isolationLevel) { IgnoreHistoryContext = ignoreHistoryContext };
            _spsTransaction.CommandTimeout = commandTimeOut;
            // Marks this command as the owner, so only it sets Consistent at commit or rollback.
            this._transactionStarted = true;
        }

        /// <summary>
		/// commits all changes and closes the SPSTransaction
		/// </summary>
		public void CommitTransaction()
		{
			InternalCommitTransaction();
			if (_spsTransaction != null)
			_spsTransaction.Dispose();
			_spsTransaction = null;
		}

		/// <summary>
		/// Children are committed before the parent. Only commands that began the transaction mark
		/// it consistent; the rest are skipped.
		/// </summary>
		private void InternalCommitTransaction()
		{
			for (int i = 0; i < _commandBaseList.Count; i++)
			{
				CommandBase cb = _commandBaseList[i] as CommandBase;
				if (cb != null && cb != this)
				{
					cb.InternalCommitTransaction();
				}
			}
			if (_transactionStarted)
			{
				// Consistent records the outcome; the change is applied or discarded when the
				// transaction is disposed afterwards.
				_spsTransaction.Consistent = true;
				_transactionStarted = false;
			}
		}

		/// <summary>
		/// rollback all changes
		/// </summary>
		public void RollBackTransaction()
		{
			InternalRollBackTransaction();
			if (_spsTransaction != null)
			_spsTransaction.Dispose();
			_spsTransaction = null;
		}

		/// <summary>
		/// Children are rolled back first. The owning command marks the transaction inconsistent
		/// and disposes it right away.
		/// </summary>
		internal void InternalRollBackTransaction()
		{
			for (int i = 0; i < _commandBaseList.Count; i++)
			{
				CommandBase cb = _commandBaseList[i] as CommandBase;
				if (cb != null && cb != this)
				{
					cb.InternalRollBackTransaction();
				}
			}
			if (_transactionStarted)
			{
				_spsTransaction.Consistent = false;
				_spsTransaction.Dispose();
				_spsTransaction = null;
				_transactionStarted = false;
			}
		}
		#endregion
		#region internal methods
		/// <summary>
		/// Performs this command's own work; children are handled by Execute.
		/// </summary>
		internal abstract void ExecuteInternal();
		#endregion
	}
}
