// Defines the namespace documentation
namespace talnerex.SPS.DataLayer.Transaction
{
    /// <summary>
    ///     Namespace Overview:
    ///     <para/>
    ///     <b>Classes</b>:
    ///     <para/>
    ///     <see cref="HistoryContext"/>:
    ///     Helps applications set custom history context values.
    ///     <para/>
    ///     <see cref="HistoryContextScope"/>:
    ///     Helps in setting the custom History context.
    ///     <para/>
    ///     <b>Enumerations</b>:
    ///     <para/>
    ///     <see cref="Valnonex.Common.Transaction.TransactionQueryLevel"/>
    ///     :
    ///     Defines the system wide transaction query level throughout the SPS.
    ///     Withing the system transaction-scoped elements can read the same data that is modified but not committed
    ///     by other transactions thus avoiding the 'phantom reads' and 'non-repeatable reads'
    ///     for better performance.
    /// </summary>
    class NamespaceDoc { }
}
