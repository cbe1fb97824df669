/*
 * Whether an attribute is for a proxy, with ForProxy as 0.
 */
namespace talnerex.SPS.DataLayer.Schema
{
  public enum AttributeProxyRole
  {
    ForProxy,
    NotForProxy,
  }
}
