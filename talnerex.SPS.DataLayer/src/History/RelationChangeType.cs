namespace talnerex.SPS.History.Consolidator
{
    /// <summary>
    /// How a relation changed in a consolidated transaction (column RelationChangeType of
    /// [History].TransactionCurrentDataAttribute; NULL for a scalar attribute). The numbers are chosen.
    /// </summary>
    public enum RelationChangeType
    {
        Insert = 1,
        Delete = 2
    }
}
