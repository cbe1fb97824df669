using System.Transactions;

namespace talnerex.SPS.DataLayer.Transaction
{
    /// <summary>
    /// Defines the scope options of a SPS Transaction
    /// </summary>
    public enum SPSTransactionScopeOption
    {
        /// <summary>
        /// Creates a TransactionScope with TransactionScopeOption.Required 
        /// </summary>
        Required,
        
        /// <summary>
        /// Creates a TransactionScope with TransactionScopeOption.RequiresNew 
        /// </summary>
        RequiresNew,
        
        /// <summary>
        /// Creates a TransactionScope with TransactionScopeOption.Suppress 
        /// </summary>
        Suppress
    }
}
