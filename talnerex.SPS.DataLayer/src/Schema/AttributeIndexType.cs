/*
 * Index kinds used by IAttribute.HasIndex and AddIndexToTable, with NoIndex as 0.
 */
namespace talnerex.SPS.DataLayer.Schema
{
  public enum AttributeIndexType
  {
    NoIndex,
    Index,
    UniqueIndex,
    UniqueClustered,
    Clustered,
  }
}
