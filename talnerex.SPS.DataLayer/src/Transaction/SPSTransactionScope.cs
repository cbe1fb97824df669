/*
 * Keeps a chain of nested transaction scopes in the per-context ContextData, each remembering the
 * scope and SPSTransaction that were current before it. The private constructor uses the option to
 * decide whether to join the current scope or open a new one. A new scope gets its own
 * SPSTransaction and, when a System.Transactions transaction is ambient, a TransactionScope around
 * it; under Suppress it clears the ambient state instead. Callers mark success with Complete
 * before Dispose, which turns that flag into SPSTransaction.Consistent, restores the prior scope,
 * transaction and history context, and disposes what this scope created.
 */
using System;
using System.Transactions;
using talnerex.SPS.DataLayer.Profiling;
using DT = System.Data;

namespace talnerex.SPS.DataLayer.Transaction
{
    public sealed class SPSTransactionScope : IDisposable
    {
        /// <summary>
        /// True only when neither an SPSTransaction nor a System.Transactions transaction is
        /// current for this context.
        /// </summary>
        public static bool NoActiveTransaction
        {
            get
            { return ContextData.CurrentData.CurrentTransaction == null && System.Transactions.Transaction.Current == null; }
        }

        /// <summary>
        /// Forwards to IgnoreHistoryContext of the current SPSTransaction, so it needs one to
        /// exist; with none, it throws NullReferenceException.
        /// </summary>
        public bool DisableHistory
        {
            get { return ContextData.CurrentData.CurrentTransaction.IgnoreHistoryContext; }
            set { ContextData.CurrentData.CurrentTransaction.IgnoreHistoryContext = value; }
        }

        /// <summary>
        /// Set only when this scope created its own SPSTransaction. Joined and suppressing scopes
        /// leave it null, and Dispose uses that when deciding what to dispose and restore.
        /// </summary>
        readonly SPSTransaction _rootTransaction = null;
        readonly SPSTransaction _priorTransaction = null;
        /// <summary>
        /// _rootHistoryContext is the history context from the options that gets swapped into the
        /// current transaction; _priorHistoryContext is the one Dispose puts back.
        /// </summary>
        HistoryContext _rootHistoryContext = null;
        HistoryContext _priorHistoryContext = null;

        /// <summary>
        /// Makes the caller's transaction current without owning it: _rootTransaction stays null,
        /// so Dispose never disposes the given transaction.
        /// </summary>
        public SPSTransactionScope(SPSTransaction transaction)
        {
            Profiler.LogEnterScope();

            // Stays marked as disposed until construction ends, because the scope is registered as
            // current before that point and Dispose skips disposed scopes when it walks the prior
            // chain.
            _isDisposed = true;
            _priorScope = ContextData.CurrentData.CurrentTransactionScope;
            _priorTransaction = ContextData.CurrentData.CurrentTransaction;

            ContextData.CurrentData.CurrentTransactionScope = this;

            if (_priorScope != null)
            {
                System.Transactions.Transaction currTrans = System.Transactions.Transaction.Current;

                if (currTrans != null)
                {
                    // Wraps the ambient System.Transactions transaction in a new TransactionScope;
                    // without one, the prior scope's TransactionScope object is reused.
                    _transactionScope = new TransactionScope(currTrans);
                }
                else
                {
                    _transactionScope = _priorScope._transactionScope;
                }
            }

            ContextData.CurrentData.CurrentTransaction = transaction;

            DisableHistory = false;

            _isDisposed = false;
        }

        public SPSTransactionScope()
            : this(SPSTransactionScopeOption.Required, null, System.Transactions.Transaction.Current)
        {
        }

        public SPSTransactionScope(SPSTransactionScopeOption option)
            : this(option, null, System.Transactions.Transaction.Current)
        {
        }

        public SPSTransactionScope(HistoryContext historyContext)
            : this(SPSTransactionScopeOption.Required, new SPSTransactionOptions(historyContext), System.Transactions.Transaction.Current)
        {
        }

        public SPSTransactionScope(SPSTransactionScopeOption option, SPSTransactionOptions transactionOptions)
            : this(option, transactionOptions, System.Transactions.Transaction.Current)
        {
        }

        private SPSTransactionScope(SPSTransactionScopeOption option, SPSTransactionOptions transactionOptions, System.Transactions.Transaction systemTransaction)
        {
            Profiler.LogEnterScope();

            _isDisposed = true;
            _complete = false;

            bool createNewScope;
            bool suppressAmbient;

            // Assert proper values
            switch (option)
            {
                // Required opens a new scope only when none is current and otherwise joins it;
                // RequiresNew always opens one; Suppress opens one that hides the current scope
                // and transaction.
                case SPSTransactionScopeOption.Required:
                    if (ContextData.CurrentData.CurrentTransactionScope == null)
                    {
                        createNewScope = true;
                        suppressAmbient = false;
                    }
                    else
                    {
                        createNewScope = false;
                        suppressAmbient = false;
                    }
                    break;
                case SPSTransactionScopeOption.RequiresNew:
                    createNewScope = true;
                    suppressAmbient = false;
                    break;
                case SPSTransactionScopeOption.Suppress:
                    createNewScope = true;
                    suppressAmbient = true;
                    break;
                default:
                    throw new ArgumentOutOfRangeException("option");
            }

            if (transactionOptions != null)
            {
                // The current transaction's history context is saved next to the one from the
                // options so Dispose can swap it back.
                if (transactionOptions.HistoryContext != null)
                {
                    if (ContextData.CurrentData.CurrentTransaction != null)
                    {
                        _priorHistoryContext = ContextData.CurrentData.CurrentTransaction.HistoryContext;
                    }
                    else
                        _priorHistoryContext = null;

                    _rootHistoryContext = transactionOptions.HistoryContext;
                }
            }

            // Create the implementation object
            if (createNewScope)
            {
                // Saved so Dispose can make them current again.
                _priorScope = ContextData.CurrentData.CurrentTransactionScope;
                _priorTransaction = ContextData.CurrentData.CurrentTransaction;
                _isDisposed = false;

                if (suppressAmbient)
                {
                    // With no current transaction, Dispose later finds its current transaction
                    // equal to the null _rootTransaction and restores _priorTransaction that way.
                    ContextData.CurrentData.CurrentTransactionScope = null;
                    ContextData.CurrentData.CurrentTransaction = null;
                }
                else
                {
                    // A TransactionScope is created only when a System.Transactions transaction is
                    // ambient; otherwise _transactionScope stays null.
                    if (systemTransaction != null)
                    {
                        if (option == SPSTransactionScopeOption.RequiresNew)
                        {
                            // RequiresNew starts an independent System.Transactions transaction,
                            // while Required joins the ambient one.
                            _transactionScope = new TransactionScope(TransactionScopeOption.RequiresNew);
                        }
                        else
                            _transactionScope = new TransactionScope(systemTransaction);
                    }

                    if (transactionOptions == null)
                    {
                        // Takes the context's ExternalHistoryContext. When that is null,
                        // SPSTransaction creates its own history context and closes it in its
                        // Dispose; a non-null one is left open.
                        _rootTransaction = new SPSTransaction(ContextData.CurrentData.ExternalHistoryContext, DT.IsolationLevel.ReadCommitted);
                        _rootTransaction.CommandTimeout = SPSDataEngine.Instance().CommandTimeOut;
                    }
                    else
                    {
                        // A null history context in the options leads to the same own-context
                        // behaviour.
                        _rootTransaction = new SPSTransaction(transactionOptions.HistoryContext, transactionOptions.IsolationLevel);
                        _rootTransaction.CommandTimeout = transactionOptions.CommandTimeout;
                    }

                    //implizites Komponieren von TransactionScopes
                    _rootTransaction.TransactionScope = _transactionScope;
                    ContextData.CurrentData.CurrentTransactionScope = this;
                    ContextData.CurrentData.CurrentTransaction = _rootTransaction;
                }

            }
            else
            {
                // The joined transaction uses the history context from the options until this
                // scope is disposed.
                if (_rootHistoryContext != null)
                {
                    SPSTransaction.Current.HistoryContext = _rootHistoryContext;
                }

                // Copies the completion flag of the scope being joined, so joining a scope that
                // already called Complete starts out completed, and its own Complete then throws.
                _complete = ContextData.CurrentData.CurrentTransactionScope._complete;
                _isDisposed = false;
            }

            // Guarded because DisableHistory dereferences the current transaction, which is null
            // under Suppress.
            if (ContextData.CurrentData.CurrentTransaction != null)
                DisableHistory = false;
        }

        public void Dispose()
        {
            // Logged on every call, including repeated calls that do nothing else.
            Profiler.LogLeaveScope();

            if (!IsDisposed)
            {
                // this dispose might be simply ignored..  only the ongoing scope can/should dispose 
                //  - but never when re-entering this method. This is forbidden through _disposed-flag!
                if (ReferenceEquals(ContextData.CurrentData.CurrentTransactionScope, this))
                {
                    // restore the prior (lexically) scope..
                    SPSTransactionScope prior = _priorScope;

                    //needed to be sure that the _priorScope is never disposed...
                    while (prior != null && prior.IsDisposed)
                        prior = prior._priorScope;

                    // The walk above skips prior scopes that were already disposed, for example
                    // after out-of-order disposal or an unfinished constructor, so such a scope is
                    // not made current again.
                    ContextData.CurrentData.CurrentTransactionScope = prior;
                }

                // Every scope, joined or not, writes its result into Consistent, and Consistent
                // stays false once it is set false. Example: an inner joined scope without
                // Complete sets false; the outer scope's true is then ignored, and the transaction
                // rolls back.
                if (ContextData.CurrentData.CurrentTransaction != null)
                {
                    if (_complete)
                    {
                        if (_transactionScope != null)
                        {
                            // Votes to commit the System.Transactions scope; disposing it without
                            // this aborts it.
                            _transactionScope.Complete();
                        }

                        ContextData.CurrentData.CurrentTransaction.Consistent = true;
                    }
                    else
                    {
                        ContextData.CurrentData.CurrentTransaction.Consistent = false;
                    }

                    // Restores the history context that was current before this scope's options
                    // replaced it.
                    if (_rootHistoryContext != null)
                    {
                        ContextData.CurrentData.CurrentTransaction.HistoryContext = _priorHistoryContext;
                        _rootHistoryContext = null;
                        _priorHistoryContext = null;
                    }
                }

                // The nested finally blocks dispose the TransactionScope and restore the current
                // transaction even when committing or rolling back the root transaction throws.
                try
                {
                    if (_rootTransaction != null)
                    {
                        // Commits or rolls back according to the Consistent value set above, so
                        // that value has to be set before this call.
                        _rootTransaction.Dispose();
                    }
                }
                finally
                {
                    try
                    {
                        if (_transactionScope != null)
                        {
                            _transactionScope.Dispose();
                        }
                    }
                    finally
                    {

                        // Only the owner of the current transaction restores the prior one. For a
                        // joined scope the two references differ; for a suppressing scope both are
                        // null, so the hidden transaction comes back.
                        if (ReferenceEquals(ContextData.CurrentData.CurrentTransaction, _rootTransaction))
                        {
                            ContextData.CurrentData.CurrentTransaction = _priorTransaction;
                        }

                        if (ContextData.CurrentData.CurrentTransaction != null)
                        {
                            ContextData.CurrentData.CurrentTransaction.IgnoreHistoryContext = false;
                        }

                        _isDisposed = true;
                    }
                }
            }
        }

        /// <summary>
        /// Only marks the scope, and the commit happens in Dispose. A second call throws, and so
        /// does a call after Dispose.
        /// </summary>
        public void Complete()
        {
            CheckDisposed();

            if (_complete)
            {
                throw new InvalidOperationException("Complete() was already called for the current SPSTransactionScope and can be called only once!");
            }

            _complete = true;
        }

        private bool IsDisposed => _isDisposed;

        private void CheckDisposed()
        {
            if (IsDisposed)
            {
                throw new ObjectDisposedException("SPSTransactionScope");
            }
        }

        /// <summary>
        /// Called by SPSTransaction.Current: once the current scope has called Complete, reading
        /// the current transaction throws.
        /// </summary>
        internal void CheckComplete()
        {
            if (_complete)
            {
                throw new InvalidOperationException("Complete() was already called for the current SPSTransactionScope and cannot be used anymore!");
            }
        }

        /// <summary>
        /// The scope that was current before this one; it is null for a joined scope, which never
        /// becomes current itself.
        /// </summary>
        readonly SPSTransactionScope _priorScope;
        bool _isDisposed;
        bool _complete;

        /// <summary>
        /// Null when no System.Transactions transaction was ambient at construction, and also for
        /// joined and suppressing scopes.
        /// </summary>
        readonly TransactionScope _transactionScope;
    }
}
