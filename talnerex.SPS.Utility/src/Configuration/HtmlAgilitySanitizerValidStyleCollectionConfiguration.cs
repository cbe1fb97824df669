/*
 * Collection of allowed style entries, keyed by Name, so two entries with the same name are
 * treated as the same element.
 */
using System.Configuration;

namespace talnerex.SPS.Utility.Configuration
{
  public class HtmlAgilitySanitizerValidStyleCollectionConfiguration : ConfigurationElementCollection
  {
    protected override ConfigurationElement CreateNewElement()
    {
      return new HtmlAgilitySanitizerValidStyleConfiguration();
    }

    protected override object GetElementKey(ConfigurationElement element)
    {
      return ((HtmlAgilitySanitizerValidStyleConfiguration) element).Name;
    }
  }
}
