/*
 * Type of IAttribute.IsTimeStamp; TimeStamp, not NotTimeStamp, is the zero value.
 */
namespace talnerex.SPS.DataLayer.Schema
{
  public enum AttributeTimeStamp
  {
    TimeStamp,
    NotTimeStamp,
    NotSupported
  }
}
