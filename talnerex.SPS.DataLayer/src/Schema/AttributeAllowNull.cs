/*
 * Nullability of an attribute, exposed as IAttribute.AllowNull and passed to
 * ChangeAllowNullForColumn.
 */
namespace talnerex.SPS.DataLayer.Schema
{
  public enum AttributeAllowNull
  {
    NotAllowNull,
    AllowNull,
  }
}
