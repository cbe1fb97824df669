/*
 * Collection of per-tag attribute entries; each entry is keyed by its Name, so an attribute name
 * is unique within one tag.
 */
using System.Configuration;

namespace talnerex.SPS.Utility.Configuration
{
  public class HtmlAgilitySanitizerValidTagAttributeCollectionConfiguration : ConfigurationElementCollection
  {
    protected override ConfigurationElement CreateNewElement()
    {
      return new HtmlAgilitySanitizerValidTagAttributeConfiguration();
    }

    protected override object GetElementKey(ConfigurationElement element)
    {
      return ((HtmlAgilitySanitizerValidTagAttributeConfiguration) element).Name;
    }
  }
}
