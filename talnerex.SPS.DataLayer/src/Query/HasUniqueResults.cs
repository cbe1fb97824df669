/*
 * Three result kinds a query part may have: Unique, NotUnique or Aggregate.
 */
namespace talnerex.SPS.DataLayer.Query
{
  internal enum HasUniqueResults
  {
    Unique,
    NotUnique,
    Aggregate
  }
}
