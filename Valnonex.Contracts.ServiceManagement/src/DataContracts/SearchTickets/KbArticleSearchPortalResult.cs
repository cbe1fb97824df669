/*
 * Holds a nullable array of article items and an integer Total.
 */
namespace Valnonex.Contracts.ServiceManagement.DataContracts.SearchTickets
{
  public class KbArticleSearchPortalResult
  {
    public KbArticleSearchResultItem[]? KbArticles { get; set; }
    public int Total { get; set; }
  }
}
