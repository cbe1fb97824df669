/*
 * Reads the default mail language culture from the global configuration singleton on every call,
 * without caching it.
 */
using System.Globalization;
using talnerex.SPS.Utility.GlobalConfiguration;

namespace talnerex.ServiceManager.BizLogic.Utility
{
  public class ConfigurationHelper
  {
    public static CultureInfo GetAlertCulture()
    {
      return GlobalConfigurationProvider.Instance.GlobalConfiguration.CultureConfiguration.DefaultMailLanguage.Language;
    }
  }
}
