/*
 * Aggregate functions for queries, with NoAggregateFunctionType last at value 5.
 */
namespace talnerex.SPS.DataLayer.Query
{
  public enum AggregateFunctionType
  {
    Count,
    CountDistinct,
    Sum,
    Max,
    Min,
    NoAggregateFunctionType
  }
}
