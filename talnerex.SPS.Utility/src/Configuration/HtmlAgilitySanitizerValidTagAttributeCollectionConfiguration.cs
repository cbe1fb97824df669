using System.Configuration;

namespace talnerex.SPS.Utility.Configuration
{
  public class HtmlAgilitySanitizerValidTagAttributeCollectionConfiguration : ConfigurationElementCollection
  {
    protected override ConfigurationElement CreateNewElement()
    {
      return (ConfigurationElement) new HtmlAgilitySanitizerValidTagAttributeConfiguration();
    }

    protected override object GetElementKey(ConfigurationElement element)
    {
      return (object) ((HtmlAgilitySanitizerValidTagAttributeConfiguration) element).Name;
    }
  }
}
