/*
 * One named meta entry, with a Value and an IsNull flag.
 */
namespace talnerex.SPS.DataLayer.Schema.Internal
{
  public interface IMetaInfo
  {
    string Name { get; }
    bool IsNull { get; }
    string Value { get; }
  }
}
