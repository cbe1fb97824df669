/*
 * Whitelist element inside the sanitizer section, grouping the "tags" collection of allowed
 * elements and the "styles" collection of allowed CSS properties; the provider walks both when it
 * builds its whitelist.
 */
using System.Configuration;

namespace talnerex.SPS.Utility.Configuration
{
  public class HtmlAgilitySanitizerWhiteListConfigurationSection : ConfigurationElement
  {
    [ConfigurationProperty("tags")]
    public HtmlAgilitySanitizerValidTagCollectionConfiguration Tags
    {
      get
      {
        return (HtmlAgilitySanitizerValidTagCollectionConfiguration) this["tags"];
      }
      set
      {
        this["tags"] = value;
      }
    }

    [ConfigurationProperty("styles")]
    public HtmlAgilitySanitizerValidStyleCollectionConfiguration Styles
    {
      get
      {
        return (HtmlAgilitySanitizerValidStyleCollectionConfiguration) this["styles"];
      }
      set
      {
        this["styles"] = value;
      }
    }
  }
}
