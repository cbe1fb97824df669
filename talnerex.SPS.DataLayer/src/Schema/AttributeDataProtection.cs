/*
 * Whether data protection ignores an attribute; the type of IAttribute.DataProtectionIgnored.
 */
namespace talnerex.SPS.DataLayer.Schema
{
  public enum AttributeDataProtection
  {
    NotIgnored,
    Ignored
  }
}
