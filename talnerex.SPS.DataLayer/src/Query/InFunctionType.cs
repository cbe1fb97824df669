/*
 * In or NotIn, with NoInFunctionType (2) marking neither of them.
 */
namespace talnerex.SPS.DataLayer.Query
{
  public enum InFunctionType
  {
    In,
    NotIn,
    NoInFunctionType
  }
}
