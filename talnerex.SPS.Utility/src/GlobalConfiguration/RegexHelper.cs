using System.Text.RegularExpressions;

namespace talnerex.SPS.Utility.GlobalConfiguration
{
  public static class RegExHelper
  {
    // This regEx expression takes the content of a html element like td. 
    // MUST BE IN THE FORM <td id=""license"">Ubuntu Server No Charge 12.04</td>
    // We support this format because we need it to set the license for every devices which is not installed and therefore not in the license report
    public const string LicensedForRegex = "(?<=<td[^>]*id=\"license\".*?>)(?:.(?<!</td>))*(?=</td>)";

    // This regEx expression takes the content of a html element like td. 
    // MUST BE IN THE FORM <td id=""version"">Ubuntu Server No Charge 12.04</td>
    // We support this format because we need it to set the version for every devices which is not installed and therefore not in the license report
    public const string VersionRegex = "(?<=<td[^>]*id=\"version\".*?>)(?:.(?<!</td>))*(?=</td>)";

    public static bool ValidEMailAddress(string address)
    {
      return IsValid("^[A-Z0-9._%+-]+@[A-Z0-9.-]+\\.[A-Z]{2,4}$", address);
    }

    /// <summary>
    /// Valid when none of the listed characters occurs anywhere in the name; the pattern is not
    /// anchored, so a single such character fails the whole name.
    /// </summary>
    public static bool ValidUserAccount(string accountName)
    {
      return !IsValid(@"[/:<>=;,@\""\\\[\]\|\+\?\*]{1,20}", accountName);
    }

    /// <summary>
    /// Not anchored, so any string containing at least one letter, digit, '-', '_' or '*' passes,
    /// even if it also contains other characters.
    /// </summary>
    public static bool ValidWindowsDomain(string domainName)
    {
      return IsValid(@"[a-zA-Z0-9-_\*]{1,1000}", domainName);
    }

    /// <summary>
    /// Needs at least two dot-separated labels, and the last label must not be only digits. With
    /// withPort, an optional ":" plus 2 to 5 digits may follow, e.g. "host.example:8080".
    /// </summary>
    public static bool IsValidDomainName(string domainName, bool withPort = false)
    {
      return IsValid(@"^(?!\-)(?:[A-Z\d\-]{0,62}[A-Z\d]\.){1,126}(?!\d+)[A-Z\d]{1,63}" + (withPort ? @"(?::\d{2,5})?$" : "$"), domainName);    
    }

    /// <summary>
    /// Replaces a substring found with the regEx in the given source string
    /// </summary>
    /// <param name="source">The source where the regEx group should be replace</param>
    /// <param name="regex">The regEx statement, must Contain at least one grouping variable</param>
    /// <param name="newValue">The new value with should set in the source string</param>
    /// <returns>A string which the regEx content was replace</returns>
    public static string ApplyRegexReplacement(string source, string regex, string newValue)
    {
      // Singleline lets '.' cross line breaks, so the markup may span several lines; IgnoreCase
      // makes tag and id names match in any case.
      var regEx = new Regex(regex, RegexOptions.IgnoreCase | RegexOptions.Singleline);
      var result = regEx.Match(source);

      // Only the first match is replaced; with no match the source is returned unchanged. The
      // whole match is replaced, not a group, so the lookarounds in LicensedForRegex and
      // VersionRegex keep the surrounding tags out of the match.
      if (result.Success)
      {
        source = source.Remove(result.Index, result.Length);
        source = source.Insert(result.Index, newValue);
      }

      return source;
    }

    /// <summary>
    /// A new Regex is built on every call, and a null input makes IsMatch throw.
    /// </summary>
    private static bool IsValid(string expr, string toValidated)
    {
      var reg = new Regex(expr, RegexOptions.IgnoreCase);

      return reg.IsMatch(toValidated);
    }
  }

}
