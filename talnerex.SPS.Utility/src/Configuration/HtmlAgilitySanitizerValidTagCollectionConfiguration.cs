using System.Configuration;

namespace talnerex.SPS.Utility.Configuration
{
  public class HtmlAgilitySanitizerValidTagCollectionConfiguration : ConfigurationElementCollection
  {
    protected override ConfigurationElement CreateNewElement()
    {
      return (ConfigurationElement) new HtmlAgilitySanitizerValidTagConfiguration();
    }

    protected override object GetElementKey(ConfigurationElement element)
    {
      return (object) ((HtmlAgilitySanitizerValidTagConfiguration) element).Name;
    }
  }
}
