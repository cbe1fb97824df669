namespace talnerex.SPS.DataLayer.Query.Execution
{
    /// <summary>
    /// The current row a condition is evaluated against: values by column index.
    /// </summary>
    public interface IQueryExecutionSource
    {
        object GetValue(int index);
    }
}
