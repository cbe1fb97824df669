/*
 * Bundles a command timeout, isolation level and history context that SPSTransactionScope reads
 * when it creates its own SPSTransaction; no field can change after construction.
 */
using System.Data;

namespace talnerex.SPS.DataLayer.Transaction
{
    public class SPSTransactionOptions
    {
        private readonly HistoryContext _historyContext;
        private readonly int _commandTimeout;
        private readonly IsolationLevel _isolationLevel;

        public SPSTransactionOptions(int commandTimeout, IsolationLevel isolationLevel, HistoryContext historyContext)
        {
            _commandTimeout = commandTimeout;
            _isolationLevel = isolationLevel;
            _historyContext = historyContext;
        }

        /// <summary>
        /// Chains with timeout 0 and then overwrites it with the engine's CommandTimeOut, which the
        /// body may do because readonly fields stay assignable inside a constructor.
        /// </summary>
        public SPSTransactionOptions(HistoryContext historyContext)
            : this(0, IsolationLevel.ReadCommitted, historyContext)
        {
            _commandTimeout = SPSDataEngine.Instance().CommandTimeOut;
        }

        /// <summary>
        /// Ends up with ReadCommitted, the engine's timeout and a null history context.
        /// </summary>
        public SPSTransactionOptions()
            : this(IsolationLevel.ReadCommitted)
        {
        }

        public SPSTransactionOptions(IsolationLevel isolationLevel)
            : this(0, isolationLevel, null)
        {
            _commandTimeout = SPSDataEngine.Instance().CommandTimeOut;
        }

        /// <summary>
        /// Keeps the given timeout as it is; the history context is null.
        /// </summary>
        public SPSTransactionOptions(int commandTimeout, IsolationLevel isolationLevel)
            : this(commandTimeout, isolationLevel, null)
        {
        }

        public HistoryContext HistoryContext => _historyContext;

        public IsolationLevel IsolationLevel => _isolationLevel;

        public int CommandTimeout => _commandTimeout;
    }
}
