/*
 * On-demand load disabled or enabled, as IConfigurationItem.GetOnDemandLoad returns.
 */
namespace talnerex.SPS.DataLayer.Schema
{
  public enum OnDemandLoad
  {
    Disabled,
    Enabled
  }
}
