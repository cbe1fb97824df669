using System;
using System.Text.RegularExpressions;
using System.Web;
using talnerex.ServiceManager.Common.DataContracts;
using Valnonex.Common.Html;

namespace Valnonex.ServiceManager.BizLogic.Services
{
  /// <summary>
  /// Where a transformed KB article solution is shown.
  /// </summary>
  public enum RequestTransformSolutionFrom
  {
    /// <summary>The self-service portal: a reference becomes a link to its KB article details page.</summary>
    Portal
  }

  /// <summary>
  /// Turns a KB article's stored solution (HTML) into the HTML a reader is shown. The solution names
  /// other KB articles by the ID of their SVMKBArticleClassBase record in a reference anchor:
  /// &lt;a data-kbarticle="{record id}"&gt;subject (may be empty)&lt;/a&gt;. Each reference becomes a
  /// link titled "ArticleID: subject" to the article (by its object ID); a reference to an article that
  /// is gone keeps only its text.
  /// </summary>
  public static class KbArticleService
  {
    private const string PortalArticleDetailsPage = "~/Portal/Pages/Support/KBArticleDetails.aspx";

    private static readonly Regex ArticleReference = new Regex(
      @"<a\b[^>]*?\bdata-kbarticle\s*=\s*[""']?\{?(?<id>[0-9a-fA-F]{8}-[0-9a-fA-F]{4}-[0-9a-fA-F]{4}-[0-9a-fA-F]{4}-[0-9a-fA-F]{12})\}?[""']?[^>]*>(?<text>.*?)</a\s*>",
      RegexOptions.IgnoreCase | RegexOptions.Singleline);

    /// <summary>
    /// getArticleTitle(record id, subject given in the reference) gives the link's title, empty for an
    /// unknown article; convertIdToObjectId(class name, record id) gives the article's object ID, empty
    /// for an unknown record.
    /// </summary>
    public static string TransformSolution(string solution, RequestTransformSolutionFrom from,
      Func<Guid, string, string> getArticleTitle, Func<string, Guid, Guid> convertIdToObjectId)
    {
      if (string.IsNullOrEmpty(solution))
        return solution;

      return ArticleReference.Replace(solution, match =>
      {
        Guid id = new Guid(match.Groups["id"].Value);
        string subject = HtmlConverter.ConvertHtmlToPlainText(match.Groups["text"].Value) ?? string.Empty;
        Guid objectId = convertIdToObjectId(SVMConst.KBArticleClassBase.FragmentName, id);
        string title = objectId == Guid.Empty ? null : getArticleTitle(id, subject);
        if (string.IsNullOrEmpty(title))
          return HttpUtility.HtmlEncode(subject);

        string url = VirtualPathUtility.ToAbsolute(PortalArticleDetailsPage, HttpRuntime.AppDomainAppVirtualPath ?? "/");
        return string.Format("<a href=\"{0}?ArticleID={1}\">{2}</a>", url, objectId, HttpUtility.HtmlEncode(title));
      });
    }
  }
}
