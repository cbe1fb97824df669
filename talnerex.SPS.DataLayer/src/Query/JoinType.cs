/*
 * Join kinds; Undefined is 0, so a default value names no join.
 */
namespace talnerex.SPS.DataLayer.Query
{
  public enum JoinType
  {
    Undefined,
    InnerJoin,
    LeftJoin,
    RightJoin,
  }
}
