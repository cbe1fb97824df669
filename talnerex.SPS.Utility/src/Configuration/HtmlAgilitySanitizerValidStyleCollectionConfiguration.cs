using System.Configuration;

namespace talnerex.SPS.Utility.Configuration
{
  public class HtmlAgilitySanitizerValidStyleCollectionConfiguration : ConfigurationElementCollection
  {
    protected override ConfigurationElement CreateNewElement()
    {
      return (ConfigurationElement) new HtmlAgilitySanitizerValidStyleConfiguration();
    }

    protected override object GetElementKey(ConfigurationElement element)
    {
      return (object) ((HtmlAgilitySanitizerValidStyleConfiguration) element).Name;
    }
  }
}
