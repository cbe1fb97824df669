/*
 * Unary operator subtypes: none, IsNull and IsNotNull.
 */
namespace talnerex.SPS.DataLayer.Query
{
  public enum UnaryOperatorSubType
  {
    NoSubType,
    IsNull,
    IsNotNull
  }
}
