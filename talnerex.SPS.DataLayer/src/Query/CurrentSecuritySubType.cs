/*
 * Access kinds numbered explicitly from Undefined = 0 through Read, Write and Execute to Delete =
 * 4.
 */
namespace talnerex.SPS.DataLayer.Query
{
  public enum CurrentSecuritySubType
  {
    Undefined = 0,
    Read = 1,
    Write = 2,
    Execute = 3,
    Delete = 4
  }
}
