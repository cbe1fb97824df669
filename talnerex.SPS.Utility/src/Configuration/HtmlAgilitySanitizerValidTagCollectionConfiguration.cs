/*
 * Collection of allowed tag entries keyed by Name, which the provider later uses as the key of its
 * tag dictionary.
 */
using System.Configuration;

namespace talnerex.SPS.Utility.Configuration
{
  public class HtmlAgilitySanitizerValidTagCollectionConfiguration : ConfigurationElementCollection
  {
    protected override ConfigurationElement CreateNewElement()
    {
      return new HtmlAgilitySanitizerValidTagConfiguration();
    }

    protected override object GetElementKey(ConfigurationElement element)
    {
      return ((HtmlAgilitySanitizerValidTagConfiguration) element).Name;
    }
  }
}
