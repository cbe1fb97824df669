/*
 * Cleans untrusted HTML against a whitelist of tags, attributes and inline CSS properties read
 * from the "htmlSanitizer" configuration section. SanitizeHtml first patches HtmlAgilityPack's
 * static element flags, then parses the input. CleanNodes unwraps or drops elements that are not
 * whitelisted. It then filters each surviving whitelisted element's attributes, encodes their
 * values, and removes elements that lack a required attribute. The whitelist and the line-break
 * setting are built once, lazily, into static fields shared by every instance. Reading
 * WhiteListConfiguration therefore has to happen before StripLineBreaks is read.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Web;
using HtmlAgilityPack;
using talnerex.SPS.Config;
using talnerex.SPS.Utility.GlobalConfiguration;

namespace talnerex.SPS.Utility.Configuration
{
  public class HtmlAgilitySanitationProvider : IHtmlSanitationProvider
  {
    private const string Space = " ";
    private static bool _isProviderInitialized;
    private static WhiteList _whiteListConfiguration;
    /// <summary>
    /// Captures one CSS declaration: group 1 is a property name made of word characters and
    /// hyphens, group 2 runs to the next semicolon; the trailing semicolon is optional.
    /// </summary>
    private static readonly Regex InlineStylesRegex = new Regex("([\\w-]+)\\s*:\\s*([^;]+)\\s*;?");
    private static readonly Regex StylesCommentsRegex = new Regex("\\/\\*[^*]*\\*+([^/*][^*]*\\*+)*\\/");
    /// <summary>
    /// A run of any mix of CRLF, CR and LF counts as one match, so consecutive blank lines collapse
    /// into a single replacement.
    /// </summary>
    private static readonly Regex StripLineBreaksRegex = new Regex("(?:\r\n|\r|\n)+");
    private static readonly object Lock = new object();
    private static readonly object InitLock = new object();
    /// <summary>
    /// Stays null until the configuration section has been read; StripLineBreaks treats null as
    /// true.
    /// </summary>
    private static bool? _stripLineBreaks;

    /// <summary>
    /// Builds the whitelist on first use with double-checked locking and then returns the same
    /// shared instance on every later call.
    /// </summary>
    private static WhiteList WhiteListConfiguration
    {
      get
      {
        if (HtmlAgilitySanitationProvider._whiteListConfiguration == null)
        {
          // The candidate is created outside the lock but filled and published only if no other
          // thread got there first; otherwise it is discarded.
          WhiteList whiteList = new HtmlAgilitySanitationProvider.WhiteList(typeof (HtmlSanitizer).Assembly);
          lock (HtmlAgilitySanitationProvider.Lock)
          {
            if (HtmlAgilitySanitationProvider._whiteListConfiguration == null)
            {
              WhiteList conf = whiteList;
              HtmlAgilitySanitizerConfigurationSection htmlSanitizer = conf.GetSection("htmlSanitizer") as HtmlAgilitySanitizerConfigurationSection;
              // Without the section the whitelist stays empty, so CleanNodes unwraps every
              // element, and _stripLineBreaks stays null.
              if (htmlSanitizer != null)
              {
                foreach (HtmlAgilitySanitizerValidTagConfiguration tag in (ConfigurationElementCollection) htmlSanitizer.WhiteList.Tags)
                {
                  List<HtmlAgilitySanitationProvider.WhiteListHtmlTagAttribute> tagAttributes = new List<HtmlAgilitySanitationProvider.WhiteListHtmlTagAttribute>();
                  // Style allowed through the shortcut flag always gets inline-style validation;
                  // class and title get no value validation beyond encoding.
                  if (tag.AllowStyle)
                    tagAttributes.Add(new HtmlAgilitySanitationProvider.WhiteListHtmlTagAttribute("style", false, true, false));
                  if (tag.AllowClass)
                    tagAttributes.Add(new HtmlAgilitySanitationProvider.WhiteListHtmlTagAttribute("class", false, false, false));
                  if (tag.AllowTitle)
                    tagAttributes.Add(new HtmlAgilitySanitationProvider.WhiteListHtmlTagAttribute("title", false, false, false));
                  foreach (HtmlAgilitySanitizerValidTagAttributeConfiguration attribute in tag.Attributes)
                    tagAttributes.Add(new HtmlAgilitySanitationProvider.WhiteListHtmlTagAttribute(attribute.Name, attribute.ValidateJavascript, attribute.ValidateInlineStyles, attribute.IsRequired));
                  // Dictionary.Add throws if two tag entries share a name.
                  conf.HtmlTags.Add(tag.Name, tagAttributes);
                }
                foreach (HtmlAgilitySanitizerValidStyleConfiguration style in (ConfigurationElementCollection) htmlSanitizer.WhiteList.Styles)
                {
                  List<string> inlineStyles = conf.InlineStyles;
                  inlineStyles.Add(style.Name);
                  // With no custom format the name is the prefix: a "margin" entry with BoxSides
                  // yields margin, margin-top, margin-right, margin-bottom and margin-left. A
                  // custom format must contain {0} where the suffix goes.
                  string format = string.IsNullOrEmpty(style.SplittingFormat) ? style.Name + "{0}" : style.SplittingFormat;
                  switch (style.Splitting)
                  {
                    case HtmlAgilitySanitizerValidStyleConfiguration.SplittingType.Axes:
                      inlineStyles.Add(string.Format(format, "-x"));
                      inlineStyles.Add(string.Format(format, "-y"));
                      continue;
                    case HtmlAgilitySanitizerValidStyleConfiguration.SplittingType.BoxSides:
                      inlineStyles.Add(string.Format(format, "-top"));
                      inlineStyles.Add(string.Format(format, "-right"));
                      inlineStyles.Add(string.Format(format, "-bottom"));
                      inlineStyles.Add(string.Format(format, "-left"));
                      continue;
                    case HtmlAgilitySanitizerValidStyleConfiguration.SplittingType.BoxCorners:
                      inlineStyles.Add(string.Format(format, "-top-left"));
                      inlineStyles.Add(string.Format(format, "-top-right"));
                      inlineStyles.Add(string.Format(format, "-bottom-right"));
                      inlineStyles.Add(string.Format(format, "-bottom-left"));
                      continue;
                    default:
                      continue;
                  }
                }
                // Only set when the section exists, so a missing section leaves the default of
                // true.
                HtmlAgilitySanitationProvider._stripLineBreaks = new bool?(htmlSanitizer.StripLineBreaks);
              }
              HtmlAgilitySanitationProvider._whiteListConfiguration = conf;
            }
          }
        }
        return HtmlAgilitySanitationProvider._whiteListConfiguration;
      }
    }

    /// <summary>
    /// Defaults to true when no configuration section supplied a value.
    /// </summary>
    private bool StripLineBreaks => HtmlAgilitySanitationProvider._stripLineBreaks ?? true;

    /// <summary>
    /// Returns null or empty input unchanged; otherwise returns the sanitized inner HTML of the
    /// parsed document.
    /// </summary>
    public string SanitizeHtml(string source)
    {
      if (string.IsNullOrEmpty(source))
        return source;
      // Must run before GetHtml, because the element flags it changes affect how the document is
      // parsed.
      HtmlAgilitySanitationProvider.InitializeProvider();
      // Breaks every "{{" pair with a comment node; CleanNodes later rewrites that comment to
      // "<!-- sanitation -->", so the output never contains two adjacent braces from the input.
      source = source.Replace("{{", "{<!--sanitation-->{");
      HtmlDocument html = HtmlAgilitySanitationProvider.GetHtml(source);
      if (html == null)
        return string.Empty;
      Dictionary<string, List<HtmlAgilitySanitationProvider.WhiteListHtmlTagAttribute>> htmlTags = HtmlAgilitySanitationProvider.WhiteListConfiguration.HtmlTags;
      HtmlNode documentNode = html.DocumentNode;
      HashSet<string> allowedTags = htmlTags.Select<KeyValuePair<string, List<HtmlAgilitySanitationProvider.WhiteListHtmlTagAttribute>>, string>(kv => kv.Key).Distinct<string>().ToHashSet<string>();
      // Runs before nodes are grouped, so the lookup below sees only elements that survived
      // unwrapping.
      HtmlAgilitySanitationProvider.CleanNodes(documentNode, allowedTags);
      // Grouping covers every node type, so keys also include names such as "#text" and
      // "#comment"; only whitelisted tag names and "code" are looked up.
      Dictionary<string, IGrouping<string, HtmlNode>> nodesByName = documentNode.DescendantsAndSelf().GroupBy<HtmlNode, string>(k => k.Name).ToDictionary<IGrouping<string, HtmlNode>, string>(k => k.Key);
      IGrouping<string, HtmlNode> codeNodes;
      // Code elements keep only style and class and have their inner HTML encoded, so their markup
      // is shown as text. The whitelist pass below still applies to what they keep.
      if (nodesByName.TryGetValue("code", out codeNodes))
        HtmlAgilitySanitationProvider.RemoveCodeAttrs(codeNodes);
      HashSet<HtmlNode> nodesToRemove = new HashSet<HtmlNode>();
      foreach (KeyValuePair<string, List<HtmlAgilitySanitationProvider.WhiteListHtmlTagAttribute>> tagEntry in htmlTags)
      {
        string tagName = tagEntry.Key;
        // Required attributes are taken from the tag's whitelist entry; a node missing any one of
        // them is queued for removal, and its other attributes are left untouched.
        HtmlAgilitySanitationProvider.WhiteListHtmlTagAttribute[] requiredAttributes = tagEntry.Value.Where<HtmlAgilitySanitationProvider.WhiteListHtmlTagAttribute>(attr => attr.IsRequired).ToArray<HtmlAgilitySanitationProvider.WhiteListHtmlTagAttribute>();
        IGrouping<string, HtmlNode> tagNodes;
        if (nodesByName.TryGetValue(tagName, out tagNodes))
        {
          foreach (HtmlNode node in tagNodes)
          {
            // Elements with no attributes at all skip this block, so neither the required check
            // nor the attribute filter applies to them.
            if (node.HasAttributes)
            {
              HtmlAttribute[] nodeAttributes = node.Attributes.ToArray<HtmlAttribute>();
              bool isMissingRequired = false;
              foreach (HtmlAgilitySanitationProvider.WhiteListHtmlTagAttribute htmlTagAttribute in requiredAttributes)
              {
                HtmlAgilitySanitationProvider.WhiteListHtmlTagAttribute whiteHtmlAttrRequired = htmlTagAttribute;
                bool hasRequiredAttribute = nodeAttributes.Any<HtmlAttribute>(attrNode => attrNode.Name == whiteHtmlAttrRequired.Name);
                if (!hasRequiredAttribute)
                {
                  isMissingRequired = true;
                  nodesToRemove.Add(node);
                  break;
                }
              }
              if (!isMissingRequired)
              {
                foreach (HtmlAttribute htmlAttribute in nodeAttributes)
                {
                  // Matching is by exact, case-sensitive name; any attribute not listed for this
                  // tag is removed.
                  HtmlAgilitySanitationProvider.WhiteListHtmlTagAttribute tagAttribute = tagEntry.Value.Find(attr => htmlAttribute.Name == attr.Name);
                  if (tagAttribute == null)
                  {
                    htmlAttribute.Remove();
                  }
                  else
                  {
                    if (!string.IsNullOrEmpty(htmlAttribute.Value))
                    {
                      // When an attribute is flagged for both checks, only the JavaScript check
                      // runs.
                      if (tagAttribute.ValidateJavascript)
                      {
                        // Whitespace control characters are stripped after decoding so that split
                        // keywords such as "java\tscript" are joined again before the keyword
                        // scan.
                        string decodedValue = HttpUtility.HtmlDecode(htmlAttribute.Value).Trim().Replace("\t", string.Empty).Replace("\r", string.Empty).Replace("\n", string.Empty);
                        htmlAttribute.Value = HtmlEncoder.HtmlAttributeEncode(HtmlAgilitySanitationProvider.ClearAttributeJsInjection(decodedValue));
                      }
                      else if (tagAttribute.ValidateInlineStyles)
                      {
                        string styleText = HttpUtility.HtmlDecode(htmlAttribute.Value).Trim();
                        // Example, assuming color is whitelisted and position is not: "COLOR: red;
                        // position:absolute" matches "COLOR: red;" and "position:absolute". The
                        // first becomes "color:red;" and the second is dropped.
                        MatchCollection matchCollection = HtmlAgilitySanitationProvider.InlineStylesRegex.Matches(styleText);
                        StringBuilder stringBuilder = new StringBuilder();
                        foreach (Match match in matchCollection)
                        {
                          int length = match.Value.IndexOf(':');
                          if (length != -1)
                          {
                            string lower = match.Value.Substring(0, length).ToLowerInvariant();
                            if (HtmlAgilitySanitationProvider.WhiteListConfiguration.InlineStyles.Contains(lower))
                            {
                              // Semicolons are removed from the value because the builder appends
                              // its own single separator.
                              string styleValue = match.Value.Substring(length + 1).Replace(";", string.Empty);
                              string cleanStyleValue = HtmlAgilitySanitationProvider.StylesCommentsRegex.Replace(styleValue, string.Empty).Trim();
                              stringBuilder.Append(lower);
                              stringBuilder.Append(':');
                              stringBuilder.Append(HtmlEncoder.HtmlAttributeEncode(HtmlAgilitySanitationProvider.ClearAttributeJsInjection(cleanStyleValue)));
                              stringBuilder.Append(';');
                            }
                          }
                        }
                        // If no declaration passes, the attribute is kept with an empty value.
                        htmlAttribute.Value = stringBuilder.ToString();
                      }
                      else
                        htmlAttribute.Value = HtmlEncoder.HtmlAttributeEncode(htmlAttribute.Value);
                    }
                  }
                }
              }
            }
          }
        }
      }
      // Removal waits until every tag group has been walked. Removed nodes are unwrapped, not
      // dropped, so their children stay in the document.
      if (nodesToRemove != null && nodesToRemove.Count<HtmlNode>() > 0)
        HtmlAgilitySanitationProvider.RemoveNodes(documentNode, nodesToRemove);
      // Reads the shared flag after WhiteListConfiguration has loaded it. Example: "a\r\n\r\nb"
      // becomes "a b".
      return this.StripLineBreaks ? HtmlAgilitySanitationProvider.DoStripLineBreaks(documentNode.InnerHtml) : documentNode.InnerHtml;
    }

    /// <summary>
    /// Changes HtmlAgilityPack's process-wide element flag table, so every later parse in the
    /// process is affected, not just this provider's. The form entry is removed and source is
    /// registered as an empty (void) element.
    /// </summary>
    private static void InitializeProvider()
    {
      if (HtmlAgilitySanitationProvider._isProviderInitialized)
        return;
      lock (HtmlAgilitySanitationProvider.InitLock)
      {
        if (HtmlNode.ElementsFlags.ContainsKey("form"))
          HtmlNode.ElementsFlags.Remove("form");
        if (!HtmlNode.ElementsFlags.ContainsKey("source"))
          HtmlNode.ElementsFlags.Add("source", HtmlElementFlag.Empty);
        HtmlAgilitySanitationProvider._isProviderInitialized = true;
      }
    }

    /// <summary>
    /// Removes every occurrence of one keyword, but only when its first occurrence begins within 10
    /// characters of the first character above space. It sets jsFound when it removes anything.
    /// </summary>
    private static string ClearAttributeJsInjection(string value, string injection, ref bool jsFound)
    {
      int injectionIndex = value.IndexOf(injection, StringComparison.Ordinal);
      int start = 0;
      // Skips leading spaces and control characters so that indentation does not push a keyword
      // past the 10-character window.
      while (start < value.Length && value[start] <= ' ')
        ++start;
      // Example: "  javascript:x" has start 2 and index 2, a gap of 0, so the keyword is removed.
      // In "aaaaaaaaaaaa eval" the index is 13 with start 0, so the text is left alone.
      if (injectionIndex > -1 && injectionIndex - start < 10)
      {
        value = value.Replace(injection, string.Empty);
        jsFound = true;
      }
      return value;
    }

    /// <summary>
    /// Works on a lowercased copy and repeats all three keyword passes until nothing changes. If a
    /// keyword was removed the result is the lowercased, cleaned text; otherwise the original value
    /// comes back with its case intact.
    /// </summary>
    private static string ClearAttributeJsInjection(string value)
    {
      string lower = value.ToLower();
      bool jsFound = false;
      string cleaned = lower;
      string previous;
      // Repeating catches nested keywords: "javajavascriptscript" loses its inner "javascript" on
      // the first pass, leaving "javascript", which the second pass removes.
      do
      {
        previous = cleaned;
        string withoutJavascript = HtmlAgilitySanitationProvider.ClearAttributeJsInjection(cleaned, "javascript", ref jsFound);
        string withoutEval = HtmlAgilitySanitationProvider.ClearAttributeJsInjection(withoutJavascript, "eval", ref jsFound);
        cleaned = HtmlAgilitySanitationProvider.ClearAttributeJsInjection(withoutEval, "expression", ref jsFound);
      }
      while (cleaned != previous);
      return !jsFound ? value : cleaned;
    }

    /// <summary>
    /// Breadth-first walk from the root. Non-whitelisted elements are unwrapped, with their
    /// children spliced into their place, except script and style, which are dropped with all their
    /// content. Comment bodies are rewritten as encoded text.
    /// </summary>
    private static void CleanNodes(HtmlNode rootNode, HashSet<string> whitelist)
    {
      Queue<HtmlNode> htmlNodeQueue = new Queue<HtmlNode>();
      htmlNodeQueue.Enqueue(rootNode);
      while (htmlNodeQueue.Count > 0)
      {
        HtmlNode parent = htmlNodeQueue.Dequeue();
        switch (parent.NodeType)
        {
          case HtmlNodeType.Element:
            if (!whitelist.Contains(parent.Name))
            {
              if (parent.Name != "script" && parent.Name != "style")
              {
                if (parent.HasChildNodes)
                {
                  // Children are queued before they are moved so that they are still checked. The
                  // continue below then skips the second enqueue, so each child is visited once.
                  HtmlAgilitySanitationProvider.ProcessChildren(parent, htmlNodeQueue);
                  // Inserting from the last child backwards, each after the parent, keeps the
                  // original order: for A,B,C the sequence becomes P,C, then P,B,C, then P,A,B,C.
                  for (int index = parent.ChildNodes.Count - 1; index >= 0; --index)
                    parent.ParentNode.InsertAfter(parent.ChildNodes[index], parent);
                }
              }
              parent.ParentNode.RemoveChild(parent);
              continue;
            }
            break;
          case HtmlNodeType.Comment:
            HtmlCommentNode htmlCommentNode = parent as HtmlCommentNode;
            if (htmlCommentNode != null)
            {
              // Existing comment markers are stripped and the body is HTML-encoded, so the comment
              // cannot close early or carry markup.
              htmlCommentNode.Comment = "<!-- " + HtmlEncoder.HtmlEncode(htmlCommentNode.Comment.Replace("<!--", string.Empty).Replace("-->", string.Empty)).Trim() + " -->";
            }
            break;
          default:
            break;
        }
        if (parent.HasChildNodes)
          HtmlAgilitySanitationProvider.ProcessChildren(parent, htmlNodeQueue);
      }
    }

    /// <summary>
    /// Enqueues the children last to first.
    /// </summary>
    private static void ProcessChildren(HtmlNode parent, Queue<HtmlNode> queue)
    {
      for (int index = parent.ChildNodes.Count - 1; index >= 0; --index)
        queue.Enqueue(parent.ChildNodes[index]);
    }

    /// <summary>
    /// Same unwrapping walk as CleanNodes, but it removes only the listed elements and always keeps
    /// their children.
    /// </summary>
    private static void RemoveNodes(HtmlNode rootNode, ISet<HtmlNode> removeNodes)
    {
      Queue<HtmlNode> htmlNodeQueue = new Queue<HtmlNode>();
      htmlNodeQueue.Enqueue(rootNode);
      while (htmlNodeQueue.Count > 0)
      {
        HtmlNode parent = htmlNodeQueue.Dequeue();
        if (parent.NodeType == HtmlNodeType.Element && removeNodes.Contains(parent))
        {
          if (parent.HasChildNodes)
          {
            HtmlAgilitySanitationProvider.ProcessChildren(parent, htmlNodeQueue);
            for (int index = parent.ChildNodes.Count - 1; index >= 0; --index)
              parent.ParentNode.InsertAfter(parent.ChildNodes[index], parent);
          }
          parent.ParentNode.RemoveChild(parent);
        }
        else if (parent.HasChildNodes)
          HtmlAgilitySanitationProvider.ProcessChildren(parent, htmlNodeQueue);
      }
    }

    /// <summary>
    /// Parses with nested-tag fixing. Auto-close at end of input is turned on only when the global
    /// configuration asks for strict sanitizer rules.
    /// </summary>
    private static HtmlDocument GetHtml(string source)
    {
      bool useStrictHtmlSanitizerRules = GlobalConfigurationProvider.Instance.EMailRobotConfiguration.UseStrictHtmlSanitizerRules;
      HtmlDocument htmlDocument = new HtmlDocument() { OptionFixNestedTags = true, OptionAutoCloseOnEnd = useStrictHtmlSanitizerRules, OptionDefaultStreamEncoding = Encoding.UTF8 };
      htmlDocument.LoadHtml(source);
      return htmlDocument;
    }

    /// <summary>
    /// Keeps only style and class on each code element, then replaces its content with its encoded
    /// markup.
    /// </summary>
    private static void RemoveCodeAttrs(IEnumerable<HtmlNode> source)
    {
      foreach (HtmlNode htmlNode in source)
      {
        foreach (HtmlAttribute htmlAttribute in htmlNode.Attributes.ToArray<HtmlAttribute>())
        {
          if (htmlAttribute.Name != "style" && htmlAttribute.Name != "class")
            htmlAttribute.Remove();
        }
        htmlNode.InnerHtml = HtmlEncoder.HtmlEncode(htmlNode.InnerHtml);
      }
    }

    /// <summary>
    /// Replaces each run of line breaks with a single space.
    /// </summary>
    private static string DoStripLineBreaks(string html)
    {
      return HtmlAgilitySanitationProvider.StripLineBreaksRegex.Replace(html, " ");
    }

    /// <summary>
    /// Holds the parsed whitelist: tag names mapped to their allowed attributes, plus a flat list
    /// of allowed lowercase CSS property names. The configuration section is read through the base
    /// class's GetSection.
    /// </summary>
    private class WhiteList : ConfigurationManagerBase
    {
      private Dictionary<string, List<HtmlAgilitySanitationProvider.WhiteListHtmlTagAttribute>> _htmlTags;
      private List<string> _inlineStyles;

      internal WhiteList(System.Reflection.Assembly assembly)
        : base(assembly, false)
      {
      }

      public Dictionary<string, List<HtmlAgilitySanitationProvider.WhiteListHtmlTagAttribute>> HtmlTags
      {
        get
        {
          return this._htmlTags ?? (this._htmlTags = new Dictionary<string, List<HtmlAgilitySanitationProvider.WhiteListHtmlTagAttribute>>());
        }
      }

      public List<string> InlineStyles
      {
        get
        {
          return this._inlineStyles ?? (this._inlineStyles = new List<string>());
        }
      }
    }

    /// <summary>
    /// One allowed attribute of a tag, with flags choosing JavaScript-keyword cleaning,
    /// inline-style filtering, and whether the tag must carry it to be kept.
    /// </summary>
    private class WhiteListHtmlTagAttribute
    {
      public WhiteListHtmlTagAttribute(
        string name,
        bool validateJavascript = false,
        bool validateInlineStyles = false,
        bool isRequired = false)
      {
        this.Name = name;
        this.ValidateJavascript = validateJavascript;
        this.ValidateInlineStyles = validateInlineStyles;
        this.IsRequired = isRequired;
      }

      public string Name { get; private set; }

      public bool ValidateJavascript { get; private set; }

      public bool ValidateInlineStyles { get; private set; }

      public bool IsRequired { get; private set; }
    }
  }
}
