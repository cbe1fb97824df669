/*
 * Write permission of an attribute, exposed as IAttribute.ReadOnly, with AllowWrite as 0.
 */
namespace talnerex.SPS.DataLayer.Schema
{
  public enum AttributeReadOnly
  {
    AllowWrite,
    ReadOnly
  }
}
