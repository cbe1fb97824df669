using System;
using talnerex.SPS.Engines.Workers.History.Report;

namespace talnerex.SPS.Engines.Workers.History
{
    /// <summary>
    /// The history engine: reads the consolidated history of transactions (the [History] tables of the
    /// data layer: TransactionCurrent, TransactionCurrentDataObject, TransactionCurrentDataAttribute).
    /// </summary>
    public interface IHistory
    {
        /// <summary>
        /// The objects the transaction changed (only <paramref name="objectID"/>, unless it is
        /// Guid.Empty), at most <paramref name="maxCount"/>; <paramref name="affected"/> is how many there are.
        /// </summary>
        AffectedObject[] QueryTransactionAffectedObjects(Guid transactionID, Guid objectID, int maxCount, out int affected);

        /// <summary>The attribute changes logged for one affected object of a transaction.</summary>
        Log[] QueryTransactionLogs(long affectedObjectID);
    }
}
