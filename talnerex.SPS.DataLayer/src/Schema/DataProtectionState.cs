/*
 * Data protection state, either NotSet (0), Customizable or Customized.
 */
namespace talnerex.SPS.DataLayer.Schema
{
  public enum DataProtectionState
  {
    NotSet,
    Customizable,
    Customized
  }
}
