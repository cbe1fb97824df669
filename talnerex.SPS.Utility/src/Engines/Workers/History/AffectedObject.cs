using System;

namespace talnerex.SPS.Engines.Workers.History.Report
{
    /// <summary>An object a transaction changed (a row of [History].TransactionCurrentDataObject).</summary>
    [Serializable]
    public class AffectedObject
    {
        public long ID { get; set; }
    }
}
