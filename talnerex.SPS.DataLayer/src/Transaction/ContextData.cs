/*
 * Per-thread holder, created lazily on each thread's first access, for the current transaction,
 * the transaction scope and the external history context.
 */
using System;

namespace talnerex.SPS.DataLayer.Transaction
{
    internal class ContextData
    {
        [ThreadStatic]
        private static ContextData _currentData;

        internal SPSTransaction CurrentTransaction;
        internal SPSTransactionScope CurrentTransactionScope;
        internal HistoryContext ExternalHistoryContext;

        private ContextData()
        {
        }

        internal static ContextData CurrentData => _currentData ??= new ContextData();
    }
}
