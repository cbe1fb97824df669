/*
 * Top configuration section read by the sanitizer provider: it holds the whitelist element and a
 * stripLineBreaks flag that defaults to true when absent.
 */
using System.Configuration;

namespace talnerex.SPS.Utility.Configuration
{
  public class HtmlAgilitySanitizerConfigurationSection : ConfigurationSection
  {
    [ConfigurationProperty("whiteList")]
    public HtmlAgilitySanitizerWhiteListConfigurationSection WhiteList
    {
      get
      {
        return (HtmlAgilitySanitizerWhiteListConfigurationSection) this["whiteList"];
      }
    }

    [ConfigurationProperty("stripLineBreaks", IsRequired = false, DefaultValue = true)]
    public bool StripLineBreaks => (bool) this["stripLineBreaks"];
  }
}
