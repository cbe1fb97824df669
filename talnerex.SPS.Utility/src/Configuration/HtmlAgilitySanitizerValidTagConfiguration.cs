/*
 * Declares the configuration elements of an HTML sanitizer white-list, read by
 * System.Configuration from the application's config file. A tag element carries a name, three
 * optional flags and a nested collection of attribute elements. Each attribute element names an
 * allowed attribute and flags how its value is checked. A style element names an allowed inline
 * style and how it may be split into per-axis, side or corner forms. Each property reads its value
 * from the element's property bag by the XML attribute name in its ConfigurationProperty.
 */
using System.Configuration;

namespace talnerex.SPS.Utility.Configuration
{
  /// <summary>
  /// One white-listed HTML tag: &lt;tag name="..." allowStyle="..." allowClass="..." allowTitle="..."&gt;&lt;attributes&gt;...&lt;/attributes&gt;&lt;/tag&gt;
  /// </summary>
  public class HtmlAgilitySanitizerValidTagConfiguration : ConfigurationElement
  {
    /// <summary>
    /// IsKey makes the name the element's identity inside its enclosing collection.
    /// </summary>
    [ConfigurationProperty("name", IsRequired = true, IsKey = true)]
    public string Name => (string) this["name"];

    /// <summary>
    /// A tag that omits this attribute reads as false, so styles are off unless switched on;
    /// allowClass and allowTitle below behave the same.
    /// </summary>
    [ConfigurationProperty("allowStyle", IsRequired = false, DefaultValue = false)]
    public bool AllowStyle => (bool) this["allowStyle"];

    [ConfigurationProperty("allowClass", IsRequired = false, DefaultValue = false)]
    public bool AllowClass => (bool) this["allowClass"];

    [ConfigurationProperty("allowTitle", IsRequired = false, DefaultValue = false)]
    public bool AllowTitle => (bool) this["allowTitle"];

    /// <summary>
    /// Maps the child element attributes to a collection whose items are
    /// HtmlAgilitySanitizerValidTagAttributeConfiguration.
    /// </summary>
    [ConfigurationProperty("attributes")]
    public HtmlAgilitySanitizerValidTagAttributeCollectionConfiguration Attributes => (HtmlAgilitySanitizerValidTagAttributeCollectionConfiguration) this["attributes"];
  }

  /// <summary>
  /// One white-listed attribute of a tag.
  /// </summary>
  public class HtmlAgilitySanitizerValidTagAttributeConfiguration : ConfigurationElement
  {
    [ConfigurationProperty("name", IsRequired = true, IsKey = true)]
    public string Name => (string) this["name"];

    /// <summary>
    /// These optional flags read as false when omitted.
    /// </summary>
    [ConfigurationProperty("validateJavascript", IsRequired = false, DefaultValue = false)]
    public bool ValidateJavascript => (bool) this["validateJavascript"];

    [ConfigurationProperty("validateInlineStyles", IsRequired = false, DefaultValue = false)]
    public bool ValidateInlineStyles => (bool) this["validateInlineStyles"];

    [ConfigurationProperty("isRequired", IsRequired = false, DefaultValue = false)]
    public bool IsRequired => (bool) this["isRequired"];
  }

  /// <summary>
  /// One white-listed inline style; <see cref="Splitting"/> also allows its per-axis/side/corner forms.
  /// </summary>
  public class HtmlAgilitySanitizerValidStyleConfiguration : ConfigurationElement
  {
    public enum SplittingType
    {
      None,
      Axes,
      BoxSides,
      BoxCorners
    }

    [ConfigurationProperty("name", IsRequired = true, IsKey = true)]
    public string Name => (string) this["name"];

    /// <summary>
    /// The config text is turned into the enum by member name, e.g. splitting="BoxSides"; when it
    /// is omitted the value is None.
    /// </summary>
    [ConfigurationProperty("splitting", IsRequired = false, DefaultValue = SplittingType.None)]
    public SplittingType Splitting => (SplittingType) this["splitting"];

    /// <summary>
    /// Optional; when omitted the property returns the declared default.
    /// </summary>
    [ConfigurationProperty("splittingFormat", IsRequired = false, DefaultValue = "")]
    public string SplittingFormat => (string) this["splittingFormat"];
  }
}
